/*
 * Pairs an account with a resource JID string and compares instances by value. This lets the key
 * built in CapsService.OnPresence and the one built in HasFeature find the same dictionary entry.
 */
using System;
using VSTalk.Model;

namespace VSTalk.Engine.Core.Disco.Caps
{
    /// <summary>
    /// Key for a caps entry per account: the account together with the full JID, as it came, of the
    /// contact resource.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("EntityJid = {EntityJid}")]
    public class CapsSource
    {
        public VSTalk.Model.Client Client { get; set;}
        public string EntityJid { get;set;}

        public CapsSource(Client client, string entityJid)
        {
            Client = client;
            EntityJid = entityJid;
        }


        protected bool Equals(CapsSource other)
        {
            // Client is compared through its own Equals; EntityJid is compared by ordinal, so JIDs
            // that differ only in letter case are different keys.
            return object.Equals(Client, other.Client) && string.Equals(EntityJid, other.EntityJid);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((CapsSource) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Uses the same two fields as Equals, with multiplier 397, wrapping on overflow; a
                // null field adds 0.
                return ((Client != null ? Client.GetHashCode() : 0)*397) ^ (EntityJid != null ? EntityJid.GetHashCode() : 0);
            }
        }

        public static bool operator ==(CapsSource left, CapsSource right)
        {
            return object.Equals(left, right);
        }

        public static bool operator !=(CapsSource left, CapsSource right)
        {
            return !object.Equals(left, right);
        }
    }
}
