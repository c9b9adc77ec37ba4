/*
 * A fixed-capacity cache that evicts the least recently used entry. A dictionary maps each key to
 * its node in a linked list ordered from most to least recent, so a lookup, a promotion or an
 * eviction each touch one node. Keys enumerates in that recency order.
 */
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Wpf.SpreadSheet.Core
{
    internal sealed class LruCache<TKey, TValue>
    {
        private readonly int _size;
        private readonly Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>> _cache;
        private readonly LinkedList<KeyValuePair<TKey, TValue>> _lru;

        internal IEnumerable<TKey> Keys { get { return _lru.Select(kvp => kvp.Key); } }

        public LruCache(int size, IEqualityComparer<TKey> comparer = null)
        {
            _size = size;
            _cache = new Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>>(_size, comparer);
            _lru = new LinkedList<KeyValuePair<TKey, TValue>>();
        }

        public void Clear()
        {
            _cache.Clear();
            _lru.Clear();
        }

        /// <summary>
        /// A hit moves the node to the front of the list, so it becomes the last candidate for
        /// eviction.
        /// </summary>
        public bool TryGetValue(TKey key, out TValue value)
        {
            LinkedListNode<KeyValuePair<TKey, TValue>> node;
            if (_cache.TryGetValue(key, out node))
            {
                _lru.Remove(node);
                _lru.AddFirst(node);
                value = node.Value.Value;
                return true;
            }
            value = default(TValue);
            return false;
        }

        public void Add(TKey key, TValue value)
        {
            LinkedListNode<KeyValuePair<TKey, TValue>> node = _lru.AddFirst(new KeyValuePair<TKey, TValue>(key, value));
            // A key that is already present makes Dictionary.Add throw; Add never replaces an
            // existing value.
            _cache.Add(key, node);

            // With size 2, adding A, B and then C raises the count to 3, so A at the tail is
            // dropped. With size 0, every added entry is evicted immediately.
            if (_cache.Count > _size)
            {
                node = _lru.Last;
                _lru.RemoveLast();
                _cache.Remove(node.Value.Key);
            }
        }
    }
}
