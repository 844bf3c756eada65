/*
 * Wraps a List so it works as a bounded queue: Enqueue appends and then drops the oldest element
 * whenever Count exceeds Size.
 */
namespace Tools.TORDENEX;

#pragma warning disable S2365/* This eliminates a warning in the class below because a setter is not required or used */

public class ListQueueHybrid<T> : List<T> {
    private readonly object lockObject = new object();

    public int Size { get; private set; }

    public ListQueueHybrid(int size) {
        Size = size;
    }

    public void Enqueue(T element) {
        Add(element);  // Adds an element to end

        lock (lockObject) {
            if (Count > Size) {
                RemoveAt(index: 0);  // Removes from the start
            }
        }
    }

    public void Dequeue() {
        if (Count > 0) {
            RemoveAt(0);  // Removes from the start
        }
    }

    /// <summary>
    /// Removes from the end down to index + 1. With Count 5 and index 2, it removes 4 then 3 and
    /// leaves 0 to 2. An index of Count - 1 or more removes nothing.
    /// </summary>
    public void RemoveAfterIndex(int index) {
        int i = Count - 1;
        while (index < i) {
            RemoveAt(i--);
        }
    }
}
