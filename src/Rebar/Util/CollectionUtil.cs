using System;
using System.Collections.Generic;
using System.Linq;

namespace Rebar.Util
{
    /// <summary>
    /// Lists used as stacks (Push, Pop and Peek work at the end) and queues (Enqueue at the end,
    /// Dequeue from the front), and random picks. Without a System.Random, the engine's Random is
    /// used, so a seeded engine gives repeatable picks.
    /// </summary>
    public static class CollectionUtil
    {
        public static void Push<T>(this IList<T> list, T item)
        {
            list.Add(item);
        }

        public static T Pop<T>(this IList<T> list)
        {
            T item = list[list.Count - 1];
            list.RemoveAt(list.Count - 1);
            return item;
        }

        public static T Peek<T>(this IList<T> list)
        {
            return list[list.Count - 1];
        }

        public static void Enqueue<T>(this IList<T> list, T item)
        {
            list.Add(item);
        }

        public static T Dequeue<T>(this IList<T> list)
        {
            T item = list[0];
            list.RemoveAt(0);
            return item;
        }

        /// <summary>
        /// A random element, or the default value when there is none.
        /// </summary>
        public static T RandomElement<T>(this IEnumerable<T> source, Random random = null)
        {
            IList<T> list = source as IList<T> ?? source.ToList();
            if (list.Count == 0)
                return default(T);
            return list[Next(random, list.Count)];
        }

        /// <summary>
        /// Shuffles in place (Fisher-Yates).
        /// </summary>
        public static void Shuffle<T>(this IList<T> list, Random random = null)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = Next(random, i + 1);
                T tmp = list[i];
                list[i] = list[j];
                list[j] = tmp;
            }
        }

        public static List<T> ToShuffledList<T>(this IEnumerable<T> source, Random random = null)
        {
            var list = source.ToList();
            Shuffle(list, random);
            return list;
        }

        private static int Next(Random random, int count)
        {
            return random != null ? random.Next(count) : UnityEngine.Random.Range(0, count);
        }
    }
}
