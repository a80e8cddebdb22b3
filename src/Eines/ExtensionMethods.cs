using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media.Media3D;

namespace ODB_UI.Eines;

public static class ExtensionMethods
{
    /// <summary>
    ///     Remove all elements from an ObservableCollection that matches a condition
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="coll"></param>
    /// <param name="condition"></param>
    /// <returns> the number of deleted elements </returns>
    public static int RemoveAll<T>(this ObservableCollection<T> coll, System.Func<T, bool> condition)
    {
        // Matches are collected first, because removing items while enumerating the collection
        // would throw.
        var itemsToRemove = coll.Where(condition).ToList();

        // Remove deletes the first equal item; with duplicates it still removes one entry for each
        // match.
        foreach (var itemToRemove in itemsToRemove) coll.Remove(itemToRemove);

        return itemsToRemove.Count();
    }
}
