using System.Collections.Generic;

namespace SystemLib
{
    /// <summary>
    /// Keeps the names behind the hashes the game looks objects up by. A name's hash is
    /// its string hash code, so callers may hash a name either way.
    /// </summary>
    public sealed class HashStringRegistry
    {
        static readonly HashStringRegistry instance = new HashStringRegistry();
        public static HashStringRegistry Instance
        {
            get { return instance; }
        }

        readonly Dictionary<int, string> names = new Dictionary<int, string>();

        public int Register(string name)
        {
            // The hash is the string's own hash code, so hashing a name directly gives the same
            // key.
            int hash = name.GetHashCode();
            // Two names with equal hash codes share one entry. The later name replaces the earlier
            // one.
            names[hash] = name;
            return hash;
        }

        public void Unregister(int hash)
        {
            // Removing a hash that was never registered does nothing.
            names.Remove(hash);
        }
    }
}
