/*
 * Lets an ObservableCollection take many items with one notification. AddRange writes into Items,
 * which raises nothing, then raises Count and indexer property changes and a single Reset. Reset
 * clears silently and refills through AddRange, so listeners see only that one Reset.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BRINOFEN.Base.Models.Structure
{
    public class ObservableCollectionFast<T> : ObservableCollection<T>
    {
        public ObservableCollectionFast() : base()
        {

        }

        public ObservableCollectionFast(IEnumerable<T> collection)
            : base(collection)
        {
        }

        public ObservableCollectionFast(List<T> list)
            : base(list)
        {
        }

        /// <summary>
        /// Adding three items raises one Reset instead of three Add events. An empty range still
        /// raises the Reset, so bound views reload.
        /// </summary>
        public void AddRange(IEnumerable<T> range)
        {
            foreach (var item in range)
                this.Items.Add(item);
            this.OnPropertyChanged(new global::System.ComponentModel.PropertyChangedEventArgs("Count"));
            this.OnPropertyChanged(new global::System.ComponentModel.PropertyChangedEventArgs("Item[]"));
            this.OnCollectionChanged(new global::System.Collections.Specialized.NotifyCollectionChangedEventArgs(
                                     global::System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }

        public void Reset(IEnumerable<T> range)
        {
            this.Items.Clear();
            AddRange(range);
        }
    }
}
