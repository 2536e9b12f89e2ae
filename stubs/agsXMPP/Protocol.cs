// Stand-in for the agsXMPP library (not served by NuGet): the stanzas and protocol elements the
// engine sends and reads.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using agsXMPP.Xml.Dom;

namespace agsXMPP.protocol.Base
{
    public class Stanza : Element
    {
        public Stanza(string tagName) : base(tagName, Ns.CLIENT)
        {
        }

        public Jid To
        {
            get { return ToJid(GetAttribute("to")); }
            set { SetAttribute("to", value); }
        }

        public Jid From
        {
            get { return ToJid(GetAttribute("from")); }
            set { SetAttribute("from", value); }
        }

        public string Id
        {
            get { return GetAttribute("id"); }
            set { SetAttribute("id", value); }
        }

        private static Jid ToJid(string value)
        {
            return value == null ? null : new Jid(value);
        }
    }
}

namespace agsXMPP.protocol.client
{
    using agsXMPP.protocol.Base;
    using agsXMPP.protocol.extensions.caps;

    public enum IqType { get, set, result, error }

    public enum PresenceType { available, subscribe, subscribed, unsubscribe, unsubscribed, unavailable, probe, error }

    /// <summary>Same values as the model's ShowType.</summary>
    public enum ShowType { NONE = -1, away, chat, dnd, xa }

    public enum MessageType { normal, chat, groupchat, headline, error }

    public class IQ : Stanza
    {
        /// <summary>
        /// A new iq gets an id of its own; a parsed one takes the id it was sent with.
        /// </summary>
        public IQ() : base("iq")
        {
            Id = Guid.NewGuid().ToString("N");
        }

        public IQ(IqType type) : this()
        {
            Type = type;
        }

        public IqType Type
        {
            get { return GetEnum("type", IqType.error); }
            set { SetAttribute("type", value.ToString()); }
        }

        public Element Query
        {
            get { return SelectSingleElement("query"); }
            set
            {
                RemoveTag("query");
                if (value != null) AddChild(value);
            }
        }

        public Element Error
        {
            get { return SelectSingleElement("error"); }
        }
    }

    public class Presence : Stanza
    {
        public Presence() : base("presence")
        {
        }

        public PresenceType Type
        {
            get { return GetEnum("type", PresenceType.available); }
            set { SetAttribute("type", value == PresenceType.available ? null : value.ToString()); }
        }

        public ShowType Show
        {
            get { return Parse(GetTag("show"), ShowType.NONE); }
            set { SetTag("show", value == ShowType.NONE ? null : value.ToString()); }
        }

        public string Status
        {
            get { return GetTag("status"); }
            set { SetTag("status", value); }
        }

        public Capabilities Capabilities
        {
            get { return ChildNodes.OfType<Capabilities>().FirstOrDefault(); }
        }
    }

    public class Message : Stanza
    {
        public Message() : base("message")
        {
        }

        public Message(Jid to, MessageType type, string body) : this()
        {
            To = to;
            Type = type;
            Body = body;
        }

        public MessageType Type
        {
            get { return GetEnum("type", MessageType.normal); }
            set { SetAttribute("type", value.ToString()); }
        }

        public string Body
        {
            get { return GetTag("body"); }
            set { SetTag("body", value); }
        }
    }
}

namespace agsXMPP.protocol.iq.disco
{
    using agsXMPP.protocol.client;

    public class DiscoInfoIq : IQ
    {
        public DiscoInfoIq(IqType type) : base(type)
        {
            Query = new DiscoInfo();
        }

        public new DiscoInfo Query
        {
            get { return (DiscoInfo) base.Query; }
            set { base.Query = value; }
        }
    }

    public class DiscoInfo : Element
    {
        public DiscoInfo() : base("query", Ns.DISCO_INFO)
        {
        }

        public string Node
        {
            get { return GetAttribute("node"); }
            set { SetAttribute("node", value); }
        }

        public void AddIdentity(DiscoIdentity identity)
        {
            AddChild(identity);
        }

        public void AddFeature(DiscoFeature feature)
        {
            AddChild(feature);
        }

        /// <summary>
        /// The XEP-0115 verification string: sorted identities and features, sha-1, base64.
        /// </summary>
        public string ComputeCapsVersion()
        {
            var text = new StringBuilder();
            foreach (var identity in ChildNodes.OfType<DiscoIdentity>().Select(i => i.Category + "/" + i.Type + "//" + i.Name).OrderBy(s => s, StringComparer.Ordinal))
                text.Append(identity).Append('<');
            foreach (var feature in ChildNodes.OfType<DiscoFeature>().Select(f => f.Var).OrderBy(s => s, StringComparer.Ordinal))
                text.Append(feature).Append('<');
            using (var sha1 = SHA1.Create())
                return Convert.ToBase64String(sha1.ComputeHash(Encoding.UTF8.GetBytes(text.ToString())));
        }
    }

    public class DiscoFeature : Element
    {
        public DiscoFeature() : base("feature", Ns.DISCO_INFO)
        {
        }

        public DiscoFeature(string var) : this()
        {
            Var = var;
        }

        public string Var
        {
            get { return GetAttribute("var"); }
            set { SetAttribute("var", value); }
        }
    }

    public class DiscoIdentity : Element
    {
        public DiscoIdentity() : base("identity", Ns.DISCO_INFO)
        {
        }

        public DiscoIdentity(string type, string name, string category) : this()
        {
            Type = type;
            Name = name;
            Category = category;
        }

        public string Type { get { return GetAttribute("type"); } set { SetAttribute("type", value); } }
        public string Name { get { return GetAttribute("name"); } set { SetAttribute("name", value); } }
        public string Category { get { return GetAttribute("category"); } set { SetAttribute("category", value); } }
    }

    /// <summary>
    /// Answers disco#info gets with the connection's DiscoInfo.
    /// </summary>
    public class DiscoManager
    {
        private readonly XmppClientConnection _connection;

        public DiscoManager(XmppClientConnection connection)
        {
            _connection = connection;
            connection.OnIq += OnIq;
        }

        public bool AutoAnswerDiscoInfoRequests { get; set; }

        private void OnIq(object sender, IQ iq)
        {
            var query = iq.Query as DiscoInfo;
            if (!AutoAnswerDiscoInfoRequests || iq.Type != IqType.get || query == null) return;
            var answer = new DiscoInfoIq(IqType.result) { Id = iq.Id, To = iq.From };
            answer.Query.Node = query.Node;
            answer.Query.ChildNodes.AddRange(_connection.DiscoInfo.ChildNodes);
            _connection.Send(answer);
        }
    }
}

namespace agsXMPP.protocol.extensions.caps
{
    public class Capabilities : Element
    {
        public Capabilities() : base("c", Ns.CAPS)
        {
        }

        public string Node { get { return GetAttribute("node"); } set { SetAttribute("node", value); } }
        public string Version { get { return GetAttribute("ver"); } set { SetAttribute("ver", value); } }
        public string Hash { get { return GetAttribute("hash"); } set { SetAttribute("hash", value); } }
    }
}

namespace agsXMPP.protocol.extensions.ping
{
    public class Ping : Element
    {
        public Ping() : base("ping", Ns.PING)
        {
        }
    }
}

namespace agsXMPP.protocol.iq.version
{
    public class Version : Element
    {
        public Version() : base("query", Ns.VERSION)
        {
        }

        public string Name { get { return GetTag("name"); } set { SetTag("name", value); } }
        public string Ver { get { return GetTag("version"); } set { SetTag("version", value); } }
    }
}

namespace agsXMPP.protocol.iq.roster
{
    public enum SubscriptionType { none, to, from, both, remove }

    public class RosterItem : Element
    {
        public RosterItem() : base("item", Ns.ROSTER)
        {
        }

        public Jid Jid
        {
            get { return new Jid(GetAttribute("jid")); }
            set { SetAttribute("jid", value); }
        }

        public string Name { get { return GetAttribute("name"); } set { SetAttribute("name", value); } }

        public SubscriptionType Subscription
        {
            get { return GetEnum("subscription", SubscriptionType.none); }
            set { SetAttribute("subscription", value.ToString()); }
        }

        public IList<string> GetGroups()
        {
            return ChildNodes.Where(e => e.TagName == "group").Select(e => e.Value).ToList();
        }
    }
}
