/*
 * Shows a fixed-size About box with the program name and Application.ProductVersion; its OK
 * button, also bound to Enter, closes it with DialogResult.OK.
 */
using System;
using System.Windows.Forms;

namespace Simplicity2
{
    public class aboutDlg : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label aboutLabel;
        private System.Windows.Forms.Button okButton;

        public aboutDlg()
        {
            InitializeComponent();
            aboutLabel.Text = "Simplicity2\r\nVersion " + Application.ProductVersion;
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.aboutLabel = new System.Windows.Forms.Label();
            this.okButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            this.aboutLabel.Location = new System.Drawing.Point(10, 10);
            this.aboutLabel.Size = new System.Drawing.Size(260, 40);
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(190, 60);
            this.okButton.Size = new System.Drawing.Size(80, 24);
            this.okButton.Text = "OK";
            this.AcceptButton = this.okButton;
            this.ClientSize = new System.Drawing.Size(280, 95);
            this.Controls.Add(this.aboutLabel);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "aboutDlg";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "About Simplicity2";
            this.ResumeLayout(false);
        }
        #endregion
    }
}
