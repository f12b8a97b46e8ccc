/*
 * Sends request frames to units and reads their answers, either over a serial port or as chat
 * messages relayed by a transporter over Jabber. A frame is ':' plus hex plus a two-digit LRC.
 * sendFrame builds the frame and picks the transport from the connection type, and checkFrame
 * validates the answer. readRegisters and writeRegister build function 03 and 06 requests on top
 * of sendFrame, and the scan methods use them to fill device nodes, alarm marks and alarmList. On
 * the Jabber path, jabberSend pumps the message loop until jabberMessage sets
 * Module.messageTransferDone, handing the answer over through jabberReply; answers starting FF
 * update the matching connection instead.
 */
namespace Simplicity2
{
    using System;
    using System.IO.Ports;
    using System.Text;
    using System.Threading;
    using System.Collections;
    using System.Windows.Forms;

    public partial class Form1
    {
        /// <summary>
        /// Building information fields 80..8B of the transporter frames, in the order that
        /// updateBuildingInfoBtn_Click writes them.
        /// </summary>
        private static readonly string[] buildingFields = { "buildingName", "addressLine1", "addressLine2", "city", "state", "zipCode",
            "contact1", "contact1Office", "contact1Mobile", "contact2", "contact2Office", "contact2Mobile" };
        /// <summary>
        /// The last unit frame a transporter sent, for the request that waits on it.
        /// </summary>
        private string jabberReply;

        #region Calculate LRC Helper Function
        /// <summary>
        /// The LRC of the bytes that the hex string spells, e.g. "0102" gives FD.
        /// </summary>
        unsafe private byte calculate_LRC2 (string hex) {
            // Two hex digits make one byte; with an odd length the last digit is dropped.
            sbyte[] bytes = new sbyte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++) {
                bytes[i] = (sbyte)Convert.ToByte (hex.Substring (i * 2, 2), 16);
            }
            // The array is pinned so the pointer passed to calculate_LRC stays valid for the whole
            // call.
            fixed (sbyte* auchMsg = bytes) {
                return calculate_LRC (auchMsg, (ushort)bytes.Length);
            }
        }
        #endregion

        #region Device Protocol
        /// <summary>
        /// Sends one frame (hex of address, function and data) to a unit of the connection and
        /// returns the hex of its answer without ':' and LRC, or null when no valid answer came.
        /// </summary>
        private string sendFrame (SimplicityConnection sc, string hex) {
            // Convert.ToString with radix 16 gives lower-case digits, and PadLeft keeps two of
            // them, so 0x0A becomes "0a"; e.g. hex "0102" gives ":0102fd". checkFrame upper-cases
            // answers, so the case of the digits does not matter.
            string frame = ":" + hex + System.Convert.ToString (calculate_LRC2 (hex), 16).PadLeft (2, '0');
            string reply = null;
            if (sc.deviceType == Module.RS232CONNECTION) {
                // A port is opened and closed for every frame; a unit that is silent for 100 ms
                // throws TimeoutException, which is swallowed and leaves reply null.
                SerialPort port = new SerialPort ("COM" + sc.serialPort, 9600);
                port.ReadTimeout = 100;
                port.NewLine = "\r\n";
                try {
                    port.Open ();
                    port.Write (frame + "\r\n");
                    reply = port.ReadLine ();
                }
                catch (TimeoutException) {
                }
                catch (Exception ex) {
                    // Other failures, such as a port that cannot be opened, are shown in the
                    // status bar, and the frame counts as unanswered.
                    statusBarPanel2.Text = "COM" + sc.serialPort + ": " + ex.Message;
                }
                // Every exception is caught above, so Close is reached on each path.
                port.Close ();
            }
            else if (Module.connectedToInternet && onlineJabberRoster.IndexOf (sc.SNID) != -1) {
                // Cleared first so that an answer left over from an earlier request cannot be
                // taken as this one's.
                jabberReply = null;
                this.jabberSend (sc.SNID, frame);
                reply = jabberReply;
            }
            reply = checkFrame (reply);
            // The first two hex digits are the unit address; an answer from another address, e.g.
            // "02..." to a request "01...", is dropped.
            return (reply != null && reply.StartsWith (hex.Substring (0, 2), StringComparison.OrdinalIgnoreCase)) ? reply : null;
        }

        /// <summary>
        /// The hex between ':' and the LRC of a frame, upper case, or null when the LRC is wrong.
        /// </summary>
        private string checkFrame (string frame) {
            // ':' plus n bytes plus the LRC is 3 + 2n characters, so a valid frame has odd length
            // and at least 5; ":0102FD" (7) passes.
            if (frame == null || !(frame = frame.Trim ().ToUpper ()).StartsWith (":") || frame.Length < 5 || frame.Length % 2 == 0) {
                return null;
            }
            string hex = frame.Substring (1, frame.Length - 3);
            return (calculate_LRC2 (hex) == Convert.ToByte (frame.Substring (frame.Length - 2), 16)) ? hex : null;
        }

        /// <summary>
        /// Sends a frame to a transporter and waits, painting, until it is answered or jabberTimer
        /// runs out.
        /// </summary>
        private void jabberSend (string snid, string frame) {
            // The flag is reset before writing, so a quick answer that sets it to 1 is not
            // overwritten. The loop ends only when the flag becomes non-zero, and DoEvents lets
            // the Jabber events, which are invoked on this form, run meanwhile.
            Module.messageTransferDone = 0;
            this.jabberWrite (snid, frame);
            this.jabberTimer.Start ();
            while (Module.messageTransferDone == 0) {
                Application.DoEvents ();
                Thread.Sleep (10);
            }
            this.jabberTimer.Stop ();
        }

        /// <summary>
        /// Request: address, 03, start and count. Answer: address, function and byte count (6
        /// digits), then 4 digits per register; e.g. address 1, start 0, count 10 sends
        /// "01030000000A" and needs at least 46 digits.
        /// </summary>
        private int[] readRegisters (SimplicityConnection sc, int address, int start, int count) {
            string reply = sendFrame (sc, address.ToString ("X2") + "03" + start.ToString ("X4") + count.ToString ("X4"));
            if (reply == null || reply.Length < 6 + count * 4) {
                return null;
            }
            int[] values = new int[count];
            for (int i = 0; i < count; i++) {
                values[i] = Convert.ToInt32 (reply.Substring (6 + i * 4, 4), 16);
            }
            return values;
        }

        /// <summary>
        /// A unit echoes a successful 06 write, so success means the answer equals the request;
        /// masking to 16 bits turns -1 into FFFF.
        /// </summary>
        private bool writeRegister (SimplicityConnection sc, int address, int register, int value) {
            string hex = address.ToString ("X2") + "06" + register.ToString ("X4") + (value & 0xFFFF).ToString ("X4");
            return hex.Equals (sendFrame (sc, hex));
        }

        /// <summary>
        /// Reads registers 0-9 of each address (1..numberDevices, or 1..247 to find lost nodes)
        /// and adds or updates a device node for each unit that answers.
        /// </summary>
        private void scanConnection (TreeNode connectionNode, bool scanAllAddresses) {
            // A connection node's Tag holds its index in globalConnections.
            SimplicityConnection sc = (SimplicityConnection)globalConnections[Convert.ToInt32 (connectionNode.Tag)];
            int lastAddress = scanAllAddresses ? 247 : sc.numberDevices;
            int found = 0;
            for (int address = 1; address <= lastAddress; address++) {
                statusBarPanel2.Text = "Scanning " + sc.name + " address " + address;
                statusBar1.Refresh ();
                int[] registers = readRegisters (sc, address, 0, 10);
                if (registers == null) {
                    continue;
                }
                found++;
                TreeNode deviceNode = null;
                // If several nodes share the address, the last one is updated.
                foreach (TreeNode node in connectionNode.Nodes) {
                    if (((Device)node.Tag).address == address) {
                        deviceNode = node;
                    }
                }
                if (deviceNode == null) {
                    deviceNode = new TreeNode ("", 3, 3);
                    deviceNode.Tag = new Device ();
                    connectionNode.Nodes.Add (deviceNode);
                }
                Device tempDevice = (Device)deviceNode.Tag;
                StringBuilder name = new StringBuilder ();
                // Registers 2 to 9 hold 16 name characters, high byte first; 0x4142 gives "AB".
                // Padding spaces and NULs are trimmed.
                for (int i = 2; i < 10; i++) {
                    name.Append ((char)(registers[i] >> 8)).Append ((char)(registers[i] & 0xFF));
                }
                tempDevice.address = address;
                tempDevice.boardType = registers[0];
                tempDevice.name = name.ToString ().Trim (' ', '\0');
                deviceNode.Text = tempDevice.name;
                // Set for every unit that answers, even when nothing changed.
                Module.fileChanged = true;
            }
            treeView1.ExpandAll ();
            statusBarPanel2.Text = "Scanned " + sc.name + ": " + found + " unit(s) answered.";
            Module.logEvent (statusBarPanel2.Text);
        }

        /// <summary>
        /// Reads the active alarm of the selected device, of every device of the selected
        /// connection, or of every device when the root is selected.
        /// </summary>
        private void scanAlarms () {
            TreeNode selectedNode = treeView1.SelectedNode;
            // Depth picks the scope: no selection or the root scans all connections under
            // treeView1.Nodes[0], a connection node scans its devices, a deeper node scans one
            // device.
            if (selectedNode == null || selectedNode.Parent == null) {
                foreach (TreeNode connectionNode in treeView1.Nodes[0].Nodes) {
                    this.scanConnectionAlarms (connectionNode);
                }
            }
            else if (selectedNode.Parent.Parent == null) {
                this.scanConnectionAlarms (selectedNode);
            }
            else {
                this.scanDeviceAlarm (selectedNode.Parent, selectedNode);
            }
        }

        /// <summary>
        /// The timed alarm scan: RS232 connections only, and only while it is switched on.
        /// </summary>
        private void autoScanAlarms () {
            if (Module.autoScanSerialAlarms) {
                foreach (TreeNode connectionNode in treeView1.Nodes[0].Nodes) {
                    if (((SimplicityConnection)globalConnections[Convert.ToInt32 (connectionNode.Tag)]).deviceType == Module.RS232CONNECTION) {
                        this.scanConnectionAlarms (connectionNode);
                    }
                }
            }
        }

        private void scanConnectionAlarms (TreeNode connectionNode) {
            foreach (TreeNode deviceNode in connectionNode.Nodes) {
                this.scanDeviceAlarm (connectionNode, deviceNode);
            }
        }

        /// <summary>
        /// Reads register 1 of a unit. A new non-zero value is recorded as an alarm, marks the
        /// node and flashes the tray icon; zero clears the mark.
        /// </summary>
        private void scanDeviceAlarm (TreeNode connectionNode, TreeNode deviceNode) {
            SimplicityConnection sc = (SimplicityConnection)globalConnections[Convert.ToInt32 (connectionNode.Tag)];
            Device tempDevice = (Device)deviceNode.Tag;
            int[] registers = readRegisters (sc, tempDevice.address, 1, 1);
            if (registers == null) {
                return;
            }
            // Only a change to a non-zero code is recorded, so the readings 5, 5, 0, 5 record two
            // alarms.
            if (registers[0] != 0 && registers[0] != tempDevice.activeAlarm) {
                Alarm newAlarm = new Alarm ();
                newAlarm.connectionName = sc.name;
                newAlarm.deviceName = tempDevice.name;
                newAlarm.alarmType = registers[0];
                newAlarm.when = DateTime.Now;
                newAlarm.deviceType = tempDevice.boardType;
                newAlarm.deviceAddress = tempDevice.address;
                alarmList.Add (newAlarm);
                Module.logEvent ("Alarm " + registers[0] + " on " + sc.name + " / " + tempDevice.name);
                alarmNotifyTimer.Start ();
            }
            tempDevice.activeAlarm = registers[0];
            // Image 3 is a normal device and 4 one in alarm; a unit that does not answer keeps its
            // old mark because of the return above.
            deviceNode.ImageIndex = deviceNode.SelectedImageIndex = (registers[0] == 0) ? 3 : 4;
        }

        /// <summary>
        /// Writes the chosen Millenium defaults into one unit: raw = (setVal - offset) / multiplier
        /// for a number; a boolean sets or clears its mask bits in the register at writeAddress.
        /// </summary>
        private void sendOptionsToMillenium (SimplicityConnection sc, Device tempDevice, ArrayList options) {
            foreach (DefaultOption option in options) {
                // Read-modify-write keeps the other bits, e.g. 0x0012 with mask 0x0004 set gives
                // 0x0016; if the read fails nothing is written.
                if (option.boolean == 1) {
                    int[] registers = readRegisters (sc, tempDevice.address, option.writeAddress, 1);
                    if (registers != null) {
                        int value = (option.setVal == 1) ? (registers[0] | option.mask) : (registers[0] & ~option.mask);
                        this.writeRegister (sc, tempDevice.address, option.writeAddress, value);
                    }
                }
                else {
                    // E.g. setVal 25, offset 5 and multiplier 2 write 10.
                    this.writeRegister (sc, tempDevice.address, option.writeAddress, Convert.ToInt32 ((option.setVal - option.offset) / option.multiplier));
                }
            }
        }
        #endregion

        #region Jabber Functions
        private void connectToInternet () {
            // While connected, the same call closes the client instead of connecting.
            if (Module.connectedToInternet) {
                jabberClient1.AutoReconnect = -1;
                jabberClient1.Close ();
                return;
            }
            jabberClient1.User = Module.jabberUser;
            jabberClient1.Password = Module.jabberPassword;
            if (this.checkUserAndSnid () && this.resolveJabberServer ()) {
                this.statusBarPanel1.Text = "Connecting...";
                jabberClient1.AutoReconnect = 30;
                serverPingTimeout = false;
                // One-shot timer: after 30000 ms serverPingTimer_Elapsed runs once
                // (Timeout.Infinite means no repeat). The loop below waits until the status text
                // leaves "Connecting..." or serverPingTimeout becomes true.
                serverPingTimer = new System.Threading.Timer (new TimerCallback (serverPingTimer_Elapsed), null, 30000, Timeout.Infinite);
                jabberClient1.Connect ();
                while (this.statusBarPanel1.Text == "Connecting..." && !serverPingTimeout) {
                    Application.DoEvents ();
                    Thread.Sleep (10);
                }
                serverPingTimer.Dispose ();
                if (serverPingTimeout) {
                    jabberClient1.Close ();
                    this.statusBarPanel1.Text = "Internet Connection Timed Out";
                }
            }
        }

        private void jabberWrite (string snid, string frame) {
            jabber.protocol.client.Message msgNode = new jabber.protocol.client.Message (Form1.jabberClient1.Document);
            msgNode.Type = jabber.protocol.client.MessageType.chat;
            // The SNID becomes the user part of the address on the fixed chat domain.
            msgNode.To = new jabber.JID (snid + "@chat.example");
            msgNode.Body = frame;
            Form1.jabberClient1.Write (msgNode);
        }

        private void jabberBulkData (string snid) {
            // Sends the building information request without waiting for an answer.
            string hex = "FF2B9003";
            this.jabberWrite (snid, ":" + hex + System.Convert.ToString (calculate_LRC2 (hex), 16).PadLeft (2, '0'));
        }

        private void jabberBulkDataWaitForReply (string snid) {
            string hex = "FF2B9003";
            // Blocks until the done flag is set, which for these answers happens only when field
            // 8B arrives.
            this.jabberSend (snid, ":" + hex + System.Convert.ToString (calculate_LRC2 (hex), 16).PadLeft (2, '0'));
        }

        /// <summary>
        /// Answers from transporters: the security level, the building information, and frames
        /// of their units.
        /// </summary>
        private void jabberMessage (object sender, jabber.protocol.client.Message msg) {
            string hex = checkFrame (msg.Body);
            if (hex == null) {
                return;
            }
            // The lower-cased user part is matched against each Jabber connection's SNID with an
            // exact comparison.
            string snid = msg.From.User.ToLower ();
            if (!hex.StartsWith ("FF")) {
                // Unit answers are kept whole, ':' and LRC included, because sendFrame runs
                // checkFrame on them again.
                jabberReply = msg.Body;
                Module.messageTransferDone = 1;
            }
            foreach (SimplicityConnection sc in globalConnections) {
                if (sc.deviceType != Module.JABBERCONNECTION || !sc.SNID.Equals (snid)) {
                    continue;
                }
                if (hex.StartsWith ("FF2B83") && hex.Length >= 8) {
                    // The byte after FF2B83 is the level, e.g. "FF2B8302" sets 2.
                    sc.securityLevel = Convert.ToInt32 (hex.Substring (6, 2), 16);
                }
                else if (hex.StartsWith ("FF2B9003") && hex.Length >= 12) {
                    // After FF2B9003, digits 8-9 give the field code (80 to 8B), digits 10-11 are
                    // skipped, and text bytes start at 12; "FF2B9003" + "80" + "00" + "4142" sets
                    // buildingName to "AB".
                    int field = Convert.ToInt32 (hex.Substring (8, 2), 16) - 0x80;
                    StringBuilder text = new StringBuilder ();
                    for (int i = 12; i + 1 < hex.Length; i += 2) {
                        text.Append ((char)Convert.ToByte (hex.Substring (i, 2), 16));
                    }
                    if (field >= 0 && field < buildingFields.Length) {
                        // The field of that name is set by reflection; codes outside 80..8B are
                        // ignored.
                        typeof (SimplicityConnection).GetField (buildingFields[field]).SetValue (sc, text.ToString ().Trim ());
                    }
                }
            }
            // 8B is the last field, contact2Mobile, so its arrival ends the wait in
            // jabberBulkDataWaitForReply.
            if (hex.StartsWith ("FF2B90038B")) {
                Module.messageTransferDone = 1;
            }
        }
        #endregion
    }
}
