/*
 * Runs the main window's life cycle and its views. On load it reads settings from the registry and
 * alarms, loads the device definitions from Devices.xml and starts the alarm scan timer; on close
 * it offers to save and then saves alarms. Connections go to and from an XML file in which each
 * connection element holds the public fields of a SimplicityConnection and each device child holds
 * a Device. The tree view is the structure everything shares: one root, one child per connection
 * whose Tag is an index into globalConnections, and one grandchild per device whose Tag is the
 * Device itself. Selecting a node rebuilds the tab pages: a connection shows its building
 * information in an editable two-column grid, a device gets tabs from buildTabs, and processTab
 * fills the selected tab with values read from the unit.
 */
namespace Simplicity2
{
    using System;
    using System.IO;
    using System.Xml;
    using System.Data;
    using System.Drawing;
    using System.Reflection;
    using System.Windows.Forms;
    using System.ComponentModel;

    public partial class Form1
    {
        /// <summary>
        /// The .smp file that File > Save writes; null until one is opened or saved.
        /// </summary>
        private string currentFileName;

        /// <summary>
        /// Order matters here: settings are read from the registry before the timer interval is
        /// computed from alarmAutoScanFrequency, and the tree's root node is added before any file
        /// is opened, since save, openFile and close all work on treeView1.Nodes[0].
        /// </summary>
        private void Form1_Load(object sender, System.EventArgs e) {
            // The folder of the exe, ending in a separator (also where a test host loads the program).
            this.programDirectory = Path.GetFullPath (AppDomain.CurrentDomain.BaseDirectory + Path.DirectorySeparatorChar);
            redIcon = colourIcon (Color.Red);
            blueIcon = colourIcon (Color.Blue);
            notifyIcon1.Icon = blueIcon;
            notifyIcon1.Visible = true;
            this.loadRegistry ();
            this.loadAlarms ();
            // The start marker is appended after the stored alarms are loaded, so it lands at the
            // end of alarmList with the current time and an empty device name.
            Alarm startAlarm = new Alarm ();
            startAlarm.connectionName = "[Software Started]";
            startAlarm.when = DateTime.Now;
            alarmList.Add (startAlarm);
            xmlDoc = new XmlDocument ();
            // Load throws if the file is missing or not well-formed, and the steps after it are
            // then skipped.
            xmlDoc.Load (this.programDirectory + "Devices.xml");
            root = xmlDoc.DocumentElement;
            treeView1.Nodes.Add (new TreeNode ("Simplicity Connections", 0, 0));
            // The setting is in minutes and Interval is in milliseconds: the default of 5 gives 5
            // * 60000 = 300000 ms.
            autoScanAlarmTimer.Interval = Module.alarmAutoScanFrequency * 60000;
            this.startAutoScanAlarmTimer ();
        }

        /// <summary>
        /// A one-colour placeholder for the tray icons.
        /// </summary>
        private static Icon colourIcon (Color colour) {
            Bitmap bitmap = new Bitmap (16, 16);
            using (Graphics graphics = Graphics.FromImage (bitmap)) {
                graphics.Clear (colour);
            }
            // GetHicon turns the single-colour 16 by 16 bitmap into an icon handle that
            // Icon.FromHandle wraps.
            return Icon.FromHandle (bitmap.GetHicon ());
        }

        private void Form1_Closing(object sender, CancelEventArgs e) {
            // Cancelling the save prompt cancels the close before alarms are saved or the client
            // is closed, so the window stays fully working.
            if (this.offerToSave () == false) {
                e.Cancel = true;
                return;
            }
            this.saveAlarms ();
            jabberClient1.AutoReconnect = -1;
            jabberClient1.Close ();
            notifyIcon1.Visible = false;
        }

        /// <summary>
        /// Asks whether to save a changed file. Returns false when the user cancels.
        /// </summary>
        private bool offerToSave () {
            // With no unsaved changes there is nothing to ask, and the caller goes ahead with
            // closing or replacing the file.
            if (Module.fileChanged == false) {
                return true;
            }
            DialogResult answer = MessageBox.Show ("Do you want to save the changes to your connections?", "Simplicity2", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            if (answer == DialogResult.Yes) {
                // Yes saves through the Save menu handler, which falls back to Save As when no
                // file name is known yet.
                this.saveMenuItem_Click (this, EventArgs.Empty);
            }
            // Both Yes and No let the caller go on; only Cancel stops it.
            return answer != DialogResult.Cancel;
        }

        private void saveMenuItem_Click(object sender, System.EventArgs e) {
            // No file has been opened or saved yet, so the user is asked for a name first.
            if (currentFileName == null) {
                this.saveAsMenuItem_Click (sender, e);
            }
            else {
                this.save (currentFileName);
            }
        }

        private void closeMenuItem_Click(object sender, System.EventArgs e) {
            if (this.offerToSave ()) {
                treeView1.Nodes[0].Nodes.Clear ();
                // Focus moves to the tree before the tab pages are cleared, for the same Mono
                // TabControl reason given in treeView1_AfterSelect.
                treeView1.Focus ();
                tabControl1.TabPages.Clear ();
                // The connection list is cleared along with the tree because connection nodes
                // index into it, and the next file must start again at index 0.
                globalConnections.Clear ();
                currentFileName = null;
                Module.fileChanged = false;
            }
        }

        /// <summary>
        /// Writes the tree as it stands into a new document: one connection element per child of
        /// the root, in tree order, each with one device element per child node.
        /// </summary>
        private void save (string fileName) {
            XmlDocument newDoc = new XmlDocument ();
            newDoc.LoadXml ("<SimplicityData></SimplicityData>");
            foreach (TreeNode connectionNode in treeView1.Nodes[0].Nodes) {
                // A connection node's Tag is its index into globalConnections, held as a string,
                // as openFile sets it.
                SimplicityConnection sc = (SimplicityConnection)globalConnections[Convert.ToInt32 (connectionNode.Tag)];
                XmlElement connectionElement = newDoc.CreateElement ("connection");
                // Each field is written under its own name with Convert.ToString, which openFile
                // reverses with Convert.ChangeType to the field's type.
                foreach (FieldInfo field in connectionFields ()) {
                    connectionElement.SetAttribute (field.Name, Convert.ToString (field.GetValue (sc)));
                }
                foreach (TreeNode deviceNode in connectionNode.Nodes) {
                    Device tempDevice = (Device)deviceNode.Tag;
                    XmlElement deviceElement = newDoc.CreateElement ("device");
                    deviceElement.SetAttribute ("address", Convert.ToString (tempDevice.address));
                    deviceElement.SetAttribute ("name", tempDevice.name);
                    deviceElement.SetAttribute ("boardType", Convert.ToString (tempDevice.boardType));
                    deviceElement.SetAttribute ("activeAlarm", Convert.ToString (tempDevice.activeAlarm));
                    connectionElement.AppendChild (deviceElement);
                }
                newDoc.DocumentElement.AppendChild (connectionElement);
            }
            // The file name is kept and the changed flag is cleared only after Save returns, so a
            // failed write leaves both as they were.
            newDoc.Save (fileName);
            currentFileName = fileName;
            Module.fileChanged = false;
        }

        private void openFile (string fileName) {
            XmlDocument newDoc = new XmlDocument ();
            // The file is parsed before anything is cleared, so a file that fails to load leaves
            // the current connections in place.
            newDoc.Load (fileName);
            TreeNode connectionsNode = treeView1.Nodes[0];
            connectionsNode.Nodes.Clear ();
            treeView1.Focus ();
            tabControl1.TabPages.Clear ();
            globalConnections.Clear ();
            foreach (XmlNode connectionElement in newDoc.DocumentElement.ChildNodes) {
                SimplicityConnection sc = new SimplicityConnection ();
                foreach (FieldInfo field in connectionFields ()) {
                    // Each field from connectionFields is looked up by name among the connection
                    // element's attributes and converted to the field's type, so an attribute
                    // serialPort="3" becomes the int 3.
                    field.SetValue (sc, Convert.ChangeType (connectionElement.Attributes.GetNamedItem (field.Name).Value, field.FieldType));
                }
                globalConnections.Add (sc);
                TreeNode connectionNode = new TreeNode (sc.name);
                // The Tag is the index of the connection just added: after the third connection is
                // added Count is 3, so its Tag is "2".
                connectionNode.Tag = Convert.ToString (globalConnections.Count-1);
                foreach (XmlNode deviceElement in connectionElement.ChildNodes) {
                    Device tempDevice = new Device ();
                    tempDevice.address = Convert.ToInt32 (deviceElement.Attributes.GetNamedItem ("address").Value);
                    tempDevice.name = deviceElement.Attributes.GetNamedItem ("name").Value;
                    tempDevice.boardType = Convert.ToInt32 (deviceElement.Attributes.GetNamedItem ("boardType").Value);
                    tempDevice.activeAlarm = Convert.ToInt32 (deviceElement.Attributes.GetNamedItem ("activeAlarm").Value);
                    // Image index 3 is used when activeAlarm is 0 and 4 for any other value, so
                    // the tree marks devices that were saved with an alarm.
                    int image = (tempDevice.activeAlarm == 0) ? 3 : 4;
                    TreeNode deviceNode = new TreeNode (tempDevice.name, image, image);
                    deviceNode.Tag = tempDevice;
                    connectionNode.Nodes.Add (deviceNode);
                }
                connectionsNode.Nodes.Add (connectionNode);
            }
            treeView1.ExpandAll ();
            // Runs only after the whole tree is built, so every connection and device node exists
            // when it is called.
            this.updateTreeNodeStatus ();
            currentFileName = fileName;
            Module.fileChanged = false;
        }

        /// <summary>
        /// The connection fields a .smp file holds: all but the security level, which each login
        /// grants anew.
        /// </summary>
        private static FieldInfo[] connectionFields () {
            // GetFields returns the public fields; dropping securityLevel by name gives save and
            // openFile the same set, and attribute order does not matter on reading because each
            // attribute is found by name.
            return Array.FindAll (typeof (SimplicityConnection).GetFields (), field => field.Name != "securityLevel");
        }

        private void loadRegistry () {
            // CreateSubKey opens the key under HKEY_LOCAL_MACHINE, creating it when it is absent.
            Microsoft.Win32.RegistryKey settingsKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey ("Software\\Simplicity2");
            // Each value falls back to Module's current value when absent, so a first run keeps
            // the defaults; booleans are read back from the "True" or "False" strings that
            // saveRegistry writes.
            Module.programAutoStart = Convert.ToBoolean (settingsKey.GetValue ("AutoStart", Module.programAutoStart));
            Module.autoScanSerialAlarms = Convert.ToBoolean (settingsKey.GetValue ("AutoScanSerialAlarms", Module.autoScanSerialAlarms));
            Module.alarmAutoScanFrequency = Convert.ToInt32 (settingsKey.GetValue ("AlarmAutoScanFrequency", Module.alarmAutoScanFrequency));
            Module.refreshUnits = Convert.ToInt32 (settingsKey.GetValue ("RefreshUnits", Module.refreshUnits));
            Module.refreshValue = Convert.ToInt32 (settingsKey.GetValue ("RefreshValue", Module.refreshValue));
            Module.jabberUser = (string)settingsKey.GetValue ("JabberUser", Module.jabberUser);
            Module.jabberPassword = (string)settingsKey.GetValue ("JabberPassword", Module.jabberPassword);
            settingsKey.Close ();
        }

        private void saveRegistry () {
            Microsoft.Win32.RegistryKey settingsKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey ("Software\\Simplicity2");
            // Booleans are stored as strings and the numbers as int values, which
            // Convert.ToBoolean and Convert.ToInt32 in loadRegistry read back.
            settingsKey.SetValue ("AutoStart", Convert.ToString (Module.programAutoStart));
            settingsKey.SetValue ("AutoScanSerialAlarms", Convert.ToString (Module.autoScanSerialAlarms));
            settingsKey.SetValue ("AlarmAutoScanFrequency", Module.alarmAutoScanFrequency);
            settingsKey.SetValue ("RefreshUnits", Module.refreshUnits);
            settingsKey.SetValue ("RefreshValue", Module.refreshValue);
            settingsKey.SetValue ("JabberUser", Module.jabberUser);
            settingsKey.SetValue ("JabberPassword", Module.jabberPassword);
            settingsKey.Close ();
        }

        #region TreeView Tab Functions
        private void treeView1_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e) {
            // Mono's tree still takes the mouse while disableControls has locked it, and a transporter
            // request's wait lets it select again inside this view's build: that click is dropped.
            if (e.Action == TreeViewAction.ByMouse && !treeView1.Enabled) {
                return;
            }
            treeView1.Focus ();     // Mono's TabControl throws when Clear removes the page that holds the focus
            tabControl1.TabPages.Clear ();
            // The root node has no parent, so selecting it leaves the tab area empty.
            if (e.Node.Parent == null) {
                return;
            }
            if (e.Node.Parent.Parent == null) {     //connection node: its building information
                SimplicityConnection sc = (SimplicityConnection)globalConnections[Convert.ToInt32 (e.Node.Tag)];
                // Flat pairs of label and value, read two at a time below; the empty pairs give
                // blank rows that set the address apart from each contact.
                string[] rows = {
                    "Connection Name", sc.name, "SNID", sc.SNID,
                    "Connection Type", (sc.deviceType == Module.JABBERCONNECTION) ? "Internet" : "RS232",
                    "Serial Port", Convert.ToString (sc.serialPort), "Building Name", sc.buildingName,
                    "Address Line 1", sc.addressLine1, "Address Line 2", sc.addressLine2, "City", sc.city,
                    "State", sc.state, "Zip Code", sc.zipCode, "", "", "Contact 1", sc.contact1,
                    "Contact 1 Office", sc.contact1Office, "Contact 1 Mobile", sc.contact1Mobile,
                    "Contact 1 Fax", sc.contact1Fax, "", "", "Contact 2", sc.contact2,
                    "Contact 2 Office", sc.contact2Office, "Contact 2 Mobile", sc.contact2Mobile,
                    "Contact 2 Fax", sc.contact2Fax };
                tabControl1.TabPages.Add (new TabPage ("Building Information"));
                DataTable table = new DataTable ("Simplicity");
                table.Columns.Add ("Field");
                table.Columns.Add ("Value");
                // Step of 2: rows[0] "Connection Name" and rows[1] the name make the first row,
                // rows[2] and rows[3] the second, and so on.
                for (int i = 0; i < rows.Length; i += 2) {
                    table.Rows.Add (rows[i], rows[i+1]);
                }
                this.showGrid (table, 2);
                // The building panel goes on the same tab as the grid, after it.
                tabControl1.SelectedTab.Controls.Add (buildingInfoPanel);
                // Unlike device screens, which processTab makes read-only, this grid can be
                // edited.
                myGrid.ReadOnly = false;
            }
            else {      //device node: one tab per screen of its board type
                // A device node's Tag is its Device, and its board type decides which screens
                // buildTabs adds.
                buildTabs (((Device)e.Node.Tag).boardType);
            }
        }

        /// <summary>
        /// Fills the selected tab of a device node with the values read from the unit.
        /// </summary>
        private void processTab () {
            TreeNode deviceNode = treeView1.SelectedNode;
            // Only a device node, two levels below the root, with a tab selected has values to
            // read; anything else returns with the grid untouched.
            if (deviceNode == null || deviceNode.Parent == null || deviceNode.Parent.Parent == null || tabControl1.SelectedIndex < 0) {
                return;
            }
            SimplicityConnection sc = (SimplicityConnection)globalConnections[Convert.ToInt32 (deviceNode.Parent.Tag)];
            Device tempDevice = (Device)deviceNode.Tag;
            // The selected tab's index picks the screen among the children of device, so tab order
            // follows screen order.
            screen = device.ChildNodes[tabControl1.SelectedIndex];
            myGrid.ReadOnly = true;
            DataTable table = new DataTable ("Simplicity");
            table.Columns.Add ("Parameter");
            table.Columns.Add ("Value");
            table.Columns.Add ("Units");
            bool answered = true;
            for (int i = 0; i < screen.ChildNodes.Count; i++) {
                parameter = screen.ChildNodes[i];
                // Once a read returns null, no further registers are read for this screen and the
                // remaining parameters get empty values, so a silent unit costs one failed request
                // rather than one per row.
                int[] raw = answered ? readRegisters (sc, tempDevice.address, Convert.ToInt32 (attribute (parameter, "address", "0")), 1) : null;
                answered = raw != null;
                // Scaled as raw * multiplier + offset, with 1 and 0 when those attributes are
                // absent: a raw 250 with multiplier 0.1 and offset -40 gives 25.0 - 40 = -15.0.
                string value = answered ? Convert.ToString (raw[0] * Convert.ToDecimal (attribute (parameter, "multiplier", "1")) + Convert.ToDecimal (attribute (parameter, "offset", "0"))) : "";
                table.Rows.Add (attribute (parameter, "name", ""), value, attribute (parameter, "units", ""));
            }
            // The message stays whenever any read failed, because answered never turns true again;
            // a screen with no parameters counts as answered.
            statusBarPanel2.Text = answered ? "" : tempDevice.name + " did not answer.";
            this.showGrid (table, 3);
        }

        private static string attribute (XmlNode node, string name, string defaultValue) {
            XmlNode value = node.Attributes.GetNamedItem (name);
            // A missing attribute yields the given default rather than null.
            return (value == null) ? defaultValue : value.Value;
        }

        private void showGrid (DataTable table, int columns) {
            // dataTable1 must be set first because AddCustomDataTableStyle reads its name and
            // columns.
            dataTable1 = table;
            // The one shared grid is placed on whichever tab is selected, so only that tab shows
            // it.
            tabControl1.SelectedTab.Controls.Add (myGrid);
            myGrid.DataSource = dataTable1;
            AddCustomDataTableStyle (columns);
        }

        /// <summary>
        /// Shows the first n columns of the grid's table, sharing the grid's width.
        /// </summary>
        private void AddCustomDataTableStyle (int columns) {
            DataGridTableStyle tableStyle = new DataGridTableStyle ();
            // The style applies to the table whose name matches, here "Simplicity", as both
            // builders name it.
            tableStyle.MappingName = dataTable1.TableName;
            // The usable width is split evenly: a 600-pixel grid with a 35-pixel row header and 3
            // columns gives (600 - 35 - 20) / 3 = 181 pixels each.
            int width = (myGrid.ClientSize.Width - tableStyle.RowHeaderWidth - 20) / columns;
            for (int i = 0; i < columns && i < dataTable1.Columns.Count; i++) {
                DataGridTextBoxColumn column = new DataGridTextBoxColumn ();
                column.MappingName = dataTable1.Columns[i].ColumnName;
                column.HeaderText = column.MappingName;
                // Never narrower than 50 pixels, so on a small grid the columns may together be
                // wider than the grid.
                column.Width = Math.Max (width, 50);
                tableStyle.GridColumnStyles.Add (column);
            }
            // Old styles are removed so the new one is the only style the grid has.
            myGrid.TableStyles.Clear ();
            myGrid.TableStyles.Add (tableStyle);
        }
        #endregion
    }
}
