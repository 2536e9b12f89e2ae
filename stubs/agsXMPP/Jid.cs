// Stand-in for the agsXMPP library (not served by NuGet): an XMPP address user@server/resource.
using System.Collections;

namespace agsXMPP
{
    public class Jid
    {
        public Jid(string jid)
        {
            int slash = jid.IndexOf('/');
            if (slash >= 0)
            {
                Resource = jid.Substring(slash + 1);
                jid = jid.Substring(0, slash);
            }
            int at = jid.IndexOf('@');
            User = at >= 0 ? jid.Substring(0, at) : null;
            Server = jid.Substring(at + 1);
        }

        public Jid(string user, string server, string resource)
        {
            User = user;
            Server = server;
            Resource = resource;
        }

        public string User { get; set; }
        public string Server { get; set; }
        public string Resource { get; set; }

        public string Bare
        {
            get { return string.IsNullOrEmpty(User) ? Server : User + "@" + Server; }
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(Resource) ? Bare : Bare + "/" + Resource;
        }

        public static implicit operator string(Jid jid)
        {
            return jid == null ? null : jid.ToString();
        }

        public override bool Equals(object obj)
        {
            return obj is Jid && obj.ToString() == ToString();
        }

        /// <summary>
        /// Compares the written forms of both addresses with the given comparer.
        /// </summary>
        public bool Equals(object other, IComparer comparer)
        {
            return other != null && comparer.Compare(ToString(), other.ToString()) == 0;
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }
    }

    /// <summary>
    /// The XML namespaces of the protocol.
    /// </summary>
    public static class Ns
    {
        public const string CLIENT = "jabber:client";
        public const string STREAM = "http://etherx.jabber.org/streams";
        public const string SASL = "urn:ietf:params:xml:ns:xmpp-sasl";
        public const string BIND = "urn:ietf:params:xml:ns:xmpp-bind";
        public const string SESSION = "urn:ietf:params:xml:ns:xmpp-session";
        public const string ROSTER = "jabber:iq:roster";
        public const string VERSION = "jabber:iq:version";
        public const string DISCO_INFO = "http://jabber.org/protocol/disco#info";
        public const string CAPS = "http://jabber.org/protocol/caps";
        public const string PING = "urn:xmpp:ping";
    }
}
