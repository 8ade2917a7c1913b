// Replaces MatriX's Matrix.Xml.XmppXElement (the MatriX XMPP library is not served): the base of every stanza and
// extension, an XElement with tag/attribute helpers, and the factory that turns parsed XML into the typed classes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Matrix.Xml
{
    public class XmppXElement : XElement
    {
        public XmppXElement(string tag) : base(XName.Get(tag)) { }

        public XmppXElement(string ns, string tag) : base(XName.Get(tag, ns ?? "")) { }

        public XmppXElement(XName name) : base(name) { }

        public XmppXElement SetAttribute(string name, string value)
        {
            SetAttributeValue(name, value);
            return this;
        }

        public string GetAttribute(string name) => Attribute(name)?.Value;

        public bool HasAttribute(string name) => Attribute(name) != null;

        /// <summary>The text of the child element with this local name (in this element's namespace first), or null.</summary>
        public string GetTag(string tag) => FindTag(tag)?.Value;

        public bool HasTag(string tag) => FindTag(tag) != null;

        /// <summary>Adds a child element in this element's namespace holding the text value.</summary>
        public void AddTag(string tag, string value)
        {
            var child = new XmppXElement(Name.Namespace + tag);
            if (value != null) child.Value = value;
            Add(child);
        }

        /// <summary>The first child of T's element name, as a T.</summary>
        public T Element<T>() where T : XmppXElement
        {
            var name = ElementFactory.NameOf(typeof(T));
            var child = Elements(name).FirstOrDefault();
            return child == null ? null : (T)ElementFactory.Typed(child);
        }

        /// <summary>The first child element (an instance of its typed class).</summary>
        public XElement FirstElement => FirstXmppXElement;

        public XmppXElement FirstXmppXElement
        {
            get
            {
                var child = Elements().FirstOrDefault();
                return child == null ? null : ElementFactory.Typed(child);
            }
        }

        internal XElement FindTag(string tag)
        {
            return Element(Name.Namespace + tag) ?? Elements().FirstOrDefault(e => e.Name.LocalName == tag);
        }

        /// <summary>Replaces the child of T's element name by the given one (or removes it when null).</summary>
        internal void SetChild<T>(T value) where T : XmppXElement
        {
            Elements(ElementFactory.NameOf(typeof(T))).Remove();
            if (value != null) Add(value);
        }

        /// <summary>Sets the text of the child with this local name in this element's namespace; null removes it.</summary>
        internal void SetTag(string tag, string value)
        {
            FindTag(tag)?.Remove();
            if (value != null) AddTag(tag, value);
        }
    }

    /// <summary>
    /// Maps (namespace, local name) to the class that stands for the element, so that parsed XML is made of the
    /// typed classes (casts such as (RosterItem)item.NextNode and Element&lt;T&gt;() rely on it).
    /// </summary>
    internal static class ElementFactory
    {
        static readonly Dictionary<XName, Func<XmppXElement>> _byName = new Dictionary<XName, Func<XmppXElement>>();
        static readonly Dictionary<Type, XName> _byType = new Dictionary<Type, XName>();

        static ElementFactory()
        {
            Register<Matrix.Xmpp.Client.Iq>();
            Register<Matrix.Xmpp.Client.Message>();
            Register<Matrix.Xmpp.Client.Presence>();
            Register<Matrix.Xmpp.Base.Error>();
            Register<Matrix.Xmpp.Roster.Roster>();
            Register<Matrix.Xmpp.Roster.RosterItem>();
            Register<Matrix.Xmpp.Register.Register>();
            Register<Matrix.Xmpp.Vcard.Vcard>();
            Register<Matrix.Xmpp.Delay.Delay>();
            Register<Matrix.Xmpp.MessageDeliveryReceipts.Received>();
            Register<Matrix.Xmpp.Disco.Info>();
            Register<Matrix.Xmpp.Disco.Identity>();
            Register<Matrix.Xmpp.Muc.Admin.AdminQuery>();
            Register<Matrix.Xmpp.Muc.Admin.Item>();
            Register<Matrix.Xmpp.Muc.User.X>();
            Register<Matrix.Xmpp.Muc.User.Destroy>();
            Register<Matrix.Xmpp.XData.Data>();
            Register<Matrix.Xmpp.XData.Field>();
            Register<Matrix.Xmpp.PubSub.PubSub>();
            Register<Matrix.Xmpp.PubSub.Subscriptions>();
            Register<Matrix.Xmpp.PubSub.Subscription>();
            Register<Matrix.Xmpp.PubSub.Items>();
            Register<Matrix.Xmpp.PubSub.Item>();
            Register<Matrix.Xmpp.PubSub.Configure>();
            Register<Matrix.Xmpp.PubSub.Event.Event>();
            Register<Matrix.Xmpp.PubSub.Event.Items>();
            Register<Matrix.Xmpp.PubSub.Event.Item>();
            Register<Matrix.Xmpp.Bind.Bind>();
        }

        static void Register<T>() where T : XmppXElement, new()
        {
            var name = new T().Name;
            _byName[name] = () => new T();
            _byType[typeof(T)] = name;
        }

        internal static XName NameOf(Type type) => _byType[type];

        static XmppXElement Create(XName name) => _byName.TryGetValue(name, out var make) ? make() : new XmppXElement(name);

        /// <summary>A typed deep copy of parsed XML. Whitespace between child elements is dropped.</summary>
        internal static XmppXElement FromXml(XElement source)
        {
            var target = Create(source.Name);
            CopyContent(source, target);
            return target;
        }

        internal static void CopyContent(XElement source, XElement target)
        {
            foreach (var attribute in source.Attributes())
                if (!attribute.IsNamespaceDeclaration) target.SetAttributeValue(attribute.Name, attribute.Value);
            var hasElements = source.HasElements;
            foreach (var node in source.Nodes())
            {
                if (node is XElement child) target.Add(FromXml(child));
                else if (node is XText text && hasElements && string.IsNullOrWhiteSpace(text.Value)) continue;
                else target.Add(node);
            }
        }

        /// <summary>The element as its typed class; a plain XElement is replaced in its tree by a typed copy.</summary>
        internal static XmppXElement Typed(XElement element)
        {
            if (element is XmppXElement typed) return typed;
            typed = FromXml(element);
            if (element.Parent != null) element.ReplaceWith(typed);
            return typed;
        }
    }
}
