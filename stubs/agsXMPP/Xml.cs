// Stand-in for the agsXMPP library (not served by NuGet): the XML element tree and the element
// factory that the XMPP stream is parsed into.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using agsXMPP.Xml.Dom;

namespace agsXMPP.Xml.Dom
{
    public class Element
    {
        private readonly Dictionary<string, string> _attributes = new Dictionary<string, string>();

        public Element()
        {
            ChildNodes = new List<Element>();
        }

        public Element(string tagName, string ns) : this()
        {
            TagName = tagName;
            Namespace = ns;
        }

        public string TagName { get; set; }
        public string Namespace { get; set; }
        /// <summary>The element's own text.</summary>
        public string Value { get; set; }
        public List<Element> ChildNodes { get; private set; }
        public Element FirstChild { get { return ChildNodes.FirstOrDefault(); } }

        public string GetAttribute(string name)
        {
            string value;
            return _attributes.TryGetValue(name, out value) ? value : null;
        }

        public void SetAttribute(string name, string value)
        {
            if (value == null) _attributes.Remove(name);
            else _attributes[name] = value;
        }

        protected T GetEnum<T>(string name, T none) where T : struct
        {
            return Parse(GetAttribute(name), none);
        }

        protected static T Parse<T>(string text, T none) where T : struct
        {
            T value;
            return Enum.TryParse(text, out value) ? value : none;
        }

        public Element SelectSingleElement(string tagName)
        {
            return ChildNodes.FirstOrDefault(e => e.TagName == tagName);
        }

        public string GetTag(string tagName)
        {
            var tag = SelectSingleElement(tagName);
            return tag == null ? null : tag.Value;
        }

        public void SetTag(string tagName, string value)
        {
            RemoveTag(tagName);
            if (value != null) AddChild(new Element(tagName, Namespace) { Value = value });
        }

        public void RemoveTag(string tagName)
        {
            ChildNodes.RemoveAll(e => e.TagName == tagName);
        }

        public void AddChild(Element child)
        {
            ChildNodes.Add(child);
        }

        public override string ToString()
        {
            return ToXml(null);
        }

        /// <summary>
        /// Writes the namespace only where it differs from the parent's.
        /// </summary>
        private string ToXml(string parentNamespace)
        {
            var xml = new StringBuilder("<").Append(TagName);
            if (Namespace != null && Namespace != parentNamespace) Append(xml, "xmlns", Namespace);
            foreach (var attribute in _attributes) Append(xml, attribute.Key, attribute.Value);
            if (ChildNodes.Count == 0 && string.IsNullOrEmpty(Value)) return xml.Append("/>").ToString();
            xml.Append('>').Append(SecurityElement.Escape(Value));
            foreach (var child in ChildNodes) xml.Append(child.ToXml(Namespace ?? parentNamespace));
            return xml.Append("</").Append(TagName).Append('>').ToString();
        }

        private static void Append(StringBuilder xml, string name, string value)
        {
            xml.Append(' ').Append(name).Append("='").Append(SecurityElement.Escape(value)).Append('\'');
        }
    }
}

namespace agsXMPP.Factory
{
    /// <summary>
    /// Maps a tag and namespace to the Element type the parser builds for it.
    /// </summary>
    public static class ElementFactory
    {
        private static readonly ConcurrentDictionary<string, Type> _types = new ConcurrentDictionary<string, Type>();

        static ElementFactory()
        {
            AddElementType("iq", Ns.CLIENT, typeof(protocol.client.IQ));
            AddElementType("presence", Ns.CLIENT, typeof(protocol.client.Presence));
            AddElementType("message", Ns.CLIENT, typeof(protocol.client.Message));
            AddElementType("query", Ns.DISCO_INFO, typeof(protocol.iq.disco.DiscoInfo));
            AddElementType("feature", Ns.DISCO_INFO, typeof(protocol.iq.disco.DiscoFeature));
            AddElementType("identity", Ns.DISCO_INFO, typeof(protocol.iq.disco.DiscoIdentity));
            AddElementType("c", Ns.CAPS, typeof(protocol.extensions.caps.Capabilities));
            AddElementType("ping", Ns.PING, typeof(protocol.extensions.ping.Ping));
            AddElementType("query", Ns.VERSION, typeof(protocol.iq.version.Version));
            AddElementType("item", Ns.ROSTER, typeof(protocol.iq.roster.RosterItem));
        }

        public static void AddElementType(string tag, string ns, Type type)
        {
            _types[ns + " " + tag] = type;
        }

        public static Element GetElement(string tag, string ns)
        {
            Type type;
            var element = _types.TryGetValue(ns + " " + tag, out type) ? (Element) Activator.CreateInstance(type) : new Element();
            element.TagName = tag;
            element.Namespace = ns;
            return element;
        }
    }
}
