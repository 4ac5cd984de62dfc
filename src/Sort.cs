using System;

public static class Sort
{
    /// <summary> 배열을 제자리에서 오름차순으로 정렬 </summary>
    public static void QuickSort<T>(T[] array) where T : IComparable<T>
    {
        QuickSort(array, 0, array.Length - 1);
    }

    private static void QuickSort<T>(T[] array, int left, int right) where T : IComparable<T>
    {
        if (left >= right)
            return;

        T pivot = array[(left + right) / 2];
        int i = left;
        int j = right;

        while (i <= j)
        {
            while (array[i].CompareTo(pivot) < 0) i++;
            while (array[j].CompareTo(pivot) > 0) j--;

            if (i <= j)
            {
                T temp = array[i];
                array[i] = array[j];
                array[j] = temp;
                i++;
                j--;
            }
        }

        QuickSort(array, left, j);
        QuickSort(array, i, right);
    }
}
