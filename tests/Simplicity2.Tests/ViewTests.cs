/*
 * Three tests, each inside Ui.Do, start a fresh form, add a serial connection on port 1 and check
 * what the grid and tab control show when tree nodes are selected. The first edits a building
 * field and checks the value reaches the connection and sets the change flag. The others scan for
 * devices, then check per-screen tabs, values read from the unit, an unanswered unit and an
 * unknown board type.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Simplicity2;
using Xunit;
using Module = Simplicity2.Module;

public class ViewTests
{
    [Fact]
    public void ConnectionShowsItsBuildingInformationAndEditsGoBack()
    {
        Ui.Do(() =>
        {
            Form1 form = Ui.Start();
            TreeNode line = Ui.AddConnection(form, "Line", 1, "", 3);
            SimplicityConnection sc = (SimplicityConnection)Form1.globalConnections[0];
            // Set before selecting, so the grid shows it.
            sc.contact2Fax = "555-0199";
            // Selecting the root first makes selecting line a change, so its view is built again.
            Ui.Select(form, Ui.Root(form));
            Ui.Select(form, line);
            TabControl tabs = Ui.Get<TabControl>(form, "tabControl1");
            Assert.Equal("Building Information", tabs.TabPages[0].Text);
            DataGrid grid = Ui.Get<DataGrid>(form, "myGrid");
            // Rows hold the fields in order, with the value in column 1: row 0 the name, row 19
            // the fax.
            Assert.Equal(20, Ui.Get<DataTable>(form, "dataTable1").Rows.Count);
            Assert.Equal("Line", grid[0, 1]);
            Assert.Equal("555-0199", grid[19, 1]);
            // Cleared so the assertion sees only the edit below.
            Module.fileChanged = false;
            grid[4, 1] = "City Library";
            // Moving the current cell commits the pending edit of row 4.
            grid.CurrentCell = new DataGridCell(5, 1);
            Assert.Equal("City Library", sc.buildingName);
            Assert.True(Module.fileChanged);
            Ui.Stop(form);
        });
    }

    [Fact]
    public void DeviceGetsOneTabPerScreenWithValuesFromTheUnit()
    {
        Ui.Do(() =>
        {
            // Only Devices.xml gets the XML declaration in this test.
            Form1 form = Ui.Start("Devices.xml");
            TreeNode line = Ui.AddConnection(form, "Line", 1, "", 2);
            // The scan adds device nodes under line; this test selects the first.
            Ui.Click(form, "contextMenuScanNodes");
            Ui.Select(form, line.Nodes[0]);
            TabControl tabs = Ui.Get<TabControl>(form, "tabControl1");
            Assert.Equal(new[] { "Temperatures", "Settings" }, new[] { tabs.TabPages[0].Text, tabs.TabPages[1].Text });
            DataTable table = Ui.Get<DataTable>(form, "dataTable1");
            Assert.Equal(new object[] { "Supply Temperature", "21.5", "C" }, table.Rows[0].ItemArray);
            tabs.SelectedIndex = 1;
            // Changing tab refills dataTable1 with the second screen's rows.
            Application.DoEvents();
            Assert.Equal("7.0", Ui.Get<DataTable>(form, "dataTable1").Rows[0][1]);
            Ui.Stop(form);
        });
    }

    [Fact]
    public void SilentUnitLeavesValuesEmptyAndUnknownBoardTypeGetsNoTabs()
    {
        Ui.Do(() =>
        {
            Form1 form = Ui.Start();
            TreeNode line = Ui.AddConnection(form, "Line", 1, "", 2);
            Ui.Click(form, "contextMenuScanNodes");
            ((Device)line.Nodes[0].Tag).address = 9;
            Ui.Select(form, line.Nodes[0]);
            Assert.Equal("", Ui.Get<DataTable>(form, "dataTable1").Rows[0][1]);
            Assert.Equal("Boiler did not answer.", Ui.Get<StatusBarPanel>(form, "statusBarPanel2").Text);
            ((Device)line.Nodes[1].Tag).boardType = 99;
            Ui.Select(form, line.Nodes[1]);
            Assert.Equal(0, Ui.Get<TabControl>(form, "tabControl1").TabPages.Count);
            Ui.Stop(form);
        });
    }
}
