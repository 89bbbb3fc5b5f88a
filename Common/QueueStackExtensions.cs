using System.Collections.Generic;

namespace Common
{
    public static class QueueStackExtensions
    {
        #region Instance Methods

        /// <summary>
        /// Enqueue a range of items
        /// </summary>
        /// 
        /// <param name="queue">The queue</param>
        /// <param name="toEnqueue">The items to enqueue</param>
        public static void Enqueue<T>(this Queue<T> queue, IEnumerable<T> toEnqueue)
        {
            foreach (T item in toEnqueue)
            {
                queue.Enqueue(item);
            }
        }

        /// <summary>
        /// Push onto the stack a range of items
        /// </summary>
        /// 
        /// <param name="stack">The stack</param>
        /// <param name="toPush">The items to push</param>
        public static void Push<T>(this Stack<T> stack, IEnumerable<T> toPush)
        {
            foreach (T item in toPush)
            {
                stack.Push(item);
            }
        }

        #endregion Instance Methods
    }
}
