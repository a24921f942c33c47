/*
 * Pairs a key with an observable list of items. The constructor fills Items directly, so no change
 * events fire while it is built.
 */
using System.Collections.Generic;

namespace BRINOFEN.Base.Models.Structure
{
    public class Grouping<TK, T> : ObservableCollectionFast<T>
    {
        public TK Key { get; private set; }

        public Grouping(TK key, IEnumerable<T> items)
        {
            Key = key;
            foreach (var item in items)
                Items.Add(item);
        }
    }
}
