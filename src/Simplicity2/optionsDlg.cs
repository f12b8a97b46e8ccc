/*
 * Lets the user edit the program settings: the constructor copies each value from Module into its
 * control, and OK copies them all back and closes. Nothing in this dialog writes to the registry.
 */
using System;
using System.Windows.Forms;

namespace Simplicity2
{
    /// <summary>
    /// Edits the settings that Module holds; OK copies them into Module and sets changesApplied.
    /// </summary>
    public class optionsDlg : System.Windows.Forms.Form
    {
        private System.Windows.Forms.CheckBox autoStartCheckBox;
        private System.Windows.Forms.CheckBox autoScanCheckBox;
        private System.Windows.Forms.NumericUpDown autoScanUpDown;
        private System.Windows.Forms.Label autoScanLabel;
        private System.Windows.Forms.Label refreshLabel;
        private System.Windows.Forms.NumericUpDown refreshValueUpDown;
        private System.Windows.Forms.ComboBox refreshUnitsComboBox;
        private System.Windows.Forms.Label userLabel;
        private System.Windows.Forms.TextBox userTextBox;
        private System.Windows.Forms.Label passwordLabel;
        private System.Windows.Forms.TextBox passwordTextBox;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        public bool changesApplied;

        public optionsDlg()
        {
            InitializeComponent();
            autoStartCheckBox.Checked = Module.programAutoStart;
            autoScanCheckBox.Checked = Module.autoScanSerialAlarms;
            // NumericUpDown rejects a value outside its range, so the stored frequency must lie
            // between 1 and 1440, and refreshValue between 1 and 60.
            autoScanUpDown.Value = Module.alarmAutoScanFrequency;
            // refreshUnits is an index into the list seconds, minutes, hours and days, so 1
            // selects minutes.
            refreshUnitsComboBox.SelectedIndex = Module.refreshUnits;
            refreshValueUpDown.Value = Module.refreshValue;
            userTextBox.Text = Module.jabberUser;
            passwordTextBox.Text = Module.jabberPassword;
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.autoStartCheckBox = new System.Windows.Forms.CheckBox();
            this.autoScanCheckBox = new System.Windows.Forms.CheckBox();
            this.autoScanUpDown = new System.Windows.Forms.NumericUpDown();
            this.autoScanLabel = new System.Windows.Forms.Label();
            this.refreshLabel = new System.Windows.Forms.Label();
            this.refreshValueUpDown = new System.Windows.Forms.NumericUpDown();
            this.refreshUnitsComboBox = new System.Windows.Forms.ComboBox();
            this.userLabel = new System.Windows.Forms.Label();
            this.userTextBox = new System.Windows.Forms.TextBox();
            this.passwordLabel = new System.Windows.Forms.Label();
            this.passwordTextBox = new System.Windows.Forms.TextBox();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            this.autoStartCheckBox.Location = new System.Drawing.Point(10, 10);
            this.autoStartCheckBox.Size = new System.Drawing.Size(300, 20);
            this.autoStartCheckBox.Text = "Start Simplicity2 when Windows starts";
            this.autoScanCheckBox.Location = new System.Drawing.Point(10, 40);
            this.autoScanCheckBox.Size = new System.Drawing.Size(200, 20);
            this.autoScanCheckBox.Text = "Scan serial alarms every";
            this.autoScanUpDown.Location = new System.Drawing.Point(210, 40);
            this.autoScanUpDown.Minimum = 1;
            this.autoScanUpDown.Maximum = 1440;
            this.autoScanUpDown.Size = new System.Drawing.Size(60, 20);
            this.autoScanLabel.Location = new System.Drawing.Point(275, 43);
            this.autoScanLabel.Size = new System.Drawing.Size(60, 20);
            this.autoScanLabel.Text = "minutes";
            this.refreshLabel.Location = new System.Drawing.Point(10, 73);
            this.refreshLabel.Size = new System.Drawing.Size(195, 20);
            this.refreshLabel.Text = "Default auto refresh every";
            this.refreshValueUpDown.Location = new System.Drawing.Point(210, 70);
            this.refreshValueUpDown.Minimum = 1;
            this.refreshValueUpDown.Maximum = 60;
            this.refreshValueUpDown.Size = new System.Drawing.Size(60, 20);
            this.refreshUnitsComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.refreshUnitsComboBox.Items.AddRange(new object[] { "seconds", "minutes", "hours", "days" });
            this.refreshUnitsComboBox.Location = new System.Drawing.Point(275, 70);
            this.refreshUnitsComboBox.Size = new System.Drawing.Size(80, 20);
            this.userLabel.Location = new System.Drawing.Point(10, 103);
            this.userLabel.Size = new System.Drawing.Size(195, 20);
            this.userLabel.Text = "Internet user (SNID)";
            this.userTextBox.Location = new System.Drawing.Point(210, 100);
            this.userTextBox.Size = new System.Drawing.Size(145, 20);
            this.passwordLabel.Location = new System.Drawing.Point(10, 133);
            this.passwordLabel.Size = new System.Drawing.Size(195, 20);
            this.passwordLabel.Text = "Internet password";
            this.passwordTextBox.Location = new System.Drawing.Point(210, 130);
            this.passwordTextBox.PasswordChar = '*';
            this.passwordTextBox.Size = new System.Drawing.Size(145, 20);
            this.okButton.Location = new System.Drawing.Point(185, 165);
            this.okButton.Size = new System.Drawing.Size(80, 24);
            this.okButton.Text = "OK";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(275, 165);
            this.cancelButton.Size = new System.Drawing.Size(80, 24);
            this.cancelButton.Text = "Cancel";
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(365, 200);
            this.Controls.AddRange(new Control[] { this.autoStartCheckBox, this.autoScanCheckBox, this.autoScanUpDown, this.autoScanLabel, this.refreshLabel, this.refreshValueUpDown,
                this.refreshUnitsComboBox, this.userLabel, this.userTextBox, this.passwordLabel, this.passwordTextBox, this.okButton, this.cancelButton });
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "optionsDlg";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Options";
            this.ResumeLayout(false);
        }
        #endregion

        private void okButton_Click(object sender, System.EventArgs e)
        {
            Module.programAutoStart = autoStartCheckBox.Checked;
            Module.autoScanSerialAlarms = autoScanCheckBox.Checked;
            Module.alarmAutoScanFrequency = (int)autoScanUpDown.Value;
            Module.refreshUnits = refreshUnitsComboBox.SelectedIndex;
            Module.refreshValue = (int)refreshValueUpDown.Value;
            // The user name is trimmed, but the password is kept exactly as typed.
            Module.jabberUser = userTextBox.Text.Trim();
            Module.jabberPassword = passwordTextBox.Text;
            // Cancel closes without running this, leaving changesApplied false and Module
            // unchanged.
            changesApplied = true;
            this.Close();
        }
    }
}
