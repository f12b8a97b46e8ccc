// Stand-in for the jabber-net library, which no package registry serves: only the members that
// Simplicity2 and its unit stand-in use. JabberClient speaks XMPP over TCP 5222 to Server (SASL
// PLAIN, resource bind, roster get, initial presence); stanzas are XmlElements of Document and
// Write sends their XML. Events run on InvokeControl's thread when one is set.
using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace jabber
{
    public class JID
    {
        private string jid;

        public JID(string jid) { this.jid = jid; }

        public string User { get { int at = jid.IndexOf('@'); return at < 0 ? "" : jid.Substring(0, at); } }

        public string Bare { get { int slash = jid.IndexOf('/'); return (slash < 0 ? jid : jid.Substring(0, slash)).ToLower(); } }

        public override string ToString() { return jid; }
    }
}

namespace jabber.protocol
{
    public class Element : XmlElement
    {
        public Element(string name, XmlDocument doc) : base("", name, "jabber:client", doc) { }

        protected string GetText(string name) { XmlElement e = this[name]; return e == null ? null : e.InnerText; }

        protected void SetText(string name, string value)
        {
            XmlElement e = this[name];
            if (e == null) e = (XmlElement)AppendChild(OwnerDocument.CreateElement(name, NamespaceURI));
            e.InnerText = value;
        }

        protected JID GetJID(string name) { return new JID(GetAttribute(name)); }
    }
}

namespace jabber.protocol.client
{
    public enum MessageType { normal, chat, error }
    public enum PresenceType { available, unavailable, subscribe, subscribed, unsubscribe, unsubscribed, probe, error }
    public enum IQType { get, set, result, error }

    public class Message : jabber.protocol.Element
    {
        public Message(XmlDocument doc) : base("message", doc) { }
        public MessageType Type { set { SetAttribute("type", value.ToString()); } }
        public JID To { set { SetAttribute("to", value.ToString()); } }
        public JID From { get { return GetJID("from"); } }
        public string Body { get { return GetText("body"); } set { SetText("body", value); } }
    }

    public class Presence : jabber.protocol.Element
    {
        public Presence(XmlDocument doc) : base("presence", doc) { }

        public PresenceType Type
        {
            get { return HasAttribute("type") ? (PresenceType)Enum.Parse(typeof(PresenceType), GetAttribute("type")) : PresenceType.available; }
            set { if (value == PresenceType.available) RemoveAttribute("type"); else SetAttribute("type", value.ToString()); }
        }
        public JID To { set { SetAttribute("to", value.ToString()); } }
        public JID From { get { return GetJID("from"); } }
        public string Status { set { SetText("status", value); } }
    }
}

namespace jabber.protocol.iq
{
    using jabber.protocol.client;

    public enum Subscription { none, to, from, both, remove }

    public class RosterIQ : jabber.protocol.Element
    {
        public RosterIQ(XmlDocument doc) : base("iq", doc)
        {
            SetAttribute("id", "r" + Environment.TickCount);
            AppendChild(new Roster(doc));
        }
        public IQType Type { set { SetAttribute("type", value.ToString()); } }
        public XmlElement Query { get { return (XmlElement)FirstChild; } }
    }

    public class Roster : XmlElement
    {
        public Roster(XmlDocument doc) : base("", "query", "jabber:iq:roster", doc) { }
        public Item AddItem() { return (Item)AppendChild(new Item(OwnerDocument)); }
    }

    public class Item : XmlElement
    {
        public Item(XmlDocument doc) : base("", "item", "jabber:iq:roster", doc) { }
        public JID JID { set { SetAttribute("jid", value.ToString()); } }
        public string Nickname { get { return GetAttribute("name"); } set { SetAttribute("name", value); } }
        public Subscription Subscription
        {
            get { return HasAttribute("subscription") ? (Subscription)Enum.Parse(typeof(Subscription), GetAttribute("subscription")) : Subscription.none; }
            set { SetAttribute("subscription", value.ToString()); }
        }
    }
}

namespace jabber.client
{
    using jabber.protocol.client;
    using jabber.protocol.iq;

    public delegate void ObjectHandler(object sender);
    public delegate void ExceptionHandler(object sender, Exception ex);
    public delegate void MessageHandler(object sender, Message msg);
    public delegate void PresenceHandler(object sender, Presence pres);
    public delegate void RosterItemHandler(object sender, Item ri);

    public class JabberClient : System.ComponentModel.Component
    {
        private const string Streams = "http://etherx.jabber.org/streams";
        private TcpClient tcp;
        private Stream stream;
        private XmlReader reader;
        private bool connected;

        public string User = "", Password = "", Server = "", Resource = "Simplicity2";
        public int Port = 5222;
        /// <summary>
        /// AutoReconnect is never read, so this stub never reconnects after a drop; in jabber-net
        /// it sets the seconds to wait before reconnecting, with -1 meaning never.
        /// </summary>
        public int AutoReconnect = -1;
        public Control InvokeControl;
        public XmlDocument Document = new XmlDocument();
        public event ObjectHandler OnAuthenticate, OnDisconnect;
        public event ExceptionHandler OnError;
        public event MessageHandler OnMessage;
        public event PresenceHandler OnPresence;
        internal event RosterItemHandler OnRosterItem;

        public void Connect()
        {
            Thread thread = new Thread(Run);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Close()
        {
            lock (this) {
                if (stream == null) return;
                try { Send("</stream:stream>"); } catch (IOException) { }
                tcp.Close();
                stream = null;
            }
        }

        public void Write(XmlElement element) { Send(element.OuterXml); }

        private void Send(string xml)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(xml);
            lock (this) { if (stream != null) stream.Write(bytes, 0, bytes.Length); }
        }

        private void Raise(Delegate handler, params object[] args)
        {
            if (handler == null) return;
            if (InvokeControl != null && InvokeControl.IsHandleCreated) InvokeControl.BeginInvoke(handler, args);
            else if (InvokeControl == null) handler.DynamicInvoke(args);
        }

        private void Run()
        {
            try {
                lock (this) {
                    tcp = new TcpClient(Server, Port);
                    stream = tcp.GetStream();
                }
                OpenStream();
                Send("<auth xmlns='urn:ietf:params:xml:ns:xmpp-sasl' mechanism='PLAIN'>"
                    + Convert.ToBase64String(Encoding.UTF8.GetBytes("\0" + User + "\0" + Password)) + "</auth>");
                // A refused login raises OnError here; jabber-net reports that through its
                // separate OnAuthError event.
                if (Next().LocalName != "success") throw new Exception("Authentication failed for " + User + "@" + Server);
                OpenStream();
                Send("<iq type='set' id='bind'><bind xmlns='urn:ietf:params:xml:ns:xmpp-bind'><resource>" + Resource + "</resource></bind></iq>");
                while (Next().GetAttribute("id") != "bind") { }
                Send("<iq type='get' id='roster'><query xmlns='jabber:iq:roster'/></iq>");
                Send("<presence/>");
                connected = true;
                Raise(OnAuthenticate, this);
                for (XmlElement el = Next(); el != null; el = Next()) Dispatch(el);
            }
            catch (Exception ex) {
                if (!connected) Raise(OnError, this, ex);
            }
            lock (this) {
                if (stream != null) tcp.Close();
                stream = null;
            }
            if (connected) {
                connected = false;
                Raise(OnDisconnect, this);
            }
        }

        private void OpenStream()
        {
            Send("<?xml version='1.0'?><stream:stream to='" + Server + "' xmlns='jabber:client' xmlns:stream='" + Streams + "' version='1.0'>");
            reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit });
            reader.MoveToContent();
            Next();     // the stream's features
        }

        // The next child of the stream, or null when the stream ends. Elements are built from the
        // reader by hand: XmlDocument.ReadNode reads on past the element and would wait for more.
        private XmlElement Next()
        {
            do {
                if (!reader.Read()) return null;
            } while (reader.NodeType != XmlNodeType.Element && reader.NodeType != XmlNodeType.EndElement);
            return reader.NodeType == XmlNodeType.Element ? ReadElement() : null;
        }

        private XmlElement ReadElement()
        {
            XmlElement el = Document.CreateElement(reader.Prefix, reader.LocalName, reader.NamespaceURI);
            bool empty = reader.IsEmptyElement;
            while (reader.MoveToNextAttribute())
                if (reader.Prefix != "xmlns" && reader.Name != "xmlns") el.SetAttribute(reader.LocalName, reader.Value);
            reader.MoveToElement();
            while (!empty && reader.Read() && reader.NodeType != XmlNodeType.EndElement) {
                if (reader.NodeType == XmlNodeType.Element) el.AppendChild(ReadElement());
                else if (reader.NodeType == XmlNodeType.Text || reader.NodeType == XmlNodeType.CDATA) el.AppendChild(Document.CreateTextNode(reader.Value));
            }
            return el;
        }

        private void Dispatch(XmlElement el)
        {
            // Messages without a body are dropped here, while jabber-net raises OnMessage for
            // every message stanza.
            if (el.LocalName == "message" && el["body"] != null) {
                Message msg = new Message(Document);
                Copy(el, msg);
                Raise(OnMessage, this, msg);
            }
            else if (el.LocalName == "presence") {
                Presence pres = new Presence(Document);
                Copy(el, pres);
                Raise(OnPresence, this, pres);
            }
            else if (el.LocalName == "iq" && el["query", "jabber:iq:roster"] != null) {
                foreach (XmlElement child in el["query", "jabber:iq:roster"].ChildNodes) {
                    Item item = new Item(Document);
                    Copy(child, item);
                    Raise(OnRosterItem, this, item);
                }
                if (el.GetAttribute("type") == "set") Send("<iq type='result' id='" + el.GetAttribute("id") + "'/>");
            }
        }

        private void Copy(XmlElement from, XmlElement to)
        {
            foreach (XmlAttribute a in from.Attributes) to.SetAttribute(a.LocalName, a.Value);
            foreach (XmlNode n in from.ChildNodes) to.AppendChild(Document.ImportNode(n, true));
        }
    }

    public class RosterManager : System.ComponentModel.Component
    {
        public event RosterItemHandler OnRosterItem;

        public JabberClient Client
        {
            set { value.OnRosterItem += delegate(object sender, Item ri) { if (OnRosterItem != null) OnRosterItem(this, ri); }; }
        }
    }

    public class PresenceManager : System.ComponentModel.Component
    {
        private Hashtable available = new Hashtable();

        public JabberClient Client
        {
            set {
                value.OnPresence += delegate(object sender, Presence pres) {
                    if (pres.Type == PresenceType.available) available[pres.From.Bare] = true;
                    else if (pres.Type == PresenceType.unavailable) available.Remove(pres.From.Bare);
                };
            }
        }

        public bool IsAvailable(JID jid) { return available.ContainsKey(jid.Bare); }
    }
}
