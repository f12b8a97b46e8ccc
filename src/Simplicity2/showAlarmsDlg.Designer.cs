using System;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace Simplicity2
{
    public partial class showAlarmsDlg
    {
        /// <summary>
        /// The grid row that the next printed page starts with.
        /// </summary>
        private int printRow;

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.dataGrid1 = new System.Windows.Forms.DataGrid();
            this.refreshBtn = new System.Windows.Forms.Button();
            this.clearBtn = new System.Windows.Forms.Button();
            this.printBtn = new System.Windows.Forms.Button();
            this.ExportToCSVBtn = new System.Windows.Forms.Button();
            this.printDialog1 = new System.Windows.Forms.PrintDialog();
            this.printDocument1 = new System.Drawing.Printing.PrintDocument();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.SuspendLayout();
            // 
            // dataGrid1
            // 
            this.dataGrid1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.dataGrid1.CaptionVisible = false;
            this.dataGrid1.Location = new System.Drawing.Point(0, 0);
            this.dataGrid1.Name = "dataGrid1";
            this.dataGrid1.Size = new System.Drawing.Size(720, 330);
            this.dataGrid1.DoubleClick += new System.EventHandler(this.doubleClickGrid);
            this.dataGrid1.Resize += new System.EventHandler(this.dataGrid1_Resize);
            // 
            // buttons
            // 
            this.refreshBtn.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.refreshBtn.Location = new System.Drawing.Point(10, 340);
            this.refreshBtn.Size = new System.Drawing.Size(100, 24);
            this.refreshBtn.Text = "Refresh";
            this.refreshBtn.Click += new System.EventHandler(this.refreshBtn_Click);
            this.clearBtn.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.clearBtn.Location = new System.Drawing.Point(120, 340);
            this.clearBtn.Size = new System.Drawing.Size(100, 24);
            this.clearBtn.Text = "Clear";
            this.clearBtn.Click += new System.EventHandler(this.clearBtn_Click);
            this.printBtn.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.printBtn.Location = new System.Drawing.Point(230, 340);
            this.printBtn.Size = new System.Drawing.Size(100, 24);
            this.printBtn.Text = "Print";
            this.printBtn.Click += new System.EventHandler(this.printBtn_Click);
            this.ExportToCSVBtn.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.ExportToCSVBtn.Location = new System.Drawing.Point(340, 340);
            this.ExportToCSVBtn.Size = new System.Drawing.Size(120, 24);
            this.ExportToCSVBtn.Text = "Export to CSV";
            this.ExportToCSVBtn.Click += new System.EventHandler(this.ExportToCSVBtn_Click);
            // 
            // printDialog1, printDocument1, saveFileDialog1
            // 
            this.printDialog1.Document = this.printDocument1;
            this.printDocument1.DocumentName = "Simplicity Alarms";
            this.printDocument1.BeginPrint += new System.Drawing.Printing.PrintEventHandler(this.printDocument1_BeginPrint);
            this.printDocument1.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.printDocument1_PrintPage);
            this.saveFileDialog1.DefaultExt = "csv";
            this.saveFileDialog1.FileOk += new System.ComponentModel.CancelEventHandler(this.saveAsFileDialog1_FileOk);
            // 
            // showAlarmsDlg
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(720, 372);
            this.Controls.Add(this.dataGrid1);
            this.Controls.Add(this.refreshBtn);
            this.Controls.Add(this.clearBtn);
            this.Controls.Add(this.printBtn);
            this.Controls.Add(this.ExportToCSVBtn);
            this.Name = "showAlarmsDlg";
            this.Text = "Alarms";
            this.Load += new System.EventHandler(this.showAlarmsDlg_Load);
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Shows the six alarm columns, sharing the grid's width.
        /// </summary>
        private void addCustomDataTableStyle()
        {
            string[] columns = { "Connection", "Device", "Alarm", "Time", "Device Type", "Device Address" };
            DataGridTableStyle tableStyle = new DataGridTableStyle();
            tableStyle.MappingName = "Simplicity";
            int width = (dataGrid1.ClientSize.Width - tableStyle.RowHeaderWidth - 20) / columns.Length;
            foreach (string name in columns)
            {
                DataGridTextBoxColumn column = new DataGridTextBoxColumn();
                column.MappingName = name;
                column.HeaderText = name;
                column.Width = Math.Max(width, 50);
                tableStyle.GridColumnStyles.Add(column);
            }
            dataGrid1.TableStyles.Clear();
            dataGrid1.TableStyles.Add(tableStyle);
        }

        private void printDocument1_BeginPrint(object sender, PrintEventArgs e)
        {
            printRow = 0;
        }

        /// <summary>
        /// Prints the grid's rows, one line each, over as many pages as they need.
        /// </summary>
        private void printDocument1_PrintPage(object sender, PrintPageEventArgs e)
        {
            Font font = this.Font;
            float y = e.MarginBounds.Top;
            for (; printRow < dataTable1.Rows.Count && y + font.GetHeight(e.Graphics) <= e.MarginBounds.Bottom; printRow++)
            {
                e.Graphics.DrawString(string.Join("   ", Array.ConvertAll(dataTable1.Rows[printRow].ItemArray, Convert.ToString)), font, Brushes.Black, e.MarginBounds.Left, y);
                y += font.GetHeight(e.Graphics);
            }
            e.HasMorePages = printRow < dataTable1.Rows.Count;
        }
    }
}
