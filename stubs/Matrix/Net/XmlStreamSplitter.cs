// Part of the replacement for the MatriX XMPP library (not served): cuts the bytes of an XMPP stream into the stream
// header and its top-level elements, each as its own XML text, and parses one such text into typed elements.
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Matrix.Xml;

namespace Matrix.Net
{
    internal sealed class XmlStreamSplitter
    {
        internal enum Kind { StreamStart, Element, StreamEnd }

        readonly Decoder _decoder = new UTF8Encoding(false).GetDecoder();
        readonly StringBuilder _buffer = new StringBuilder();
        int _scan;          // where scanning continues in _buffer
        int _elementStart;  // start of the top-level element being read
        int _depth;         // 0 before the stream header, 1 between top-level elements

        /// <summary>Feeds received bytes; returns what became complete.</summary>
        internal List<(Kind kind, string text)> Feed(byte[] bytes, int count)
        {
            var chars = new char[_decoder.GetCharCount(bytes, 0, count)];
            _decoder.GetChars(bytes, 0, count, chars, 0);
            _buffer.Append(chars);
            var found = new List<(Kind, string)>();
            while (true)
            {
                var open = IndexOf('<', _scan);
                if (open < 0) { _scan = _buffer.Length; break; }
                var close = TagEnd(open);
                if (close < 0) { _scan = open; break; }
                _scan = close + 1;
                var second = _buffer[open + 1];
                if (second == '?' || second == '!') continue; // declaration, comment or CDATA: no change of depth
                if (second == '/')
                {
                    _depth--;
                    if (_depth == 1) found.Add((Kind.Element, Cut(_elementStart, close)));
                    else if (_depth == 0) found.Add((Kind.StreamEnd, Cut(open, close)));
                }
                else if (_buffer[close - 1] == '/')
                {
                    if (_depth == 1) found.Add((Kind.Element, Cut(open, close)));
                }
                else if (_depth == 0)
                {
                    _depth = 1;
                    found.Add((Kind.StreamStart, Cut(open, close)));
                }
                else
                {
                    if (_depth == 1) _elementStart = open;
                    _depth++;
                }
            }
            if (_depth <= 1 && _scan > 0)
            {
                _buffer.Remove(0, _scan);
                _scan = 0;
            }
            return found;
        }

        int IndexOf(char c, int from)
        {
            for (var i = from; i < _buffer.Length; i++) if (_buffer[i] == c) return i;
            return -1;
        }

        /// <summary>Index of the '&gt;' that ends the markup starting at open, or -1 when it has not arrived yet.</summary>
        int TagEnd(int open)
        {
            var text = _buffer;
            if (Starts(open, "<!--")) return EndOf(open, "-->");
            if (Starts(open, "<![CDATA[")) return EndOf(open, "]]>");
            char quote = '\0';
            for (var i = open + 1; i < text.Length; i++)
            {
                var c = text[i];
                if (quote != '\0') { if (c == quote) quote = '\0'; }
                else if (c == '"' || c == '\'') quote = c;
                else if (c == '>') return i;
            }
            return -1;
        }

        bool Starts(int at, string s)
        {
            if (at + s.Length > _buffer.Length) return false;
            for (var i = 0; i < s.Length; i++) if (_buffer[at + i] != s[i]) return false;
            return true;
        }

        int EndOf(int from, string end)
        {
            for (var i = from; i + end.Length <= _buffer.Length; i++)
                if (Starts(i, end)) return i + end.Length - 1;
            return -1;
        }

        string Cut(int from, int to) => _buffer.ToString(from, to - from + 1);

        /// <summary>Parses a top-level element's text in the stream's context (default namespace jabber:client, prefix stream).</summary>
        internal static XmppXElement Parse(string text)
        {
            var names = new XmlNamespaceManager(new NameTable());
            names.AddNamespace("", "jabber:client");
            names.AddNamespace("stream", "http://etherx.jabber.org/streams");
            var context = new XmlParserContext(null, names, null, XmlSpace.None);
            var settings = new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment, DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            using (var reader = XmlReader.Create(new StringReader(text), settings, context))
            {
                reader.MoveToContent();
                return ElementFactory.FromXml((XElement)XNode.ReadFrom(reader));
            }
        }
    }
}
