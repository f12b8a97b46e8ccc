/*
 * Exercises the main form's dialogs and the connection tree. The tests add connections through the
 * toolbar and through the context menu, and check that an empty connection name is refused. They
 * rename and delete a connection in place, set the options that drive the auto-scan timer and the
 * Windows Run registry value, and open the event log, the transporter locator and the About box.
 * Each test starts a form with Ui.Start inside Ui.Do and ends with Ui.Stop. Handlers given to
 * Ui.Answer or Ui.Reply are set up before the click that opens the dialog or message box they
 * handle.
 */
using System;
using System.Windows.Forms;
using Simplicity2;
using Xunit;
using Module = Simplicity2.Module;

public class DialogTests
{
    [Fact]
    public void AddConnectionFromToolbarAndContextMenuAndCancel()
    {
        Ui.Do(() =>
        {
            Form1 form = Ui.Start();
            // The arguments are name, serial port, SNID and number of devices. A serial port with
            // an empty SNID gives an RS232 connection, as the next assertions show.
            TreeNode line = Ui.AddConnection(form, "Line", 2, "", 4);
            Assert.Equal(6, line.ImageIndex);
            SimplicityConnection sc = (SimplicityConnection)Form1.globalConnections[0];
            // The connection's deviceType is RS232CONNECTION, its serialPort is 2 and its
            // numberDevices is 4.
            Assert.Equal(new object[] { "Line", Module.RS232CONNECTION, 2, 4 }, new object[] { sc.name, sc.deviceType, sc.serialPort, sc.numberDevices });
            Ui.Answer<connectionDlg>(dialog =>
            {
                Ui.Get<TextBox>(dialog, "nameTextBox").Text = "Hall";
                Ui.Get<ComboBox>(dialog, "snidComboBox").Text = "Trans1";
                Ui.Get<Button>(dialog, "okButton").PerformClick();
            });
            Ui.Click(form, "contextMenuAddNewNode");
            // A connection given only an SNID gets image 7, where the serial one got 6.
            Assert.Equal(7, Ui.Root(form).Nodes[1].ImageIndex);
            // The SNID typed as "Trans1" is stored in lower case.
            Assert.Equal("trans1", ((SimplicityConnection)Form1.globalConnections[1]).SNID);
            Ui.Answer<connectionDlg>(dialog => Ui.Get<Button>(dialog, "cancelButton").PerformClick());
            Ui.Toolbar(form, 1);
            // Cancelling from the toolbar route adds nothing, so there are still two connections
            // and two tree nodes.
            Assert.Equal(2, Form1.globalConnections.Count);
            Assert.Equal(2, Ui.Root(form).Nodes.Count);
            Ui.Stop(form);
        });
    }

    [Fact]
    public void EmptyConnectionNameIsRefused()
    {
        Ui.Do(() =>
        {
            Form1 form = Ui.Start();
            string said = null;
            Ui.Answer<connectionDlg>(dialog =>
            {
                // The empty-name warning is answered with OK and its text is captured. OK alone
                // leaves the dialog open, so it is then cancelled to close it.
                Ui.Reply("OK", text => said = text);
                Ui.Get<Button>(dialog, "okButton").PerformClick();
                Ui.Get<Button>(dialog, "cancelButton").PerformClick();
            });
            Ui.Toolbar(form, 1);
            Assert.Equal("Please enter a connection name.", said);
            Assert.Empty(Form1.globalConnections);
            Ui.Stop(form);
        });
    }

    [Fact]
    public void RenameAndDeleteAConnection()
    {
        Ui.Do(() =>
        {
            Form1 form = Ui.Start();
            TreeNode line = Ui.AddConnection(form, "Line", 1, "", 1);
            Ui.AddConnection(form, "Hall", 1, "", 1);
            Ui.Select(form, line);
            Ui.Click(form, "contextMenuRenameConnection");
            // While a label is being edited, the tree's first child control is the edit box, so
            // setting its text stands in for typing.
            Ui.Get<TreeView>(form, "treeView1").Controls[0].Text = "Boiler Room";
            line.EndEdit(false);
            Assert.Equal("Boiler Room", ((SimplicityConnection)Form1.globalConnections[0]).name);
            // Cleared here so that the check below shows that an edit cancelled with Escape does
            // not mark the file as changed.
            Module.fileChanged = false;
            Ui.Click(form, "contextMenuRenameConnection");
            Ui.Call(Ui.Get<TreeView>(form, "treeView1").Controls[0], "OnKeyDown", new KeyEventArgs(Keys.Escape));
            Assert.Equal("Boiler Room", ((SimplicityConnection)Form1.globalConnections[0]).name);
            Assert.False(Module.fileChanged);
            // Deletes the selected node, which is still the renamed first connection.
            Ui.Click(form, "contextMenuDeleteNode");
            Assert.Equal("Hall", Ui.Root(form).Nodes[0].Text);
            // The deleted connection's slot stays in globalConnections with an empty name, so Hall
            // stays at index 1.
            Assert.Equal("", ((SimplicityConnection)Form1.globalConnections[0]).name);
            Assert.Equal("Hall", ((SimplicityConnection)Form1.globalConnections[1]).name);
            Ui.Stop(form);
        });
    }

    /// <summary>
    /// Sets up the options dialog handler first and then opens the dialog from the menu. The
    /// handler fills in the checkboxes and the minutes and presses OK.
    /// </summary>
    private static void Options(Form1 form, bool autoStart, bool autoScan, int minutes)
    {
        Ui.Answer<optionsDlg>(dialog =>
        {
            Ui.Get<CheckBox>(dialog, "autoStartCheckBox").Checked = autoStart;
            Ui.Get<CheckBox>(dialog, "autoScanCheckBox").Checked = autoScan;
            Ui.Get<NumericUpDown>(dialog, "autoScanUpDown").Value = minutes;
            Ui.Get<Button>(dialog, "okButton").PerformClick();
        });
        Ui.Click(form, "optionsMenuItem_Click");
    }

    [Fact]
    public void OptionsSetTheAutoScanTimerSurviveARestartAndWriteTheRunValue()
    {
        Ui.Do(() =>
        {
            // The key is opened once, and GetValueNames reads the value names as they are at each
            // call.
            Microsoft.Win32.RegistryKey run = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run");
            Form1 form = Ui.Start();
            Options(form, true, true, 7);
            // Seven minutes gives an interval of 7 × 60000 = 420000 ms.
            Assert.Equal(7 * 60000, Ui.Get<Timer>(form, "autoScanAlarmTimer").Interval);
            Assert.Contains("Simplicity2", run.GetValueNames());
            Ui.Stop(form);
            // The in-memory values are overwritten before the restart, so reading 7 and true
            // afterwards shows that they were loaded from what the options saved.
            Module.alarmAutoScanFrequency = 5;
            Module.autoScanSerialAlarms = false;
            form = Ui.Start();
            Assert.Equal(7, Module.alarmAutoScanFrequency);
            Assert.True(Module.autoScanSerialAlarms);
            Options(form, false, false, 5);
            // Turning auto-start off removes the Simplicity2 value from the Run key again.
            Assert.DoesNotContain("Simplicity2", run.GetValueNames());
            Assert.False(Module.autoScanSerialAlarms);
            Ui.Stop(form);
        });
    }

    [Fact]
    public void EventLogListsAScanThatJustRan()
    {
        Ui.Do(() =>
        {
            Form1 form = Ui.Start();
            TreeNode line = Ui.AddConnection(form, "Logged Line", 1, "", 1);
            Ui.Select(form, line);
            Ui.Click(form, "contextMenuScanNodes");
            Ui.Click(form, "menuItem3_Click");
            // The event log is not handled through Ui.Answer, so it is taken as the most recently
            // opened form.
            eventLogDlg log = (eventLogDlg)Application.OpenForms[Application.OpenForms.Count - 1];
            ListBox list = Ui.Get<ListBox>(log, "eventListBox");
            // The newest line reports the scan that was just run, which found 1 unit on the
            // connection.
            Assert.EndsWith("Scanned Logged Line: 1 unit(s) answered.", (string)list.Items[list.Items.Count - 1]);
            log.Close();
            Ui.Stop(form);
        });
    }

    [Fact]
    public void TransporterLocatorListsAnOnlineTransporter()
    {
        Ui.Do(() =>
        {
            Form1 form = Ui.Start();
            // The credentials are set before toolbar button 7 connects, which the transporter
            // roster then needs.
            Module.jabberUser = "pc1";
            Module.jabberPassword = "secret";
            Ui.AddConnection(form, "Hall", 0, "trans1", 1);
            Ui.Toolbar(form, 7);
            // Presence arrives over time, so the test waits until trans1 is in the online roster
            // before opening the locator.
            Ui.WaitFor(() => Form1.onlineJabberRoster.Contains("trans1"));
            ListView list = null;
            Ui.Answer<transporterLocatorDlg>(dialog => { list = Ui.Get<ListView>(dialog, "transporterListView"); dialog.Close(); });
            Ui.Click(form, "menuItem12_Click");
            ListViewItem item = list.FindItemWithText("trans1");
            Assert.Equal("Online", item.SubItems[1].Text);
            // The third column shows the name of the connection that uses this SNID.
            Assert.Equal("Hall", item.SubItems[2].Text);
            Ui.Stop(form);
        });
    }

    [Fact]
    public void AboutOpens()
    {
        Ui.Do(() =>
        {
            Form1 form = Ui.Start();
            string text = null;
            Ui.Answer<aboutDlg>(dialog => { text = Ui.Get<Label>(dialog, "aboutLabel").Text; dialog.Close(); });
            Ui.Click(form, "aboutMenuItem_Click");
            Assert.StartsWith("Simplicity2", text);
            Ui.Stop(form);
        });
    }
}
