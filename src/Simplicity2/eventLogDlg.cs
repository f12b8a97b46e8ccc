/*
 * Lists the entries of Module.eventLog, copied once when the dialog is built, so events logged
 * while it is open do not appear.
 */
using System;
using System.Windows.Forms;

namespace Simplicity2
{
    /// <summary>
    /// Lists the time-stamped events that Module.logEvent recorded since the program started.
    /// </summary>
    public class eventLogDlg : System.Windows.Forms.Form
    {
        private System.Windows.Forms.ListBox eventListBox;

        public eventLogDlg()
        {
            InitializeComponent();
            eventListBox.Items.AddRange(Module.eventLog.ToArray());
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.eventListBox = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            this.eventListBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.eventListBox.HorizontalScrollbar = true;
            this.ClientSize = new System.Drawing.Size(500, 300);
            this.Controls.Add(this.eventListBox);
            this.Name = "eventLogDlg";
            this.Text = "Event Log";
            this.ResumeLayout(false);
        }
        #endregion
    }
}
