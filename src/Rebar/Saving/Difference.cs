/*
 * Records values that differ between two saves as path, old value and new value.
 * CollectObjectDifferences turns both objects into property-list form with
 * ReflectionSerialization.ToPlist. Collect then walks the nested dictionaries in step, adding each
 * key to a dotted path, and compares each leaf by its JSON text from ReflectionSerializer. The two
 * public helpers compare one value or one sequence directly. All of them append to a list the
 * caller owns.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rebar.Saving
{
    public enum ConflictResolution
    {
        LocalResolution,
        RemoteResolution,
    }

    /// <summary>
    /// Settings of one CollectDifferences pass (none needed yet).
    /// </summary>
    public class CollectDifferencesContext
    {
    }

    /// <summary>
    /// One value that differs between two saves, e.g. for showing what a conflict is about.
    /// </summary>
    public class Difference
    {
        public readonly string Path;
        public readonly object OldValue;
        public readonly object NewValue;

        public Difference(string path, object oldValue, object newValue)
        {
            Path = path;
            OldValue = oldValue;
            NewValue = newValue;
        }

        /// <summary>
        /// Uses the type's default equality and joins name to path with a dot. For example, path
        /// "player", name "coins", 3 and 5 give "player.coins: 3 -&gt; 5".
        /// </summary>
        public static void AddNewIfDifferent<T>(List<Difference> differences, string path, string name, T oldValue, T newValue)
        {
            if (!EqualityComparer<T>.Default.Equals(oldValue, newValue))
            {
                differences.Add(new Difference(path + "." + name, oldValue, newValue));
            }
        }

        /// <summary>
        /// Compares element by element, in order. On any difference the whole sequences are
        /// recorded as comma-joined text, so [1,2] against [1,3] gives "1,2" and "1,3", not the one
        /// changed element.
        /// </summary>
        public static void CollectEnumerableDifferences(List<Difference> differences, string path, IEnumerable oldValues, IEnumerable newValues)
        {
            var oldList = oldValues.Cast<object>().ToList();
            var newList = newValues.Cast<object>().ToList();
            if (!oldList.SequenceEqual(newList))
            {
                differences.Add(new Difference(path, string.Join(",", oldList), string.Join(",", newList)));
            }
        }

        /// <summary>
        /// Every serialized value that differs between the two objects, by member path.
        /// </summary>
        internal static void CollectObjectDifferences(List<Difference> differences, string path, object oldValue, object newValue)
        {
            Collect(differences, path, ReflectionSerialization.ToPlist(oldValue), ReflectionSerialization.ToPlist(newValue));
        }

        /// <summary>
        /// A key found on only one side reads as null on the other, so the whole subtree is
        /// recorded against null. Leaves count as equal when their JSON text matches, so int 1 and
        /// long 1 are not reported. A dictionary set against a non-dictionary is recorded whole.
        /// </summary>
        static void Collect(List<Difference> differences, string path, object oldValue, object newValue)
        {
            var oldDict = oldValue as Dictionary<string, object>;
            var newDict = newValue as Dictionary<string, object>;
            if (oldDict != null && newDict != null)
            {
                foreach (string key in oldDict.Keys.Union(newDict.Keys))
                {
                    Collect(differences, path + "." + key, oldDict.GetValueOrDefault(key), newDict.GetValueOrDefault(key));
                }
            }
            else if (ReflectionSerializer.SerializeToJSON(oldValue) != ReflectionSerializer.SerializeToJSON(newValue))
            {
                differences.Add(new Difference(path, oldValue, newValue));
            }
        }

        /// <summary>
        /// Values are shown by their default string form, so a dictionary value shows its type name
        /// rather than its contents.
        /// </summary>
        public override string ToString()
        {
            return Path + ": " + OldValue + " -> " + NewValue;
        }
    }
}
