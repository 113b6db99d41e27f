using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ElraLor.Common.Utils
{
    /// <summary>
    /// Observable collection that carries a group key, for binding grouped lists.
    /// </summary>
    public class Grouping<K, T> : ObservableCollection<T>
    {
        public K Key { get; private set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="Grouping{K, T}"/> class.
        /// </summary>
        /// <param name="key">The key for the group.</param>
        /// <param name="items">The objects to put in the group.</param>
        public Grouping(K key, IEnumerable<T> items)
        {
            Key = key;
            // items must not be null. The constructor fills the collection in the order given.
            foreach (var item in items)
            {
                // Adding through Items avoids raising CollectionChanged while the group is built.
                this.Items.Add(item);
            }
        }
    }
}
