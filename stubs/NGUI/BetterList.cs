// Stands in for the NGUI UI kit: BetterList<T>, NGUI's growable list with a public size.
using System.Collections;
using System.Collections.Generic;

public class BetterList<T> : IEnumerable<T>
{
	public T[] buffer;
	public int size = 0;

	public T this[int i]
	{
		get { return buffer[i]; }
		set { buffer[i] = value; }
	}

	public void Add(T item)
	{
		if (buffer == null) buffer = new T[8];
		else if (size == buffer.Length) System.Array.Resize(ref buffer, size * 2);
		buffer[size++] = item;
	}

	public bool Remove(T item)
	{
		if (buffer == null) return false;
		EqualityComparer<T> cmp = EqualityComparer<T>.Default;
		for (int i = 0; i < size; ++i)
		{
			if (cmp.Equals(buffer[i], item))
			{
				RemoveAt(i);
				return true;
			}
		}
		return false;
	}

	public void RemoveAt(int index)
	{
		if (buffer == null || index < 0 || index >= size) return;
		--size;
		for (int i = index; i < size; ++i) buffer[i] = buffer[i + 1];
		buffer[size] = default(T);
	}

	public bool Contains(T item)
	{
		if (buffer == null) return false;
		EqualityComparer<T> cmp = EqualityComparer<T>.Default;
		for (int i = 0; i < size; ++i) if (cmp.Equals(buffer[i], item)) return true;
		return false;
	}

	/// <summary>
	/// Clear here also drops the buffer; NGUI's BetterList.Clear only resets size and keeps the
	/// array.
	/// </summary>
	public void Clear() { size = 0; buffer = null; }

	public IEnumerator<T> GetEnumerator()
	{
		for (int i = 0; i < size; ++i) yield return buffer[i];
	}

	IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
}
