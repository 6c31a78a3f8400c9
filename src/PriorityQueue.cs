using System.Collections.Generic;

/// <summary>
/// A binary min-heap: Dequeue returns the element with the lowest priority, as path searches
/// want the cheapest node first. Among equal priorities the order is not defined. An element may
/// be queued more than once.
/// </summary>
public class PriorityQueue<T>
{
	private readonly List<KeyValuePair<T, int>> heap;

	public PriorityQueue(int capacity)
	{
		heap = new List<KeyValuePair<T, int>>(capacity);
	}

	public int Count
	{
		get { return heap.Count; }
	}

	public void Clear()
	{
		heap.Clear();
	}

	public void Enqueue(T item, int priority)
	{
		heap.Add(new KeyValuePair<T, int>(item, priority));

		// Sift up: swap with the parent while the parent costs more.
		int child = heap.Count - 1;
		while (child > 0)
		{
			int parent = (child - 1) / 2;
			if (heap[parent].Value <= heap[child].Value)
				break;

			Swap(parent, child);
			child = parent;
		}
	}

	/// <summary>
	/// Removes and returns the element with the lowest priority. Throws when the queue is empty.
	/// </summary>
	public T Dequeue()
	{
		T first = heap[0].Key;
		int last = heap.Count - 1;
		heap[0] = heap[last];
		heap.RemoveAt(last);

		// Sift down: swap with the cheaper child while that child costs less.
		int parent = 0;
		while (true)
		{
			int child = parent * 2 + 1;
			if (child >= heap.Count)
				break;

			if (child + 1 < heap.Count && heap[child + 1].Value < heap[child].Value)
				child++;

			if (heap[parent].Value <= heap[child].Value)
				break;

			Swap(parent, child);
			parent = child;
		}
		return first;
	}

	private void Swap(int a, int b)
	{
		KeyValuePair<T, int> temp = heap[a];
		heap[a] = heap[b];
		heap[b] = temp;
	}
}
