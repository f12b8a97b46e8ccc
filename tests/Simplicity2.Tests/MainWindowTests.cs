/*
 * Tests the main window's life cycle. Ui.Start gives a root node plus a "[Software Started]"
 * alarm. Save As and Open round-trip connections and devices through a .smp file, and closing with
 * unsaved changes asks first. Alarms held at shutdown come back at the next start. Auto refresh
 * reloads the device tab on each timer tick, and hovering over a device shows its alarm as a
 * tooltip. Handlers are called directly through Ui.Call where a real dialog or timer would
 * otherwise be involved.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using Simplicity2;
using Xunit;
using Module = Simplicity2.Module;

public class MainWindowTests
{
    [Fact]
    public void StartsWithRootNodeAndMarkerAlarm()
    {
        Ui.Do(() =>
        {
            Form1 form = Ui.Start();
            Assert.Equal("Simplicity Connections", Ui.Root(form).Text);
            // The marker is the newest entry in the static alarm list right after start.
            Alarm marker = (Alarm)Form1.alarmList[Form1.alarmList.Count - 1];
            Assert.Equal("[Software Started]", marker.connectionName);
            Ui.Stop(form);
        });
    }

    [Fact]
    public void SaveAsThenOpenGivesBackConnectionsAndDevices()
    {
        Ui.Do(() =>
        {
            Form1 form = Ui.Start();
            TreeNode line = Ui.AddConnection(form, "Line", 1, "", 3);
            Ui.AddConnection(form, "Hall", 0, "Trans1", 2);
            Ui.Select(form, line);
            Ui.Click(form, "contextMenuScanNodes");
            ((SimplicityConnection)Form1.globalConnections[1]).buildingName = "Town Hall";
            string file = Path.Combine(Ui.Run, "saved.smp");
            Ui.Get<SaveFileDialog>(form, "saveFileDialog1").FileName = file;
            Ui.Call(form, "saveAsFileDialog1_FileOk", form, new System.ComponentModel.CancelEventArgs());
            Ui.Click(form, "closeMenuItem_Click");
            Assert.Empty(Ui.Root(form).Nodes);
            Ui.Get<OpenFileDialog>(form, "openFileDialog1").FileName = file;
            Ui.Call(form, "openFileDialog1_FileOk", form, new System.ComponentModel.CancelEventArgs());
            TreeNodeCollection nodes = Ui.Root(form).Nodes;
            Assert.Equal(new[] { "Line", "Hall" }, new[] { nodes[0].Text, nodes[1].Text });
            // A connection node's Tag holds its index into globalConnections.
            SimplicityConnection hall = (SimplicityConnection)Form1.globalConnections[Convert.ToInt32(nodes[1].Tag)];
            Assert.Equal("trans1", hall.SNID);
            Assert.Equal("Town Hall", hall.buildingName);
            Assert.Equal(1, ((SimplicityConnection)Form1.globalConnections[Convert.ToInt32(nodes[0].Tag)]).serialPort);
            Device boiler = (Device)nodes[0].Nodes[0].Tag;
            Assert.Equal("Boiler", boiler.name);
            // The scan earlier in the test gave the first unit boardType 20 and the second one
            // address 2.
            Assert.Equal(20, boiler.boardType);
            Assert.Equal(2, ((Device)nodes[0].Nodes[1].Tag).address);
            Ui.Stop(form);
        });
    }

    [Fact]
    public void CloseWithChangesAsksFirst()
    {
        Ui.Do(() =>
        {
            Form1 form = Ui.Start();
            TreeNode line = Ui.AddConnection(form, "Line", 1, "", 3);
            Ui.Select(form, line);
            DataGrid grid = Ui.Get<DataGrid>(form, "myGrid");
            grid.Focus();
            grid.CurrentCell = new DataGridCell(7, 1);
            // Answering Cancel to the save prompt leaves the connection in place. Answering No
            // afterwards closes without saving and clears fileChanged.
            Ui.Reply("Cancel");
            Ui.Click(form, "closeMenuItem_Click");
            Assert.Single(Ui.Root(form).Nodes);
            Ui.Reply("No");
            Ui.Click(form, "closeMenuItem_Click");
            Assert.Empty(Ui.Root(form).Nodes);
            Assert.False(Module.fileChanged);
            Ui.Stop(form);
        });
    }

    [Fact]
    public void AlarmsSavedAtCloseComeBackAtNextStart()
    {
        Ui.Do(() =>
        {
            Form1 form = Ui.Start();
            Alarm alarm = new Alarm { connectionName = "Line", deviceName = "Boiler", alarmType = 2, deviceType = 20, deviceAddress = 1, when = DateTime.Now };
            Form1.alarmList.Add(alarm);
            // Stopping the form is what saves the alarm list. The next Ui.Start must read it back.
            Ui.Stop(form);
            form = Ui.Start();
            Assert.Contains(Form1.alarmList.ToArray(), a => ((Alarm)a).deviceName == "Boiler" && ((Alarm)a).alarmType == 2 && ((Alarm)a).deviceAddress == 1);
            Ui.Stop(form);
        });
    }

    [Fact]
    public void AutoRefreshReloadsTheTabOnEachTickUntilPressedAgain()
    {
        Ui.Do(() =>
        {
            Form1 form = Ui.Start();
            TreeNode line = Ui.AddConnection(form, "Line", 1, "", 2);
            Ui.Click(form, "contextMenuScanNodes");
            Ui.Select(form, line.Nodes[0]);
            // Choosing the 5-second rate from the menu turns auto refresh on and shows the rate on
            // toolbar button 6.
            Ui.Call(form, "menuItem4_Click", form, EventArgs.Empty);
            ToolBarButton button = Ui.Get<ToolBarButton>(form, "toolBarButton6");
            Assert.Equal("5 sec(s)", button.Text);
            // The table is swapped for an empty one, so a filled row after the tick can only come
            // from the tick reloading the tab.
            Ui.Set(form, "dataTable1", new System.Data.DataTable("Simplicity"));
            Ui.Call(form, "timer1_Tick", form, EventArgs.Empty);
            Assert.Equal("21.5", Ui.Get<System.Data.DataTable>(form, "dataTable1").Rows[0][1]);
            // Pressing the button stops the timer. The next press starts it again at 10 seconds.
            Ui.Toolbar(form, 6);
            Assert.Equal("Auto Refresh", button.Text);
            Assert.False(Ui.Get<Timer>(form, "timer1").Enabled);
            Ui.Toolbar(form, 6);
            Assert.Equal("10 sec(s)", button.Text);
            Assert.True(Ui.Get<Timer>(form, "timer1").Enabled);
            Ui.Toolbar(form, 6);
            Ui.Stop(form);
        });
    }

    [Fact]
    public void TreeTooltipShowsTheHoveredDevicesAlarm()
    {
        Ui.Do(() =>
        {
            Form1 form = Ui.Start("Alarms.xml");
            TreeNode line = Ui.AddConnection(form, "Line", 1, "", 1);
            Ui.Click(form, "contextMenuScanNodes");
            ((Device)line.Nodes[0].Tag).activeAlarm = 2;
            TreeView tree = Ui.Get<TreeView>(form, "treeView1");
            // The move is aimed 2 pixels inside the unit's node. With activeAlarm 2 and Alarms.xml
            // loaded, the tooltip reads the matching description.
            Ui.Call(form, "treeView1_MouseMove", tree, new MouseEventArgs(MouseButtons.None, 0, line.Nodes[0].Bounds.X + 2, line.Nodes[0].Bounds.Y + 2, 0));
            Assert.Equal("Current Alarm = High supply temperature", Ui.Get<ToolTip>(form, "treeViewToolTip1").GetToolTip(tree));
            Ui.Stop(form);
        });
    }
}
