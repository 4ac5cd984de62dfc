/*
 * Extension methods that shuffle arrays and lists in place by swapping count random index pairs
 * with Unity's Random.
 */
using System.Collections.Generic;

using UnityEngine;

public static class Tool
{
    /// <summary>
    /// More swaps mix the order more thoroughly, and count 0 leaves it unchanged. When count is
    /// above 0 the collection must be non-empty, because Range(0, 0) returns index 0.
    /// </summary>
    public static void Shuffle<T>(this T[] array, int count)
    {
        for (int i = 0; i < count; i++)
        {
            int a = Random.Range(0, array.Length);
            int b = Random.Range(0, array.Length);

            T temp = array[a];
            array[a] = array[b];
            array[b] = temp;
        }
    }
    public static void Shuffle<T>(this List<T> array, int count)
    {
        for (int i = 0; i < count; i++)
        {
            int a = Random.Range(0, array.Count);
            int b = Random.Range(0, array.Count);

            T temp = array[a];
            array[a] = array[b];
            array[b] = temp;
        }
    }
}
