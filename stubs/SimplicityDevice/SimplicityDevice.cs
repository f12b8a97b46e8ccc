// Stand-in for Simplicity units and their transporter, which are devices and cannot be had here.
// The units come from a small XML file:
//   <units [buildingName=".." addressLine1=".." ...]>
//     <unit address="1" boardType="20" name="Boiler" alarm="0"><register number="16" value="215"/></unit>
//   </units>
// Registers: 0 board type, 1 active alarm, 2-9 name (two characters a register), the rest from the
// file. Function 03 reads registers and 06 writes one; every write is saved back to the file. An
// address with no unit does not answer.
//   SimplicityDevice units.xml                               serial: frames on stdin/stdout, one a line
//   SimplicityDevice units.xml snid password pcUser level    transporter: logs in to chat.example
using System;
using System.Text;
using System.Xml;
using jabber;
using jabber.client;
using jabber.protocol.client;

public class SimplicityDevice
{
    // Building information fields 80..8B, as the root's attributes.
    private static readonly string[] buildingFields = { "buildingName", "addressLine1", "addressLine2", "city", "state", "zipCode",
        "contact1", "contact1Office", "contact1Mobile", "contact2", "contact2Office", "contact2Mobile" };
    private static XmlDocument units = new XmlDocument();
    private static string unitsFile;
    private static int securityLevel;

    public static void Main(string[] args)
    {
        unitsFile = args[0];
        units.Load(unitsFile);
        if (args.Length == 1)
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string reply = Answer(line);
                if (reply != null)
                {
                    Console.Write(reply + "\r\n");
                    Console.Out.Flush();
                }
            }
            return;
        }
        securityLevel = Convert.ToInt32(args[4]);
        JabberClient client = new JabberClient();
        client.Server = "chat.example";
        client.User = args[1];
        client.Password = args[2];
        client.Resource = "transporter";
        client.OnAuthenticate += delegate(object sender)
        {
            Presence subscribe = new Presence(client.Document);
            subscribe.To = new JID(args[3] + "@chat.example");
            subscribe.Type = PresenceType.subscribe;
            client.Write(subscribe);
        };
        client.OnPresence += delegate(object sender, Presence pres)
        {
            if (pres.Type == PresenceType.subscribe)
            {
                Presence subscribed = new Presence(client.Document);
                subscribed.To = new JID(pres.From.Bare);
                subscribed.Type = PresenceType.subscribed;
                client.Write(subscribed);
            }
        };
        client.OnMessage += delegate(object sender, Message msg)
        {
            foreach (string reply in Transport(msg.Body))
            {
                Message answer = new Message(client.Document);
                answer.To = msg.From;
                answer.Type = MessageType.chat;
                answer.Body = reply;
                client.Write(answer);
            }
        };
        client.OnError += delegate(object sender, Exception ex) { Console.Error.WriteLine(ex.Message); Environment.Exit(1); };
        client.OnDisconnect += delegate(object sender) { Environment.Exit(0); };
        client.Connect();
        System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
    }

    // The transporter's own frames (address FF, function 2B); any other address goes to its units.
    private static string[] Transport(string frame)
    {
        string hex = Check(frame);
        if (hex == null)
            return new string[0];
        if (!hex.StartsWith("FF2B"))
        {
            string reply = Answer(frame);
            return reply == null ? new string[0] : new string[] { reply };
        }
        if (hex.StartsWith("FF2B83"))
            return new string[] { Frame("FF2B83" + securityLevel.ToString("X2")) };
        if (hex.StartsWith("FF2B9003"))
        {
            string[] replies = new string[buildingFields.Length];
            for (int i = 0; i < buildingFields.Length; i++)
            {
                string text = units.DocumentElement.GetAttribute(buildingFields[i]);
                if (text.Length == 0)
                    text = " ";
                string data = BitConverter.ToString(Encoding.ASCII.GetBytes(text)).Replace("-", "");
                replies[i] = Frame("FF2B9003" + (0x80 + i).ToString("X2") + (text.Length - 1).ToString("X2") + data);
            }
            return replies;
        }
        if (hex.StartsWith("FF2B9004") && hex.Length >= 12)
        {
            int field = Convert.ToInt32(hex.Substring(8, 2), 16) - 0x80;
            if (field >= 0 && field < buildingFields.Length)
            {
                units.DocumentElement.SetAttribute(buildingFields[field], Ascii(hex.Substring(12)).Trim());
                units.Save(unitsFile);
            }
            return new string[] { Frame(hex.Substring(0, 10)) };
        }
        return new string[0];
    }

    // A unit's answer to a read (03) or write (06) frame, or null when no unit has that address.
    private static string Answer(string frame)
    {
        string hex = Check(frame);
        if (hex == null || hex.Length < 12)
            return null;
        XmlElement unit = (XmlElement)units.SelectSingleNode("/units/unit[@address='" + Convert.ToInt32(hex.Substring(0, 2), 16) + "']");
        if (unit == null)
            return null;
        int register = Convert.ToInt32(hex.Substring(4, 4), 16);
        int value = Convert.ToInt32(hex.Substring(8, 4), 16);
        if (hex.Substring(2, 2) == "06")
        {
            Write(unit, register, value);
            return Frame(hex);
        }
        if (hex.Substring(2, 2) != "03")
            return null;
        StringBuilder reply = new StringBuilder(hex.Substring(0, 4) + (value * 2).ToString("X2"));
        for (int i = register; i < register + value; i++)
            reply.Append(Read(unit, i).ToString("X4"));
        return Frame(reply.ToString());
    }

    private static int Read(XmlElement unit, int register)
    {
        string name = unit.GetAttribute("name").PadRight(16, '\0');
        if (register == 0)
            return Convert.ToInt32(unit.GetAttribute("boardType"));
        if (register == 1)
            return Convert.ToInt32(unit.GetAttribute("alarm"));
        if (register < 10)
            return name[register * 2 - 4] << 8 | name[register * 2 - 3];
        XmlElement stored = (XmlElement)unit.SelectSingleNode("register[@number='" + register + "']");
        return stored == null ? 0 : Convert.ToInt32(stored.GetAttribute("value"));
    }

    private static void Write(XmlElement unit, int register, int value)
    {
        if (register == 1)
            unit.SetAttribute("alarm", value.ToString());
        else if (register >= 10)
        {
            XmlElement stored = (XmlElement)unit.SelectSingleNode("register[@number='" + register + "']");
            if (stored == null)
            {
                stored = units.CreateElement("register");
                stored.SetAttribute("number", register.ToString());
                unit.AppendChild(stored);
            }
            stored.SetAttribute("value", value.ToString());
        }
        units.Save(unitsFile);
    }

    private static string Ascii(string hex)
    {
        StringBuilder text = new StringBuilder();
        for (int i = 0; i + 1 < hex.Length; i += 2)
            text.Append((char)Convert.ToByte(hex.Substring(i, 2), 16));
        return text.ToString();
    }

    private static byte Lrc(string hex)
    {
        int sum = 0;
        for (int i = 0; i + 1 < hex.Length; i += 2)
            sum += Convert.ToByte(hex.Substring(i, 2), 16);
        return (byte)(-sum);
    }

    private static string Frame(string hex)
    {
        return ":" + hex + Lrc(hex).ToString("X2");
    }

    // The hex between ':' and a correct LRC, upper case; null for anything else.
    private static string Check(string frame)
    {
        frame = (frame ?? "").Trim().ToUpper();
        if (!frame.StartsWith(":") || frame.Length < 5 || frame.Length % 2 == 0)
            return null;
        string hex = frame.Substring(1, frame.Length - 3);
        return Lrc(hex) == Convert.ToByte(frame.Substring(frame.Length - 2), 16) ? hex : null;
    }
}
