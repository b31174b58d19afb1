#region

using System.Collections.Generic;

#endregion

namespace BelraVel.Util.Cache
{
    /// <summary>
    /// Cache implementation that is moved from inter-process memory location
    /// to application's process memory. This is done because the memory
    /// vacuum is cleaned up after SylaRel and Corridor is closed.
    /// 
    /// So obviously it seems that there is no IPC comminication held there is no need
    /// to store inside a memory location which is shared between processes.
    /// </summary>
    class CorridorCache : ICache
    {
        /// <summary>
        /// Storage and lock are static, so all CorridorCache instances share one table for the
        /// whole process.
        /// </summary>
        private static readonly object valueLock = new object();
        private static IDictionary<int, object> values = null; 

        public CorridorCache()
        {
        }

        /// <summary>
        /// Returns null when nothing was ever added or the key is absent. The null check on values
        /// is done outside the lock; this is sound only because values, once created, is never
        /// reset to null.
        /// </summary>
        public object GetActiveObject(string ItemKey)
        {
            if (values == null)
            {
                return null;
            }

            // Entries are keyed by the string hash, not the string, so two keys with equal hashes
            // share one slot.
            int itemCode = ItemKey.GetHashCode();

            lock (valueLock)
            {
                if (values.ContainsKey(itemCode))
                {
                    return values[itemCode];
                }
            }

            return null;
        }

        /// <summary>
        /// Replaces and disposes any object already held under the same key hash, then returns the
        /// hash as the cookie for Remove.
        /// </summary>
        public int Add(object RegObject, string ItemKey)
        {
            if (values == null)
            {
                // Double-checked creation so only one dictionary is ever assigned even if several
                // threads add first at once.
                lock (valueLock)
                {
                    if (values == null)
                    {
                        values = new Dictionary<int, object>();
                    }
                }
            }

            lock (valueLock)
            {
                int itemCode = ItemKey.GetHashCode();

                // The same object again under its key stays as it is, not disposed.
                object held;
                if (values.TryGetValue(itemCode, out held) && held == RegObject)
                    return itemCode;
                RemoveInternal(itemCode);
                values.Add(itemCode, RegObject);

                return itemCode;
            }
        }


        /// <summary>
        /// Caller must hold valueLock. An IDisposable value is disposed before removal, so callers
        /// must not keep using a replaced or removed object.
        /// </summary>
        private void RemoveInternal(int code)
        {

            if (values.ContainsKey(code))
            {
                object o = values[code];
                if (o is System.IDisposable)
                {
                    (o as System.IDisposable).Dispose();
                }

                values.Remove(code);
            }
        }
        /// <summary>
        /// The cookie is the hash returned by Add; an unknown cookie is ignored.
        /// </summary>
        public void Remove(int cookie)
        {
            if (values == null)
            {
                return;
            }

            lock(valueLock)
            {
                RemoveInternal(cookie);
            }
        }
    }
}
