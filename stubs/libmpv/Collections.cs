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
using System.Threading.Tasks;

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

        /// <summary>Adds the items with one Reset notification.</summary>
        public void AddRange(IEnumerable<T> items) => ReplaceRange(Items.Concat(items ?? Enumerable.Empty<T>()).ToList());

        /// <summary>Puts the item in place of the one at index; an index out of range changes nothing.</summary>
        public void ReplaceAt(int index, T item)
        {
            if (index >= 0 && index < Count) this[index] = item;
        }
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
        ISafeDictionary<TKey, TValue> Clone();
    }

    /// <summary>A thread-safe dictionary that keeps its keys in insertion order.</summary>
    public class SafeDictionary<TKey, TValue> : ISafeDictionary<TKey, TValue>
    {
        private readonly object _lock = new object();
        private readonly Dictionary<TKey, TValue> _dict = new Dictionary<TKey, TValue>();
        private readonly List<TKey> _order = new List<TKey>();

        public SafeDictionary() { }
        public SafeDictionary(int capacity) { _dict = new Dictionary<TKey, TValue>(capacity); }

        /// <summary>A copy of the given dictionary, in its order.</summary>
        public SafeDictionary(ISafeDictionary<TKey, TValue> source)
        {
            if (source != null) foreach (var pair in source) Add(pair.Key, pair.Value);
        }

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
        public ISafeDictionary<TKey, TValue> Clone() => new SafeDictionary<TKey, TValue>(this);

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            List<KeyValuePair<TKey, TValue>> copy;
            lock (_lock) copy = _order.Select(k => new KeyValuePair<TKey, TValue>(k, _dict[k])).ToList();
            return copy.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace libmpv.Extensions
{
    using libmpv.Collections;

    public static class CollectionExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            if (source == null) return;
            foreach (var item in source.ToList()) action(item);
        }

        public static void ForEachEnumerable<T>(this IEnumerable<T> source, Action<T> action) => source.ForEach(action);

        /// <summary>Calls the action with each item until the token is cancelled.</summary>
        public static void ForEachEnumerable<T>(this IEnumerable<T> source, Action<T> action, CancellationToken token) =>
            source.ForEachEnumerable((x, i) => action(x), 0, token);

        /// <summary>Calls the action with each item and its index, counted from start, until the token is cancelled.</summary>
        public static void ForEachEnumerable<T>(this IEnumerable<T> source, Action<T, int> action, int start = 0, CancellationToken token = default)
        {
            if (source == null) return;
            var i = start;
            foreach (var item in source.ToList())
            {
                if (token.IsCancellationRequested) break;
                action(item, i++);
            }
        }

        public static void ForEachEnumerable(this IList source, Action<object> action) => source?.Cast<object>().ForEach(action);

        public static void ForEachEnumerable<T>(this IList source, Action<T, int> action, int start = 0) => source?.Cast<T>().ForEachEnumerable(action, start);

        /// <summary>Calls the action with each item that matches.</summary>
        public static void FindAllEnumerable<T>(this IEnumerable<T> source, Action<T> action, Func<T, bool> match) =>
            source?.Where(match).ForEach(action);

        public static T FirstOrDefaultEnumerable<T>(this IEnumerable<T> source, Func<T, bool> match = null) =>
            source == null ? default : match == null ? source.FirstOrDefault() : source.FirstOrDefault(match);

        /// <summary>Runs the action on each item, at most degree at a time, until the token is cancelled.</summary>
        public static async Task ParallelForEachAsync<T>(this IEnumerable<T> source, Func<T, CancellationToken, Task> action, int degree, CancellationToken token = default)
        {
            try
            {
                await Parallel.ForEachAsync(source.ToList(), new ParallelOptions { MaxDegreeOfParallelism = Math.Max(1, degree), CancellationToken = token },
                    async (item, t) => await action(item, t));
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                // A cancelled pass simply stops.
            }
        }

        /// <summary>Calls the action with each item until the stop condition, asked after each call, is true.</summary>
        public static void ForEachStoppable<T>(this IEnumerable<T> source, Action<T> action, Func<bool> stop)
        {
            if (source == null) return;
            foreach (var item in source.ToList())
            {
                action(item);
                if (stop()) break;
            }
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
