/*
 * Array and list helpers sharing one time-seeded Random: an in-place shuffle, a random pick, and a
 * round-robin cursor kept per array reference that Clear resets.
 */
using System.Collections.Generic;
using System;

public static class ListExtensions
{
    static Random Random = new Random((int)DateTime.Now.Ticks);
    static Dictionary<object , int> Indexes = new Dictionary<object , int>();

    public static IList<T> Shuffle<T>(this IList<T> list)
    {
        // Fisher–Yates from the end: with Count 3, slot 2 swaps with a random index 0–2, then slot
        // 1 with 0–1; the list itself is reordered and returned.
        int n = list.Count;
        while (n > 1 )
        {
            n--;
            int k = Random.Next(n + 1);
            var value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
        return list;
    }

    public static T Pick<T>(this T[] array)
    {
        if (array == null || array.Length == 0)
            return default(T);
        return array[Random.Next(array.Length)];
    }

    public static T Next<T>(this T[] array)
    {
        int i = 0;

        // The first call for an array returns element 0; later calls advance and wrap, so length 3
        // gives 0, 1, 2, 0. The array must be non-empty.
        if (!Indexes.TryGetValue(array, out i))
        {
            Indexes.Add(array, i);
            return array[i];
        }

        i = (i + 1) % array.Length;
        Indexes[array] = i;
        return array[i];
    }

    public static void Clear()
    {
        Indexes.Clear();
    }
}
