/*
 * Heap element that compares to its own type and stores its heap position.
 */
using System;

public interface IHeapItem<T> : IComparable<T> {
    int heapIndex { get; set; }
}
