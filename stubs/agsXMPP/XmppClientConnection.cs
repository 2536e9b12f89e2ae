// Stand-in for the agsXMPP library (not served by NuGet): a small XMPP client over TCP with SASL
// PLAIN, resource binding, roster, presence, iq and messages. Events are raised on its reader thread.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using agsXMPP.Factory;
using agsXMPP.Net;
using agsXMPP.protocol.client;
using agsXMPP.protocol.extensions.caps;
using agsXMPP.protocol.iq.disco;
using agsXMPP.protocol.iq.roster;
using agsXMPP.Xml.Dom;

namespace agsXMPP.Net
{
    public enum SocketConnectionType { Direct }
}

namespace agsXMPP
{
    public enum XmppConnectionState { Disconnected, Connecting, Connected, Authenticating, Binding, SessionStarted }

    public delegate void XmppConnectionStateHandler(object sender, XmppConnectionState state);
    public delegate void ErrorHandler(object sender, Exception ex);
    public delegate void XmppElementHandler(object sender, Element e);
    public delegate void IqHandler(object sender, IQ iq);
    public delegate void PresenceHandler(object sender, Presence pres);
    public delegate void MessageHandler(object sender, Message msg);
    public delegate void RosterHandler(object sender, RosterItem item);
    public delegate void XmlHandler(object sender, string xml);

    public class IqGrabber
    {
        private readonly XmppClientConnection _connection;

        public IqGrabber(XmppClientConnection connection)
        {
            _connection = connection;
        }

        /// <summary>
        /// Only sends the iq. agsXMPP's IqGrabber also offers SendIq overloads that register a
        /// callback for the matching answer, which this stub lacks.
        /// </summary>
        public void SendIq(IQ iq)
        {
            _connection.Send(iq);
        }
    }

    public class XmppClientConnection
    {
        private readonly object _lock = new object();
        private TcpClient _client;
        private NetworkStream _stream;
        private XmlReader _reader;
        private bool _closing;

        /// <summary>
        /// The connection type argument is ignored; every connection here is a plain TCP socket.
        /// </summary>
        public XmppClientConnection(SocketConnectionType type)
        {
            Port = 5222;
            IqGrabber = new IqGrabber(this);
            DiscoInfo = new DiscoInfo();
            Capabilities = new Capabilities();
        }

        public string Username { get; set; }
        public string Password { get; set; }
        public string Server { get; set; }
        public string Resource { get; set; }
        public int Port { get; set; }
        /// <summary>
        /// UseSSL, RegisterAccount, AutoResolveConnectServer and UseCompression are stored but
        /// never read in this stub. agsXMPP uses them for SSL, in-band registration, SRV lookup of
        /// the connect server and stream compression.
        /// </summary>
        public bool UseSSL { get; set; }
        public bool RegisterAccount { get; set; }
        public bool AutoResolveConnectServer { get; set; }
        public bool UseCompression { get; set; }
        public bool EnableCapabilities { get; set; }
        public bool AutoPresence { get; set; }
        public bool AutoRoster { get; set; }
        public Jid MyJID { get; private set; }
        public Capabilities Capabilities { get; set; }
        public DiscoInfo DiscoInfo { get; set; }
        public IqGrabber IqGrabber { get; private set; }

        public event XmppConnectionStateHandler OnXmppConnectionStateChanged;
        public event ErrorHandler OnError;
        public event ErrorHandler OnSocketError;
        public event XmppElementHandler OnAuthError;
        public event IqHandler OnIq;
        public event PresenceHandler OnPresence;
        public event MessageHandler OnMessage;
        public event RosterHandler OnRosterItem;
        public event XmlHandler OnReadXml;
        public event XmlHandler OnWriteXml;

        public void UpdateCapsVersion()
        {
            Capabilities.Hash = "sha-1";
            Capabilities.Version = DiscoInfo.ComputeCapsVersion();
        }

        /// <summary>
        /// Connects, logs in and reads the stream on a thread of its own.
        /// </summary>
        public void Open()
        {
            MyJID = new Jid(Username, Server, Resource);
            _closing = false;
            new Thread(Run) { IsBackground = true, Name = "xmpp " + MyJID }.Start();
        }

        public void Close()
        {
            lock (_lock)
            {
                if (_stream == null) return;
                _closing = true;
            }
            Send("</stream:stream>");
            _client.Close();
        }

        /// <summary>
        /// An available presence carries the caps element when capabilities are enabled.
        /// </summary>
        public void Send(Element element)
        {
            var presence = element as Presence;
            if (presence != null && EnableCapabilities && presence.Type == PresenceType.available && presence.Capabilities == null)
                presence.AddChild(Capabilities);
            Send(element.ToString());
        }

        private void Send(string xml)
        {
            lock (_lock)
            {
                if (_stream == null) return;
                var bytes = Encoding.UTF8.GetBytes(xml);
                _stream.Write(bytes, 0, bytes.Length);
            }
            if (OnWriteXml != null) OnWriteXml(this, xml);
        }

        private void Run()
        {
            try
            {
                SetState(XmppConnectionState.Connecting);
                _client = new TcpClient();
                _client.Connect(Server, Port);
                lock (_lock) _stream = _client.GetStream();
                SetState(XmppConnectionState.Connected);
                if (Login()) Listen();
            }
            catch (Exception ex)
            {
                if (_closing) { }
                else if (ex is IOException || ex is SocketException) { if (OnSocketError != null) OnSocketError(this, ex); }
                else if (OnError != null) OnError(this, ex);
            }
            finally
            {
                lock (_lock) _stream = null;
                _client.Close();
                SetState(XmppConnectionState.Disconnected);
            }
        }

        private bool Login()
        {
            OpenStream();
            Next();
            SetState(XmppConnectionState.Authenticating);
            // Always sends SASL PLAIN over an unencrypted stream and discards the offered features
            // unread. agsXMPP, by contrast, negotiates StartTLS and chooses among the mechanisms
            // the server offers.
            var auth = new Element("auth", Ns.SASL) { Value = Convert.ToBase64String(Encoding.UTF8.GetBytes("\0" + Username + "\0" + Password)) };
            auth.SetAttribute("mechanism", "PLAIN");
            Send(auth);
            var answer = Next();
            if (answer.TagName != "success")
            {
                if (OnAuthError != null) OnAuthError(this, answer);
                _closing = true;
                return false;
            }
            OpenStream();
            var features = Next();
            SetState(XmppConnectionState.Binding);
            var bind = new Element("bind", Ns.BIND);
            bind.SetTag("resource", Resource);
            var bindIq = new IQ(IqType.set) { Id = "bind" };
            bindIq.AddChild(bind);
            Send(bindIq);
            MyJID = new Jid(Next().SelectSingleElement("bind").GetTag("jid"));
            var session = features.SelectSingleElement("session");
            if (session != null && session.SelectSingleElement("optional") == null)
            {
                var sessionIq = new IQ(IqType.set) { Id = "session" };
                sessionIq.AddChild(new Element("session", Ns.SESSION));
                Send(sessionIq);
                Next();
            }
            SetState(XmppConnectionState.SessionStarted);
            if (AutoRoster)
            {
                var rosterIq = new IQ(IqType.get) { Id = "roster" };
                rosterIq.AddChild(new Element("query", Ns.ROSTER));
                Send(rosterIq);
            }
            if (AutoPresence) Send(new Presence());
            return true;
        }

        private void OpenStream()
        {
            Send(string.Format("<?xml version='1.0'?><stream:stream to='{0}' xmlns='{1}' xmlns:stream='{2}' version='1.0'>", Server, Ns.CLIENT, Ns.STREAM));
            _reader = XmlReader.Create(_stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, IgnoreWhitespace = true });
        }

        private void Listen()
        {
            while (true)
            {
                var element = Next();
                var iq = element as IQ;
                if (iq != null) HandleIq(iq);
                else if (element is Presence) { if (OnPresence != null) OnPresence(this, (Presence) element); }
                else if (element is Message) { if (OnMessage != null) OnMessage(this, (Message) element); }
                else if (element.Namespace == Ns.STREAM && element.TagName == "error")
                    throw new InvalidOperationException("Stream error: " + element);
            }
        }

        /// <summary>
        /// Roster results and pushes raise OnRosterItem for each item; a push is acknowledged.
        /// </summary>
        private void HandleIq(IQ iq)
        {
            if (iq.Query != null && iq.Query.Namespace == Ns.ROSTER && (iq.Type == IqType.result || iq.Type == IqType.set))
            {
                foreach (var item in iq.Query.ChildNodes)
                    if (OnRosterItem != null) OnRosterItem(this, (RosterItem) item);
                if (iq.Type == IqType.set) Send(new IQ(IqType.result) { Id = iq.Id });
            }
            if (OnIq != null) OnIq(this, iq);
        }

        /// <summary>
        /// Reads the next element below the stream's root.
        /// </summary>
        private Element Next()
        {
            while (_reader.Read())
            {
                if (_reader.NodeType == XmlNodeType.EndElement && _reader.Depth == 0) break;
                if (_reader.NodeType != XmlNodeType.Element || _reader.Depth == 0) continue;
                var element = Read();
                if (OnReadXml != null) OnReadXml(this, element.ToString());
                return element;
            }
            throw new IOException("The server closed the stream");
        }

        private Element Read()
        {
            var element = ElementFactory.GetElement(_reader.LocalName, _reader.NamespaceURI);
            bool empty = _reader.IsEmptyElement;
            while (_reader.MoveToNextAttribute())
            {
                if (_reader.Prefix != "xmlns" && _reader.Name != "xmlns") element.SetAttribute(_reader.Name, _reader.Value);
            }
            if (empty) return element;
            while (_reader.Read())
            {
                if (_reader.NodeType == XmlNodeType.Element) element.AddChild(Read());
                else if (_reader.NodeType == XmlNodeType.Text || _reader.NodeType == XmlNodeType.CDATA) element.Value += _reader.Value;
                else if (_reader.NodeType == XmlNodeType.EndElement) return element;
            }
            throw new IOException("The server closed the stream");
        }

        private void SetState(XmppConnectionState state)
        {
            if (OnXmppConnectionStateChanged != null) OnXmppConnectionStateChanged(this, state);
        }
    }
}
