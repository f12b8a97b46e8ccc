/*
 * Tests the serial path against the units described by serial.xml in the run directory. Scans add
 * only the addresses that answer. Find-lost-nodes looks beyond the configured count, and scan-all
 * covers every connection. The alarm scans record a unit's alarm once and mark its node. SetAlarm
 * uses the form's own writeRegister to put a unit into alarm, and each test sets the register back
 * in a finally block so that later tests start with the unit clear.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Simplicity2;
using Xunit;
using Module = Simplicity2.Module;

public class SerialTests
{
    private static void SetAlarm(Form1 form, int address, int alarm)
    {
        // writeRegister takes the connection, the unit address, the register number and the value,
        // and returns true on success. Register 1 carries the alarm here.
        Assert.True((bool)Ui.Call(form, "writeRegister", Form1.globalConnections[0], address, 1, alarm));
    }

    [Fact]
    public void ScanAddsTheAnsweringUnits()
    {
        Ui.Do(() =>
        {
            Form1 form = Ui.Start();
            TreeNode line = Ui.AddConnection(form, "Line", 1, "", 3);
            Ui.Select(form, line);
            Ui.Toolbar(form, 2);
            // Three addresses are scanned but only two units answer, so exactly two nodes are
            // added.
            Assert.Equal(new[] { "Boiler", "Lights" }, new[] { line.Nodes[0].Text, line.Nodes[1].Text });
            Assert.Equal(2, line.Nodes.Count);
            Assert.Equal(30, ((Device)line.Nodes[1].Tag).boardType);
            Assert.Equal(3, line.Nodes[0].ImageIndex);
            Ui.Stop(form);
        });
    }

    [Fact]
    public void FindLostNodesScansEveryAddress()
    {
        Ui.Do(() =>
        {
            Form1 form = Ui.Start();
            TreeNode line = Ui.AddConnection(form, "Line", 1, "", 1);
            Ui.Select(form, line);
            Ui.Click(form, "contextMenuFindLostNodes");
            // The connection is set for one device, but the unit at address 40 is still found and
            // added as the third node.
            Assert.Equal(3, line.Nodes.Count);
            Assert.Equal(40, ((Device)line.Nodes[2].Tag).address);
            Assert.Equal("Lost Boiler", line.Nodes[2].Text);
            Ui.Stop(form);
        });
    }

    [Fact]
    public void ScanAllScansEveryConnection()
    {
        Ui.Do(() =>
        {
            Form1 form = Ui.Start();
            TreeNode first = Ui.AddConnection(form, "First", 1, "", 1);
            TreeNode second = Ui.AddConnection(form, "Second", 1, "", 2);
            Ui.Select(form, second);
            // Toolbar button 3 scans both connections, not only the selected one: the first gets 1
            // unit and the second gets 2.
            Ui.Toolbar(form, 3);
            Assert.Single(first.Nodes);
            Assert.Equal(2, second.Nodes.Count);
            Ui.Stop(form);
        });
    }

    [Fact]
    public void ScanAlarmsRecordsANewAlarmOnceAndMarksTheNode()
    {
        Ui.Do(() =>
        {
            Form1 form = Ui.Start();
            TreeNode line = Ui.AddConnection(form, "Line", 1, "", 2);
            Ui.Click(form, "contextMenuScanNodes");
            SetAlarm(form, 1, 2);
            try
            {
                int before = Form1.alarmList.Count;
                Ui.Select(form, line);
                Ui.Click(form, "contextMenuScanAlarms");
                // The second scan sees the same alarm, so the list grows by exactly one entry.
                Ui.Click(form, "contextMenuScanAlarms");
                Assert.Equal(before + 1, Form1.alarmList.Count);
                Alarm alarm = (Alarm)Form1.alarmList[before];
                Assert.Equal(new object[] { "Line", "Boiler", 2, 20, 1 }, new object[] { alarm.connectionName, alarm.deviceName, alarm.alarmType, alarm.deviceType, alarm.deviceAddress });
                // The alarmed unit's image becomes 4 while the other unit stays at 3.
                Assert.Equal(4, line.Nodes[0].ImageIndex);
                Assert.Equal(3, line.Nodes[1].ImageIndex);
                Assert.True(Ui.Get<Timer>(form, "alarmNotifyTimer").Enabled);
            }
            finally { SetAlarm(form, 1, 0); }
            Ui.Stop(form);
        });
    }

    [Fact]
    public void AutoScanTickScansSerialAlarmsOnlyWhileSwitchedOn()
    {
        Ui.Do(() =>
        {
            Form1 form = Ui.Start();
            TreeNode line = Ui.AddConnection(form, "Line", 1, "", 1);
            Ui.Click(form, "contextMenuScanNodes");
            SetAlarm(form, 1, 1);
            try
            {
                int before = Form1.alarmList.Count;
                // The tick is called directly with the switch off and then on. Only the second
                // call adds the alarm.
                Module.autoScanSerialAlarms = false;
                Ui.Click(form, "autoScanAlarmTimer_Tick");
                Assert.Equal(before, Form1.alarmList.Count);
                Module.autoScanSerialAlarms = true;
                Ui.Click(form, "autoScanAlarmTimer_Tick");
                Assert.Equal(before + 1, Form1.alarmList.Count);
                Assert.Equal(4, line.Nodes[0].ImageIndex);
            }
            finally { Module.autoScanSerialAlarms = false; SetAlarm(form, 1, 0); }
            Ui.Stop(form);
        });
    }

    [Fact]
    public void MilleniumUpdateWritesRawValuesAndMaskBits()
    {
        Ui.Do(() =>
        {
            Form1 form = Ui.Start();
            TreeNode line = Ui.AddConnection(form, "Line", 1, "", 2);
            Ui.Click(form, "contextMenuScanNodes");
            // Register 19 is set to 8 first, so the update's effect on it can be seen.
            Assert.True((bool)Ui.Call(form, "writeRegister", Form1.globalConnections[0], 1, 19, 8));
            Ui.Answer<milleniumDefaults>(dialog =>
            {
                TreeView tree = Ui.Get<TreeView>(dialog, "treeView1");
                // Ticks the first unit under the first connection in the dialog's tree, so the
                // update has a target.
                tree.Nodes[0].Nodes[0].Nodes[0].Checked = true;
                foreach (Control c in Ui.Get<Panel>(dialog, "panel1").Controls)
                {
                    if (c.Text == "Night Setback") ((CheckBox)c).Checked = true;
                    if (c.Text == "Frost Protection") ((CheckBox)c).Checked = false;
                    if (c is NumericUpDown) ((NumericUpDown)c).Value = 9.5m;
                }
                // The update asks for confirmation, which is answered with Yes.
                Ui.Reply("Yes");
                Ui.Click(dialog, "updateUnits");
            });
            string said = null;
            Ui.Reply("OK", text => said = text);
            Ui.Click(form, "milleniumDefaultsMenuItem_Click");
            Assert.Equal("Update Complete.", said);
            XmlDocument units = new XmlDocument();
            units.Load(Path.Combine(Ui.Run, "serial.xml"));
            // The values written are read back from the unit file: 75 in register 18 and 11 in
            // register 19.
            Assert.Equal("75", units.SelectSingleNode("/units/unit[@address='1']/register[@number='18']/@value").Value);
            Assert.Equal("11", units.SelectSingleNode("/units/unit[@address='1']/register[@number='19']/@value").Value);
            // Registers 18 and 19 are put back to 50 and 0 for the tests that follow.
            Ui.Call(form, "writeRegister", Form1.globalConnections[0], 1, 18, 50);
            Ui.Call(form, "writeRegister", Form1.globalConnections[0], 1, 19, 0);
            Ui.Stop(form);
        });
    }
}
