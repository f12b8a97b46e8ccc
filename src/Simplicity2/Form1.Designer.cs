namespace Simplicity2
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    public partial class Form1
    {
        private System.Windows.Forms.Panel buildingInfoPanel;
        private System.Windows.Forms.Button getBuildingInfoBtn;
        private System.Windows.Forms.Button updateBuildingInfoBtn;

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.openMenuItem = new System.Windows.Forms.MenuItem();
            this.saveMenuItem = new System.Windows.Forms.MenuItem();
            this.saveAsMenuItem = new System.Windows.Forms.MenuItem();
            this.closeMenuItem = new System.Windows.Forms.MenuItem();
            this.menuItem10 = new System.Windows.Forms.MenuItem();
            this.exitMenuItem = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.optionsMenuItem = new System.Windows.Forms.MenuItem();
            this.menuItem5 = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.menuItem12 = new System.Windows.Forms.MenuItem();
            this.menuItem11 = new System.Windows.Forms.MenuItem();
            this.aboutMenuItem = new System.Windows.Forms.MenuItem();
            this.contextMenu1 = new System.Windows.Forms.ContextMenu();
            this.contextMenuItem1 = new System.Windows.Forms.MenuItem();
            this.contextMenuItem2 = new System.Windows.Forms.MenuItem();
            this.contextMenuItem3 = new System.Windows.Forms.MenuItem();
            this.contextMenuItem4 = new System.Windows.Forms.MenuItem();
            this.contextMenuItem5 = new System.Windows.Forms.MenuItem();
            this.contextMenuItem6 = new System.Windows.Forms.MenuItem();
            this.contextMenu2 = new System.Windows.Forms.ContextMenu();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.menuItem6 = new System.Windows.Forms.MenuItem();
            this.menuItem7 = new System.Windows.Forms.MenuItem();
            this.menuItem8 = new System.Windows.Forms.MenuItem();
            this.menuItem9 = new System.Windows.Forms.MenuItem();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.imageList2 = new System.Windows.Forms.ImageList(this.components);
            this.toolBar1 = new System.Windows.Forms.ToolBar();
            this.toolBarButton1 = new System.Windows.Forms.ToolBarButton();
            this.toolBarButton2 = new System.Windows.Forms.ToolBarButton();
            this.toolBarButton3 = new System.Windows.Forms.ToolBarButton();
            this.toolBarButton4 = new System.Windows.Forms.ToolBarButton();
            this.toolBarButton5 = new System.Windows.Forms.ToolBarButton();
            this.toolBarButton6 = new System.Windows.Forms.ToolBarButton();
            this.toolBarButton7 = new System.Windows.Forms.ToolBarButton();
            this.toolBarButton8 = new System.Windows.Forms.ToolBarButton();
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.panel1 = new System.Windows.Forms.Panel();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.myGrid = new System.Windows.Forms.DataGrid();
            this.dataTable1 = new System.Data.DataTable("Simplicity");
            this.buildingInfoPanel = new System.Windows.Forms.Panel();
            this.getBuildingInfoBtn = new System.Windows.Forms.Button();
            this.updateBuildingInfoBtn = new System.Windows.Forms.Button();
            this.statusBar1 = new System.Windows.Forms.StatusBar();
            this.statusBarPanel1 = new System.Windows.Forms.StatusBarPanel();
            this.statusBarPanel2 = new System.Windows.Forms.StatusBarPanel();
            this.statusBarPanel3 = new System.Windows.Forms.StatusBarPanel();
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.jabberTimer = new System.Windows.Forms.Timer(this.components);
            this.alarmNotifyTimer = new System.Windows.Forms.Timer(this.components);
            this.autoScanAlarmTimer = new System.Windows.Forms.Timer(this.components);
            this.minutesTimer = new System.Windows.Forms.Timer(this.components);
            jabberReconnectTimer = new System.Windows.Forms.Timer(this.components);
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            jabberClient1 = new jabber.client.JabberClient();
            this.rosterManager1 = new jabber.client.RosterManager();
            this.presenceManager1 = new jabber.client.PresenceManager();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.AddRange(new MenuItem[] { this.menuItem1, this.menuItem2, this.menuItem11 });
            this.menuItem1.Text = "&File";
            this.menuItem1.MenuItems.AddRange(new MenuItem[] { this.openMenuItem, this.saveMenuItem, this.saveAsMenuItem, this.closeMenuItem, this.menuItem10, this.exitMenuItem });
            this.openMenuItem.Text = "&Open...";
            this.openMenuItem.Click += new System.EventHandler(this.openMenuItem_Click);
            this.saveMenuItem.Text = "&Save";
            this.saveMenuItem.Click += new System.EventHandler(this.saveMenuItem_Click);
            this.saveAsMenuItem.Text = "Save &As...";
            this.saveAsMenuItem.Click += new System.EventHandler(this.saveAsMenuItem_Click);
            this.closeMenuItem.Text = "&Close";
            this.closeMenuItem.Click += new System.EventHandler(this.closeMenuItem_Click);
            this.menuItem10.Text = "-";
            this.exitMenuItem.Text = "E&xit";
            this.exitMenuItem.Click += new System.EventHandler(this.exitMenuItem_Click);
            this.menuItem2.Text = "&Tools";
            this.menuItem2.MenuItems.AddRange(new MenuItem[] { this.optionsMenuItem, this.menuItem5, this.menuItem3, this.menuItem12 });
            this.optionsMenuItem.Text = "&Options...";
            this.optionsMenuItem.Click += new System.EventHandler(this.optionsMenuItem_Click);
            this.menuItem5.Text = "&Millenium Defaults...";
            this.menuItem5.Click += new System.EventHandler(this.milleniumDefaultsMenuItem_Click);
            this.menuItem3.Text = "&Event Log";
            this.menuItem3.Click += new System.EventHandler(this.menuItem3_Click);
            this.menuItem12.Text = "&Transporter Locator";
            this.menuItem12.Click += new System.EventHandler(this.menuItem12_Click);
            this.menuItem11.Text = "&Help";
            this.menuItem11.MenuItems.Add(this.aboutMenuItem);
            this.aboutMenuItem.Text = "&About Simplicity2";
            this.aboutMenuItem.Click += new System.EventHandler(this.aboutMenuItem_Click);
            // 
            // contextMenu1 (treeView1_MouseDown chooses the items for each kind of node)
            // 
            this.contextMenuItem1.Text = "Add Connection";
            this.contextMenuItem1.Click += new System.EventHandler(this.contextMenuAddNewNode);
            this.contextMenuItem2.Text = "Delete";
            this.contextMenuItem2.Click += new System.EventHandler(this.contextMenuDeleteNode);
            this.contextMenuItem3.Text = "Scan";
            this.contextMenuItem3.Click += new System.EventHandler(this.contextMenuScanNodes);
            this.contextMenuItem4.Text = "Scan Alarms";
            this.contextMenuItem4.Click += new System.EventHandler(this.contextMenuScanAlarms);
            this.contextMenuItem5.Text = "Find Lost Nodes";
            this.contextMenuItem5.Click += new System.EventHandler(this.contextMenuFindLostNodes);
            this.contextMenuItem6.Text = "Rename";
            this.contextMenuItem6.Click += new System.EventHandler(this.contextMenuRenameConnection);
            // 
            // contextMenu2 (drop-down of the Auto Refresh button)
            // 
            this.contextMenu2.MenuItems.AddRange(new MenuItem[] { this.menuItem4, this.menuItem6, this.menuItem7, this.menuItem8, this.menuItem9 });
            this.menuItem4.Text = "5 Seconds";
            this.menuItem4.Click += new System.EventHandler(this.menuItem4_Click);
            this.menuItem6.Text = "10 Seconds";
            this.menuItem6.Click += new System.EventHandler(this.menuItem6_Click);
            this.menuItem7.Text = "30 Seconds";
            this.menuItem7.Click += new System.EventHandler(this.menuItem7_Click);
            this.menuItem8.Text = "1 Minute";
            this.menuItem8.Click += new System.EventHandler(this.menuItem8_Click);
            this.menuItem9.Text = "Default";
            this.menuItem9.Click += new System.EventHandler(this.menuItem9_Click);
            // 
            // imageList1 (tree: 0-2 root and spare, 3 device, 4 device in alarm, 5 Jabber, 6 RS232,
            // 7 Jabber offline) and imageList2 (toolbar: 4 auto refresh stopped, 5 running).
            // Placeholder art: blank images.
            // 
            for (int i = 0; i < 8; i++) {
                this.imageList1.Images.Add(new Bitmap(16, 16));
                this.imageList2.Images.Add(new Bitmap(16, 16));
            }
            // 
            // toolBar1 (toolBarButtonClicked's cases follow this order)
            // 
            this.toolBar1.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
            this.toolBar1.Buttons.AddRange(new ToolBarButton[] { this.toolBarButton1, this.toolBarButton2, this.toolBarButton3, this.toolBarButton4, this.toolBarButton5, this.toolBarButton6, this.toolBarButton7, this.toolBarButton8 });
            this.toolBar1.DropDownArrows = true;
            this.toolBar1.ImageList = this.imageList2;
            this.toolBar1.Name = "toolBar1";
            this.toolBar1.ShowToolTips = true;
            this.toolBar1.TextAlign = System.Windows.Forms.ToolBarTextAlign.Right;
            this.toolBar1.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBarButtonClicked);
            this.toolBarButton1.Text = "Add Connection";
            this.toolBarButton1.ImageIndex = 0;
            this.toolBarButton2.Text = "Scan";
            this.toolBarButton2.ImageIndex = 1;
            this.toolBarButton3.Text = "Scan All";
            this.toolBarButton3.ImageIndex = 1;
            this.toolBarButton4.Text = "Refresh";
            this.toolBarButton4.ImageIndex = 2;
            this.toolBarButton5.Text = "Alarms";
            this.toolBarButton5.ImageIndex = 3;
            this.toolBarButton6.Text = "Auto Refresh";
            this.toolBarButton6.ImageIndex = 4;
            this.toolBarButton6.Style = System.Windows.Forms.ToolBarButtonStyle.DropDownButton;
            this.toolBarButton6.DropDownMenu = this.contextMenu2;
            this.toolBarButton7.Text = "Connect";
            this.toolBarButton7.ToolTipText = "Connect to Internet";
            this.toolBarButton7.ImageIndex = 6;
            this.toolBarButton8.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // treeView1
            // 
            this.treeView1.ContextMenu = this.contextMenu1;
            this.treeView1.Dock = System.Windows.Forms.DockStyle.Left;
            this.treeView1.HideSelection = false;
            this.treeView1.ImageList = this.imageList1;
            this.treeView1.Name = "treeView1";
            this.treeView1.Size = new System.Drawing.Size(240, 480);
            this.treeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterSelect);
            this.treeView1.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.treeView1_AfterLabelEdit);
            this.treeView1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.treeView1_MouseDown);
            this.treeView1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.treeView1_MouseMove);
            this.splitter1.Dock = System.Windows.Forms.DockStyle.Left;
            this.splitter1.Size = new System.Drawing.Size(3, 480);
            // 
            // panel1: the view of the selected node, with the online transporters below it
            // 
            this.panel1.Controls.Add(this.tabControl1);
            this.panel1.Controls.Add(this.textBox1);
            this.panel1.Controls.Add(this.progressBar1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabSelected);
            this.textBox1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.textBox1.Multiline = true;
            this.textBox1.ReadOnly = true;
            this.textBox1.Height = 40;
            this.progressBar1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.progressBar1.Visible = false;
            // 
            // myGrid: moved into the selected tab by AfterSelect and processTab
            // 
            this.myGrid.CaptionVisible = false;
            this.myGrid.DataSource = this.dataTable1;
            this.myGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.myGrid.Name = "myGrid";
            this.myGrid.CurrentCellChanged += new System.EventHandler(this.myGridCurCellChanged);
            this.myGrid.Resize += new System.EventHandler(this.myGridResized);
            this.buildingInfoPanel.Controls.Add(this.getBuildingInfoBtn);
            this.buildingInfoPanel.Controls.Add(this.updateBuildingInfoBtn);
            this.buildingInfoPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.buildingInfoPanel.Height = 34;
            this.getBuildingInfoBtn.Location = new System.Drawing.Point(5, 5);
            this.getBuildingInfoBtn.Size = new System.Drawing.Size(180, 24);
            this.getBuildingInfoBtn.Text = "Get Building Information";
            this.getBuildingInfoBtn.Click += new System.EventHandler(this.getBuildingInfoBtn_Click);
            this.updateBuildingInfoBtn.Location = new System.Drawing.Point(195, 5);
            this.updateBuildingInfoBtn.Size = new System.Drawing.Size(180, 24);
            this.updateBuildingInfoBtn.Text = "Update Building Information";
            this.updateBuildingInfoBtn.Click += new System.EventHandler(this.updateBuildingInfoBtn_Click);
            // 
            // statusBar1
            // 
            this.statusBar1.Panels.AddRange(new StatusBarPanel[] { this.statusBarPanel1, this.statusBarPanel2, this.statusBarPanel3 });
            this.statusBar1.ShowPanels = true;
            this.statusBarPanel1.Text = "Internet Disconnected";
            this.statusBarPanel1.Width = 160;
            this.statusBarPanel2.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
            // 
            // notifyIcon1 and the timers
            // 
            this.notifyIcon1.Text = "Simplicity2";
            this.notifyIcon1.DoubleClick += new System.EventHandler(this.notifyIcon1_DoubleClick);
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            this.jabberTimer.Interval = 3000;
            this.jabberTimer.Tick += new System.EventHandler(this.jabberTimerTimeout);
            this.alarmNotifyTimer.Interval = 500;
            this.alarmNotifyTimer.Tick += new System.EventHandler(this.alarmNotifyTimer_Tick);
            this.autoScanAlarmTimer.Tick += new System.EventHandler(this.autoScanAlarmTimer_Tick);
            this.minutesTimer.Interval = 60000;
            this.minutesTimer.Tick += new System.EventHandler(this.minutesTimer_Tick);
            jabberReconnectTimer.Interval = 30000;
            jabberReconnectTimer.Tick += new System.EventHandler(this.jabberReconnectTimer_Tick);
            this.saveFileDialog1.DefaultExt = "smp";
            this.saveFileDialog1.FileOk += new System.ComponentModel.CancelEventHandler(this.saveAsFileDialog1_FileOk);
            this.openFileDialog1.FileOk += new System.ComponentModel.CancelEventHandler(this.openFileDialog1_FileOk);
            // 
            // jabberClient1, rosterManager1, presenceManager1
            // 
            jabberClient1.Server = "chat.example";
            jabberClient1.InvokeControl = this;
            jabberClient1.OnAuthenticate += new jabber.client.ObjectHandler(this.jabberAuthenticate);
            jabberClient1.OnDisconnect += new jabber.client.ObjectHandler(this.jabberDisconnect);
            jabberClient1.OnError += new jabber.client.ExceptionHandler(this.jabberError);
            jabberClient1.OnMessage += new jabber.client.MessageHandler(this.jabberMessage);
            this.presenceManager1.Client = jabberClient1;
            this.rosterManager1.Client = jabberClient1;
            this.rosterManager1.OnRosterItem += new jabber.client.RosterItemHandler(this.jabberRosterItem);
            jabberClient1.OnPresence += new jabber.client.PresenceHandler(this.jabberPresence);
            // 
            // Form1
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(800, 560);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.splitter1);
            this.Controls.Add(this.treeView1);
            this.Controls.Add(this.toolBar1);
            this.Controls.Add(this.statusBar1);
            this.Menu = this.mainMenu1;
            this.Name = "Form1";
            this.Text = "Simplicity2";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.Form1_Closing);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
