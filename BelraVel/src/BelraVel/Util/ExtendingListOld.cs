/*
 * Fixed-capacity list whose array is sized once in the constructor and never grows. Adding past
 * that size throws IndexOutOfRangeException, and a failed allocation shows the requested size and
 * then rethrows.
 */
using System;

using NETUtils.GUI;

namespace BelraVel.Util
{
    class ExtendingListOld<T>
    {
        private T[] arr;
        private int count;

        public ExtendingListOld(int size)
        {
            try
            {
                this.arr = new T[size];
            }
            catch (OutOfMemoryException )
            {
                MessageBoxNET.Show("Size : " + size);
                throw;
            }
            this.count = 0;
        }

        public void Add( T item )
        {
            this.arr[count++] = item;
        }

        public T this[int index]
        {
            get
            {
                return this.arr[index];
            }
        }

        public int Count => this.count;
    }
}
