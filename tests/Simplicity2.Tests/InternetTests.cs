/*
 * Tests the Internet side of the main form: logging in, presence of transporters and building
 * information exchanged with a transporter. Connect logs in with toolbar button 7 using fixed
 * credentials. Online then adds a connection by SNID and blocks until that transporter is in the
 * online roster and its building data has arrived, and only then selects the node. Many results
 * arrive asynchronously, so the tests poll with Ui.WaitFor instead of asserting right after a
 * click.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Simplicity2;
using Xunit;
using Module = Simplicity2.Module;

public class InternetTests
{
    private static Form1 Connect()
    {
        Form1 form = Ui.Start();
        Module.jabberUser = "pc1";
        Module.jabberPassword = "secret";
        Ui.Toolbar(form, 7);
        return form;
    }

    /// <summary>
    /// Port 0 with an SNID makes an Internet connection that is addressed by that SNID.
    /// </summary>
    private static TreeNode Online(Form1 form, string snid, int numberDevices = 2)
    {
        TreeNode node = Ui.AddConnection(form, snid, 0, snid, numberDevices);
        // Waiting for contact1Office to be filled, and not just for presence, makes sure the
        // building data is there before the caller selects and reads it. node.Tag holds the
        // connection's index into globalConnections.
        Ui.WaitFor(() => Form1.onlineJabberRoster.Contains(snid) && ((SimplicityConnection)Form1.globalConnections[Convert.ToInt32(node.Tag)]).contact1Office != "");
        Ui.Select(form, node);
        return node;
    }

    [Fact]
    public void ConnectLogsInAndDisconnectLogsOut()
    {
        Ui.Do(() =>
        {
            Form1 form = Connect();
            ToolBarButton button = Ui.Get<ToolBarButton>(form, "toolBarButton7");
            Assert.True(Module.connectedToInternet);
            Assert.Equal("Disconnect", button.Text);
            Ui.Toolbar(form, 7);
            // Logging out completes in the background, so the button text is checked only after
            // the flag drops.
            Ui.WaitFor(() => !Module.connectedToInternet);
            Assert.Equal("Connect", button.Text);
            Assert.Equal("Internet Disconnected", Ui.Get<StatusBarPanel>(form, "statusBarPanel1").Text);
            Ui.Stop(form);
        });
    }

    [Fact]
    public void BadPasswordReportsAnErrorAndStaysDisconnected()
    {
        Ui.Do(() =>
        {
            Form1 form = Ui.Start();
            Module.jabberUser = "pc1";
            Module.jabberPassword = "wrong";
            string said = null;
            Ui.Reply("OK", text => said = text);
            Ui.Toolbar(form, 7);
            // The authentication error comes back asynchronously as a message box. Its text is
            // captured by the Reply handler.
            Ui.WaitFor(() => said != null);
            Assert.Contains("Authentication failed", said);
            Assert.False(Module.connectedToInternet);
            Assert.Equal("Internet Error", Ui.Get<StatusBarPanel>(form, "statusBarPanel1").Text);
            Ui.Stop(form);
        });
    }

    [Fact]
    public void SubscribingTransporterComesOnlineAndGoesOffline()
    {
        Ui.Do(() =>
        {
            Form1 form = Connect();
            TreeNode node = Ui.AddConnection(form, "Annex", 0, "trans3", 1);
            Assert.Equal(7, node.ImageIndex);
            // Starts a separate transporter process for trans3. The finally block below kills it,
            // so the process never outlives the test, even when an assertion fails.
            Process transporter = Process.Start("mono", Environment.GetEnvironmentVariable("SIMPLICITY_DEVICE") + " " + Path.Combine(Ui.Run, "trans3.xml") + " trans3 secret pc1 1");
            try
            {
                // The node's image moves from 7 to 5 when the transporter comes online, and back
                // to 7 after it is killed.
                Ui.WaitFor(() => node.ImageIndex == 5);
                Assert.Contains("trans3", Form1.jabberRoster.ToArray());
                Assert.Contains("trans3", Form1.onlineJabberRoster.ToArray());
            }
            finally { transporter.Kill(); }
            Ui.WaitFor(() => node.ImageIndex == 7);
            Assert.DoesNotContain("trans3", Form1.onlineJabberRoster.ToArray());
            Ui.Stop(form);
        });
    }

    [Fact]
    public void SecurityLevelComesFromTheTransporterAndNoneIsDenied()
    {
        Ui.Do(() =>
        {
            Form1 form = Connect();
            Online(form, "trans1");
            Assert.Equal(1, ((SimplicityConnection)Form1.globalConnections[0]).securityLevel);
            // Online selects each node as it goes, so trans2, with securityLevel 0, is the
            // selected connection when the building info button is clicked.
            Online(form, "trans2");
            Assert.Equal(0, ((SimplicityConnection)Form1.globalConnections[1]).securityLevel);
            string said = null;
            Ui.Reply("OK", text => said = text);
            Ui.Click(form, "getBuildingInfoBtn_Click");
            Assert.Contains("Access denied.", said);
            Ui.Stop(form);
        });
    }

    [Fact]
    public void GetBuildingInformationFillsTheGrid()
    {
        Ui.Do(() =>
        {
            Form1 form = Connect();
            Online(form, "trans1");
            ((SimplicityConnection)Form1.globalConnections[0]).city = "";
            Button get = Ui.Get<Button>(form, "getBuildingInfoBtn");
            get.Focus();
            get.PerformClick();
            DataGrid grid = Ui.Get<DataGrid>(form, "myGrid");
            // The grid is indexed by row and then column. Each building field is a row and column
            // 1 holds its value.
            Assert.Equal("Springfield", grid[7, 1]);
            Assert.Equal("555-0100", grid[12, 1]);
            Ui.Stop(form);
        });
    }

    [Fact]
    public void UpdateBuildingInformationSendsTheTwelveFields()
    {
        Ui.Do(() =>
        {
            Form1 form = Connect();
            Online(form, "trans1");
            DataGrid grid = Ui.Get<DataGrid>(form, "myGrid");
            grid[4, 1] = "New Hall";
            grid[18, 1] = "555-0177";
            Ui.Click(form, "updateBuildingInfoBtn_Click");
            XmlDocument units = new XmlDocument();
            string file = Path.Combine(Ui.Run, "trans1.xml");
            // Polls the transporter's unit file and retries while it is unreadable half-way
            // through a write, until contact2Mobile shows that the update has landed.
            Ui.WaitFor(() => { try { units.Load(file); } catch (XmlException) { return false; } return units.DocumentElement.GetAttribute("contact2Mobile") != ""; });
            Assert.Equal("New Hall", units.DocumentElement.GetAttribute("buildingName"));
            // The city was not edited but still reads Springfield, so the update writes every
            // field and not only the changed ones.
            Assert.Equal("Springfield", units.DocumentElement.GetAttribute("city"));
            // Puts row 4 and row 18 back and sends again, so trans1.xml is left with its earlier
            // values.
            grid[4, 1] = "Town Hall";
            grid[18, 1] = "";
            Ui.Click(form, "updateBuildingInfoBtn_Click");
            Ui.Stop(form);
        });
    }

    [Fact]
    public void ScanOnAnInternetConnectionAddsTheTransportersUnits()
    {
        Ui.Do(() =>
        {
            Form1 form = Connect();
            TreeNode node = Online(form, "trans1");
            // Toolbar button 2 scans the selected connection, which for a transporter adds the
            // units it reports.
            Ui.Toolbar(form, 2);
            Assert.Equal(new[] { "Boiler", "Lights" }, new[] { node.Nodes[0].Text, node.Nodes[1].Text });
            // A mouse click: the button comes up while the unit's first value is awaited.
            TreeView tree = Ui.Get<TreeView>(form, "treeView1");
            MouseEventArgs click = new MouseEventArgs(MouseButtons.Left, 1, node.Nodes[0].Bounds.X + 2, node.Nodes[0].Bounds.Y + 2, 0);
            // The mouse-up is queued on the tree's thread so that it runs while the mouse-down
            // handler is still waiting inside.
            tree.BeginInvoke((Action)(() => Ui.Call(tree, "OnMouseUp", click)));
            Ui.Call(tree, "OnMouseDown", click);
            TabControl tabs = Ui.Get<TabControl>(form, "tabControl1");
            Assert.Equal(2, tabs.TabPages.Count);
            Assert.Equal("21.5", Ui.Get<DataTable>(form, "dataTable1").Rows[0][1]);
            // The second tab shows the unit's other value table.
            tabs.SelectedIndex = 1;
            Assert.Equal("7.0", Ui.Get<DataTable>(form, "dataTable1").Rows[0][1]);
            Ui.Stop(form);
        });
    }
}
