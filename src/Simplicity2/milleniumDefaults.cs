/*
 * Lets the user pick devices and default option values and returns both to the caller. The
 * constructor removes tree entries that are not of board type 20 and connections left empty, and
 * shows the rest as a checkable tree. On load it reads milleniumDefaults.xml and adds one checkbox
 * or numeric box per option to a scrolling panel, with each control's Tag holding that option's
 * DefaultOption. When the user confirms, updateUnits copies each control's value into its option's
 * setVal, gathers the options in allOptions and closes the form. The caller can then read
 * allOptions and rootConnectionsNode.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
namespace Simplicity2
{
    public class milleniumDefaults : System.Windows.Forms.Form
    {
        private System.Windows.Forms.TreeView treeView1;
        private System.Windows.Forms.Splitter splitter1;
        private System.Windows.Forms.Panel panel1;
        private string programDirectory;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Y position for the next option row in panel1. It starts at 30, below the button at 5,
        /// and grows by 20 for each row added.
        /// </summary>
        private int topIndex;
        /// <summary>
        /// Set to the tree's root only when updateUnits runs, so callers can see which device nodes
        /// were checked.
        /// </summary>
        public TreeNode rootConnectionsNode;
        /// <summary>
        /// Stays null unless the user confirms the update, so a null value means the form closed
        /// without applying settings.
        /// </summary>
        public ArrayList allOptions;

        public milleniumDefaults( string programDirectory1, TreeNode root)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // Paths are built by appending a file name to this string, so it must already end with
            // a directory separator.
            programDirectory = programDirectory1;
            TreeNode currentNode, tempNode;
            // The passed root node itself is changed: nodes removed here are removed from the
            // caller's tree.
            for (int x1=0;x1<root.Nodes.Count;x1++)
            {
                currentNode = root.Nodes[x1];
                // Counts down so that removing a node does not shift the indexes still to be
                // visited.
                for (int y1=currentNode.Nodes.Count-1;y1>=0;y1--)
                {
                    tempNode = currentNode.Nodes[y1];
                    // Every device node's Tag must be a Device, or the cast throws.
                    if (((Device)tempNode.Tag).boardType != 20)
                    {
                        currentNode.Nodes.Remove(tempNode);
                    }//if
                }//for
            }//for connections
            // Runs after the device pass so that connections emptied by it are also dropped.
            for (int y1=root.Nodes.Count-1;y1>=0;y1--)
            {
                currentNode = root.Nodes[y1];
                if (currentNode.Nodes.Count ==0)
                {
                    root.Nodes.Remove(currentNode);
                }//if

            }//for remove connections that have no nodes
            treeView1.Nodes.Add(root);
            treeView1.ExpandAll();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        	#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(milleniumDefaults));
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.panel1 = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // treeView1
            // 
            this.treeView1.CheckBoxes = true;
            this.treeView1.Dock = System.Windows.Forms.DockStyle.Left;
            this.treeView1.ImageIndex = -1;
            this.treeView1.Location = new System.Drawing.Point(0, 0);
            this.treeView1.Name = "treeView1";
            this.treeView1.SelectedImageIndex = -1;
            this.treeView1.Size = new System.Drawing.Size(240, 438);
            this.treeView1.TabIndex = 0;
            this.treeView1.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterCheck);
            // 
            // splitter1
            // 
            this.splitter1.Location = new System.Drawing.Point(240, 0);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(3, 438);
            this.splitter1.TabIndex = 1;
            this.splitter1.TabStop = false;
            // 
            // panel1
            // 
            this.panel1.AutoScroll = true;
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(243, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(437, 438);
            this.panel1.TabIndex = 2;
            // 
            // milleniumDefaults
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(680, 438);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.splitter1);
            this.Controls.Add(this.treeView1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "milleniumDefaults";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "Millenium Defaults";
            this.Load += new System.EventHandler(this.milleniumDefaults_Load);
            this.ResumeLayout(false);

        }
		#endregion

        private void milleniumDefaults_Load(object sender, System.EventArgs e)
        {
            // Resets the row position on every load, so rows start below the button.
            topIndex = 30;
            Button btn = new Button();
            btn.Text = "Update Selected Units";
            btn.Top = 5;
            btn.Left = 100;
            btn.Width = 200;
            panel1.Controls.Add(btn);
            btn.Click += new EventHandler(updateUnits);

            XmlDocument xmld = new XmlDocument();
            try
            {
                // The file is read once per load. If it is missing or malformed, the error is
                // shown, the form closes and no options are added.
                xmld.Load(programDirectory + "milleniumDefaults.xml");
            }
            catch (Exception except)
            {
                MessageBox.Show(except.ToString(), programDirectory + "milleniumDefaults.xml", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.Close();
                return;
            }
            // The document element goes through the top-level branch of addOptions, so it gets no
            // control of its own.
            addOptions(xmld.DocumentElement, 10, null);
        }

        /// <summary>
        /// Adds one control row for an option, then recurses into its children. Only boolean
        /// options have their children visited: those children are indented 20 px and enabled only
        /// while this checkbox is checked.
        /// </summary>
        private void addOptions(XmlNode option, int left, CheckBox parentCheckBox)
        {
            // True only for the document element, whose parent is the XmlDocument. Its children
            // start at left 10 with no parent checkbox.
            if (option.ParentNode.ParentNode == null)
            {
                for (int x1 = 0; x1 < option.ChildNodes.Count; x1++)
                {
                    addOptions(option.ChildNodes[x1], 10, null);
                }//for
            }//if already processed
            else
            {
                DefaultOption tempOption = new DefaultOption();
                // A missing offset defaults to 0 and a missing multiplier to 1, leaving raw values
                // unchanged.
                if (option.Attributes.GetNamedItem("offset") != null)
                    tempOption.offset = Convert.ToDecimal(option.Attributes.GetNamedItem("offset").Value);
                else
                    tempOption.offset = 0;
                if (option.Attributes.GetNamedItem("multiplier") != null)
                    tempOption.multiplier = Convert.ToDecimal(option.Attributes.GetNamedItem("multiplier").Value);
                else
                    tempOption.multiplier = 1;
                // Attributes name, boolean, mask, min, max, default and writeaddress are required,
                // and their values must convert to numbers where converted.
                tempOption.name = option.Attributes.GetNamedItem("name").Value;
                tempOption.boolean = Convert.ToInt32(option.Attributes.GetNamedItem("boolean").Value);
                tempOption.mask = Convert.ToInt32(option.Attributes.GetNamedItem("mask").Value);
                // Raw values are scaled as raw*multiplier+offset. For example, min 4 with
                // multiplier 0.5 and offset 10 gives 12.
                tempOption.minVal = ((Convert.ToDecimal(option.Attributes.GetNamedItem("min").Value)) * tempOption.multiplier) + (tempOption.offset);
                tempOption.maxVal = ((Convert.ToDecimal(option.Attributes.GetNamedItem("max").Value)) * tempOption.multiplier) + (tempOption.offset);
                tempOption.defaultVal = ((Convert.ToDecimal(option.Attributes.GetNamedItem("default").Value)) * tempOption.multiplier) + (tempOption.offset);
                tempOption.writeAddress = Convert.ToInt32(option.Attributes.GetNamedItem("writeaddress").Value);
                if (tempOption.boolean == 1)
                {
                    CheckBox optionCheckBox = new CheckBox();
                    optionCheckBox.Text = tempOption.name;
                    optionCheckBox.Top = topIndex;
                    optionCheckBox.Left = left;
                    optionCheckBox.Width = 300;
                    optionCheckBox.Height = 20;
                    // Compares the scaled default, so a boolean option with a non-unit multiplier
                    // or non-zero offset starts unchecked unless the scaling still yields 1.
                    if (tempOption.defaultVal == 1)
                        optionCheckBox.Checked = true;
                    else
                        optionCheckBox.Checked = false;
                    optionCheckBox.Tag = tempOption;

                    if (parentCheckBox!=null)
                        optionCheckBox.DataBindings.Add("Enabled", parentCheckBox, "Checked");
                    panel1.Controls.Add(optionCheckBox);
                    topIndex = topIndex + 20;
                    for (int x1 = 0; x1 < option.ChildNodes.Count; x1++)
                    {
                        addOptions(option.ChildNodes[x1], left + 20,optionCheckBox);
                    }//for
                }//if
                else
                {
                    NumericUpDown NUD1 = new NumericUpDown();
                    NUD1.Top = topIndex;
                    NUD1.Left = left;
                    NUD1.Width = 60;
                    NUD1.Height = 20;
                    // The scaled default must fall within minVal..maxVal, or assigning Value
                    // throws ArgumentOutOfRangeException.
                    NUD1.Maximum = tempOption.maxVal;
                    NUD1.Minimum = tempOption.minVal;
                    // A default strictly between 0 and 1, such as 0.25, switches to three decimals
                    // with a 0.001 step. Other defaults use whole-number steps.
                    if ((tempOption.defaultVal < 1)&&(tempOption.defaultVal > 0))
                    {
                        NUD1.DecimalPlaces = 3;
                        NUD1.Increment = 0.001m;
                    }
                    NUD1.Value = tempOption.defaultVal;
                    NUD1.Tag = tempOption;
                    if (parentCheckBox != null)
                        NUD1.DataBindings.Add("Enabled", parentCheckBox, "Checked");
                    panel1.Controls.Add(NUD1);
                    // The label has no Tag, so updateUnits skips it when collecting options.
                    Label tempLabel = new Label();
                    tempLabel.Top = topIndex;
                    tempLabel.Left = left + 60;
                    tempLabel.Width = 300;
                    tempLabel.Height = 20;
                    tempLabel.Text = tempOption.name;
                    panel1.Controls.Add(tempLabel);
                    topIndex = topIndex + 20;
                }//else
            }//else has not been processed
        }//addOptions

        /// <summary>
        /// Setting a child's Checked raises AfterCheck again for that child, so the change cascades
        /// through all descendants, not just the direct children.
        /// </summary>
        private void treeView1_AfterCheck(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            if (e.Node.Nodes.Count > 0)
            {
                for (int x = 0; x < e.Node.Nodes.Count; x++)
                {
                    e.Node.Nodes[x].Checked = e.Node.Checked;
                }//for
            }//if
        }

        private void updateUnits(object sender, System.EventArgs e)
        {
            Control currentControl;
            DefaultOption currentOption;
            // Assumes the tree still holds exactly the root added in the constructor.
            rootConnectionsNode = treeView1.Nodes[0];
            TreeNode currentConnectionNode;
            bool unitChecked = false;

            //check to see if anything is checked
            for (int x1 = 0; x1 < rootConnectionsNode.Nodes.Count; x1++)
            {
                currentConnectionNode = rootConnectionsNode.Nodes[x1];
                for (int x2 = 0; x2 < currentConnectionNode.Nodes.Count; x2++)
                {
                    // Only device-level nodes count.
                    if (currentConnectionNode.Nodes[x2].Checked == true)
                    {
                        unitChecked = true;
                    }//if one of the nodes is checked 
                }//for
            }//for
            if (!unitChecked)
            {
                MessageBox.Show("No units are selected in the treeview.","Millenium Update",MessageBoxButtons.OK,MessageBoxIcon.Information);
                return;
            }//if nothing has been selected

            // Button2 makes "No" the default, so pressing Enter cancels.
            if (MessageBox.Show(this,"This will cause all selected simplicity controllers to adopt these settings, are you sure?","Confirm",MessageBoxButtons.YesNo,MessageBoxIcon.Warning,MessageBoxDefaultButton.Button2)==DialogResult.Yes)
            {
                allOptions = new ArrayList();
                for (int x1 = 0; x1 < panel1.Controls.Count; x1++)
                {
                    currentControl = panel1.Controls[x1];
                    // Only option controls carry a Tag. The button and labels have none, so they
                    // are skipped.
                    if (currentControl.Tag != null)
                    {
                        currentOption = (DefaultOption)currentControl.Tag;
                        if (currentOption.boolean == 1)
                        {
                            if (((CheckBox)currentControl).Checked == true)
                            {
                                currentOption.setVal = 1;
                            }//if
                            else
                            {
                                currentOption.setVal = 0;
                            }//else
                        }//if
                        else
                        {
                            // NumericUpDown values are already in scaled units, so setVal holds
                            // the scaled value, not the raw XML value.
                            currentOption.setVal = ((NumericUpDown)currentControl).Value;
                        }
                        allOptions.Add(currentOption);
                    }//if
                }//for
                // Closes only on confirmation. Declining leaves the form open and allOptions
                // unchanged.
                this.Close();

            }//if message box
        }//updateUnits
    }
}
