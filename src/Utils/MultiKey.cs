using System;

namespace Quarelix.Core.Utils
{
    /// <summary>
    /// A composite key: equal when all parts are equal, in order.
    /// </summary>
    public class MultiKey
    {
        readonly object[] parts;

        public MultiKey(params object[] parts)
        {
            this.parts = parts ?? new object[0];
        }

        public override bool Equals(object obj)
        {
            MultiKey other = obj as MultiKey;
            if (other == null || other.parts.Length != parts.Length)
                return false;
            for (int i = 0; i < parts.Length; i++)
            {
                if (!Equals(parts[i], other.parts[i]))
                    return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            int hash = 17;
            foreach (object part in parts)
                hash = hash * 31 + (part == null ? 0 : part.GetHashCode());
            return hash;
        }
    }
}
