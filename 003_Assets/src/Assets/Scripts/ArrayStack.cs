/*
 * A growable last-in first-out stack over an array, used by the sprite pools; Count is the index
 * of the next free slot.
 */
using System;

namespace Assets.Scripts
{
    public class ArrayStack<T>
    {
        public int Count
        {
            get { return index; }
        }

        public bool IsEmpty
        {
            get { return index <= 0; }
        }

        private T[] array;
        private int index;

        public ArrayStack()
            : this(16)
        {

        }

        public ArrayStack(int size)
        {
            array = new T[size];
        }

        /// <summary>
        /// When full, the array doubles and the old items are copied, so with the default 16 slots
        /// the 17th push grows it to 32. The pushed value is returned.
        /// </summary>
        public T Push(T value)
        {
            while (index >= array.Length)
            {
                T[] temp = array;
                array = new T[array.Length*2];
                for (int i = 0; i < temp.Length; i++)
                {
                    array[i] = temp[i];
                }
            }
            array[index++] = value;
            return value;
        }

        public T Pop()
        {
            if (index <= 0)
            {
                // Popping an empty stack throws, so callers check Count first.
                throw new InvalidOperationException(GetType() + " is empty");
            }
            return array[--index];
        }
    }
}
