using System.Collections.Generic;

namespace SystemLib.DataStructure
{
    /// <summary>
    /// A free list of reusable objects; Get makes a new one when the list is empty.
    /// </summary>
    public sealed class Pool<T> where T : new()
    {
        readonly Stack<T> free;

        /// <summary>
        /// All capacity objects are made up front.
        /// </summary>
        public Pool(int capacity)
        {
            free = new Stack<T>(capacity);
            for (int i = 0; i < capacity; ++i)
                free.Push(new T());
        }

        public T Get()
        {
            // When the list is empty, Get allocates, so the pool holds more than capacity once
            // those items come back.
            return free.Count > 0 ? free.Pop() : new T();
        }

        public void Return(T item)
        {
            // Nothing stops an item from being returned twice, and it is then handed out twice.
            free.Push(item);
        }
    }
}
