// Replacement for the app server's link to the chat server: the real server read users' profiles (vCards) from the
// XMPP account store. This signs in to the local chat server (chat-server.example:5338) with the user's own
// credentials, which the client sends in the request, and reads the vCards it asks for.
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace AppServer
{
    public static class Xmpp
    {
        public static string Host = Environment.GetEnvironmentVariable("APPSERVER_XMPP_HOST") ?? Store.Domain;
        public static int Port = 5338;
        static readonly XNamespace VCard = "vcard-temp";

        /// <summary>
        /// The vCard of each bare JID (an empty vCard element when the user stored none). Null when the sign-in
        /// fails or the chat server cannot be reached.
        /// </summary>
        public static Dictionary<string, XElement> GetVCards(string user, string password, IEnumerable<string> jids)
        {
            try
            {
                using var tcp = new TcpClient();
                tcp.ReceiveTimeout = tcp.SendTimeout = 5000;
                if (!tcp.ConnectAsync(Host, Port).Wait(5000))
                    return null;
                Stream stream = tcp.GetStream();
                var buffer = new StringBuilder();

                string features = Open(ref stream, buffer);
                if (!features.Contains("PLAIN") && features.Contains("<starttls"))
                {
                    Send(stream, "<starttls xmlns='urn:ietf:params:xml:ns:xmpp-tls'/>");
                    Read(stream, buffer, "<proceed[^>]*>");
                    var ssl = new SslStream(stream);
                    ssl.AuthenticateAsClient(Store.Domain);
                    stream = ssl;
                    features = Open(ref stream, buffer);
                }
                var auth = Convert.ToBase64String(Encoding.UTF8.GetBytes("\0" + user + "\0" + password));
                Send(stream, "<auth xmlns='urn:ietf:params:xml:ns:xmpp-sasl' mechanism='PLAIN'>" + auth + "</auth>");
                if (!Read(stream, buffer, "<(success|failure)[^>]*?(/>|>.*?</\\1>)").StartsWith("<success"))
                    return null;
                Open(ref stream, buffer);
                Send(stream, "<iq type='set' id='bind1'><bind xmlns='urn:ietf:params:xml:ns:xmpp-bind'/></iq>");
                ReadIq(stream, buffer, "bind1");

                var result = new Dictionary<string, XElement>();
                int n = 0;
                foreach (var jid in jids.Distinct())
                {
                    string id = "vc" + (++n);
                    Send(stream, $"<iq type='get' id='{id}' to='{System.Security.SecurityElement.Escape(jid)}'><vCard xmlns='vcard-temp'/></iq>");
                    var iq = XElement.Parse(ReadIq(stream, buffer, id));
                    result[jid] = iq.Element(VCard + "vCard") ?? new XElement(VCard + "vCard");
                }
                Send(stream, "</stream:stream>");
                return result;
            }
            catch (Exception e)
            {
                Console.WriteLine($"{DateTime.UtcNow:O} XMPP vCard read for {user} failed: {e.Message}");
                return null;
            }
        }

        /// <summary>The text of a vCard field (e.g. "NICKNAME", or the app's own "bio"), or "".</summary>
        public static string Field(XElement vcard, string name) =>
            vcard?.Elements().FirstOrDefault(e => e.Name.LocalName.Equals(name, StringComparison.OrdinalIgnoreCase))?.Value ?? "";

        static string Open(ref Stream stream, StringBuilder buffer)
        {
            buffer.Clear();
            Send(stream, $"<?xml version='1.0'?><stream:stream to='{Store.Domain}' xmlns='jabber:client' xmlns:stream='http://etherx.jabber.org/streams' version='1.0'>");
            return Read(stream, buffer, "<stream:features.*?</stream:features>");
        }

        static string ReadIq(Stream stream, StringBuilder buffer, string id)
        {
            var iq = Read(stream, buffer, $"<iq(?=[^>]*\\bid=['\"]{id}['\"])[^>]*?(/>|>.*?</iq>)");
            // The stream's default namespace is jabber:client; the cut-out stanza needs no prefix declarations.
            if (iq.Contains("type='error'") || iq.Contains("type=\"error\""))
                throw new IOException("error reply to " + id);
            return iq;
        }

        static void Send(Stream stream, string xml)
        {
            var bytes = Encoding.UTF8.GetBytes(xml);
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        /// <summary>Reads until the buffer holds a match of pattern, removes it (and what came before) and returns it.</summary>
        static string Read(Stream stream, StringBuilder buffer, string pattern)
        {
            var regex = new Regex(pattern, RegexOptions.Singleline);
            var bytes = new byte[8192];
            var decoder = Encoding.UTF8.GetDecoder();
            var chars = new char[8192];
            while (true)
            {
                var m = regex.Match(buffer.ToString());
                if (m.Success)
                {
                    buffer.Remove(0, m.Index + m.Length);
                    return m.Value;
                }
                int read = stream.Read(bytes, 0, bytes.Length);
                if (read <= 0)
                    throw new IOException("stream closed");
                buffer.Append(chars, 0, decoder.GetChars(bytes, 0, read, chars, 0));
            }
        }
    }
}
