using System.Collections.Generic;

namespace Rebar.Util
{
    /// <summary>
    /// The most recent values added with their times, newest last, at most capacity of them.
    /// </summary>
    public class TimedList<T>
    {
        private readonly int capacity;
        private readonly float maxAge;
        private readonly float defaultSpan;
        private readonly List<KeyValuePair<float, T>> entries = new List<KeyValuePair<float, T>>();

        /// <param name="capacity">The oldest value is dropped when one more is added.</param>
        /// <param name="maxAge">Values older than this, measured from the newest one, are dropped on
        /// Add; negative keeps them.</param>
        /// <param name="defaultSpan">The span GetOldestElement uses when given a negative one.</param>
        public TimedList(int capacity, float maxAge, float defaultSpan)
        {
            this.capacity = capacity;
            this.maxAge = maxAge;
            this.defaultSpan = defaultSpan;
        }

        public bool Empty
        {
            get { return entries.Count == 0; }
        }

        public void Add(T value, float time)
        {
            entries.Add(new KeyValuePair<float, T>(time, value));
            if (entries.Count > capacity)
                entries.RemoveAt(0);
            if (maxAge >= 0)
                entries.RemoveAll(e => time - e.Key > maxAge);
        }

        public void Clear()
        {
            entries.Clear();
        }

        public T GetMostRecentElement()
        {
            return entries.Count == 0 ? default(T) : entries[entries.Count - 1].Value;
        }

        /// <summary>
        /// The oldest value added no more than span before the newest one (the newest itself when
        /// none is older).
        /// </summary>
        public T GetOldestElement(float span)
        {
            if (entries.Count == 0)
                return default(T);
            if (span < 0)
                span = defaultSpan;
            float newest = entries[entries.Count - 1].Key;
            foreach (var entry in entries)
                if (newest - entry.Key <= span)
                    return entry.Value;
            return entries[entries.Count - 1].Value;
        }
    }
}
