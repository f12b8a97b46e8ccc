/*
 * Opens the Millenium defaults dialog on a form started with milleniumDefaults.xml. It checks that
 * the dialog's tree lists only the connection that was scanned, and that the option controls take
 * their range and value from the file. It also checks that unticking heating disables the setback
 * controls, and that pressing update with no unit ticked only shows a message and leaves
 * allOptions null.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Simplicity2;
using Xunit;

public class MilleniumDefaultsTests
{
    [Fact]
    public void OpensWithMilleniumUnitsAndScaledOptionsAndNothingTickedSendsNothing()
    {
        Ui.Do(() =>
        {
            Form1 form = Ui.Start("milleniumDefaults.xml");
            TreeNode line = Ui.AddConnection(form, "Line", 1, "", 2);
            // This second connection is never scanned, so it has no units and does not appear in
            // the dialog's tree.
            Ui.AddConnection(form, "Not Scanned", 1, "", 1);
            Ui.Select(form, line);
            Ui.Click(form, "contextMenuScanNodes");
            string said = null;
            milleniumDefaults shown = null;
            Ui.Answer<milleniumDefaults>(dialog =>
            {
                shown = dialog;
                TreeNode root = Ui.Get<TreeView>(dialog, "treeView1").Nodes[0];
                Assert.Single(root.Nodes);
                Assert.Equal(new[] { "Boiler" }, root.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
                Control.ControlCollection controls = Ui.Get<Panel>(dialog, "panel1").Controls;
                NumericUpDown setback = controls.OfType<NumericUpDown>().Single();
                // Minimum 2, maximum 12 and value 7 all come from milleniumDefaults.xml.
                Assert.Equal(new[] { 2m, 12m, 7m }, new[] { setback.Minimum, setback.Maximum, setback.Value });
                CheckBox heating = controls.OfType<CheckBox>().First(c => c.Text == "Heating Enabled");
                CheckBox night = controls.OfType<CheckBox>().First(c => c.Text == "Night Setback");
                // Unticking Heating Enabled disables both Night Setback and the setback value.
                // Ticking it again enables Night Setback again.
                heating.Checked = false;
                Assert.False(night.Enabled);
                Assert.False(setback.Enabled);
                heating.Checked = true;
                Assert.True(night.Enabled);
                Ui.Reply("OK", text => said = text);
                Ui.Click(dialog, "updateUnits");
                dialog.Close();
            });
            Ui.Click(form, "milleniumDefaultsMenuItem_Click");
            Assert.Equal("No units are selected in the treeview.", said);
            Assert.Null(shown.allOptions);
            Ui.Stop(form);
        });
    }
}
