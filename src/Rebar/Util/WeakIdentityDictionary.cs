using System;
using System.Text;
using UnityEngine;

namespace Rebar.Util {

	/// <summary>
	/// A hashmap that stores weak references to its keys. Weird behavior: null is a valid value,
	/// but key lookups for null remove both the key and the value from the map. Because of this,
	/// getting a key may return null even if the key has been put in the dictionary, since
	/// there is no way to differentiate between this case and the simple case of the key not being present.
	/// Fix by testing the map to make sure it contains the key before getting it.
	/// </summary>
	/// <remarks>
	/// Type parameter TKey has the same restrictions as TValue. Both should correspond to
	/// reference types, or F*** Hell will undoubtedly break out.
	/// </remarks>
	public class WeakIdentityDictionary<TKey, TValue> where TKey : class where TValue : class
	{
		// Internal datastructures
		private const int INITIAL_BUCKET_COUNT = 16;
		/// <summary>
		/// Length is always a power of two, which indexForHash's mask relies on.
		/// </summary>
		private WeakEntry[] buckets;
		private int modCount;
		/// <summary>
		/// Counts linked entries, including those whose key was collected but not yet unlinked.
		/// </summary>
		private int size;
		private int maxThreshold;
		private int minThreshold;

        public WeakIdentityDictionary ()
			: base()
		{
			Clear ();
			modCount = 0;
		}

		// Methods for the algorithm.
		private void calculateThreshold()
		{
			// Grows above 3/4 load and shrinks below 1/4. With 16 buckets this gives max 12 and
			// min 4.
			maxThreshold = buckets.Length * 3 / 4;
			minThreshold = buckets.Length / 4;
		}

		/// <summary>
		/// Occupied buckets per entry: 1 when every entry has its own bucket, lower as chains form.
		/// An empty map reports 1.
		/// </summary>
		protected float hashQuality() {
			if (size == 0)
			{
				return 1;
			}
			int numNonNull = 0;
			for (int i=0; i<buckets.Length; i++)
			{
				if (buckets[i] != null)
				{
					numNonNull++;
				}
			}
			return (float)numNonNull / (float)size;
		}

		protected float fillRate() {
			int numNonNull = 0;
			for (int i=0; i<buckets.Length; i++)
			{
				if (buckets[i] != null)
				{
					numNonNull++;
				}
			}
			return (float)numNonNull / buckets.Length;
		}

		protected int maxBucketSize() {
			int maxSize = 0;
			foreach (WeakEntry start in buckets)
			{
				int currentSize = 0;
				for (WeakEntry current = start; current != null; current = current.next)
				{
					currentSize++;
				}
				if (currentSize > maxSize)
				{
					maxSize = currentSize;
				}
			}
			return maxSize;
		}

		protected int sizeOfBucket(int bucket) {
			int currentSize = 0;
			for (WeakEntry entry = buckets[bucket]; entry != null; entry = entry.next) {
				currentSize++;
			}
			return currentSize;
		}

		// Modifies this and the buckets array!
		private void setCapacity(int newCapacity) {
			WeakEntry[] oldBuckets = buckets;
			
			// Size is recounted as live entries are relinked into the new array.
			size = 0;
			if (!MathUtilities.IsPowerOfTwo(newCapacity))
			{
				// Non-power-of-two capacities throw.
				throw new ArgumentException();
			}
			buckets = new WeakEntry[newCapacity];
			foreach (WeakEntry start in oldBuckets) {
				WeakEntry current = start;
				while (current != null) {
					object key = current.Target;
					// next is saved before setBucketIndex overwrites it.
					WeakEntry tmpNextReference = current.next;

					// Now add this thing again in the new buckets
					if (key != null)
					{
						size++;

						current.setBucketIndex(indexForHash(key));
					}
					else
					{
						// Dead entries are marked unlinked so a later remove() on them leaves size
						// and the new table alone.
						current.bucketIndex = -1;
					}
					
					current = tmpNextReference;
				}
			}
			calculateThreshold();
		}

		private void grow() {
			setCapacity(buckets.Length * 2);
		}

		private void shrink() {
			// At 32 buckets halving to 16 is allowed, so the table never drops below the initial
			// 16.
			if (buckets.Length < 32)
			{ // Don't shrink underneath the initial size.
				return;
			}
			setCapacity(buckets.Length / 2);
		}

		// An inline version of BCL JEnkinsHash that takes advantage of the reference stability
		protected int hash(object key) {
			int hash = System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(key);
			// The shift drops low bits and the multiply spreads the rest into the low bits that
			// the mask keeps.
			hash >>= 6;
			hash *= unchecked((int)0x9E3779B9); // 0x9E3779B9 == -1640531527
			return hash;
		}

		// Method for hashing to index in the table
		protected int indexForHash(int hash, int length) {
			// Works as modulo only for power-of-two lengths. 37 with 16 gives 5, and a negative
			// hash such as -1 gives 15, never a negative index.
			return hash & (length - 1);
		}

		private int indexForHash(object key) {
			return indexForHash(this.hash(key), buckets.Length);
		}

		// Return null if not found
		private WeakEntry findForKey(int index, object key) {
			for (WeakEntry entry = buckets[index]; entry != null; entry = entry.next) {
				// Stale weak references are left over from not calling clean on every operation.
				// Just burn through any that suddenly disappear to reduce the wasted space.
				// burn stale references
				TKey target = entry.Target as TKey;
				// Unlinking during the walk is fine because remove() keeps the entry's next
				// pointer intact.
				if (target == key) // Reference equality
				{ // Found it!
					return entry;
				}
				else if (target == null) { // Stale reference to key
					// remove reference
					entry.remove();
				}
			}
			return null;
		}

		// Consume the reference in key.
		public TValue this [TKey key] {
			get {
				// Reading a null key returns null, while the setter throws.
				if (key == null) { // Specifically, if one of the keys is null.
					return null;
				}
				// clean() may shrink the table, so the index must be computed after it.
				clean();
				int index = indexForHash(key);
				WeakEntry entry = findForKey(index, key);
				return (entry != null ? entry.value : null);
			}
            
			set {
				if (key == null) {
					throw new ArgumentNullException();
				}
				clean();
				int index = indexForHash(key);
				WeakEntry entry = findForKey(index, key);
				if (entry != null)
				{
					entry.value = value;
				}
				else {
					// The constructor links itself into the bucket and increments size.
					new WeakEntry(key, value, index, this);
				}

				// The check runs after insertion, so the 13th entry in 16 buckets doubles them to
				// 32.
				if (size > maxThreshold)
				{
					grow();
				}
			}
		}

		public bool ContainsKey(TKey key) {
			if (key == null)
				return false;
			clean();
			return (findForKey(indexForHash(key), key) != null);
		}

		public bool Remove(TKey key) {
			if (key == null) { // Performing number crunching routines up above, like indexForHash, on a null key freaks out Unity.
				return false;
			}
			clean();
			int index = indexForHash(key);
			TValue value = null;
			WeakEntry bucket = buckets[index];
			if (bucket != null) {
				WeakEntry entry = findForKey(index, key);
				if (entry != null) {
					entry.remove();
					value = entry.value;
				}
			}
			return (value != null);
		}

		public int Count
		{
			get{ return size; }
		}

		public void Clear()
		{
			buckets = new WeakEntry[INITIAL_BUCKET_COUNT];
			size = 0;
			calculateThreshold();
			modCount++;
		}

		/// <summary>
		/// Allows the map to burn garbage.
		/// </summary>
		private void clean() {
			foreach (WeakEntry start in buckets) {
				// Clean out a bucket
				for (WeakEntry current = start; current != null; current = current.next) {
					if (!current.IsAlive) {
						// Safe while iterating, since the removed entry still points to its
						// successor.
						current.remove();
					}
				}
			}
			// Shrinking is only checked here, so a removal takes effect on capacity at the next
			// clean.
			if (size < minThreshold)
			{
				shrink();
			}
			modCount++;
		}

		// Compatibility
		public override string ToString ()
		{
			StringBuilder sb = new StringBuilder ();
			sb.Append ("{");
			foreach (WeakEntry start in buckets) {
				// Clean out a bucket
				for (WeakEntry current = start; current != null; current = current.next) {
					if (current.ToString(sb)) {
						sb.Append(", ");
					}
					else {
						// Printing unlinks dead entries, so ToString can lower Count.
						current.remove();
					}
				}
			}
			// Erase final comma and space:
			if (sb.Length > 1)
			{
				sb.Remove(sb.Length - 2, 2);
			}
			sb.Append ("}");
			return sb.ToString();
		}

		// Utility Classes
		private class WeakEntry : WeakReference {
			public WeakEntry prev;
			public WeakEntry next;
			public int bucketIndex;
			public TValue value;

			private WeakIdentityDictionary<TKey, TValue> parent;

			// key will be a strongly referenced key, value will be stored with a strong reference.
			public WeakEntry(TKey key, TValue value, int bucketIndex, WeakIdentityDictionary<TKey, TValue> parent) : base (key) {
				this.parent = parent;
				parent.size += 1;

				this.value = value;

				setBucketIndex (bucketIndex);
			}

			/// <summary>
			/// Pushes this entry to the head of the bucket's chain.
			/// </summary>
			public void setBucketIndex(int index) {
				bucketIndex = index;
				if (parent.buckets[bucketIndex] != null) {
					parent.buckets[bucketIndex].prev = this;
				}
				next = parent.buckets[bucketIndex];
				parent.buckets[bucketIndex] = this;
				prev = null;
			}

			public override string ToString ()
			{
				TKey key = Target as TKey;
				if (key == null)
					return "(gone)";
				else
					return key + "=" + value;
			}

			/// <summary>
			/// Appends the string on success, returns true on success.
			/// </summary>
			/// <param name="sb">String builder</param>
			public bool ToString (StringBuilder sb)
			{
				TKey key = Target as TKey;
				if (key != null) {
					sb.Append (key);
					sb.Append ("=");
					sb.Append (value);
					return true;
				}
				return false;
			}

			public bool remove() {
				// A negative index means already unlinked, which prevents decrementing size twice.
				if (bucketIndex < 0)
				{
					return false;
				}
				parent.size--;
				if (next != null)
					next.prev = prev;
				if (prev != null)
					prev.next = next;
				else
					parent.buckets [bucketIndex] = next;
				bucketIndex = -1;
				return true;
			}
		}
	}
}
