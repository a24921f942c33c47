/*
 * Keyed observable collection built on the plain ObservableCollection. The constructor fills Items
 * silently, but AddAllItems calls Add, so each added item raises its own notification.
 */
using System.Collections.Generic;

namespace BRINOFEN.Base.Models.Structure
{
    public class NewGrouping<TK, T> : global::System.Collections.ObjectModel.ObservableCollection<T>
    {
        public TK Key { get; private set; }

        public NewGrouping(TK key, IEnumerable<T> items)
        {
            Key = key;
            foreach (var item in items)
                Items.Add(item);
        }

        /// <summary>
        /// Adding three items raises three Add events, unlike ObservableCollectionFast.AddRange,
        /// which raises a single Reset.
        /// </summary>
        public void AddAllItems(IEnumerable<T> items)
        {
            foreach (var item in items)
                Add(item);
        }

        protected override void OnCollectionChanged(global::System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);
        }
    }
}
