// Stand-in for the maker's libmpv library (not on NuGet): the collections and their extensions.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace libmpv.Collections
{
    /// <summary>An observable collection whose bulk changes raise one Reset notification.</summary>
    public class ObservableCollectionEx<T> : ObservableCollection<T>
    {
        public ObservableCollectionEx() { }
        public ObservableCollectionEx(IEnumerable<T> items) : base(items ?? Enumerable.Empty<T>()) { }

        /// <summary>Replaces every item with the given ones; a cancelled token leaves the rest out.</summary>
        public void ReplaceRange(IEnumerable<T> items, CancellationToken token = default)
        {
            Items.Clear();
            if (items != null)
                foreach (var item in items)
                {
                    if (token.IsCancellationRequested) break;
                    Items.Add(item);
                }
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>Replaces every item with the one given.</summary>
        public void ReplaceAll(T item) => ReplaceRange(new[] { item });
    }

    public interface ISafeDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        int Count { get; }
        TValue this[TKey key] { get; set; }
        ICollection<TKey> Keys { get; }
        ICollection<TValue> Values { get; }
        void Add(TKey key, TValue value);
        bool ContainsKey(TKey key);
        bool TryGetValue(TKey key, out TValue value);
        bool Remove(TKey key);
        void Clear();
    }

    /// <summary>A thread-safe dictionary that keeps its keys in insertion order.</summary>
    public class SafeDictionary<TKey, TValue> : ISafeDictionary<TKey, TValue>
    {
        private readonly object _lock = new object();
        private readonly Dictionary<TKey, TValue> _dict = new Dictionary<TKey, TValue>();
        private readonly List<TKey> _order = new List<TKey>();

        public int Count { get { lock (_lock) return _dict.Count; } }

        public TValue this[TKey key]
        {
            get { lock (_lock) return _dict[key]; }
            set { lock (_lock) { if (!_dict.ContainsKey(key)) _order.Add(key); _dict[key] = value; } }
        }

        public ICollection<TKey> Keys { get { lock (_lock) return _order.ToList(); } }
        public ICollection<TValue> Values { get { lock (_lock) return _order.Select(k => _dict[k]).ToList(); } }

        public void Add(TKey key, TValue value)
        {
            lock (_lock) { _dict.Add(key, value); _order.Add(key); }
        }

        public bool ContainsKey(TKey key) { lock (_lock) return _dict.ContainsKey(key); }
        public bool TryGetValue(TKey key, out TValue value) { lock (_lock) return _dict.TryGetValue(key, out value); }
        public bool Remove(TKey key) { lock (_lock) return _dict.Remove(key) && _order.Remove(key); }
        public void Clear() { lock (_lock) { _dict.Clear(); _order.Clear(); } }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            List<KeyValuePair<TKey, TValue>> copy;
            lock (_lock) copy = _order.Select(k => new KeyValuePair<TKey, TValue>(k, _dict[k])).ToList();
            return copy.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class CollectionExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            if (source == null) return;
            foreach (var item in source.ToList()) action(item);
        }

        public static void ForEachEnumerable<T>(this IEnumerable<T> source, Action<T> action) => source.ForEach(action);

        /// <summary>Calls the action with each item and its index, counted from start.</summary>
        public static void ForEachEnumerable<T>(this IEnumerable<T> source, Action<T, int> action, int start = 0)
        {
            if (source == null) return;
            var i = start;
            foreach (var item in source.ToList()) action(item, i++);
        }

        /// <summary>Calls the function with each item until it returns true.</summary>
        public static void ForEachStoppable<T>(this IEnumerable<T> source, Func<T, bool> stop)
        {
            if (source == null) return;
            foreach (var item in source.ToList())
                if (stop(item)) break;
        }

        public static int IndexOfEnumerable<T>(this IEnumerable source, Func<T, bool> match)
        {
            var i = 0;
            foreach (var item in source)
            {
                if (item is T t && match(t)) return i;
                i++;
            }
            return -1;
        }

        public static int IndexOfEnumerable<T>(this IList<T> source, Func<T, bool> match) => ((IEnumerable)source).IndexOfEnumerable(match);

        public static TValue FirstValue<TKey, TValue>(this ISafeDictionary<TKey, TValue> source)
        {
            foreach (var pair in source) return pair.Value;
            return default;
        }
    }
}
