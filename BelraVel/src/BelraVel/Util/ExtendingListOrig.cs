/*
 * Append-only list stored as a chain of arrays of 1048576 items each, so no single array must hold
 * every item; the constructor allocates the first full chunk.
 */
using System.Collections.Generic;

namespace BelraVel.Util
{
    /// <summary>
    /// Try to verize the list if there was a problem with the limit of the list: int.MaxValue
    /// </summary>
    /// <typeparam name="T"></typeparam>
    class ExtendingListOrig<T>
    {
        private const int singleArrayLimit = 1048576;
        private List<T[]> list;

        private int arrayIndex;
        private int itemIndex;

        public ExtendingListOrig()
        {
            this.list = new List<T[]>();
            T[] first = new T[singleArrayLimit];
            this.arrayIndex = 0;
            this.itemIndex = 0;
            this.list.Add(first);
        }

        public void Add(T item)
        {
            // When the current chunk is full, a new one is opened and writing restarts at its slot
            // 0.
            if (itemIndex == singleArrayLimit)
            {
                T[] next = new T[singleArrayLimit];
                this.list.Add(next);
                this.itemIndex = 0;
                arrayIndex++;
            }

            this.list[arrayIndex][itemIndex++] = item;
        }

        public T this[int index]
        {
            get
            {
                // Example: index 1048580 maps to chunk 1, slot 4.
                int itemIndex = index % singleArrayLimit;
                int arrayIndex = index / singleArrayLimit;
                return this.list[arrayIndex][itemIndex];
            }
        }

        /// <summary>
        /// Full chunks times the chunk size plus the fill of the last chunk; one item after a new
        /// chunk opens, this is 1048577.
        /// </summary>
        public int Count => (arrayIndex * singleArrayLimit + itemIndex);
    }
}
