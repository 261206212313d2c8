using System;
using System.Collections.Generic;

/// <summary>
/// Min-heap: Remove returns the smallest item by CompareTo. Equal items come out in no set order.
/// </summary>
public class BinaryHeap<T> where T : IComparable<T>
{
    private List<T> mItems = new List<T>();

    public int Count
    {
        get { return mItems.Count; }
    }

    public void Add(T item)
    {
        mItems.Add(item);
        // Sift up: swap with the parent while smaller than it.
        int i = mItems.Count - 1;
        while (i > 0)
        {
            int parent = (i - 1) / 2;
            if (mItems[i].CompareTo(mItems[parent]) >= 0)
            {
                break;
            }
            swap(i, parent);
            i = parent;
        }
    }

    /// <summary>
    /// Takes out the smallest item; throws when the heap is empty.
    /// </summary>
    public T Remove()
    {
        if (mItems.Count == 0)
        {
            throw new InvalidOperationException("The heap is empty");
        }

        T top = mItems[0];
        int last = mItems.Count - 1;
        mItems[0] = mItems[last];
        mItems.RemoveAt(last);

        // Sift down: swap with the smaller child while bigger than it.
        int i = 0;
        int count = mItems.Count;
        while (true)
        {
            int smallest = i;
            int left = i * 2 + 1;
            int right = left + 1;
            if (left < count && mItems[left].CompareTo(mItems[smallest]) < 0)
            {
                smallest = left;
            }
            if (right < count && mItems[right].CompareTo(mItems[smallest]) < 0)
            {
                smallest = right;
            }
            if (smallest == i)
            {
                break;
            }
            swap(i, smallest);
            i = smallest;
        }

        return top;
    }

    private void swap(int a, int b)
    {
        T tmp = mItems[a];
        mItems[a] = mItems[b];
        mItems[b] = tmp;
    }
}
