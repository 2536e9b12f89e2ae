/*
 * Holds the node, version and hash of a presence capabilities element and compares instances by
 * value. Equal triples therefore act as one key in the pending set, in the present-caps map and in
 * the == checks in CapsService.
 */
using System;
using agsXMPP.protocol.extensions.caps;

namespace VSTalk.Engine.Core.Disco.Caps
{
    [System.Diagnostics.DebuggerDisplay("Caps = {Node}#{Version}")]
    public class CapsInfo
    {
        public string Version { get; set;}
        public string Node { get; set;}
        public string Hash {get; set;}

        protected bool Equals(CapsInfo other)
        {
            // Strings compare by ordinal, and two nulls count as equal.
            return string.Equals(Version, other.Version) && string.Equals(Node, other.Node) && string.Equals(Hash, other.Hash);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Compares exact runtime types, so an instance of a subclass never equals a CapsInfo.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((CapsInfo) obj);
        }

        /// <summary>
        /// Combines the three fields with multiplier 397, wrapping on overflow; a null field adds
        /// 0. It uses the same fields as Equals, so changing a property after the object is used as
        /// a key breaks the lookup.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = (Version != null ? Version.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (Node != null ? Node.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (Hash != null ? Hash.GetHashCode() : 0);
                return hashCode;
            }
        }

        public static bool operator ==(CapsInfo left, CapsInfo right)
        {
            return object.Equals(left, right);
        }

        public static bool operator !=(CapsInfo left, CapsInfo right)
        {
            return !object.Equals(left, right);
        }
    }
}
