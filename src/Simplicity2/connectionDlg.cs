/*
 * Collects a new connection from the user. The constructor fills the SNID list from two rosters,
 * the radio buttons switch between the SNID box and the serial port box, and OK builds a
 * SimplicityConnection. After the dialog closes, the caller reads connectionAdded and
 * newSimplicityConnection.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace Simplicity2
{
    /// <summary>
    /// Asks for a new connection: a name, and either an Internet transporter (SNID) or an RS232
    /// line (serial port number), with the number of units on it.
    /// </summary>
    public class connectionDlg : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label nameLabel;
        private System.Windows.Forms.TextBox nameTextBox;
        private System.Windows.Forms.RadioButton internetRadioButton;
        private System.Windows.Forms.RadioButton rs232RadioButton;
        private System.Windows.Forms.Label snidLabel;
        private System.Windows.Forms.ComboBox snidComboBox;
        private System.Windows.Forms.Label serialPortLabel;
        private System.Windows.Forms.NumericUpDown serialPortUpDown;
        private System.Windows.Forms.Label numberDevicesLabel;
        private System.Windows.Forms.NumericUpDown numberDevicesUpDown;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        public bool connectionAdded;
        public SimplicityConnection newSimplicityConnection;

        public connectionDlg(ArrayList jabberRoster, ArrayList onlineJabberRoster)
        {
            InitializeComponent();
            // Transporters that are online are offered first.
            foreach (string snid in onlineJabberRoster)
                snidComboBox.Items.Add(snid);
            // A roster entry already offered from the online list is skipped, so each SNID appears
            // once.
            foreach (string snid in jabberRoster)
                if (!snidComboBox.Items.Contains(snid))
                    snidComboBox.Items.Add(snid);
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.nameLabel = new System.Windows.Forms.Label();
            this.nameTextBox = new System.Windows.Forms.TextBox();
            this.internetRadioButton = new System.Windows.Forms.RadioButton();
            this.rs232RadioButton = new System.Windows.Forms.RadioButton();
            this.snidLabel = new System.Windows.Forms.Label();
            this.snidComboBox = new System.Windows.Forms.ComboBox();
            this.serialPortLabel = new System.Windows.Forms.Label();
            this.serialPortUpDown = new System.Windows.Forms.NumericUpDown();
            this.numberDevicesLabel = new System.Windows.Forms.Label();
            this.numberDevicesUpDown = new System.Windows.Forms.NumericUpDown();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            this.nameLabel.Location = new System.Drawing.Point(10, 13);
            this.nameLabel.Size = new System.Drawing.Size(120, 20);
            this.nameLabel.Text = "Connection Name";
            this.nameTextBox.Location = new System.Drawing.Point(140, 10);
            this.nameTextBox.Size = new System.Drawing.Size(170, 20);
            this.internetRadioButton.Checked = true;
            this.internetRadioButton.Location = new System.Drawing.Point(10, 40);
            this.internetRadioButton.Size = new System.Drawing.Size(120, 20);
            this.internetRadioButton.Text = "Internet";
            this.internetRadioButton.CheckedChanged += new System.EventHandler(this.connectionTypeChanged);
            this.rs232RadioButton.Location = new System.Drawing.Point(140, 40);
            this.rs232RadioButton.Size = new System.Drawing.Size(120, 20);
            this.rs232RadioButton.Text = "RS232";
            this.snidLabel.Location = new System.Drawing.Point(10, 73);
            this.snidLabel.Size = new System.Drawing.Size(120, 20);
            this.snidLabel.Text = "SNID";
            this.snidComboBox.Location = new System.Drawing.Point(140, 70);
            this.snidComboBox.Size = new System.Drawing.Size(170, 20);
            this.serialPortLabel.Location = new System.Drawing.Point(10, 103);
            this.serialPortLabel.Size = new System.Drawing.Size(120, 20);
            this.serialPortLabel.Text = "Serial Port (COM)";
            this.serialPortUpDown.Enabled = false;
            this.serialPortUpDown.Location = new System.Drawing.Point(140, 100);
            this.serialPortUpDown.Minimum = 1;
            this.serialPortUpDown.Maximum = 255;
            this.serialPortUpDown.Size = new System.Drawing.Size(60, 20);
            this.numberDevicesLabel.Location = new System.Drawing.Point(10, 133);
            this.numberDevicesLabel.Size = new System.Drawing.Size(120, 20);
            this.numberDevicesLabel.Text = "Number of Devices";
            this.numberDevicesUpDown.Location = new System.Drawing.Point(140, 130);
            this.numberDevicesUpDown.Minimum = 1;
            this.numberDevicesUpDown.Maximum = 247;
            this.numberDevicesUpDown.Size = new System.Drawing.Size(60, 20);
            this.okButton.Location = new System.Drawing.Point(140, 165);
            this.okButton.Size = new System.Drawing.Size(80, 24);
            this.okButton.Text = "OK";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(230, 165);
            this.cancelButton.Size = new System.Drawing.Size(80, 24);
            this.cancelButton.Text = "Cancel";
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(320, 200);
            this.Controls.AddRange(new Control[] { this.nameLabel, this.nameTextBox, this.internetRadioButton, this.rs232RadioButton, this.snidLabel, this.snidComboBox,
                this.serialPortLabel, this.serialPortUpDown, this.numberDevicesLabel, this.numberDevicesUpDown, this.okButton, this.cancelButton });
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "connectionDlg";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Add Connection";
            this.ResumeLayout(false);
        }
        #endregion

        private void connectionTypeChanged(object sender, System.EventArgs e)
        {
            // Only the Internet button has this handler, which is enough since checking either
            // button changes its Checked state; each input is enabled only for its own connection
            // type.
            snidComboBox.Enabled = internetRadioButton.Checked;
            serialPortUpDown.Enabled = rs232RadioButton.Checked;
        }

        private void okButton_Click(object sender, System.EventArgs e)
        {
            // A blank or all-space name keeps the dialog open with nothing built.
            if (nameTextBox.Text.Trim().Equals(""))
            {
                MessageBox.Show("Please enter a connection name.", "Add Connection", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            newSimplicityConnection = new SimplicityConnection();
            newSimplicityConnection.name = nameTextBox.Text.Trim();
            newSimplicityConnection.numberDevices = (int)numberDevicesUpDown.Value;
            if (internetRadioButton.Checked)
            {
                newSimplicityConnection.deviceType = Module.JABBERCONNECTION;
                // The SNID is trimmed and lower-cased; only the field for the chosen connection
                // type is set.
                newSimplicityConnection.SNID = snidComboBox.Text.Trim().ToLower();
            }
            else
            {
                newSimplicityConnection.deviceType = Module.RS232CONNECTION;
                newSimplicityConnection.serialPort = (int)serialPortUpDown.Value;
            }
            // Cancel closes without reaching here, so connectionAdded stays false and
            // newSimplicityConnection stays null.
            connectionAdded = true;
            this.Close();
        }
    }
}
