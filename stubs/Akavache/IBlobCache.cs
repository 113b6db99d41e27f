// Stand-in for Akavache's IBlobCache: the cache operations the app calls, as instance members.
using System;
using System.Reactive;
using System.Threading.Tasks;

namespace Akavache
{
    public interface IBlobCache
    {
        /// Emits the stored value, or fails with KeyNotFoundException when the key is missing.
        IObservable<T> GetObject<T>(string key);

        IObservable<Unit> InsertObject<T>(string key, T value);

        /// Emits the cached value if any, then fetches, stores and emits a fresh one when nothing is cached or fetchPredicate(creation time) is true.
        IObservable<T> GetAndFetchLatest<T>(string key, Func<Task<T>> fetchFunc, Func<DateTimeOffset, bool> fetchPredicate);

        IObservable<Unit> InvalidateObject<T>(string key);

        /// Removes every entry that was inserted as a T.
        IObservable<Unit> InvalidateAllObjects<T>();

        IObservable<Unit> InvalidateAll();

        IObservable<Unit> Flush();
    }
}
