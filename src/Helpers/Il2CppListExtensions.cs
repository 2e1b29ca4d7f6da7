using System.Collections.Generic;
using System.Linq;

namespace CustomStack.Helpers; 

public static class Il2CppListExtensions
{
    /// <summary>
    /// A null list yields an empty sequence, so callers can enumerate without a null check.
    /// </summary>
    public static IEnumerable<T> AsEnumerable<T>(this List<T> list)
    {
        return list ?? new List<T>();
    }

    public static Il2CppSystem.Collections.Generic.List<T> ToIl2CppList<T>(this IEnumerable<T> source)
    {
        var list = new Il2CppSystem.Collections.Generic.List<T>();
        foreach (var item in source)
            list.Add(item);
        return list;
    }
    
    /// <summary>
    /// il2CppList must not be null. The result is a separate copy, so later changes to either list
    /// are not shared.
    /// </summary>
    public static List<T> ConvertToList<T>(Il2CppSystem.Collections.Generic.List<T> il2CppList)
    {
        var list = new List<T>();

        // Convert the IL2CPP list to a native array and then add to the List<T>
        var items = il2CppList.ToArray();
        list.AddRange(items);

        return list;
    }
    
    public static IEnumerable<T> AsEnumerable<T>(this Il2CppSystem.Collections.Generic.List<T> list)
    {
        // The backing array can be longer than the list; Take(_size) keeps only the live entries.
        return list == null ? Enumerable.Empty<T>() : list._items!.Take(list._size).AsEnumerable();
    }
}
