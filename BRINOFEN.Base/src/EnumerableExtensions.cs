using System.Collections;

namespace BRINOFEN.Base
{
    /// <summary>
    /// Count and indexed access on a non-generic sequence, such as an ItemsSource.
    /// </summary>
    public static class EnumerableExtensions
    {
        public static int GetCount(this IEnumerable source)
        {
            if (source is ICollection collection)
            {
                return collection.Count;
            }
            int count = 0;
            foreach (var item in source)
            {
                count++;
            }
            return count;
        }

        /// <summary>
        /// The item at index, or null when index is outside the sequence.
        /// </summary>
        public static object GetItem(this IEnumerable source, int index)
        {
            if (source is IList list)
            {
                return index >= 0 && index < list.Count ? list[index] : null;
            }
            foreach (var item in source)
            {
                if (index-- == 0)
                {
                    return item;
                }
            }
            return null;
        }
    }
}
