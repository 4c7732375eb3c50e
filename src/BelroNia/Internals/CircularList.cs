/*
 * A fixed-capacity ring buffer that overwrites its oldest item once full and enumerates items from
 * oldest to newest.
 */
using System.Collections;

namespace BelroNia.Internals;

public class CircularList<T> : IEnumerable<T>
{
    private readonly int capacity;
    private readonly T[] list;
    /// <summary>
    /// Number of stored items, capped at capacity.
    /// </summary>
    private int count;

    /// <summary>
    /// Slot that the next Add writes to.
    /// </summary>
    private int next;

    public CircularList(int _capacity)
    {
        if (_capacity < 1)
            throw new ArgumentException(nameof(_capacity));
        this.capacity = _capacity;
        list = new T[capacity];
        next = 0;
        count = 0;
    }

    public void Add(T data)
    {
        list[next] = data;
        // With capacity 4, a fifth Add writes slot 0 and replaces the first item.
        next = (next + 1) % capacity;
        if (count < capacity)
            count++;
    }

    public void Clear()
    {
        // Slots are not emptied; setting count to 0 is what hides the old items.
        next = 0;
        count = 0;
    }

    public IEnumerator<T> GetEnumerator()
    {
        return new CircularListIterator<T>(this);
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    private class CircularListIterator<K> : IEnumerator<K>
    {
        private readonly CircularList<K> list;
        private int count;
        private int currentIndex;

        public CircularListIterator(CircularList<K> list)
        {
            this.list = list;
            Reset();
        }

        public K Current => list.list[currentIndex];

        object IEnumerator.Current => Current;

        public void Dispose()
        {
        }

        public bool MoveNext()
        {
            currentIndex = (currentIndex + 1) % list.capacity;
            // Stops after list.count items. count starts at -1, so the first call yields the first
            // item.
            return ++count < list.count;
        }

        public void Reset()
        {
            // Starts one slot before the oldest item, and because C# % keeps the sign, a negative
            // result is shifted up. Example: capacity 4 holding 4 items with next 2 gives -3, then
            // 1, and MoveNext visits 2, 3, 0, 1.
            currentIndex = ((list.next - list.count - 1) % list.capacity);
            if (currentIndex < 0)
                currentIndex = list.capacity + currentIndex;
            count = -1;
        }
    }
}
