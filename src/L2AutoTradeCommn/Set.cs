using System;
using System.Collections.Generic;

namespace L2AutoTradeCommn
{
    /// <summary>
    /// A generic set that implements ICollection<T>.
    /// </summary>
    /// <typeparam name="T">The type of values in the set.</typeparam>
    public class Set<T> : ICollection<T>
    {
        /// <summary>
        /// Only the keys matter; the value is always true. There is no locking, so concurrent
        /// writers need their own synchronization, and Dictionary rejects a null item with
        /// ArgumentNullException.
        /// </summary>
        private readonly Dictionary<T, bool> m_dict = new Dictionary<T, bool>();

        /// <summary>
        /// Creates an empty set.
        /// </summary>
        public Set()
        {
        }

        /// <summary>
        /// Creates a set that initially contains just one item.
        /// </summary>
        /// <param name="item"></param>
        public Set(T item)
        {
            // Indexer assignment, so an item that is already present is overwritten instead of
            // throwing as Dictionary.Add would.
            m_dict[item] = true;
        }

        /// <summary>
        /// Initializes a set with the contents of another collection.
        /// </summary>
        /// <param name="coll"></param>
        public Set(IEnumerable<T> coll)
        {
            // Replaces the dictionary built by the field initializer. coll must not be null, and
            // duplicates collapse into one entry.
            m_dict = new Dictionary<T, bool>();
            foreach (T item in coll)
            {
                m_dict[item] = true;
            }
        }

        /// <summary>
        /// Adds an item to the set.
        /// </summary>
        /// <param name="item"></param>
        public void Add(T item)
        {
            // Adding an item that is already present is a no-op rather than an error.
            m_dict[item] = true;
        }

        /// <summary>
        /// Removes a specific item from the set.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Remove(T item)
        {
            return m_dict.Remove(item);
        }

        /// <summary>
        /// Determines whether the set contains a specific item.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Contains(T item)
        {
            return m_dict.ContainsKey(item);
        }

        /// <summary>
        /// Removes all items from the set.
        /// </summary>
        public void Clear()
        {
            m_dict.Clear();
        }

        #region IEnumerable<T> Members

        /// <summary>
        /// Returns an enumerator over the set items.
        /// </summary>
        /// <returns></returns>
        public IEnumerator<T> GetEnumerator()
        {
            // Order follows the dictionary keys and is not guaranteed to match insertion order.
            return m_dict.Keys.GetEnumerator();
        }
        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Removes all items that satisfy a given condition from the set.
        /// </summary>
        /// <param name="predicate"></param>
        public void RemoveAll(Predicate<T> predicate)
        {
            List<T> removalList = new List<T>();
            // A null predicate removes nothing.
            if (predicate != null)
            {
                foreach (KeyValuePair<T, bool> kvp in m_dict)
                {
                    T item = kvp.Key;
                    if (predicate(item))
                    {
                        // Can't remove item from m_dict while
                        // enumerating, so cache in removalList
                        removalList.Add(item);
                    }
                }

                foreach (T item in removalList)
                {
                    m_dict.Remove(item);
                }
            }
        }
        #endregion

        #region ICollection<T> Members

        /// <summary>
        /// Copies set contents into given array.
        /// </summary>
        /// <param name="array"></param>
        /// <param name="arrayIndex"></param>
        public void CopyTo(T[] array, int arrayIndex)
        {
            // Copies the keys in enumeration order. Array.Copy throws if array is null or has
            // fewer than Count slots from arrayIndex.
            T[] keys = new T[m_dict.Count];
            int index = 0;
            foreach (KeyValuePair<T, bool> kvp in m_dict)
            {
                keys[index++] = kvp.Key;
            }

            Array.Copy(keys, 0, array, arrayIndex, keys.Length);
        }

        /// <summary>
        /// Returns number of items in the set.
        /// </summary>
        public int Count
        {
            get { return m_dict.Count; }
        }

        /// <summary>
        /// Indicates whether the set is read-only.
        /// </summary>
        public bool IsReadOnly
        {
            get { return false; }
        }
        #endregion
    }
}
