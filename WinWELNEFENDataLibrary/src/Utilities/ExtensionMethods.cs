/*
 * Copies sequences into ObservableCollection instances, either into a new collection or by
 * refilling an existing one, keeping the source's enumeration order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Security.Cryptography;
using System.Security;

namespace WinWELNEFENDataLibrary.Utilities
{
    public static class ExtensionMethods
    {
        #region Public Methods

        /// <summary>
        /// sorts a list into an observable collection and returns it
        /// </summary>
        /// <typeparam name="T">Any type</typeparam>
        /// <param name="list">The list that we want to sort into our observable collection</param>
        /// <returns></returns>
        public static ObservableCollection<T> ToObservableCollection<T>(this List<T> list)
        {
            ObservableCollection<T> ObsColl = new ObservableCollection<T>();
            // Adds in list order; an empty list gives an empty collection.
            list.ForEach(obj => { ObsColl.Add(obj); });
            return ObsColl;
        }

        public static ObservableCollection<T> ToObservableCollectionFromIOrderedEnumerable<T>(
            this IOrderedEnumerable<T> list)
        {
            ObservableCollection<T> ObsColl = new ObservableCollection<T>();
            foreach (var obj in list)
            {
                ObsColl.Add(obj);
            }
            return ObsColl;
        }

        /// <summary>
        /// Unlike the methods above, this reuses the caller's collection, so other references to
        /// Destination see the replaced contents.
        /// </summary>
        public static void SortedObservableCollectionFromIOrderedEnumerable<T>(
            this IOrderedEnumerable<T> source, ObservableCollection<T> Destination)
        {
            // Materializing first matters when source is a lazy ordering of Destination itself,
            // e.g. Destination.OrderBy(x => x): clearing before enumerating would leave nothing to
            // add.
            var items = source.ToList();
            Destination.Clear();
            foreach (var obj in items)
            {                
                Destination.Add(obj);
            }            
        }

        #endregion
    }
}
