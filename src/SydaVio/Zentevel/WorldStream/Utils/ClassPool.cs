/*
 * Keeps a growing array of reusable instances handed out in stack order. Fetch returns the next
 * slot, and Release puts an object back into the slot just freed, so it is the next one fetched.
 */
using System;

namespace SydaVio.Zentevel.WorldStream.Utils
{
    public class ClassPool<T> where T : new()
    {
        private T[] _pool;
        private int _idx;

        public ClassPool(int size)
        {
            _pool = new T[size];
            _idx = 0;

            for (int i = 0; i < size; i++)
            {
                _pool[i] = new T();
            }
        }

        public T Fetch()
        {
            _idx++;

            // The array always keeps one slot beyond those handed out: with size 2, the second
            // Fetch grows it to 3.
            if (_pool.Length == _idx)
            {
                Array.Resize(ref _pool, _pool.Length + 1);
                _pool[_pool.Length - 1] = new T();
            }

            return _pool[_idx - 1];
        }


        public void Release(T obj)
        {
            _idx--;
            _pool[_idx] = obj;
        }
    }
}
