/*
 * Hands out reusable objects from a FIFO queue and creates new ones when it is empty; it takes no
 * locks itself, so a shared pool needs an outer lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Prilalio.Helpers
{
    public class ObjectPool<T> where T : new()
    {
        private Queue<T> _objectPool;

        public ObjectPool(int initialSize = 0)
        {
            _objectPool = new Queue<T>();

            for (int i = 0; i < initialSize; ++i)
            {
                _objectPool.Enqueue(new T());
            }
        }

        public T Get()
        {
            T toReturn = default(T);

            try
            {
                // Dequeue throws InvalidOperationException on an empty queue; catching it means
                // Get always returns an object.
                toReturn = _objectPool.Dequeue();
            }
            catch(InvalidOperationException)
            {
                // Queue is empty, create a new one
                toReturn = new T();
            }

            return toReturn;
        }

        public void Release(T obj)
        {
            _objectPool.Enqueue(obj);
        }
    }
}
