using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 앞뒤로 넣고 뺄 수 있는 큐
/// </summary>
public class Deque<T> : IEnumerable<T>
{
    private LinkedList<T> list = new LinkedList<T>();

    public int Count => list.Count;

    public void AddFront(T item) => list.AddFirst(item);
    public void AddBack(T item) => list.AddLast(item);

    /// <summary>
    /// Pop and Peek on an empty deque throw, because First and Last are null.
    /// </summary>
    public T PopFront()
    {
        T item = list.First.Value;
        list.RemoveFirst();
        return item;
    }

    public T PopBack()
    {
        T item = list.Last.Value;
        list.RemoveLast();
        return item;
    }

    public T PeekFront() => list.First.Value;
    public T PeekBack() => list.Last.Value;

    public void Clear() => list.Clear();

    public IEnumerator<T> GetEnumerator() => list.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
