// Stand-in for the C5 collections library (not served by any package registry here): only the
// members DATools calls, keeping the keys sorted through the framework's SortedDictionary.
using System.Collections;
using System.Collections.Generic;

namespace C5
{
    public struct KeyValuePair<K, V>
    {
        public K Key;
        public V Value;

        public KeyValuePair(K key, V value)
        {
            Key = key;
            Value = value;
        }
    }

    /// <summary>
    /// Empty here, unlike C5, where this interface adds Direction and Backwards.
    /// </summary>
    public interface IDirectedEnumerable<T> : IEnumerable<T>
    {
    }

    public class TreeDictionary<K, V> : IEnumerable<KeyValuePair<K, V>>
    {
        private SortedDictionary<K, V> dict = new SortedDictionary<K, V>();

        public int Count
        {
            get { return dict.Count; }
        }

        public void Add(K key, V value)
        {
            // A key that is already present throws ArgumentException from SortedDictionary here,
            // unlike C5, which throws DuplicateNotAllowedException.
            dict.Add(key, value);
        }

        public bool Contains(K key)
        {
            return dict.ContainsKey(key);
        }

        public void Clear()
        {
            dict.Clear();
        }

        public IDirectedEnumerable<KeyValuePair<K, V>> RangeAll()
        {
            return new RangeView(this, false, default(K), false, default(K));
        }

        // Keys >= lo.
        public IDirectedEnumerable<KeyValuePair<K, V>> RangeFrom(K lo)
        {
            return new RangeView(this, true, lo, false, default(K));
        }

        // Keys < hi.
        public IDirectedEnumerable<KeyValuePair<K, V>> RangeTo(K hi)
        {
            return new RangeView(this, false, default(K), true, hi);
        }

        // Keys >= lo and < hi.
        public IDirectedEnumerable<KeyValuePair<K, V>> RangeFromTo(K lo, K hi)
        {
            return new RangeView(this, true, lo, true, hi);
        }

        public IEnumerator<KeyValuePair<K, V>> GetEnumerator()
        {
            foreach (System.Collections.Generic.KeyValuePair<K, V> p in dict)
                yield return new KeyValuePair<K, V>(p.Key, p.Value);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// A live view over the dictionary: it reads the keys in range each time it is walked.
        /// </summary>
        private class RangeView : IDirectedEnumerable<KeyValuePair<K, V>>
        {
            private TreeDictionary<K, V> owner;
            private bool hasLo, hasHi;
            private K lo, hi;

            public RangeView(TreeDictionary<K, V> owner, bool hasLo, K lo, bool hasHi, K hi)
            {
                this.owner = owner;
                this.hasLo = hasLo;
                this.lo = lo;
                this.hasHi = hasHi;
                this.hi = hi;
            }

            public IEnumerator<KeyValuePair<K, V>> GetEnumerator()
            {
                IComparer<K> cmp = owner.dict.Comparer;
                // Changing the dictionary during a walk throws InvalidOperationException from
                // SortedDictionary here, unlike C5, which throws CollectionModifiedException.
                foreach (KeyValuePair<K, V> p in owner)
                {
                    if (hasLo && cmp.Compare(p.Key, lo) < 0)
                        continue;
                    if (hasHi && cmp.Compare(p.Key, hi) >= 0)
                        yield break;
                    yield return p;
                }
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }
}
