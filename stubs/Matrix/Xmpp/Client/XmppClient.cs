// Replaces MatriX's XmppClient and IqFilter (Matrix.Xmpp.Client; the MatriX XMPP library is not served): a TCP
// connection to XmppDomain:Port, stream negotiation, in-band registration (XEP-0077) when RegisterNewAccount is set,
// SASL PLAIN, resource binding, the roster and initial presence, optional stream management (XEP-0198), whitespace
// keep-alives, and the events and iq reply callbacks the app's XMPP helper uses. Events are raised on the
// connection's own thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Matrix.Exceptions.Stream;
using Matrix.Net;
using Matrix.Xml;
using Matrix.Xmpp.Sasl;
using Matrix.Xmpp.Stream;

namespace Matrix.Xmpp.Client
{
    public class XmppClient
    {
        public XmppClient()
        {
            IqFilter = new IqFilter(this);
        }

        /// <summary>The server's domain: the host connected to and the domain of the account.</summary>
        public string XmppDomain { get; set; }
        public int Port { get; set; } = 5222;
        public string Username { get; set; }
        public string Password { get; set; }
        /// <summary>The resource asked for at binding; null lets the server choose.</summary>
        public string Resource { get; set; }
        /// <summary>Register the account (OnRegisterInformation, then OnRegister) before logging in; cleared once done.</summary>
        public bool RegisterNewAccount { get; set; }
        /// <summary>Ask the server for stream management (XEP-0198) after binding; the client then answers its &lt;r/&gt;.</summary>
        public bool StreamManagement { get; set; }
        /// <summary>Seconds between whitespace keep-alives once logged in (0: none).</summary>
        public int KeepAliveInterval { get; set; } = 60;

        public IqFilter IqFilter { get; }

        public event EventHandler<TextEventArgs> OnReceiveXml;
        public event EventHandler<TextEventArgs> OnSendXml;
        public event EventHandler<RegisterEventArgs> OnRegisterInformation;
        public event EventHandler<Matrix.EventArgs> OnRegister;
        public event EventHandler<IqEventArgs> OnRegisterError;
        /// <summary>The password was accepted (SASL success).</summary>
        public event EventHandler<Matrix.EventArgs> OnLogin;
        public event EventHandler<SaslEventArgs> OnAuthError;
        /// <summary>The resource is bound: stanzas can be sent. The roster and the initial presence follow.</summary>
        public event EventHandler<Matrix.EventArgs> OnBind;
        public event EventHandler<IqEventArgs> OnBindError;
        public event EventHandler<RosterEventArgs> OnRosterItem;
        public event EventHandler<Matrix.EventArgs> OnRosterEnd;
        public event EventHandler<MessageEventArgs> OnMessage;
        public event EventHandler<PresenceEventArgs> OnPresence;
        /// <summary>Every iq that is no reply to SendIq (roster pushes, requests from others, replies nobody waits for).</summary>
        public event EventHandler<IqEventArgs> OnIq;
        public event EventHandler<ExceptionEventArgs> OnError;
        /// <summary>The connection is closed (by either side or by an error); raised once per Open.</summary>
        public event EventHandler<Matrix.EventArgs> OnClose;

        readonly object _sendLock = new object();
        TcpClient _tcp;
        NetworkStream _stream;
        XmlStreamSplitter _splitter;
        Timer _keepAlive;
        bool _authenticated;
        bool _closing;
        bool _smEnabled;
        int _smInbound;
        XmppXElement _features;

        /// <summary>Connects and logs in on a background thread; the events tell how it goes.</summary>
        public void Open()
        {
            lock (_sendLock)
            {
                if (_tcp != null) throw new InvalidOperationException("already open");
                _tcp = new TcpClient();
            }
            var thread = new Thread(Run) { IsBackground = true, Name = "XmppClient " + Username + "@" + XmppDomain };
            thread.Start(_tcp);
        }

        /// <summary>Ends the stream and the connection.</summary>
        public void Close()
        {
            lock (_sendLock)
            {
                if (_tcp == null || _closing) return;
                _closing = true;
                try { if (_stream != null) WriteRaw("</stream:stream>"); } catch (Exception) { }
                try
                {
                    if (_stream != null) _tcp.Client?.Shutdown(SocketShutdown.Send);
                    else _tcp.Close(); // still connecting: give up
                }
                catch (Exception) { }
                // The server answers with its own end of stream and closes; if it does not, close anyway.
                var tcp = _tcp;
                System.Threading.Tasks.Task.Delay(3000).ContinueWith(_ => { try { tcp.Close(); } catch (Exception) { } });
            }
        }

        public void Send(XmppXElement element) => WriteText(Serialize(element));

        void Run(object state)
        {
            var tcp = (TcpClient)state;
            try
            {
                tcp.Connect(XmppDomain, Port);
                lock (_sendLock) { _stream = tcp.GetStream(); }
                StartStream();
                var bytes = new byte[16384];
                while (true)
                {
                    var count = _stream.Read(bytes, 0, bytes.Length);
                    if (count <= 0) break;
                    foreach (var (kind, text) in _splitter.Feed(bytes, count))
                    {
                        if (kind == XmlStreamSplitter.Kind.StreamEnd) { Close(); continue; }
                        if (kind == XmlStreamSplitter.Kind.Element)
                        {
                            Raise(OnReceiveXml, new TextEventArgs(text));
                            Handle(XmlStreamSplitter.Parse(text));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (!_closing) Raise(OnError, new ExceptionEventArgs(ex));
            }
            finally
            {
                lock (_sendLock)
                {
                    _keepAlive?.Dispose();
                    _keepAlive = null;
                    try { tcp.Close(); } catch (Exception) { }
                    _tcp = null;
                    _stream = null;
                    _closing = false;
                    _authenticated = false;
                    _smEnabled = false;
                }
                IqFilter.Clear();
                Raise(OnClose, new Matrix.EventArgs());
            }
        }

        void StartStream()
        {
            _splitter = new XmlStreamSplitter();
            WriteText("<?xml version='1.0'?><stream:stream to='" + XmppDomain + "' version='1.0' xmlns='" + Namespaces.Client +
                      "' xmlns:stream='" + Namespaces.Stream + "'>");
        }

        void Handle(XmppXElement element)
        {
            var ns = element.Name.NamespaceName;
            var name = element.Name.LocalName;
            if (ns == Namespaces.Stream && name == "features") OnFeatures(element);
            else if (ns == Namespaces.Stream && name == "error")
            {
                var condition = element.Elements().FirstOrDefault(e => e.Name.LocalName != "text")?.Name.LocalName;
                Raise(OnError, new ExceptionEventArgs(new StreamErrorException(condition, element.GetTag("text"))));
                Close();
            }
            else if (ns == Plain.Namespace && name == "success")
            {
                _authenticated = true;
                Raise(OnLogin, new Matrix.EventArgs());
                StartStream();
            }
            else if (ns == Plain.Namespace && name == "failure")
            {
                Raise(OnAuthError, new SaslEventArgs(element.Elements().FirstOrDefault(e => e.Name.LocalName != "text")?.Name.LocalName));
                Close();
            }
            else if (ns == Namespaces.StreamManagement) OnStreamManagement(name);
            else if (element is Iq iq) { CountInbound(); OnIqReceived(iq); }
            else if (element is Message message) { CountInbound(); Raise(OnMessage, new MessageEventArgs(message)); }
            else if (element is Presence presence) { CountInbound(); Raise(OnPresence, new PresenceEventArgs(presence)); }
        }

        void OnFeatures(XmppXElement features)
        {
            _features = features;
            // Unlike MatriX's XmppClient, which negotiates StartTLS when the server offers it,
            // this stub ignores that feature, so the whole stream, SASL PLAIN included, stays on
            // the plain TCP connection.
            if (!_authenticated)
            {
                if (RegisterNewAccount) RequestRegistrationForm();
                else Authenticate();
                return;
            }
            var bind = new Matrix.Xmpp.Bind.Bind { Resource = Resource };
            var bindIq = new Iq(IqType.Set);
            bindIq.Add(bind);
            IqFilter.SendIq(bindIq, (s, e) =>
            {
                if (e.Iq.Type != IqType.Result) { Raise(OnBindError, e); return; }
                var session = _features.Element(XName.Get("session", Namespaces.Session));
                if (session != null && session.Element(XName.Get("optional", Namespaces.Session)) == null)
                {
                    var sessionIq = new Iq(IqType.Set);
                    sessionIq.Add(new XmppXElement(Namespaces.Session, "session"));
                    IqFilter.SendIq(sessionIq, (s2, e2) =>
                    {
                        if (e2.Iq.Type == IqType.Result) SessionReady();
                        else Raise(OnBindError, e2);
                    });
                }
                else SessionReady();
            });
        }

        void RequestRegistrationForm()
        {
            var get = new Iq(IqType.Get);
            get.Add(new Matrix.Xmpp.Register.Register());
            IqFilter.SendIq(get, (s, e) =>
            {
                if (e.Iq.Type != IqType.Result) { RegistrationFailed(e); return; }
                // The handler gets a new, empty Register, not the fields from the server's reply
                // as in MatriX, so it must fill in every field the server needs.
                var register = new Matrix.Xmpp.Register.Register();
                Raise(OnRegisterInformation, new RegisterEventArgs(register));
                var set = new Iq(IqType.Set);
                set.Add(register);
                IqFilter.SendIq(set, (s2, e2) =>
                {
                    if (e2.Iq.Type != IqType.Result) { RegistrationFailed(e2); return; }
                    RegisterNewAccount = false;
                    Raise(OnRegister, new Matrix.EventArgs());
                    Authenticate();
                });
            });
        }

        void RegistrationFailed(IqEventArgs e)
        {
            Raise(OnRegisterError, e);
            Close();
        }

        void Authenticate()
        {
            var offered = _features.Element(XName.Get("mechanisms", Plain.Namespace))?.Elements().Select(m => m.Value).ToList();
            // Only PLAIN is tried, and any other offered mechanism counts as none. MatriX also
            // picks mechanisms such as SCRAM-SHA-1 or DIGEST-MD5.
            if (offered == null || !offered.Contains("PLAIN"))
            {
                Raise(OnAuthError, new SaslEventArgs("invalid-mechanism"));
                Close();
                return;
            }
            Send(Plain.Auth(Username, Password));
        }

        void SessionReady()
        {
            if (StreamManagement && _features.Element(XName.Get("sm", Namespaces.StreamManagement)) != null)
                Send(new XmppXElement(Namespaces.StreamManagement, "enable"));
            Raise(OnBind, new Matrix.EventArgs());
            var rosterGet = new Iq(IqType.Get);
            rosterGet.Add(new Matrix.Xmpp.Roster.Roster());
            IqFilter.SendIq(rosterGet, (s, e) =>
            {
                foreach (var item in RosterItems(e.Iq)) Raise(OnRosterItem, new RosterEventArgs(item));
                Raise(OnRosterEnd, new Matrix.EventArgs());
                Send(new Presence());
            });
            if (KeepAliveInterval > 0)
            {
                var period = TimeSpan.FromSeconds(KeepAliveInterval);
                lock (_sendLock) { _keepAlive = new Timer(_ => KeepAlive(), null, period, period); }
            }
        }

        void KeepAlive()
        {
            try { WriteText(" "); } catch (Exception) { }
        }

        static IEnumerable<Matrix.Xmpp.Roster.RosterItem> RosterItems(Iq iq)
        {
            var roster = iq.Element<Matrix.Xmpp.Roster.Roster>();
            return roster == null ? Enumerable.Empty<Matrix.Xmpp.Roster.RosterItem>() : roster.Elements().OfType<Matrix.Xmpp.Roster.RosterItem>().ToList();
        }

        void OnIqReceived(Iq iq)
        {
            if (IqFilter.Handle(iq)) return;
            if (iq.Type == IqType.Set && iq.Element<Matrix.Xmpp.Roster.Roster>() != null)
            {
                // A roster push (RFC 6121 2.1.6): acknowledge it and report its items.
                Send(Reply(iq));
                foreach (var item in RosterItems(iq)) Raise(OnRosterItem, new RosterEventArgs(item));
            }
            else if (iq.Type == IqType.Get && iq.Element(XName.Get("ping", Namespaces.Ping)) != null)
            {
                Send(Reply(iq));
            }
            Raise(OnIq, new IqEventArgs(iq));
        }

        static Iq Reply(Iq iq)
        {
            var reply = new Iq(IqType.Result) { Id = iq.Id };
            if (iq.From != null) reply.To = iq.From;
            return reply;
        }

        void OnStreamManagement(string name)
        {
            if (name == "enabled") { _smEnabled = true; _smInbound = 0; }
            else if (name == "r") Send(new XmppXElement(Namespaces.StreamManagement, "a").SetAttribute("h", _smInbound.ToString()));
        }

        void CountInbound()
        {
            if (_smEnabled) _smInbound++;
        }

        void WriteText(string text)
        {
            lock (_sendLock)
            {
                if (_stream == null) throw new InvalidOperationException("The XMPP connection is not open.");
                WriteRaw(text);
            }
            Raise(OnSendXml, new TextEventArgs(text));
        }

        void WriteRaw(string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            _stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>The element as stream text: an element without a namespace takes its parent's (jabber:client at the top).</summary>
        static string Serialize(XElement element)
        {
            var copy = new XElement(element);
            Inherit(copy, XNamespace.Get(Namespaces.Client));
            return copy.ToString(SaveOptions.DisableFormatting | SaveOptions.OmitDuplicateNamespaces);
        }

        static void Inherit(XElement element, XNamespace parent)
        {
            if (element.Name.Namespace == XNamespace.None) element.Name = parent + element.Name.LocalName;
            foreach (var child in element.Elements()) Inherit(child, element.Name.Namespace);
        }

        internal void Raise<T>(EventHandler<T> handler, T args)
        {
            try { handler?.Invoke(this, args); }
            catch (Exception) { } // a failing handler must not end the connection
        }
    }

    /// <summary>Sends iq requests and hands each reply (result or error) to the callback given for its id.</summary>
    public class IqFilter
    {
        readonly XmppClient _client;
        readonly Dictionary<string, Queue<EventHandler<IqEventArgs>>> _waiting = new Dictionary<string, Queue<EventHandler<IqEventArgs>>>();
        int _nextId;

        internal IqFilter(XmppClient client) { _client = client; }

        /// <summary>Sends the iq (giving it an id if it has none); the callback gets the reply once, on the connection's thread.</summary>
        public void SendIq(Iq iq, EventHandler<IqEventArgs> callback)
        {
            if (string.IsNullOrEmpty(iq.Id)) iq.Id = "mx" + Interlocked.Increment(ref _nextId);
            var id = iq.Id;
            lock (_waiting)
            {
                if (!_waiting.TryGetValue(id, out var queue)) _waiting[id] = queue = new Queue<EventHandler<IqEventArgs>>();
                queue.Enqueue(callback);
            }
            try { _client.Send(iq); }
            catch (Exception)
            {
                lock (_waiting) { _waiting.Remove(id); }
                throw;
            }
        }

        internal bool Handle(Iq iq)
        {
            if (iq.Type != IqType.Result && iq.Type != IqType.Error) return false;
            EventHandler<IqEventArgs> callback;
            lock (_waiting)
            {
                var id = iq.Id ?? "";
                if (!_waiting.TryGetValue(id, out var queue)) return false;
                callback = queue.Dequeue();
                if (queue.Count == 0) _waiting.Remove(id);
            }
            _client.Raise(callback, new IqEventArgs(iq));
            return true;
        }

        internal void Clear()
        {
            lock (_waiting) { _waiting.Clear(); }
        }
    }
}
