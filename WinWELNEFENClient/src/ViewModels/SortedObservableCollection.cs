using System;
using System.Collections.ObjectModel;

namespace WinWELNEFENClient.ViewModels
{
    /// <summary>
    /// Keeps its items in ascending order: an added item goes after every item not greater than it.
    /// </summary>
    public class SortedObservableCollection<T> : ObservableCollection<T> where T : IComparable<T>
    {
        protected override void InsertItem(int index, T item)
        {
            index = 0;
            while (index < Count && this[index].CompareTo(item) <= 0)
                index++;
            base.InsertItem(index, item);
        }
    }
}
