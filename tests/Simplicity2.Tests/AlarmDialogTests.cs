/*
 * Covers the alarm list dialog that toolbar button 5 opens from the main form. WithAlarms builds a
 * shared starting state: it trims the static Form1.alarmList down to its last entry, adds a
 * scanned serial connection, marks its first unit as alarmed and appends two alarms. Each test
 * then sets up a handler with Ui.Answer before pressing the button, and that handler drives the
 * dialog while it is open. The checks cover listing, clearing, refreshing, CSV export, jumping to
 * a device and printing.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;
using Simplicity2;
using Xunit;
using Module = Simplicity2.Module;

public class AlarmDialogTests
{
    /// <summary>
    /// Returns the started form and passes the scanned connection node out through line. Any names
    /// in declared go to Ui.Start, and ListsAlarmsWithDescriptionsAndTheStartMarker passes
    /// Alarms.xml so that alarm types come out as descriptions.
    /// </summary>
    private static Form1 WithAlarms(out TreeNode line, params string[] declared)
    {
        Form1 form = Ui.Start(declared);
        // Keeps only the last entry, which is the "[Software Started]" marker that Ui.Start
        // leaves. With five entries, four are removed. The list must not be empty here, because
        // Count - 1 would then be negative.
        Form1.alarmList.RemoveRange(0, Form1.alarmList.Count - 1);
        line = Ui.AddConnection(form, "Line", 1, "", 2);
        Ui.Click(form, "contextMenuScanNodes");
        // Puts the first unit into an alarmed state so that the clear test can see both the image
        // and activeAlarm go back to their normal values.
        line.Nodes[0].ImageIndex = 4;
        ((Device)line.Nodes[0].Tag).activeAlarm = 2;
        // After this and the next line the dialog's table has three rows: the marker, then Boiler,
        // then Lights.
        Form1.alarmList.Add(new Alarm { connectionName = "Line", deviceName = "Boiler", alarmType = 2, deviceType = 20, deviceAddress = 1, when = DateTime.Now });
        Form1.alarmList.Add(new Alarm { connectionName = "Line", deviceName = "Lights", alarmType = 9, deviceType = 30, deviceAddress = 2, when = DateTime.Now });
        return form;
    }

    private static DataTable Rows(showAlarmsDlg dialog)
    {
        return Ui.Get<DataTable>(dialog, "dataTable1");
    }

    [Fact]
    public void ListsAlarmsWithDescriptionsAndTheStartMarker()
    {
        Ui.Do(() =>
        {
            TreeNode line;
            Form1 form = WithAlarms(out line, "Alarms.xml");
            DataTable rows = null;
            // The table is copied inside the handler so that the assertions made after the dialog
            // closes still have the rows.
            Ui.Answer<showAlarmsDlg>(dialog => { rows = Rows(dialog).Copy(); dialog.Close(); });
            Ui.Toolbar(form, 5);
            // The marker row carries its text in the first column and leaves the device and alarm
            // columns empty.
            Assert.Equal(new object[] { "[Software Started]", "", "" }, new[] { rows.Rows[0][0], rows.Rows[0][1], rows.Rows[0][2] });
            Assert.Equal("High supply temperature", rows.Rows[1]["Alarm"]);
            Assert.Equal("Unit reset", rows.Rows[2]["Alarm"]);
            Ui.Stop(form);
        });
    }

    [Fact]
    public void ClearEmptiesTheListAndResetsDeviceNodes()
    {
        Ui.Do(() =>
        {
            TreeNode line;
            Form1 form = WithAlarms(out line);
            Ui.Answer<showAlarmsDlg>(dialog => { Ui.Click(dialog, "clearBtn_Click"); Assert.Equal(0, Rows(dialog).Rows.Count); dialog.Close(); });
            Ui.Toolbar(form, 5);
            Assert.Empty(Form1.alarmList);
            // Clearing resets the unit that was alarmed: its image goes from 4 back to 3 and its
            // activeAlarm goes back to 0.
            Assert.Equal(3, line.Nodes[0].ImageIndex);
            Assert.Equal(0, ((Device)line.Nodes[0].Tag).activeAlarm);
            Ui.Stop(form);
        });
    }

    [Fact]
    public void RefreshShowsAlarmsAddedSince()
    {
        Ui.Do(() =>
        {
            TreeNode line;
            Form1 form = WithAlarms(out line);
            int shown = 0;
            Ui.Answer<showAlarmsDlg>(dialog =>
            {
                // The alarm is added while the dialog is already open, so it shows up only after a
                // refresh. The count becomes 4: the marker, Boiler, Lights and this new one.
                Form1.alarmList.Add(new Alarm { connectionName = "Line", deviceName = "Boiler", alarmType = 1, deviceType = 20, deviceAddress = 1 });
                Ui.Click(dialog, "refreshBtn_Click");
                shown = Rows(dialog).Rows.Count;
                dialog.Close();
            });
            Ui.Toolbar(form, 5);
            Assert.Equal(4, shown);
            Ui.Stop(form);
        });
    }

    [Fact]
    public void ExportToCsvWritesHeaderAndOneQuotedLinePerAlarm()
    {
        Ui.Do(() =>
        {
            TreeNode line;
            Form1 form = WithAlarms(out line);
            string file = Path.Combine(Ui.Run, "alarms.csv");
            Ui.Answer<showAlarmsDlg>(dialog =>
            {
                Ui.Get<SaveFileDialog>(dialog, "saveFileDialog1").FileName = file;
                // The FileOk handler is called directly with the file name already set, so no save
                // dialog is ever shown.
                Ui.Call(dialog, "saveAsFileDialog1_FileOk", dialog, new System.ComponentModel.CancelEventArgs());
                dialog.Close();
            });
            Ui.Toolbar(form, 5);
            string[] lines = File.ReadAllLines(file);
            Assert.Equal("\"Connection Name\",\"Device Name\",\"Alarm\",\"Date/Time\",\"Device Address\",", lines[0]);
            // The header plus one line each for the marker, Boiler and Lights gives 4 lines, which
            // puts Boiler at index 2.
            Assert.Equal(4, lines.Length);
            Assert.StartsWith("\"Line\",\"Boiler\",\"High supply temperature\",\"", lines[2]);
            Assert.EndsWith("\",\"1\",", lines[2]);
            Ui.Stop(form);
        });
    }

    [Fact]
    public void DoubleClickingARowSelectsThatDevice()
    {
        Ui.Do(() =>
        {
            TreeNode line;
            Form1 form = WithAlarms(out line);
            Ui.Answer<showAlarmsDlg>(dialog =>
            {
                DataGrid grid = Ui.Get<DataGrid>(dialog, "dataGrid1");
                // Row 2 is Lights, because row 0 is the marker and row 1 is Boiler.
                grid.CurrentCell = new DataGridCell(2, 0);
                Ui.Click(dialog, "doubleClickGrid");
                Assert.Equal("Lights", dialog.deviceName);
            });
            Ui.Toolbar(form, 5);
            // The double-click reaches back to the main form, which selects the second unit under
            // the connection.
            Assert.Same(line.Nodes[1], Ui.Get<TreeView>(form, "treeView1").SelectedNode);
            Ui.Stop(form);
        });
    }

    [Fact]
    public void PrintSendsEachRowToThePage()
    {
        Ui.Do(() =>
        {
            TreeNode line;
            Form1 form = WithAlarms(out line);
            Ui.Answer<showAlarmsDlg>(dialog =>
            {
                // Mono's PrintDocument wants an installed printer, so the page is printed onto a
                // bitmap by raising the document's handlers as a print controller would.
                Bitmap page = new Bitmap(850, 1100);
                Ui.Call(dialog, "printDocument1_BeginPrint", dialog, new PrintEventArgs());
                // The margin rectangle sits at 100,100 inside the 850 by 1100 page bounds.
                PrintPageEventArgs e = new PrintPageEventArgs(Graphics.FromImage(page), new Rectangle(100, 100, 650, 900), new Rectangle(0, 0, 850, 1100), null);
                Ui.Call(dialog, "printDocument1_PrintPage", dialog, e);
                Assert.False(e.HasMorePages);
                // Counts the runs of consecutive pixel rows that have any non-transparent pixel. A
                // new Bitmap starts fully transparent, so only drawn text counts.
                int bands = 0;
                bool inLine = false;
                for (int y = 0; y < page.Height; y++)
                {
                    bool ink = false;
                    for (int x = 0; x < page.Width && !ink; x++) ink = page.GetPixel(x, y).A != 0;
                    if (ink && !inLine) bands++;
                    inLine = ink;
                }
                // Three runs match the three table rows: the marker, Boiler and Lights.
                Assert.Equal(3, bands);
                dialog.Close();
            });
            Ui.Toolbar(form, 5);
            Ui.Stop(form);
        });
    }
}
