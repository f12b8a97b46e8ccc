/*
 * Shows the alarm list in a grid and lets the user refresh, clear, print or export it as CSV, or
 * pick an alarm row to return. Each row's description comes from Alarms.xml by device type and
 * alarm number, with a default group as fallback. The list and connection tree are the caller's
 * own objects, so clearing changes them directly. Double-clicking stores the row's first two
 * column values in public fields before closing.
 */
using System;
using System.IO;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Xml;

namespace Simplicity2
{
    public partial class showAlarmsDlg : System.Windows.Forms.Form
    {
        private System.Windows.Forms.DataGrid dataGrid1;
        private System.Data.DataTable dataTable1;
        private System.Windows.Forms.Button refreshBtn;
        private System.Windows.Forms.Button clearBtn;
        public ArrayList alarmList;
        public ArrayList globalConnections;
        public TreeNode myConnections;
        public string connectionName;
        public string deviceName;
        public string programDirectory;
        private System.Windows.Forms.Button printBtn;
        private System.Windows.Forms.PrintDialog printDialog1;
        private System.Drawing.Printing.PrintDocument printDocument1;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.Button ExportToCSVBtn;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public showAlarmsDlg(ArrayList alarmList1, string programDirectory1, ArrayList globalConnections1, TreeNode myConnections1)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // Stores references, not copies: the alarm list and tree nodes are shared with the
            // caller.
            alarmList = alarmList1;
            programDirectory = programDirectory1;
            globalConnections = globalConnections1;
            myConnections = myConnections1;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
        private void showAlarmsDlg_Load(object sender, System.EventArgs e)
        {
            // Empty strings tell the caller that no row was chosen, unless a double-click sets
            // them.
            connectionName = "";
            deviceName = "";
            addCustomDataTableStyle();

            dataTable1 = new DataTable("Simplicity");
            dataGrid1.DataSource = dataTable1;

            dataTable1.Columns.Add("Connection", Type.GetType("System.String") );
            dataTable1.Columns.Add("Device", Type.GetType("System.String") );
            dataTable1.Columns.Add("Alarm", Type.GetType("System.String") );
            dataTable1.Columns.Add("Time", Type.GetType("System.String") );
            dataTable1.Columns.Add("Device Type", Type.GetType("System.String") );
            dataTable1.Columns.Add("Device Address", Type.GetType("System.String") );

            // The "Device Type" column is never filled, so it stays empty in every row.
            addAlarmsToGrid();
        }

        private void dataGrid1_Resize(object sender, System.EventArgs e)
        {
            addCustomDataTableStyle();
        }
        private void addAlarmsToGrid()
        {
            DataRow tempRow;
            Alarm tempAlarm;

            // Each alarm row calls getAlarmDescription, which reloads Alarms.xml every time.
            for (int x = 0; x < alarmList.Count; x++)
            {
                tempRow = dataTable1.NewRow();
                tempAlarm = (Alarm)alarmList[x];

                // Start-up marker entries get no device, alarm or address text, only the
                // connection field and time.
                if (tempAlarm.connectionName.Equals("[Software Started]"))
                {
                    tempRow["Connection"] = tempAlarm.connectionName;
                    tempRow["Device"] = "";
                    tempRow["Alarm"] = "";
                    tempRow["Time"] = Convert.ToString(tempAlarm.when);
                    tempRow["Device Address"] = "";
                }
                else
                {
                    tempRow["Connection"] = tempAlarm.connectionName;
                    tempRow["Device"] = tempAlarm.deviceName;
                    tempRow["Time"] = Convert.ToString(tempAlarm.when);
                    tempRow["Device Address"] = Convert.ToString(tempAlarm.deviceAddress);
                    tempRow["Alarm"] = getAlarmDescription(tempAlarm.deviceType, tempAlarm.alarmType);
                }
                dataTable1.Rows.Add(tempRow);
            }//for
        }//addAlarmsToGrid
        /// <summary>
        /// Numbers are compared as strings: deviceType 5 and alarmType 2 match ID="5" and
        /// number="2". The loops do not break, so the last match wins. A missing or empty
        /// description falls back to the group whose ID is "default". That group must exist
        /// whenever the fallback is reached, and every group and entry needs the attributes read
        /// here.
        /// </summary>
        private string getAlarmDescription(int deviceType, int alarmType)
        {
            XmlNode groups, child, defaultNode = null;
            XmlDocument alarmsFile = new XmlDocument();
            alarmsFile.Load(programDirectory + "Alarms.xml");
            string returnString = "";
            XmlNode childNode;
            groups = alarmsFile.DocumentElement;
            for (int x1 = 0; x1 < groups.ChildNodes.Count; x1++)
            {
                childNode = groups.ChildNodes[x1];
                if (childNode.Attributes.GetNamedItem("ID").Value.Equals(Convert.ToString(deviceType)))
                {
                    for (int y1 = 0; y1 < childNode.ChildNodes.Count; y1++)
                    {
                        child = childNode.ChildNodes[y1];
                        if (child.Attributes.GetNamedItem("number").Value.Equals(Convert.ToString(alarmType)))
                        {
                            returnString = child.Attributes.GetNamedItem("description").Value;
                        }//if
                    }//for
                }//if
                else if (childNode.Attributes.GetNamedItem("ID").Value.Equals("default"))
                {
                    defaultNode = childNode;
                }
            }//for                     
            // Also reached when the matching entry's description is itself empty.
            if (returnString == "")
            {
                for (int x1 = 0; x1 < defaultNode.ChildNodes.Count; x1++)
                {
                    child = defaultNode.ChildNodes[x1];
                    if (child.Attributes.GetNamedItem("number").Value.Equals(Convert.ToString(alarmType)))
                    {
                        returnString = child.Attributes.GetNamedItem("description").Value;
                    }//if
                }//for
            }
            return returnString;
        }//getAlarmDescription

        private void doubleClickGrid(object sender, System.EventArgs e)
        {
            DataGridCell currentCell;
            currentCell = dataGrid1.CurrentCell;
            // Reads the first two grid columns of the current row and closes the form, so the
            // caller can find that connection and device.
            connectionName = (string)dataGrid1[currentCell.RowNumber, 0];
            deviceName = (string)dataGrid1[currentCell.RowNumber, 1];

            this.Close();
        }

        private void refreshBtn_Click(object sender, System.EventArgs e)
        {
            dataTable1.Rows.Clear();
            addAlarmsToGrid();
        }

        private void clearBtn_Click(object sender, System.EventArgs e)
        {
            // This clears the caller's list too, because the reference is shared.
            alarmList.Clear();
            dataTable1.Rows.Clear();
            TreeNode deviceNode, currentTreeNode;

            for (int x1 = 0; x1 < myConnections.Nodes.Count; x1++)
            {
                currentTreeNode = myConnections.Nodes[x1];
                for (int x2 = 0; x2 < currentTreeNode.Nodes.Count; x2++)
                {
                    deviceNode = currentTreeNode.Nodes[x2];
                    // Resets each device's icon to image 3 and clears its active alarm flag, for
                    // every device under every connection.
                    deviceNode.ImageIndex = 3;
                    deviceNode.SelectedImageIndex = 3;
                    ((Device)deviceNode.Tag).activeAlarm = 0;
                }//for
            }//for
            // Marks data as changed, since the alarm list was emptied.
            Module.fileChanged = true;
        }

        private void printBtn_Click(object sender, System.EventArgs e)
        {
            try
            {
                if (printDialog1.ShowDialog() == DialogResult.OK)
                {
                    // Prints only when the dialog is confirmed. Any exception from either step is
                    // shown instead of propagating.
                    printDocument1.Print();
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.ToString(),"Print Error", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private void ExportToCSVBtn_Click(object sender, System.EventArgs e)
        {
            saveFileDialog1.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + "\\My Simplicity Data";
            saveFileDialog1.Filter = "Comma Delimited(*.csv)|*.csv|All files (*.*)|*.*";
            // The result is ignored here: the file is written by the FileOk handler below.
            saveFileDialog1.ShowDialog();
        }

        private void saveAsFileDialog1_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // File.CreateText replaces any existing file. The finally block closes the writer even
            // if a lookup throws partway, leaving a partial file.
            StreamWriter file = File.CreateText(saveFileDialog1.FileName);
            file.WriteLine("\"Connection Name\",\"Device Name\",\"Alarm\",\"Date/Time\",\"Device Address\",");
            Alarm tempAlarm;
            try
            {
                for (int x1 = 0; x1 < alarmList.Count; x1++)
                {
                    tempAlarm = (Alarm)alarmList[x1];
                    // Reads alarmList rather than the grid, so start-up markers also get a looked-up
                    // description here. Each field is wrapped in double quotes, a quote in a name is
                    // doubled, and every line ends with a comma, matching the header.
                    file.WriteLine("\""+tempAlarm.connectionName.Replace("\"", "\"\"") +"\""+","+ "\""+tempAlarm.deviceName.Replace("\"", "\"\"") +"\""+","+ "\""+getAlarmDescription(tempAlarm.deviceType, tempAlarm.alarmType) +"\""+","+ "\""+tempAlarm.when +"\""+","+ "\""+tempAlarm.deviceAddress +"\""+",");
                }
            }
            finally
            {
                file.Close();
            }
        }


    }
}
