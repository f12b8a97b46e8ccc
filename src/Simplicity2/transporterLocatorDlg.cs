/*
 * Fills the list once, in the constructor, with a row for each SNID in Form1.jabberRoster: its
 * online state from Form1.onlineJabberRoster and the names of the Jabber connections bound to it.
 */
using System;
using System.Windows.Forms;

namespace Simplicity2
{
    /// <summary>
    /// Lists each transporter in the roster, whether it is online, and the connections that use it.
    /// </summary>
    public class transporterLocatorDlg : System.Windows.Forms.Form
    {
        private System.Windows.Forms.ListView transporterListView;

        public transporterLocatorDlg()
        {
            InitializeComponent();
            foreach (string snid in Form1.jabberRoster)
            {
                // Starts empty so that the first match gets no leading separator: connections A
                // then B on one SNID give "A, B", and a transporter with no connection leaves the
                // cell blank.
                string connections = "";
                foreach (SimplicityConnection sc in Form1.globalConnections)
                    if (sc.deviceType == Module.JABBERCONNECTION && sc.SNID.Equals(snid))
                        connections += (connections.Equals("") ? "" : ", ") + sc.name;
                transporterListView.Items.Add(new ListViewItem(new string[] { snid, Form1.onlineJabberRoster.Contains(snid) ? "Online" : "Offline", connections }));
            }
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.transporterListView = new System.Windows.Forms.ListView();
            this.SuspendLayout();
            this.transporterListView.Columns.Add("Transporter", 150, HorizontalAlignment.Left);
            this.transporterListView.Columns.Add("Status", 80, HorizontalAlignment.Left);
            this.transporterListView.Columns.Add("Connection", 250, HorizontalAlignment.Left);
            this.transporterListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.transporterListView.View = System.Windows.Forms.View.Details;
            this.ClientSize = new System.Drawing.Size(500, 250);
            this.Controls.Add(this.transporterListView);
            this.Name = "transporterLocatorDlg";
            this.Text = "Transporter Locator";
            this.ResumeLayout(false);
        }
        #endregion
    }
}
