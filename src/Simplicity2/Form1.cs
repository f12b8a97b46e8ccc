/*
 * Runs the main window: a tree of connections (a root, one node per connection, one node per
 * device) next to a tabbed data grid, with toolbar and context-menu commands to add, rename,
 * delete, scan and refresh entries. A connection node finds its SimplicityConnection in the shared
 * globalConnections list through an index string in its Tag, while a device node carries a Device
 * object in its Tag. A Jabber client keeps two lists of lowercased contact names, all subscribed
 * contacts and those currently online, up to date from roster and presence events, and sends chat
 * messages framed as ':' plus hex text plus a two-digit check value. Alarms live in alarmList,
 * which is saved to and loaded from an XML file, flagged by a flashing tray icon and scanned on a
 * timer. disableControls pauses that timer and enableControls resumes it, so long operations call
 * them as a pair.
 */
namespace Simplicity2
{
    using System;
    using System.IO;
    using System.Xml;
    using System.Data;
    using System.Text;
    using System.Drawing;
    using System.Net.Sockets;
    using System.Windows.Forms;
    using System.ComponentModel;
    using System.Collections;
    using System.Threading;
    using System.Net;
    using jabber.client;
    using jabber;

    public partial class Form1 : System.Windows.Forms.Form {
        /// <summary>
        /// Thread-pool timer created by jabberDisconnect to retry the connection every 30 seconds.
        /// jabberAuthenticate disposes it, and jabberDisconnect disposes any old one before
        /// creating a new one, so at most one retry timer is live at a time.
        /// </summary>
        private System.Threading.Timer timeoutTimer;
        private System.Threading.Timer serverPingTimer;
        private string programDirectory;
        /// <summary>
        /// redIcon and blueIcon are swapped on each alarmNotifyTimer tick to make the tray icon
        /// flash, and showAlarmDialog leaves blueIcon showing.
        /// </summary>
        private System.Drawing.Icon redIcon;
        private System.Drawing.Icon blueIcon;
        private System.Windows.Forms.TextBox textBox1;
        /// <summary>
        /// Static, so every method reaches it as Form1.jabberClient1. Each outgoing stanza is
        /// created against its Document and then sent with Write.
        /// </summary>
        private static jabber.client.JabberClient jabberClient1;
        private System.Windows.Forms.MenuItem menuItem5;
        /// <summary>
        /// Tray icon that alarmNotifyTimer_Tick flashes; a double click opens the alarm dialog.
        /// </summary>
        private System.Windows.Forms.NotifyIcon notifyIcon1;
        /// <summary>
        /// Auto-refresh timer. autoRefresh sets its interval and starts or stops it, and each tick
        /// calls processTab.
        /// </summary>
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Timer tempTimer;
        private System.Windows.Forms.MenuItem exitMenuItem;
        private System.Windows.Forms.MenuItem optionsMenuItem;
        private System.Windows.Forms.MenuItem aboutMenuItem;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.MenuItem openMenuItem;
        private System.Windows.Forms.ContextMenu contextMenu2;
        private System.Windows.Forms.MenuItem menuItem4;
        private System.Windows.Forms.MenuItem menuItem6;
        private System.Windows.Forms.MenuItem menuItem7;
        private System.Windows.Forms.MenuItem menuItem8;
        private System.Windows.Forms.MenuItem menuItem9;
        private System.Windows.Forms.MenuItem menuItem10;
        private System.Windows.Forms.MenuItem menuItem11;
        private System.Windows.Forms.ImageList imageList2;
        private System.Windows.Forms.MenuItem saveAsMenuItem;
        private System.Windows.Forms.MenuItem saveMenuItem;
        private System.Windows.Forms.MenuItem closeMenuItem;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.MenuItem menuItem12;

        /// <summary>
        /// Lowercased nicknames of contacts currently reported available. The handlers here add a
        /// name only after IndexOf finds it absent, and jabberDisconnect clears the whole list.
        /// </summary>
        public static ArrayList onlineJabberRoster = new ArrayList();
        /// <summary>
        /// Lowercased nicknames of subscribed roster contacts, never including this client's own
        /// user. Entries are added by jabberRosterItem and removed when a contact's subscription
        /// becomes none or remove.
        /// </summary>
        public static ArrayList jabberRoster = new ArrayList();
        /// <summary>
        /// Alarm objects read from Simplicity2.alm by loadAlarms, handed to showAlarmsDlg by
        /// reference and written back by saveAlarms.
        /// </summary>
        public static ArrayList alarmList = new ArrayList();
        /// <summary>
        /// SimplicityConnection objects. Each connection tree node stores its index here as a
        /// string in its Tag. Deleting a connection replaces its slot with an empty object instead
        /// of removing it, so the indices held by the other nodes stay valid.
        /// </summary>
        public static ArrayList globalConnections = new ArrayList();
        private System.Drawing.Image myImage;
        private System.Drawing.Icon myIcon;
        private System.Data.DataTable dataTable1;
        private System.Windows.Forms.DataGrid myGrid;
        private System.Data.DataRow myRow;
        private System.Xml.XmlDocument xmlDoc;
        private System.Xml.XmlNode root;
        private System.Xml.XmlNode device;
        private System.Xml.XmlNode screen;
        private System.Xml.XmlNode messages;
        private System.Xml.XmlNode parameters;
        private System.Xml.XmlNode parameter;
        private System.Windows.Forms.TabPage myTabPage;
        private System.Windows.Forms.StatusBarPanel statusBarPanel1;
        private System.Windows.Forms.StatusBarPanel statusBarPanel2;
        private System.Windows.Forms.StatusBar statusBar1;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.StatusBarPanel statusBarPanel3;
        public System.Data.DataSet myDataSet;
        public System.Data.DataSet holidayDataSet;
        public System.Data.DataSet imgDataSet;
        private System.Windows.Forms.ContextMenu contextMenu1;
        private System.Windows.Forms.MenuItem contextMenuItem1;
        private System.Windows.Forms.MenuItem contextMenuItem2;
        private System.Windows.Forms.MenuItem contextMenuItem3;
        private System.Windows.Forms.MenuItem contextMenuItem4;
        private System.Windows.Forms.MenuItem contextMenuItem5;
        private System.Windows.Forms.MenuItem contextMenuItem6;
        private System.Windows.Forms.ToolBar toolBar1;
        private System.Windows.Forms.TreeView treeView1;
        private static System.Windows.Forms.ToolTip treeViewToolTip1;
        private static System.Windows.Forms.ScrollBar vScroll;
        private System.Windows.Forms.ToolBarButton toolBarButton1;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.ToolBarButton toolBarButton2;
        private System.Windows.Forms.Splitter splitter1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ToolBarButton toolBarButton3;
        private System.Windows.Forms.ToolBarButton toolBarButton4;
        private System.Windows.Forms.ToolBarButton toolBarButton5;
        private System.Windows.Forms.ToolBarButton toolBarButton6;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.ToolBarButton toolBarButton8;
        private System.Windows.Forms.ToolBarButton toolBarButton7;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.MenuItem menuItem2;
        private System.ComponentModel.IContainer components;
        private int firstTimeOnCalTab;
        private int firstTimeOnHolTab;
        private int firstTimeOnImgTab;
        private static int msgID;

        private static ArrayList calBoxes = new ArrayList();
        private static ArrayList calBindings = new ArrayList();
        private static ArrayList holBoxes = new ArrayList();
        /// <summary>
        /// Its tick handler, jabberTimerTimeout, switches it off and sets
        /// Module.messageTransferDone to 2, so each wait needs the timer enabled again.
        /// </summary>
        private System.Windows.Forms.Timer jabberTimer;
        private System.Windows.Forms.Timer alarmNotifyTimer;
        /// <summary>
        /// Interval in milliseconds, normally Module.alarmAutoScanFrequency minutes times 60000.
        /// stopAutoScanAlarmTimer may shorten it to the time still left.
        /// </summary>
        private System.Windows.Forms.Timer autoScanAlarmTimer;
        private static ArrayList holBindings = new ArrayList();
        private static ArrayList imgBoxes = new ArrayList();
        private static ArrayList imgBindings = new ArrayList();
        /// <summary>
        /// Each tick adds one to minutesElapsed. The auto-scan code reads that count as whole
        /// minutes already waited on autoScanAlarmTimer.
        /// </summary>
        private System.Windows.Forms.Timer minutesTimer;
        /// <summary>
        /// Static WinForms timer whose tick tries to connect. jabberAuthenticate disables it once
        /// the login succeeds.
        /// </summary>
        private static System.Windows.Forms.Timer jabberReconnectTimer;
        private static DataTable myDataTable = new DataTable("ParentTable");
        private static DataTable holidayDataTable = new DataTable("ParentTable");
        private static DataTable imgDataTable = new DataTable("ParentTable");
        /// <summary>
        /// Node the tooltip was last built for. MouseMove rebuilds the tooltip only when the node
        /// under the mouse differs from it.
        /// </summary>
        private TreeNode toolTipTempNode;
        private MenuItem menuItem3;
        private RosterManager rosterManager1;
        private PresenceManager presenceManager1;
        /// <summary>
        /// Reset to zero each time the auto-scan interval is restarted in full or paused by
        /// stopAutoScanAlarmTimer.
        /// </summary>
        private int minutesElapsed;
        /// <summary>
        /// Set to true by serverPingTimer_Elapsed.
        /// </summary>
        private bool serverPingTimeout;

        /// <summary>
        /// Builds the controls only. The static constructor has already created treeViewToolTip1
        /// before any instance constructor runs.
        /// </summary>
        public Form1() {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing ) {
            // Owned components are released only on an explicit Dispose and not from a finalizer;
            // base.Dispose runs in both cases.
            if( disposing ) {
                if (components != null) {
                    components.Dispose();
                }
            }

            base.Dispose( disposing );
        }

        #region Menu Controls
        #region Toolbar and ContextMenu Functions
        /// <summary>
        /// Dispatches on the clicked button's position in toolBar1.Buttons, so reordering the
        /// buttons changes which action runs. 0 adds a connection, 1 scans the selection, 2 scans
        /// every connection, 3 refreshes the selection, 4 shows alarms, 5 toggles auto refresh and
        /// 6 calls connectToInternet.
        /// </summary>
        private void toolBarButtonClicked(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e) {
            switch(toolBar1.Buttons.IndexOf(e.Button)) {
                case 0 :
                    connectionDlg connectionform = new connectionDlg(jabberRoster, onlineJabberRoster);
                    connectionform.ShowDialog();
                    // Nothing changes unless the dialog reports that a connection was added.
                    if(connectionform.connectionAdded == true) {
                        //add new connection to global connections
                        globalConnections.Add(connectionform.newSimplicityConnection);
                        // New connections always go under the connections root, so the root is
                        // selected first and the new node is added to the selection.
                        treeView1.SelectedNode = treeView1.Nodes[0];
                        //add new connection to tree
                        TreeNode newTreeNode = new TreeNode(connectionform.newSimplicityConnection.name);
                        // Tag holds the new entry's list index as a string. After the Add, Count-1
                        // is that entry, so the third connection ever added gets "2".
                        newTreeNode.Tag = Convert.ToString(globalConnections.Count-1);
                        // Image 5 marks a Jabber connection and image 6 any other.
                        // updateTreeNodeStatus may later switch a Jabber node to image 7 when its
                        // contact is offline.
                        if(connectionform.newSimplicityConnection.deviceType == Module.JABBERCONNECTION) {
                            newTreeNode.ImageIndex = 5;
                            newTreeNode.SelectedImageIndex = 5;
                        }
                        else {
                            newTreeNode.ImageIndex = 6;
                            newTreeNode.SelectedImageIndex = 6;
                        }
                        (treeView1.SelectedNode).Nodes.Add(newTreeNode);
                        this.treeView1.ExpandAll();
                        Module.fileChanged = true;
                        this.updateTreeNodeStatus();
                        //If new jabber connection is online, request security access and request bulk data
                        if (connectionform.newSimplicityConnection.deviceType == Module.JABBERCONNECTION && Form1.onlineJabberRoster.IndexOf (connectionform.newSimplicityConnection.SNID) != -1) {
                            // Runs only when the connection is Jabber and its SNID is already in
                            // the online list. Security access is requested before bulk data, the
                            // same order the roster and presence handlers use.
                            jabberRequestSecurityAccess (connectionform.newSimplicityConnection.SNID);
                            jabberBulkData (connectionform.newSimplicityConnection.SNID);
                        }
                    }
                    break;
                case 1 :
                    // disableControls stores the auto-scan time still left and enableControls
                    // resumes from it, so time spent scanning does not count toward the next alarm
                    // scan.
                    this.disableControls();
                    scanNodes(false);
                    this.enableControls();
                    break;
                case 2 :
                    // Selecting the root makes scanNodes walk every connection instead of only the
                    // current one.
                    treeView1.SelectedNode = treeView1.Nodes[0];
                    this.disableControls();
                    scanNodes(false);
                    this.enableControls();
                    break;
                case 3 :
                    this.disableControls();
                    // On a connection node the refresh re-selects the same node to force a fresh
                    // selection change. On a device node processTab rebuilds the current tab
                    // directly. With the root selected or nothing selected, nothing happens.
                    if(treeView1.SelectedNode != null && treeView1.SelectedNode.Parent != null) {
                        if(treeView1.SelectedNode.Parent.Parent == null) {
                            TreeNode tNode = treeView1.SelectedNode;
                            treeView1.SelectedNode = null;
                            treeView1.SelectedNode = tNode;
                        }
                        else if(treeView1.SelectedNode.Parent.Parent != null) {
                            processTab();
                        }
                    }
                    this.enableControls();
                    break;
                case 4 :
                    showAlarmDialog();
                    break;
                case 5 :
                    // Uses the saved unit and value from Module. A second click turns auto refresh
                    // off again, because autoRefresh toggles on the button caption.
                    autoRefresh(Module.refreshUnits,Module.refreshValue);
                    break;
                case 6 :
                    connectToInternet();
                    break;
            }
        }

        /// <summary>
        /// Chooses what to scan from the tree level of the selection. With the root selected, each
        /// connection is scanned in order. With a connection selected, only that connection is
        /// scanned and then re-selected to force a fresh selection change. A device selection scans
        /// nothing, and a null selection throws on SelectedNode.Parent. scanAllAddresses goes
        /// straight to scanConnection: false for ordinary scans, true for the find-lost-nodes
        /// command.
        /// </summary>
        private void scanNodes(bool scanAllAddresses) {
            TreeNode tNode = treeView1.SelectedNode;
            if(treeView1.SelectedNode.Parent == null) {
                for(int i=0; i<treeView1.Nodes[0].Nodes.Count; i++) {
                    tNode = treeView1.Nodes[0].Nodes[i];
                    this.scanConnection(tNode, scanAllAddresses);
                }
            }
            else if(treeView1.SelectedNode.Parent.Parent == null) {
                this.scanConnection(tNode, scanAllAddresses);
                // Clearing the selection and setting it back raises the selection change again
                // even though the node is the same.
                treeView1.SelectedNode = null;
                treeView1.SelectedNode = tNode;
            }
        }

        /// <summary>
        /// Same as toolbar button 1, wrapped in the disable/enable pair so the alarm timer is
        /// paused during the scan.
        /// </summary>
        private void contextMenuScanNodes(object sender, System.EventArgs e) {
            this.disableControls();
            this.scanNodes(false);
            this.enableControls();
        }

        /// <summary>
        /// Duplicates toolbar case 0, so a change to how connections are added must be made in both
        /// places.
        /// </summary>
        private void contextMenuAddNewNode(object sender, System.EventArgs e) {
            connectionDlg connectionform = new connectionDlg(jabberRoster, onlineJabberRoster);
            connectionform.ShowDialog();
            if(connectionform.connectionAdded == true) {
                //add new connection to global connections
                globalConnections.Add(connectionform.newSimplicityConnection);
                treeView1.SelectedNode = treeView1.Nodes[0];
                //add new connection to tree
                TreeNode newTreeNode = new TreeNode(connectionform.newSimplicityConnection.name);
                newTreeNode.Tag = Convert.ToString(globalConnections.Count-1);
                if (connectionform.newSimplicityConnection.deviceType == Module.JABBERCONNECTION) {
                    newTreeNode.ImageIndex = 5;
                    newTreeNode.SelectedImageIndex = 5;
                }
                else {
                    newTreeNode.ImageIndex = 6;
                    newTreeNode.SelectedImageIndex = 6;
                }
                (treeView1.SelectedNode).Nodes.Add(newTreeNode);
                this.treeView1.ExpandAll();
                this.updateTreeNodeStatus();
                Module.fileChanged = true;
                if (connectionform.newSimplicityConnection.deviceType == Module.JABBERCONNECTION && Form1.onlineJabberRoster.IndexOf (connectionform.newSimplicityConnection.SNID) != -1) {
                    jabberRequestSecurityAccess (connectionform.newSimplicityConnection.SNID);
                    jabberBulkData (connectionform.newSimplicityConnection.SNID);
                }
            }
        }

        /// <summary>
        /// Only non-root nodes are removed. For a connection node (one whose parent is the root),
        /// the list slot is overwritten with an empty SimplicityConnection instead of being
        /// removed, keeping the other Tag indices valid. A device node simply leaves the tree. The
        /// parent is selected before Remove, so the selection moves off the node being detached.
        /// fileChanged is set even when nothing was deleted.
        /// </summary>
        private void contextMenuDeleteNode(object sender, System.EventArgs e) {
            if (treeView1.SelectedNode != null && treeView1.SelectedNode != treeView1.Nodes[0]) {
                if (treeView1.SelectedNode.Parent.Parent == null) {     //if top level branch node (connection) then set the connection object in globalConnections to a new empty object
                    globalConnections[(Convert.ToInt32 (treeView1.SelectedNode.Tag))] = new SimplicityConnection ();
                }
                TreeNode selNode;
                TreeNode pNode;
                pNode = treeView1.SelectedNode.Parent;
                selNode = treeView1.SelectedNode;
                treeView1.SelectedNode = pNode;
                selNode.Remove ();
            }
            Module.fileChanged = true;
        }

        /// <summary>
        /// Same as a normal scan but passes true, so scanConnection is asked to check every
        /// address.
        /// </summary>
        private void contextMenuFindLostNodes(object sender, System.EventArgs e) {
            this.disableControls();
            this.scanNodes(true);
            this.enableControls();
        }

        /// <summary>
        /// Label editing is switched on for this one edit, and AfterLabelEdit switches it off
        /// again. The selection must be a connection node, because the finished label is written to
        /// the globalConnections entry that its Tag indexes.
        /// </summary>
        private void contextMenuRenameConnection(object sender, System.EventArgs e) {
            treeView1.LabelEdit = true;
            treeView1.SelectedNode.BeginEdit();
        }

        private void treeView1_AfterLabelEdit(object sender, System.Windows.Forms.NodeLabelEditEventArgs e) {
            treeView1.LabelEdit = false;
            // An edit that ends with Escape or no change has no label and keeps the name.
            if (e.Label != null) {
                ((SimplicityConnection)globalConnections[Convert.ToInt32 (treeView1.SelectedNode.Tag)]).name = e.Label;
                // Only a real new label marks the file as changed.
                Module.fileChanged = true;
            }
        }

        private void contextMenuScanAlarms(object sender, System.EventArgs e) {
            disableControls();
            scanAlarms();
            enableControls();
        }
        #endregion
        #region Remaining Event Functions
        /// <summary>
        /// Column definitions are cleared first, so processTab builds the table for the new tab
        /// from an empty column set.
        /// </summary>
        private void tabSelected(object sender, System.EventArgs e) {
            disableControls();
            dataTable1.Columns.Clear();
            processTab();
            enableControls();
        }

        /// <summary>
        /// Copies the grid's value column (column 1) back into the selected connection. Rows 4 to 9
        /// hold the building name and address, rows 11 to 14 the first contact and rows 16 to 19
        /// the second; rows 10 and 15 are skipped. Each copied cell must hold a string, because a
        /// DBNull would fail the cast. This runs only when a connection node is selected and the
        /// grid is editable.
        /// </summary>
        private void myGridCurCellChanged(object sender, System.EventArgs e) {
            //Updates data if dataGrid column cell is changed and a connection branch node is selected
            if (treeView1.SelectedNode.Parent != null && treeView1.SelectedNode.Parent.Parent == null && !myGrid.ReadOnly) {
                int globalConnectionsIndex = Convert.ToInt32 (treeView1.SelectedNode.Tag);
                SimplicityConnection tempConn = (SimplicityConnection)globalConnections[globalConnectionsIndex];
                tempConn.buildingName = (string)myGrid[4,1];
                tempConn.addressLine1 = (string)myGrid[5,1];
                tempConn.addressLine2 = (string)myGrid[6,1];
                tempConn.city = (string)myGrid[7,1];
                tempConn.state = (string)myGrid[8,1];
                tempConn.zipCode = (string)myGrid[9,1];
                tempConn.contact1 = (string)myGrid[11,1];
                tempConn.contact1Office = (string)myGrid[12,1];
                tempConn.contact1Mobile = (string)myGrid[13,1];
                tempConn.contact1Fax = (string)myGrid[14,1];
                tempConn.contact2 = (string)myGrid[16,1];
                tempConn.contact2Office = (string)myGrid[17,1];
                tempConn.contact2Mobile = (string)myGrid[18,1];
                tempConn.contact2Fax = (string)myGrid[19,1];
                Module.fileChanged = true;
            }
        }

        /// <summary>
        /// Reapplies the table style on every resize: style 2 for a connection view and style 3 for
        /// a device view. Nothing changes with the root selected.
        /// </summary>
        private void myGridResized(object sender, System.EventArgs e) {
            if (treeView1.SelectedNode != null && treeView1.SelectedNode.Parent != null) {
                if (treeView1.SelectedNode.Parent.Parent == null) {     //if connection branch node is selected
                    AddCustomDataTableStyle (2);
                }
                else if (treeView1.SelectedNode.Parent.Parent != null) {    //if device node selected
                    AddCustomDataTableStyle (3);
                }
            }
        }
        #endregion
        #endregion

        #region TreeView Tab Functions
        /// <summary>
        /// Looks at every child of root whose ID attribute equals deviceID and appends one
        /// auto-scrolling tab per child of that element, titled by its name attribute. For example,
        /// a matching element with three children adds three tabs after any existing ones. A
        /// missing ID or name attribute throws, a non-numeric ID throws FormatException, and an
        /// empty root adds nothing.
        /// </summary>
        private void buildTabs(int deviceID) {
            if (root.HasChildNodes == true) {
                for (int i=0; i<root.ChildNodes.Count; i++) {
                    if (Convert.ToInt32 ( root.ChildNodes[i].Attributes.GetNamedItem ("ID").Value ) == deviceID) {
                        device = root.ChildNodes[i];
                        for(int j=0; j<device.ChildNodes.Count; j++) {
                            TabPage newTabPage = new TabPage( device.ChildNodes[j].Attributes.GetNamedItem ("name").Value );
                            newTabPage.AutoScroll = true;
                            tabControl1.TabPages.Add (newTabPage);
                        }
                    }
                }
                if (tabControl1.SelectedIndex == 0) {       //will not trigger processTab event if on tab 0, so call it manually
                    tabControl1.Enabled = false;
                    processTab();
                    tabControl1.Enabled = true;
                }
            }
        }
        #endregion

        #region Jabber Functions
        #region No Ping Error Timer
        /// <summary>
        /// Matches the TimerCallback signature. It only raises serverPingTimeout and touches no
        /// controls.
        /// </summary>
        private void serverPingTimer_Elapsed(Object stateInfo) {
            serverPingTimeout = true;
        }
        #endregion
        #region Resolve Host
        /// <summary>
        /// Checks that the server name resolves before any connect attempt. Any exception is shown
        /// with its full text and turned into false.
        /// </summary>
        private bool resolveJabberServer () {
            try {
                Dns.Resolve (jabberClient1.Server);
            }
            catch (Exception ex) {
                MessageBox.Show (ex.ToString (), "Internet Connection Error 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }
        #endregion
        #region Check User and Snid Function
        /// <summary>
        /// Only an exactly empty User is rejected; any other text, including spaces, passes.
        /// </summary>
        private bool checkUserAndSnid () {
            if (jabberClient1.User.Equals ("")) {
                MessageBox.Show ("Please enter a valid SNID.", "Connection to internet error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }
        #endregion
        #region Calculate LRC Helper Function
        /// <summary>
        /// Sums usDataLen bytes starting at auchMsg and returns the two's complement of the sum's
        /// low byte, so the data plus the result totals zero modulo 256. For example, bytes 0x01,
        /// 0x02 and 0x03 sum to 6, and the result is 0xFA (6 + 0xFA = 0x100). A zero length returns
        /// 0. The caller must pass a pointer to at least usDataLen readable bytes.
        /// </summary>
        unsafe private byte calculate_LRC (sbyte* auchMsg, ushort usDataLen) {
            uint uIndex;
            uint uSum = 0;

            // A do-while body always runs once, so a zero length has to be excluded before the
            // loop.
            if (usDataLen != 0) {
                uIndex = usDataLen;
                do {
                    // Each signed byte is read as 0 to 255 before adding, so 0xFF counts as 255
                    // and not as -1.
                    uSum += (byte)*auchMsg;
                    auchMsg++;
                    uIndex--;
                } while (uIndex > 0);
            }
            // Negating the sum and keeping the low byte gives the value that brings the total to a
            // multiple of 256. A sum of 0x1F0 gives 0x10.
            return (byte)(-(int) uSum);
        }
        #endregion
        #region Jabber Event Functions
        /// <summary>
        /// Runs once the client has logged in. It stops both retry paths (the thread-pool timer and
        /// jabberReconnectTimer), clears the reconnecting flag so later errors are reported again,
        /// and turns the connect button into a disconnect button.
        /// </summary>
        private void jabberAuthenticate (object sender) {
            if (this.timeoutTimer != null) {
                this.timeoutTimer.Dispose ();
            }
            jabberReconnectTimer.Enabled = false;
            Module.jabberReconnecting = false;
            this.statusBarPanel1.Text = "Internet Connected";
            this.toolBarButton7.Text = "Disconnect";
            this.toolBarButton7.ToolTipText = "Disconnect Internet Connection";
            Module.connectedToInternet = true;
        }

        /// <summary>
        /// A stream that ends early closes the client quietly, and any failure while closing is
        /// swallowed. Any other error shows a message box unless a reconnect is in progress or the
        /// message mentions TreeView, so failures during background retries stay silent.
        /// </summary>
        private void jabberError(object sender, Exception ex) {
            if (ex.Message.IndexOf ("premature end of file") != -1) {
                try {
                    jabberClient1.Close();
                }
                catch (Exception ex2) {
                    ex2.ToString();
                }
                this.statusBarPanel1.Text = "Internet Disconnected";
            }
            else if (Module.jabberReconnecting == false && ex.Message.IndexOf ("TreeView") == -1) {
                this.statusBarPanel1.Text = "Internet Error";
                MessageBox.Show (ex.Message, "Internet Connection Error 2", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Resets everything that depends on the live connection: both name lists, the tree icons,
        /// the debug text box and every connection's security level. A retry loop starts only when
        /// AutoReconnect is positive and both user and password are non-empty. It fires first after
        /// 30 seconds and then every 30 seconds until jabberAuthenticate disposes it.
        /// </summary>
        private void jabberDisconnect(object sender) {
            this.statusBarPanel1.Text = "Internet Disconnected";
            this.toolBarButton7.Text = "Connect";
            this.toolBarButton7.ToolTipText = "Connect to Internet";
            Module.connectedToInternet = false;
            onlineJabberRoster.Clear();
            jabberRoster.Clear();
            this.updateTreeNodeStatus();
            textBox1.Clear ();
            // Security levels must be granted again after every new login, because each connection
            // drops back to SECURITYNONE here.
            for (int i=0; i<globalConnections.Count; i++) {     //reset security access to none for all connections
                ((SimplicityConnection)globalConnections[i]).securityLevel = Module.SECURITYNONE;
            }
            if (jabberClient1.AutoReconnect > 0 && !jabberClient1.User.Equals ("") && !jabberClient1.Password.Equals ("")) {
                Module.jabberReconnecting = true;
                TimerCallback timerDelegate = new TimerCallback(jabberReconnectTimer_Elapsed);
                AutoResetEvent autoEvent = new AutoResetEvent(false);
                if (this.timeoutTimer != null) {
                    this.timeoutTimer.Dispose ();
                }
                // The callback runs on a thread-pool thread and not on the UI thread.
                timeoutTimer = new System.Threading.Timer(timerDelegate, autoEvent, 30000, 30000);
            }
        }

        /// <summary>
        /// Skips the attempt while the status text shows a connection already under way, and
        /// connects only when the server name resolves. Connect failures are swallowed, so the next
        /// 30-second tick simply tries again.
        /// </summary>
        private void jabberReconnectTimer_Elapsed(Object stateInfo) {
            if (!statusBarPanel1.Text.Equals ("Connecting...")) {
                try {
                    if (resolveJabberServer () == true) {
                        jabberClient1.Connect ();
                    }
                }
                catch (Exception ex) {
                    ex.ToString ();
                }
            }
        }

        /// <summary>
        /// Keeps jabberRoster in step with roster items. A new contact that is not this user and
        /// whose subscription is neither none nor remove is added. If it is also available and not
        /// yet online, security access is requested, the contact is marked online and bulk data is
        /// requested, in that order. A known contact whose subscription becomes none or remove is
        /// dropped from both lists. Items with an empty nickname are ignored.
        /// </summary>
        private void jabberRosterItem(object sender, jabber.protocol.iq.Item ri) {
            if (!ri.Nickname.Equals ("")) {
                string nickname = ri.Nickname.ToLower ();
                if (jabberRoster.IndexOf (nickname) == -1 && !jabberClient1.User.ToLower ().Equals (nickname) && ri.Subscription != jabber.protocol.iq.Subscription.none && ri.Subscription != jabber.protocol.iq.Subscription.remove) {
                    jabberRoster.Add (nickname);
                    // The availability check needs a full JID, so one is built from the nickname
                    // and the fixed chat domain.
                    jabber.JID jid = new jabber.JID (nickname+"@chat.example");
                    if (presenceManager1.IsAvailable (jid) && Form1.onlineJabberRoster.IndexOf (nickname) == -1) {
                        this.jabberRequestSecurityAccess (nickname);
                        Form1.onlineJabberRoster.Add (nickname);
                        this.jabberBulkData(nickname);
                    }
                }
                else if (jabberRoster.IndexOf (nickname) != -1) {        //if contained in roster already, check if unsubscribed message receieved (unfriended a transporter so that we're not subscribed anymore)
                    if (ri.Subscription == jabber.protocol.iq.Subscription.remove || ri.Subscription == jabber.protocol.iq.Subscription.none) {
                        jabberRoster.Remove (nickname);
                        if (onlineJabberRoster.IndexOf (nickname) != -1) {
                            onlineJabberRoster.Remove (nickname);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles presence by type and then redraws the online list and the tree icons. A
        /// subscribe is accepted and, unless it came from this user, answered with a subscribe of
        /// our own. A subscribed adds the sender to the server roster and probes its presence. An
        /// unsubscribe is acknowledged and followed by a subscribe request. An unsubscribed removes
        /// the sender from the server roster and the online list. A stanza whose sender has an
        /// empty user part is ignored entirely.
        /// </summary>
        private void jabberPresence(object sender, jabber.protocol.client.Presence pres) {
            if (!pres.From.User.Equals ("")) {
                string nickname = pres.From.User.ToLower ();
                if (pres.Type == jabber.protocol.client.PresenceType.subscribe) {
                    //respond with subscribed
                    jabber.JID jid = new jabber.JID (pres.From.ToString());
                    // The subscribed reply goes out even to this user's own address; only the
                    // follow-up subscribe request is skipped for self.
                    jabber.protocol.client.Presence presence2 = new jabber.protocol.client.Presence (Form1.jabberClient1.Document);
                    presence2.To = jid;
                    presence2.Type = jabber.protocol.client.PresenceType.subscribed;
                    Form1.jabberClient1.Write (presence2);
                    if (!jabberClient1.User.ToLower ().Equals (nickname)) {     //do not subscribe to self
                        //request that the transporter subscribe to you
                        jabber.protocol.client.Presence presence = new jabber.protocol.client.Presence (Form1.jabberClient1.Document);
                        presence.To = jid;
                        presence.Type = jabber.protocol.client.PresenceType.subscribe;
                        presence.Status = "Please let me see you.";
                        Form1.jabberClient1.Write (presence);
                    }
                }
                else if (pres.Type == jabber.protocol.client.PresenceType.subscribed) {
                    jabber.JID jid = new jabber.JID (pres.From.ToString());
                    if (!jabberClient1.User.ToLower ().Equals (nickname)) {     //do not subscribe to self
                        // A roster set with one item adds the sender under its user name as
                        // nickname. The probe that follows asks for its current presence, so an
                        // available reply can mark it online.
                        jabber.protocol.iq.RosterIQ iqNode = new jabber.protocol.iq.RosterIQ(Form1.jabberClient1.Document);
                        iqNode.Type = jabber.protocol.client.IQType.set;
                        jabber.protocol.iq.Item itemNode = (iqNode.Query as jabber.protocol.iq.Roster).AddItem ();
                        itemNode.JID = jid;
                        itemNode.Nickname = pres.From.User;
                        Form1.jabberClient1.Write (iqNode);
                        jabber.protocol.client.Presence presence = new jabber.protocol.client.Presence (Form1.jabberClient1.Document);
                        presence.To = jid;
                        presence.Type = jabber.protocol.client.PresenceType.probe;
                        Form1.jabberClient1.Write (presence);
                    }
                }
                else if (pres.Type == jabber.protocol.client.PresenceType.unsubscribe) {
                    //respond with unsubscribed
                    //request that the transporter subscribe to you (indirect way of saying you want to unsubscribe)
                    //only then can you remove their node from your roster
                    jabber.JID jid = new jabber.JID (pres.From.ToString());
                    // The unsubscribed reply is always sent. The extra subscribe request that
                    // follows goes only to other users.
                    jabber.protocol.client.Presence presence = new jabber.protocol.client.Presence (Form1.jabberClient1.Document);
                    presence.To = jid;
                    presence.Type = jabber.protocol.client.PresenceType.unsubscribed;
                    presence.Status = "Unsubscribed.";
                    Form1.jabberClient1.Write (presence);
                    if (!jabberClient1.User.ToLower ().Equals (nickname)) {     //do not subscribe to self
                        jabber.protocol.client.Presence presence2 = new jabber.protocol.client.Presence (Form1.jabberClient1.Document);
                        presence2.To = jid;
                        presence2.Type = jabber.protocol.client.PresenceType.subscribe;
                        presence2.Status = "Unsubscribe me.";
                        Form1.jabberClient1.Write (presence2);
                    }
                }
                else if (pres.Type == jabber.protocol.client.PresenceType.unsubscribed) {
                    if (!jabberClient1.User.ToLower ().Equals (nickname)) {     //do not unsubscribe from self
                        //remove transporter from roster
                        jabber.JID jid = new jabber.JID (pres.From.ToString());
                        // Setting the item's subscription to remove in a roster set deletes the
                        // contact from the server roster, which later arrives back as a remove
                        // roster item.
                        jabber.protocol.iq.RosterIQ iqNode = new jabber.protocol.iq.RosterIQ(Form1.jabberClient1.Document);
                        iqNode.Type = jabber.protocol.client.IQType.set;
                        jabber.protocol.iq.Item itemNode = (iqNode.Query as jabber.protocol.iq.Roster).AddItem ();
                        itemNode.JID = jid;
                        itemNode.Subscription = jabber.protocol.iq.Subscription.remove;
                        Form1.jabberClient1.Write (iqNode);
                    }
                    if (onlineJabberRoster.IndexOf (nickname) >= 0) {
                        onlineJabberRoster.Remove (nickname);
                    }
                }
                else if (pres.Type == jabber.protocol.client.PresenceType.available) {
                    // A contact is marked online only if it is already in jabberRoster, not yet
                    // online and not this user. As in jabberRosterItem, security access is
                    // requested before the name is added and bulk data is requested after.
                    if (onlineJabberRoster.IndexOf (nickname) == -1 && !jabberClient1.User.ToLower ().Equals (nickname) && jabberRoster.IndexOf (nickname) != -1) {
                        this.jabberRequestSecurityAccess (nickname);
                        Form1.onlineJabberRoster.Add (nickname);
                        this.jabberBulkData(nickname);
                    }
                }
                else if (pres.Type == jabber.protocol.client.PresenceType.unavailable) {
                    if (onlineJabberRoster.IndexOf (nickname) >= 0) {       //if transporter is online, set offline (off site)
                        onlineJabberRoster.Remove (nickname);
                    }
                }
                //display online transporters for debugging purposes
                textBox1.Clear ();
                // Rebuilt from scratch after every presence stanza, one nickname per line.
                for (int i=0; i<onlineJabberRoster.Count; i++) {
                    textBox1.Text += (string)onlineJabberRoster[i] + "\r\n";
                }
                textBox1.Refresh ();
                // Recolors connection nodes, so a Jabber connection whose contact just went
                // offline turns red with image 7.
                this.updateTreeNodeStatus ();
            }
        }

        private void jabberRequestSecurityAccess(string transporterSnid) {
            //send the server your SNID
            jabber.protocol.client.Message msgNode = new jabber.protocol.client.Message (Form1.jabberClient1.Document);
            // The body is ':' followed by the fixed prefix FF2B83, this user's lowercased name as
            // hex, "00", and a two-digit hex check value from calculate_LRC2. For a user "ab",
            // bytes 0x61 and 0x62 give "6162", so the text checked is "FF2B83616200".
            msgNode.Type = jabber.protocol.client.MessageType.chat;
            jabber.JID jidto = new jabber.JID (transporterSnid+"@chat.example");
            msgNode.To = jidto;
            //message to send to headend before security hand shake
            byte[] temp;
            string snidt="";
            temp = (new System.Text.ASCIIEncoding()).GetBytes(Form1.jabberClient1.User.ToLower ());
            for (int i=0; i<temp.Length; i++) {
                snidt=snidt+System.Convert.ToString(temp[i], 16);
            }
            string txt = "FF2B83"+snidt+"00";
			// The check value is written in lowercase hex and padded to two digits, so a value of
			// 10 becomes "0a".
			string lrc = System.Convert.ToString(calculate_LRC2(txt), 16).PadLeft(2, '0');
			txt = ":" + txt + lrc;
            msgNode.Body = txt;
            Form1.jabberClient1.Write (msgNode);
        }
        #endregion
        #endregion

        /// <summary>
        /// Shown without a modal loop, so the main window stays usable while the log is open.
        /// </summary>
        private void menuItem3_Click(object sender, System.EventArgs e) {
            Form eventLogDialog = new eventLogDlg();
            eventLogDialog.Show ();
        }

        /// <summary>
        /// Opens the Run key under HKEY_LOCAL_MACHINE for writing and notes whether a Simplicity2
        /// value exists before the dialog opens. After changes are applied, it adds or deletes that
        /// value to match Module.programAutoStart, which needs write access to that part of the
        /// registry. The alarm auto-scan timers are then started, stopped or re-timed, depending on
        /// which settings changed.
        /// </summary>
        private void optionsMenuItem_Click(object sender, System.EventArgs e) {
            int oldFrequency = Module.alarmAutoScanFrequency;
            bool oldAutoScan = Module.autoScanSerialAlarms;
            Microsoft.Win32.RegistryKey softwareKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software",true);
            Microsoft.Win32.RegistryKey microsoftKey = softwareKey.OpenSubKey("Microsoft",true);
            Microsoft.Win32.RegistryKey windowsKey = microsoftKey.OpenSubKey("Windows",true);
            Microsoft.Win32.RegistryKey currentVersionKey = windowsKey.OpenSubKey("CurrentVersion",true);
            Microsoft.Win32.RegistryKey runKey = currentVersionKey.OpenSubKey("Run",true);
            string[] valueNames = runKey.GetValueNames ();
            bool startValueExists = ((IList)valueNames).Contains("Simplicity2");
            optionsDlg optionsDialog = new optionsDlg();
            optionsDialog.ShowDialog();
            if(optionsDialog.changesApplied) {
                this.saveRegistry();
                // The Run value is touched only when the saved setting differs from what is in the
                // key, so DeleteValue is reached only when the value exists.
                if (startValueExists != Module.programAutoStart) {
                    if (Module.programAutoStart == true) {
                        runKey.SetValue ("Simplicity2", this.programDirectory+"Simplicity2.exe");
                    }
                    else {
                        runKey.DeleteValue ("Simplicity2");
                    }
                }
            }
            // The keys are closed innermost first, whether or not any changes were applied.
            runKey.Close ();
            currentVersionKey.Close ();
            windowsKey.Close ();
            microsoftKey.Close ();
            softwareKey.Close ();
            // Turning auto scan on starts from a full interval. Turning it off also clears
            // minutesElapsed.
            if (oldAutoScan != Module.autoScanSerialAlarms) {
                if (Module.autoScanSerialAlarms == true) {
                    autoScanAlarmTimer.Interval = Module.alarmAutoScanFrequency * 60000;
                    autoScanAlarmTimer.Start ();
                    minutesTimer.Start ();
                }
                else {
                    autoScanAlarmTimer.Stop ();
                    minutesTimer.Stop ();
                    minutesElapsed = 0;
                }
            }
            // A changed frequency keeps the time already waited: an interval of 15 minutes with 4
            // minutes elapsed restarts at 11 minutes. The remainder comes from the current
            // interval, and the new frequency applies from the next autoScanAlarmTimer_Tick, which
            // resets the interval in full. If nothing remains, the interval is left as it was.
            if (Module.alarmAutoScanFrequency != oldFrequency) {
                autoScanAlarmTimer.Stop ();
                if (((autoScanAlarmTimer.Interval/60000) - minutesElapsed) > 0) {
                    autoScanAlarmTimer.Interval = ((autoScanAlarmTimer.Interval/60000)-minutesElapsed)*60000;
                }
                autoScanAlarmTimer.Start ();
                minutesTimer.Stop ();
                minutesTimer.Start ();
                minutesElapsed = 0;
            }
        }

        /// <summary>
        /// Fires at the period chosen in autoRefresh and rebuilds the current tab each time.
        /// </summary>
        private void timer1_Tick(object sender, System.EventArgs e) {
            this.processTab();
        }

        private void exitMenuItem_Click(object sender, System.EventArgs e) {
            this.Close ();
        }

        private void saveAsMenuItem_Click(object sender, System.EventArgs e) {
            // Only shows the dialog. The file is written by the FileOk handler, which runs only
            // when the user confirms a name.
            this.saveFileDialog1.InitialDirectory = Environment.GetFolderPath (Environment.SpecialFolder.MyDocuments)+"\\My Simplicity Data";
            this.saveFileDialog1.Filter = "Simplicity files (*.smp)|*.smp|All files (*.*)|*.*";
            this.saveFileDialog1.ShowDialog ();
        }

        /// <summary>
        /// FileOk is raised only for a confirmed name, so a cancelled dialog never saves.
        /// </summary>
        private void saveAsFileDialog1_FileOk(object sender, System.ComponentModel.CancelEventArgs e) {
            this.save (saveFileDialog1.FileName);
        }

        private void openMenuItem_Click(object sender, System.EventArgs e) {
            // Only shows the dialog. The file is read by the FileOk handler.
            this.openFileDialog1.InitialDirectory = Environment.GetFolderPath (Environment.SpecialFolder.MyDocuments)+"\\My Simplicity Data";
            this.openFileDialog1.Filter = "Simplicity files (*.smp)|*.smp|All files (*.*)|*.*";
            this.openFileDialog1.ShowDialog ();
        }

        private void openFileDialog1_FileOk(object sender, System.ComponentModel.CancelEventArgs e) {
            this.openFile (this.openFileDialog1.FileName);
        }

        /// <summary>
        /// Preset menu items pass (unit, value) to autoRefresh: 5, 10 and 30 seconds here and in
        /// the next two handlers, then 1 minute. menuItem9 uses the saved Module values.
        /// </summary>
        private void menuItem4_Click(object sender, System.EventArgs e) {
            this.autoRefresh(0,5);
        }

        private void menuItem6_Click(object sender, System.EventArgs e) {
            this.autoRefresh(0,10);
        }

        private void menuItem7_Click(object sender, System.EventArgs e) {
            this.autoRefresh(0,30);
        }

        private void menuItem8_Click(object sender, System.EventArgs e) {
            this.autoRefresh(1,1);
        }

        private void menuItem9_Click(object sender, System.EventArgs e) {
            this.autoRefresh(Module.refreshUnits,Module.refreshValue);
        }

        /// <summary>
        /// Toggles auto refresh, using the button caption as its state: "Auto Refresh" means off.
        /// Turning it on disables every control except toolBar1 and button 6, sets timer1 and
        /// starts it. Turning it off restores the controls and stops the timer. Unit 0 to 3 means
        /// seconds, minutes, hours or days, so (1, 1) gives 60000 ms and the caption "1 min(s)".
        /// Any other unit leaves both the interval and the caption unchanged. Because
        /// disableControls runs, the alarm auto-scan stays paused for as long as auto refresh is
        /// on.
        /// </summary>
        private void autoRefresh(int unit, int value) {
            if (toolBarButton6.Text == "Auto Refresh") {
                this.disableControls();
                // disableControls switched the whole toolbar off, so it is switched back on here
                // and every button except the auto-refresh one is disabled one by one.
                toolBar1.Enabled = true;
                toolBarButton1.Enabled = false;
                toolBarButton2.Enabled = false;
                toolBarButton3.Enabled = false;
                toolBarButton4.Enabled = false;
                toolBarButton5.Enabled = false;
                toolBarButton7.Enabled = false;
                toolBarButton8.Enabled = false;
                if (unit == 0) {
                    timer1.Interval = value*1000;
                    toolBarButton6.Text = Convert.ToString(value)+" sec(s)";
                }
                else if (unit == 1) {
                    timer1.Interval = value*60000;
                    toolBarButton6.Text = Convert.ToString(value)+" min(s)";
                }
                else if (unit == 2) {
                    timer1.Interval = value*3600000;
                    toolBarButton6.Text = Convert.ToString(value)+" hr(s)";
                }
                else if (unit == 3) {
                    // 86400000 ms per day, so the int product stays in range only up to 24 days.
                    timer1.Interval = value*86400000;
                    toolBarButton6.Text = Convert.ToString(value)+" day(s)";
                }
                timer1.Start();
                toolBarButton6.ImageIndex = 5;
                // As a pushed toggle, the button shows that auto refresh is running until the next
                // click restores the drop-down style.
                toolBarButton6.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
                toolBarButton6.Pushed = true;
            }
            else {
                this.enableControls();
                toolBarButton1.Enabled = true;
                toolBarButton2.Enabled = true;
                toolBarButton3.Enabled = true;
                toolBarButton4.Enabled = true;
                toolBarButton5.Enabled = true;
                toolBarButton7.Enabled = true;
                toolBarButton8.Enabled = true;
                timer1.Stop();
                toolBarButton6.Text = "Auto Refresh";
                toolBarButton6.ImageIndex = 4;
                toolBarButton6.Style = System.Windows.Forms.ToolBarButtonStyle.DropDownButton;
            }
        }

        private void aboutMenuItem_Click(object sender, System.EventArgs e) {
            Form aboutBox = new aboutDlg();
            aboutBox.ShowDialog();
        }

        private void menuItem12_Click(object sender, System.EventArgs e) {
            Form transporterLocator = new transporterLocatorDlg ();
            transporterLocator.ShowDialog ();
        }

        /// <summary>
        /// Recolors every connection node from its globalConnections entry. A Jabber connection
        /// whose SNID is not in the online list gets image 7 and red text, an online Jabber
        /// connection gets image 5 and black text, and an RS232 connection gets image 6 and black
        /// text. A node of any other type keeps its current look.
        /// </summary>
        private void updateTreeNodeStatus () {
            TreeNode node = treeView1.Nodes [0];
            for (int i=0; i<node.Nodes.Count; i++) {
                int tempGlobalConnectionsIndex = Convert.ToInt32 (node.Nodes[i].Tag);
                if (((SimplicityConnection)globalConnections[tempGlobalConnectionsIndex]).deviceType == Module.JABBERCONNECTION && onlineJabberRoster.IndexOf (((SimplicityConnection)globalConnections[tempGlobalConnectionsIndex]).SNID) == -1) {
                    node.Nodes[i].ImageIndex = 7;
                    node.Nodes[i].SelectedImageIndex = 7;
                    node.Nodes[i].ForeColor = Color.Red;
                }
                else if (((SimplicityConnection)globalConnections[tempGlobalConnectionsIndex]).deviceType == Module.JABBERCONNECTION) {
                    node.Nodes[i].ImageIndex = 5;
                    node.Nodes[i].SelectedImageIndex = 5;
                    node.Nodes[i].ForeColor = Color.Black;
                }
                else if (((SimplicityConnection)globalConnections[tempGlobalConnectionsIndex]).deviceType == Module.RS232CONNECTION) {
                    node.Nodes[i].ImageIndex = 6;
                    node.Nodes[i].SelectedImageIndex = 6;
                    node.Nodes[i].ForeColor = Color.Black;
                }
            }
        }

        /// <summary>
        /// Rewrites Simplicity2.alm in the program directory from alarmList, one Alarm element with
        /// six attributes per alarm; an empty list still writes the empty root element. The time is
        /// written with Convert.ToString in the current culture, and loadAlarms reads it back with
        /// Convert.ToDateTime in the same culture.
        /// </summary>
        private void saveAlarms() {
            XmlDocument newDoc = new XmlDocument();
            newDoc.LoadXml("<SimplicityAlarmData></SimplicityAlarmData>");
            for (int i=0; i<alarmList.Count; i++) {    
                XmlElement alarmElement = newDoc.CreateElement ("Alarm");

                Alarm tempAlarm = (Alarm)alarmList[i];
                alarmElement.SetAttribute ("connectionName", tempAlarm.connectionName);
                alarmElement.SetAttribute ("deviceName", tempAlarm.deviceName);
                alarmElement.SetAttribute ("alarmType", Convert.ToString (tempAlarm.alarmType));
                alarmElement.SetAttribute ("when", Convert.ToString (tempAlarm.when));
                alarmElement.SetAttribute ("deviceType", Convert.ToString (tempAlarm.deviceType));
                alarmElement.SetAttribute ("deviceAddress", Convert.ToString (tempAlarm.deviceAddress));

                newDoc.DocumentElement.AppendChild (alarmElement);
            }
            newDoc.Save (this.programDirectory+"Simplicity2.alm");
        }

        /// <summary>
        /// Appends every child of the root element to alarmList without clearing the list first, so
        /// loading twice gives duplicates. Each child needs all six attributes, with numeric
        /// alarmType, deviceAddress and deviceType and a parseable when. Otherwise the load throws
        /// partway, and the alarms already added stay in the list. A missing file leaves the list
        /// unchanged.
        /// </summary>
        private void loadAlarms() {
            if (File.Exists(this.programDirectory + "Simplicity2.alm")) {
                XmlDocument newDoc = new XmlDocument();
                newDoc.Load (this.programDirectory + "Simplicity2.alm");
                // The document element is taken as the alarm root element.
                XmlNode rootNode = newDoc.DocumentElement;
                if (rootNode.HasChildNodes == true) {
                    for (int i=0; i<rootNode.ChildNodes.Count; i++) {
                        Alarm tempAlarm = new Alarm();

                        XmlNode alarmNode = rootNode.ChildNodes[i];
                        tempAlarm.connectionName = alarmNode.Attributes.GetNamedItem ("connectionName").Value;
                        tempAlarm.deviceName = alarmNode.Attributes.GetNamedItem ("deviceName").Value;
                        tempAlarm.alarmType = Convert.ToInt32 (alarmNode.Attributes.GetNamedItem ("alarmType").Value);
                        tempAlarm.when = Convert.ToDateTime (alarmNode.Attributes.GetNamedItem ("when").Value);
                        tempAlarm.deviceAddress = Convert.ToInt32 (alarmNode.Attributes.GetNamedItem ("deviceAddress").Value);
                        tempAlarm.deviceType = Convert.ToInt32 (alarmNode.Attributes.GetNamedItem ("deviceType").Value);
                        alarmList.Add (tempAlarm);
                    }
                }
            }
        }
        #region Jabber Functions
        /// <summary>
        /// One-shot timeout: the timer switches itself off and sets Module.messageTransferDone to
        /// 2.
        /// </summary>
        private void jabberTimerTimeout(object sender, System.EventArgs e) {
            this.jabberTimer.Enabled = false;
            Module.messageTransferDone = 2;
        }
        #endregion

        /// <summary>
        /// Stops the tray flashing and leaves the blue icon showing, runs the alarm dialog over the
        /// shared alarmList, then saves the list whatever the dialog did. If the dialog returns a
        /// connection name, the connection node is found by its text and, inside it, the device
        /// node with the returned device name. The device is selected if found, otherwise the
        /// connection. With duplicate names the last match wins.
        /// </summary>
        private void showAlarmDialog () {
            alarmNotifyTimer.Stop();
            notifyIcon1.Icon = blueIcon;
            showAlarmsDlg alarmDialog = new showAlarmsDlg (alarmList, this.programDirectory, globalConnections, treeView1.Nodes[0]);
            alarmDialog.ShowDialog();
            this.saveAlarms();
            if (alarmDialog.connectionName.Equals ("") == false) {
                TreeNode connectionsNode = treeView1.Nodes[0];
                TreeNode tempNode = null;
                TreeNode deviceTreeNode = null;
                for (int i=0; i<connectionsNode.Nodes.Count; i++) {     //find connection node
                    if (connectionsNode.Nodes[i].Text.Equals (alarmDialog.connectionName)) {     //if connection node matches the alarmList connection name
                        tempNode = connectionsNode.Nodes[i];
                        for (int j=0; j<tempNode.Nodes.Count; j++) {        //find the device node
                            if (tempNode.Nodes[j].Text.Equals (alarmDialog.deviceName)) {
                                deviceTreeNode = tempNode.Nodes[j];
                            }
                        }
                    }
                }
                if (deviceTreeNode != null) {
                    treeView1.SelectedNode = deviceTreeNode;
                }
                else if (tempNode != null) {
                    treeView1.SelectedNode = tempNode;
                }
            }
        }

        /// <summary>
        /// Swaps the two icons on each tick, which makes the tray icon flash until showAlarmDialog
        /// stops the timer.
        /// </summary>
        private void alarmNotifyTimer_Tick(object sender, System.EventArgs e) {
            if (notifyIcon1.Icon == blueIcon) {
                notifyIcon1.Icon = redIcon;
            }
            else {
                notifyIcon1.Icon = blueIcon;
            }
        }

        private void notifyIcon1_DoubleClick(object sender, System.EventArgs e) {
            showAlarmDialog();
        }

        /// <summary>
        /// Runs the alarm scan and then restarts with a full interval. The order matters:
        /// enableControls restarts the timer with the remainder that disableControls stored, so the
        /// Stop, interval reset and Start after it override that remainder, and the minute count
        /// starts again from zero.
        /// </summary>
        private void autoScanAlarmTimer_Tick(object sender, System.EventArgs e) {
            disableControls();
            autoScanAlarms();
            enableControls();
            autoScanAlarmTimer.Stop();
            autoScanAlarmTimer.Interval = Module.alarmAutoScanFrequency * 60000;
            autoScanAlarmTimer.Start();
            minutesTimer.Stop();
            minutesTimer.Start();
            minutesElapsed = 0;
        }

        /// <summary>
        /// Pauses auto scan and shrinks the interval to the minutes still to wait, so
        /// startAutoScanAlarmTimer resumes instead of starting over; 15 minutes with 6 elapsed
        /// becomes 9 minutes. When nothing is left, the full frequency is used. Integer division
        /// drops partial minutes, so an interval of 90000 ms counts as 1 minute.
        /// </summary>
        private void stopAutoScanAlarmTimer () {
            autoScanAlarmTimer.Stop ();
            if (((autoScanAlarmTimer.Interval/60000) - minutesElapsed) > 0) {
                autoScanAlarmTimer.Interval = ((autoScanAlarmTimer.Interval/60000)-minutesElapsed)*60000;
            }
            else {
                autoScanAlarmTimer.Interval = Module.alarmAutoScanFrequency*60000;
            }
            minutesElapsed = 0;
            minutesTimer.Stop ();
        }

        /// <summary>
        /// Starts both timers with whatever interval stopAutoScanAlarmTimer left.
        /// </summary>
        private void startAutoScanAlarmTimer () {
            autoScanAlarmTimer.Start ();
            minutesTimer.Start ();
        }

        private void minutesTimer_Tick(object sender, System.EventArgs e) {
            minutesElapsed ++;
        }

        /// <summary>
        /// Locks the tree, toolbar, tab control and grid navigation during long operations and
        /// pauses the alarm auto-scan. Each call is paired with enableControls, which undoes all of
        /// it.
        /// </summary>
        private void disableControls () {
            myGrid.AllowNavigation = false;
            treeView1.Enabled = false;
            toolBar1.Enabled = false;
            tabControl1.Enabled = false;
            this.stopAutoScanAlarmTimer ();
        }

        /// <summary>
        /// Undoes disableControls, also re-enables the form itself, shows the grid and repaints the
        /// window.
        /// </summary>
        private void enableControls () {
            myGrid.AllowNavigation = true;
            treeView1.Enabled = true;
            toolBar1.Enabled = true;
            tabControl1.Enabled = true;
            this.startAutoScanAlarmTimer ();
            this.Enabled = true;
            // Growing the tab control by one pixel and shrinking it back makes it lay out its
            // pages again, and it ends at its original size.
            Size myTempSize = tabControl1.Size;
            myTempSize.Width += 1;
            tabControl1.Size = myTempSize;
            myTempSize.Width -= 1;
            tabControl1.Size = myTempSize;
            myGrid.Visible = true;
            this.Refresh ();
        }

        /// <summary>
        /// Needs a connection node selected, because its Tag is parsed as the list index. The
        /// request is refused when offline, when a Jabber connection's security level is below
        /// SECURITYSEEONLINE, or when the SNID is not in the online list. Otherwise
        /// jabberBulkDataWaitForReply runs and the node is re-selected to force a fresh selection
        /// change. A non-Jabber connection skips the security check but still has to pass the
        /// online-list check.
        /// </summary>
        private void getBuildingInfoBtn_Click(object sender, System.EventArgs e) {
            int globalConnectionIndex = Convert.ToInt32 ( treeView1.SelectedNode.Tag );
            SimplicityConnection tempConn = (SimplicityConnection) Form1.globalConnections [globalConnectionIndex];
            if (Module.connectedToInternet) {
                if (tempConn.deviceType == Module.JABBERCONNECTION && tempConn.securityLevel < Module.SECURITYSEEONLINE) {
                    MessageBox.Show ("Access denied.", "Security Permissions Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else if (Form1.onlineJabberRoster.Contains (tempConn.SNID) == false) {
                    MessageBox.Show (tempConn.SNID+" is not \"Connected\" to the internet.  Unable to update information at this time.", "Update Building Information Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else {
                    this.jabberBulkDataWaitForReply (tempConn.SNID);
                    TreeNode tempTreeNode = treeView1.SelectedNode;
                    treeView1.SelectedNode = null;
                    treeView1.SelectedNode = tempTreeNode;
                }
            }
            else {
                MessageBox.Show ("You are not connected to the internet.  Please click on the connect button on the toolbar.", "Update Building Information Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Runs the same checks as getBuildingInfoBtn_Click, then sends twelve chat messages, one
        /// per editable grid field, advancing a twelve-step progress bar after each write. Every
        /// body is ':' followed by a prefix whose last two hex digits run from 80 to 8B in field
        /// order, a two-digit hex length field, the field's ASCII bytes as hex, and a two-digit
        /// check value from calculate_LRC2. The fax rows 14 and 19, which myGridCurCellChanged
        /// stores, are not among the twelve.
        /// </summary>
        private void updateBuildingInfoBtn_Click(object sender, System.EventArgs e) {
            int globalConnectionIndex = Convert.ToInt32 ( treeView1.SelectedNode.Tag );
            SimplicityConnection tempConn = (SimplicityConnection) Form1.globalConnections [globalConnectionIndex];
            if (Module.connectedToInternet) {
                if (tempConn.deviceType == Module.JABBERCONNECTION && tempConn.securityLevel < Module.SECURITYSEEONLINE) {
                    MessageBox.Show ("Access denied.", "Security Permissions Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else if (Form1.onlineJabberRoster.Contains (tempConn.SNID) == false) {
                    MessageBox.Show (tempConn.SNID+" is not \"Connected\" to the internet.  Unable to update information at this time.", "Update Building Information Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else {
                    progressBar1.Value = 0;
                    this.progressBar1.BringToFront();
                    progressBar1.Maximum = 12;
                    progressBar1.Step = 1;
                    progressBar1.Show ();

                    // Controls stay locked and the alarm auto-scan stays paused until all twelve
                    // writes have been issued.
                    this.disableControls ();
                    // Each non-ASCII character is sent as '?'.
                    System.Text.Encoding ascii = System.Text.Encoding.ASCII;

                    // One Message object is reused; only its Body changes between the twelve
                    // writes.
                    jabber.protocol.client.Message msgNode = new jabber.protocol.client.Message (Form1.jabberClient1.Document);
                    msgNode.Type = jabber.protocol.client.MessageType.chat;
                    //create jid out of SNID plus server domain
                    jabber.JID jidto = new jabber.JID (tempConn.SNID+"@chat.example");
                    msgNode.To = jidto;
                    string bodyBin;
                    string lrc;

                    //build name message here and send
                    string name = (string)myGrid[4,1];
                    // An empty field is sent as a single space, so the data part is never empty: "
                    // " becomes hex "20" with length field "00".
                    if (name.Equals ("")) {
                        name = " ";
                    }
                    // Each byte is written with Convert.ToString(b, 16), two lowercase hex digits
                    // for any byte of 0x10 or more.
                    byte[] temp = ascii.GetBytes (name);
                    name = "";
                    for (int i=0; i<temp.Length; i++) {
                        name = name + System.Convert.ToString(temp[i], 16);
                    }
                    // The length field is (hex length - 2) / 2, padded to two hex digits. For "AB"
                    // the hex is "4142", (4 - 2) / 2 = 1, and the field is "01".
                    name = "FF2B900480"+Convert.ToString ((name.Length-2)/2, 16).PadLeft (2, '0') + name;
                    lrc = System.Convert.ToString (calculate_LRC2 (name), 16).PadLeft (2, '0');
                    // The frame puts ':' before the hex text and the padded check value after it.
                    msgNode.Body = ":"+name+lrc;
                    Form1.jabberClient1.Write (msgNode);
                    progressBar1.Increment (1);

                    //build address line1 message here and send
                    string addressLine1 = (string)myGrid[5,1];
                    if (addressLine1.Equals ("")) {
                        addressLine1 = " ";
                    }
                    temp = ascii.GetBytes (addressLine1);
                    addressLine1 = "";
                    for (int i=0; i<temp.Length; i++) {
                        addressLine1 = addressLine1 + System.Convert.ToString(temp[i], 16);
                    }
                    // Same framing as the name message with the next code, 81. The remaining
                    // fields follow with 82 through 8B.
                    bodyBin = "FF2B900481"+System.Convert.ToString ((addressLine1.Length-2)/2, 16).PadLeft (2, '0') + addressLine1;
                    lrc = System.Convert.ToString (calculate_LRC2 (bodyBin), 16).PadLeft (2, '0');
                    msgNode.Body = ":"+bodyBin+lrc;
                    Form1.jabberClient1.Write (msgNode);
                    progressBar1.Increment (1);

                    //build address line2 message here and send
                    string addressLine2 = (string)myGrid[6,1];
                    if (addressLine2.Equals ("")) {
                        addressLine2 = " ";
                    }
                    temp = ascii.GetBytes (addressLine2);
                    addressLine2 = "";
                    for (int i=0; i<temp.Length; i++) {
                        addressLine2 = addressLine2 + System.Convert.ToString(temp[i], 16);
                    }
                    bodyBin = "FF2B900482"+System.Convert.ToString ((addressLine2.Length-2)/2, 16).PadLeft (2, '0') + addressLine2;
                    lrc = System.Convert.ToString (calculate_LRC2 (bodyBin), 16).PadLeft (2, '0');
                    msgNode.Body = ":"+bodyBin+lrc;
                    Form1.jabberClient1.Write (msgNode);
                    progressBar1.Increment (1);

                    //build city message here and send
                    string city = (string)myGrid[7,1];
                    if (city.Equals ("")) {
                        city = " ";
                    }
                    temp = ascii.GetBytes (city);
                    city = "";
                    for (int i=0; i<temp.Length; i++) {
                        city = city + System.Convert.ToString(temp[i], 16);
                    }
                    bodyBin = "FF2B900483"+System.Convert.ToString ((city.Length-2)/2, 16).PadLeft (2, '0') + city;
                    lrc = System.Convert.ToString (calculate_LRC2 (bodyBin), 16).PadLeft (2, '0');
                    msgNode.Body = ":"+bodyBin+lrc;
                    Form1.jabberClient1.Write (msgNode);
                    progressBar1.Increment (1);

                    //build state message here and send
                    string state = (string)myGrid[8,1];
                    if (state.Equals ("")) {
                        state = " ";
                    }
                    temp = ascii.GetBytes (state);
                    state = "";
                    for (int i=0; i<temp.Length; i++) {
                        state = state + System.Convert.ToString(temp[i], 16);
                    }
                    bodyBin = "FF2B900484"+System.Convert.ToString ((state.Length-2)/2, 16).PadLeft (2, '0') + state;
                    lrc = System.Convert.ToString (calculate_LRC2 (bodyBin), 16).PadLeft (2, '0');
                    msgNode.Body = ":"+bodyBin+lrc;
                    Form1.jabberClient1.Write (msgNode);
                    progressBar1.Increment (1);

                    //build zipCode message here and send
                    string zipCode = (string)myGrid[9,1];
                    if (zipCode.Equals ("")) {
                        zipCode = " ";
                    }
                    temp = ascii.GetBytes (zipCode);
                    zipCode = "";
                    for (int i=0; i<temp.Length; i++) {
                        zipCode = zipCode + System.Convert.ToString(temp[i], 16);
                    }
                    bodyBin = "FF2B900485"+System.Convert.ToString ((zipCode.Length-2)/2, 16).PadLeft (2, '0') + zipCode;
                    lrc = System.Convert.ToString (calculate_LRC2 (bodyBin), 16).PadLeft (2, '0');
                    msgNode.Body = ":"+bodyBin+lrc;
                    Form1.jabberClient1.Write (msgNode);
                    progressBar1.Increment (1);

                    //build contact1 message here and send
                    string contact1 = (string)myGrid[11,1];
                    // Rows 11 to 13 and 16 to 18 feed the contact messages (codes 86 to 8B), each
                    // padded with a space when empty, like the address fields.
                    if (contact1.Equals ("")) {
                        contact1 = " ";
                    }
                    temp = ascii.GetBytes (contact1);
                    contact1 = "";
                    for (int i=0; i<temp.Length; i++) {
                        contact1 = contact1 + System.Convert.ToString(temp[i], 16);
                    }
                    bodyBin = "FF2B900486"+System.Convert.ToString ((contact1.Length-2)/2, 16).PadLeft (2, '0') + contact1;
                    lrc = System.Convert.ToString (calculate_LRC2 (bodyBin), 16).PadLeft (2, '0');
                    msgNode.Body = ":"+bodyBin+lrc;
                    Form1.jabberClient1.Write (msgNode);
                    progressBar1.Increment (1);

                    //build contact1Office message here and send
                    string contact1Office = (string)myGrid[12,1];
                    if (contact1Office.Equals ("")) {
                        contact1Office = " ";
                    }
                    temp = ascii.GetBytes (contact1Office);
                    contact1Office = "";
                    for (int i=0; i<temp.Length; i++) {
                        contact1Office = contact1Office + System.Convert.ToString(temp[i], 16);
                    }
                    bodyBin = "FF2B900487"+System.Convert.ToString ((contact1Office.Length-2)/2, 16).PadLeft (2, '0') + contact1Office;
                    lrc = System.Convert.ToString (calculate_LRC2 (bodyBin), 16).PadLeft (2, '0');
                    msgNode.Body = ":"+bodyBin+lrc;
                    Form1.jabberClient1.Write (msgNode);
                    progressBar1.Increment (1);

                    //build contact1Mobile message here and send
                    string contact1Mobile = (string)myGrid[13,1];
                    if (contact1Mobile.Equals ("")) {
                        contact1Mobile = " ";
                    }
                    temp = ascii.GetBytes (contact1Mobile);
                    contact1Mobile = "";
                    for (int i=0; i<temp.Length; i++) {
                        contact1Mobile = contact1Mobile + System.Convert.ToString(temp[i], 16);
                    }
                    bodyBin = "FF2B900488"+System.Convert.ToString ((contact1Mobile.Length-2)/2, 16).PadLeft (2, '0') + contact1Mobile;
                    lrc = System.Convert.ToString (calculate_LRC2 (bodyBin), 16).PadLeft (2, '0');
                    msgNode.Body = ":"+bodyBin+lrc;
                    Form1.jabberClient1.Write (msgNode);
                    progressBar1.Increment (1);

                    //build contact2 message here and send
                    string contact2 = (string)myGrid[16,1];
                    if (contact2.Equals ("")) {
                        contact2 = " ";
                    }
                    temp = ascii.GetBytes (contact2);
                    contact2 = "";
                    for (int i=0; i<temp.Length; i++) {
                        contact2 = contact2 + System.Convert.ToString(temp[i], 16);
                    }
                    bodyBin = "FF2B900489"+System.Convert.ToString ((contact2.Length-2)/2, 16).PadLeft (2, '0') + contact2;
                    lrc = System.Convert.ToString (calculate_LRC2 (bodyBin), 16).PadLeft (2, '0');
                    msgNode.Body = ":"+bodyBin+lrc;
                    Form1.jabberClient1.Write (msgNode);
                    progressBar1.Increment (1);

                    //build contact2Office message here and send
                    string contact2Office = (string)myGrid[17,1];
                    if (contact2Office.Equals ("")) {
                        contact2Office = " ";
                    }
                    temp = ascii.GetBytes (contact2Office);
                    contact2Office = "";
                    for (int i=0; i<temp.Length; i++) {
                        contact2Office = contact2Office + System.Convert.ToString(temp[i], 16);
                    }
                    bodyBin = "FF2B90048A"+System.Convert.ToString ((contact2Office.Length-2)/2, 16).PadLeft (2, '0') + contact2Office;
                    lrc = System.Convert.ToString (calculate_LRC2 (bodyBin), 16).PadLeft (2, '0');
                    msgNode.Body = ":"+bodyBin+lrc;
                    Form1.jabberClient1.Write (msgNode);
                    progressBar1.Increment (1);

                    //build contact2Mobile message here and send
                    string contact2Mobile = (string)myGrid[18,1];
                    if (contact2Mobile.Equals ("")) {
                        contact2Mobile = " ";
                    }
                    temp = ascii.GetBytes (contact2Mobile);
                    contact2Mobile = "";
                    for (int i=0; i<temp.Length; i++) {
                        contact2Mobile = contact2Mobile + System.Convert.ToString(temp[i], 16);
                    }
                    bodyBin = "FF2B90048B"+System.Convert.ToString ((contact2Mobile.Length-2)/2, 16).PadLeft (2, '0') + contact2Mobile;
                    lrc = System.Convert.ToString (calculate_LRC2 (bodyBin), 16).PadLeft (2, '0');
                    msgNode.Body = ":"+bodyBin+lrc;
                    Form1.jabberClient1.Write (msgNode);
                    progressBar1.Increment (1);

                    // Controls are unlocked before the bar is hidden. No reply is awaited here, so
                    // finishing only means all twelve writes were issued.
                    this.enableControls ();
                    progressBar1.Hide ();
                }
            }
            else {
                MessageBox.Show ("You are not connected to the internet.  Please click on the connect button on the toolbar.", "Update Building Information Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void jabberReconnectTimer_Tick(object sender, System.EventArgs e) {
            // Attempts a connect only from the UI thread and only when no connection is already
            // under way. A failure is swallowed, so the next tick retries. Unlike
            // jabberReconnectTimer_Elapsed, it does not resolve the server name first.
            if (!this.InvokeRequired && !statusBarPanel1.Text.Equals ("Connecting...")) {
                try {
                    jabberClient1.Connect ();
                }
                catch (Exception ex) {
                    ex.ToString ();
                }
            }
        }

        /// <summary>
        /// Rebuilds the tree tooltip only when the node under the mouse changes. The root gets a
        /// fixed label. A connection gets its name, plus Online or Offline when it is a Jabber
        /// connection and the client is connected. A device gets the description of its active
        /// alarm. Empty space clears the tooltip, and deeper nodes keep the previous text.
        /// </summary>
        private void treeView1_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
            TreeNode tempNode = treeView1.GetNodeAt (e.X,e.Y);
            if (tempNode == null) {
                treeViewToolTip1.RemoveAll();
                treeViewToolTip1.SetToolTip (treeView1, "");
                toolTipTempNode = null;
            }
            else if (tempNode != toolTipTempNode) {
                if (tempNode.Parent == null) {
                    treeViewToolTip1.RemoveAll();
                    treeViewToolTip1.SetToolTip (treeView1, "Simplicity Connections Root");
                }
                else if (tempNode.Parent.Parent == null) {
                    int connectionIndex = Convert.ToInt32 (tempNode.Tag);
                    SimplicityConnection tempSC = (SimplicityConnection)globalConnections[connectionIndex];
                    // Online means the SNID is in the online list and the client itself is
                    // connected; when disconnected, only the name is shown.
                    if (tempSC.deviceType == Module.JABBERCONNECTION && onlineJabberRoster.IndexOf (tempSC.SNID) != -1 && Module.connectedToInternet) {
                        treeViewToolTip1.RemoveAll();
                        treeViewToolTip1.SetToolTip (treeView1, tempSC.name+" - Online");
                    }
                    else if (tempSC.deviceType == Module.JABBERCONNECTION && Module.connectedToInternet) {
                        treeViewToolTip1.RemoveAll();
                        treeViewToolTip1.SetToolTip (treeView1, tempSC.name+" - Offline");
                    }
                    else {
                        treeViewToolTip1.RemoveAll();
                        treeViewToolTip1.SetToolTip (treeView1, tempSC.name);
                    }
                }
                else if (tempNode.Parent.Parent.Parent == null) {
                    // A device node's Tag is a Device object, unlike a connection node, whose Tag
                    // is an index string.
                    Device tempDevice = (Device)tempNode.Tag;
                    treeViewToolTip1.RemoveAll();
                    treeViewToolTip1.SetToolTip (treeView1, "Current Alarm = "+getAlarmDescription (tempDevice.boardType, tempDevice.activeAlarm));
                }
            }
            toolTipTempNode = tempNode;
        }

        /// <summary>
        /// Reloads Alarms.xml on every call. It looks for a child whose ID equals boardType and,
        /// inside it, an entry whose number equals alarmType, returning that entry's description.
        /// For boardType 3 and alarm 7, it checks ID "3" and number "7" first, then the group with
        /// ID "default" and number "7", and returns "" when neither matches. A missing ID, number
        /// or description attribute throws.
        /// </summary>
        private string getAlarmDescription (int boardType, int alarmType) {
            XmlDocument alarmDesc = new XmlDocument ();
            alarmDesc.Load (this.programDirectory+"Alarms.xml");
            XmlNode defaultNode = null;
            XmlNode alarmFile = alarmDesc.DocumentElement;
            for (int i=0; i<alarmFile.ChildNodes.Count; i++) {
                XmlNode alarmNode = alarmFile.ChildNodes[i];
                if (alarmNode.Attributes.GetNamedItem ("ID").Value.Equals (Convert.ToString (boardType))) {
                    for (int j=0; j<alarmNode.ChildNodes.Count; j++) {
                        XmlNode numberNode = alarmNode.ChildNodes[j];
                        if (numberNode.Attributes.GetNamedItem ("number").Value.Equals (Convert.ToString (alarmType))) {
                            return numberNode.Attributes.GetNamedItem ("description").Value;
                        }
                    }
                }
                // The default group is remembered during the same pass and used only when the
                // board-specific group has no match. If several groups carry ID "default", the
                // last one wins.
                if (alarmNode.Attributes.GetNamedItem ("ID").Value.Equals ("default")) {
                    defaultNode = alarmNode;
                }
            }
            if (defaultNode != null) {
                for (int j=0; j<defaultNode.ChildNodes.Count; j++) {
                    XmlNode numberNode = defaultNode.ChildNodes[j];
                    if (numberNode.Attributes.GetNamedItem ("number").Value.Equals (Convert.ToString (alarmType))) {
                        return numberNode.Attributes.GetNamedItem ("description").Value;
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Fills the shared context menu according to the level of the node under the mouse, adding
        /// items in the order they should appear. Clicking empty space builds the menu without
        /// changing the selection. On any node, either mouse button also selects it, so menu
        /// commands act on the clicked node.
        /// </summary>
        private void treeView1_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
            TreeNode tempNode = treeView1.GetNodeAt (e.X, e.Y);
            if (tempNode == null) {     //if mouse click not over node
                if (e.Button == System.Windows.Forms.MouseButtons.Right) {
                    contextMenu1.MenuItems.Clear();
                    contextMenu1.MenuItems.Add (contextMenuItem1);
                    contextMenu1.MenuItems.Add (contextMenuItem3);
                    contextMenu1.MenuItems.Add (contextMenuItem4);
                    contextMenu1.MenuItems.Add (contextMenuItem5);
                }
            }
            else if (tempNode.Parent == null) {    //if tempNode is Root node
                if (e.Button == System.Windows.Forms.MouseButtons.Right) {
                    contextMenu1.MenuItems.Clear();
                    contextMenu1.MenuItems.Add (contextMenuItem1);
                    contextMenu1.MenuItems.Add (contextMenuItem3);
                    contextMenu1.MenuItems.Add (contextMenuItem4);
                    contextMenu1.MenuItems.Add (contextMenuItem5);      
                }
                treeView1.SelectedNode = tempNode;
            }
            else if (tempNode.Parent.Parent == null) {     //if tempNode is a first level node (connection)
                if (e.Button == System.Windows.Forms.MouseButtons.Right) {
                    contextMenu1.MenuItems.Clear();
                    contextMenu1.MenuItems.Add (contextMenuItem1);
                    contextMenu1.MenuItems.Add (contextMenuItem2);
                    contextMenu1.MenuItems.Add (contextMenuItem5);
                    contextMenu1.MenuItems.Add (contextMenuItem6);
                    contextMenu1.MenuItems.Add (contextMenuItem3);
                    contextMenu1.MenuItems.Add (contextMenuItem4);
                }
                treeView1.SelectedNode = tempNode;
            }
            else if (tempNode.Parent.Parent.Parent == null) {  //if tempNode is a second level node (device)
                if (e.Button == System.Windows.Forms.MouseButtons.Right) {
                    contextMenu1.MenuItems.Clear();
                    contextMenu1.MenuItems.Add (contextMenuItem1);
                    contextMenu1.MenuItems.Add (contextMenuItem2);
                    contextMenu1.MenuItems.Add (contextMenuItem4);
                }
                treeView1.SelectedNode = tempNode;
            }
        }

        /// <summary>
        /// Passes the dialog a clone of the connections root, so ticking boxes there leaves the
        /// live tree alone. When the dialog returns both a tree and options, every checked device
        /// node gets sendOptionsToMillenium with the connection found through its parent's Tag and
        /// the Device in its own Tag. Unchecked devices are skipped, and the completion box appears
        /// even when none were checked.
        /// </summary>
        private void milleniumDefaultsMenuItem_Click(object sender, System.EventArgs e) {
            milleniumDefaults milDefaults = new milleniumDefaults (this.programDirectory, (TreeNode)treeView1.Nodes[0].Clone ());
            milDefaults.ShowDialog ();
            if (milDefaults.rootConnectionsNode != null && milDefaults.allOptions != null) {
                this.disableControls ();
                TreeNode connectionsNode = milDefaults.rootConnectionsNode;
                for (int i=0; i<connectionsNode.Nodes.Count; i++) {
                    TreeNode connectionNode = connectionsNode.Nodes[i];
                    for (int j=0; j<connectionNode.Nodes.Count; j++) {
                        TreeNode deviceTreeNode = connectionNode.Nodes[j];
                        if (deviceTreeNode.Checked) {
                            SimplicityConnection sc = (SimplicityConnection)Form1.globalConnections[Convert.ToInt32 (connectionNode.Tag)];
                            Device device = (Device)deviceTreeNode.Tag;
                            this.sendOptionsToMillenium (sc, device, milDefaults.allOptions);
                        }
                    }
                }
                this.enableControls ();
                MessageBox.Show ("Update Complete.", "Millenium Settings", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

    /// <summary>
    /// Creates the shared tooltip once, before any Form1 instance exists or any static member is
    /// used, so every instance's MouseMove uses the same ToolTip.
    /// </summary>
    static Form1 () {
            treeViewToolTip1 = new System.Windows.Forms.ToolTip ();
        }
    }
}
