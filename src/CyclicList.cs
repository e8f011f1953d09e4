/*
 * Hands out its elements one at a time in a fixed repeating order. Get pops from the end of a
 * working copy and refills that copy from the full list whenever it runs dry. Add and
 * RemoveFromAll keep the full list at two or more elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CyclicList<T>
{
	private List<T> _elemAll;
	private List<T> _elemLeft;

	public CyclicList(List<T> elementsList)
	{
		_elemAll = new List<T>();
		if (elementsList.Count <= 1)
		{
			throw new Exception("Received list contains one or none elements.");
		}
		_elemAll.AddRange(elementsList);
		_elemLeft = new List<T>();
	}
	public CyclicList(T[] elementsArray)
	{
		_elemAll = new List<T>();
		if (elementsArray.Length <= 1)
		{
			throw new Exception("Received list contains one or none elements.");
		}
		_elemAll.AddRange(elementsArray);
		_elemLeft = new List<T>();
	}

	public T Get()
	{
		// Refill point: with all elements [A, B, C], successive calls return C, B, A, then C
		// again.
		if (_elemLeft.Count == 0)
		{
			_elemLeft.AddRange(_elemAll);
		}

		int index = _elemLeft.Count - 1;
		T element = _elemLeft[index];
		_elemLeft.RemoveAt(index);

		return element;
	}

	public void Add(T element)
	{
		_elemAll.Add(element);
		// Also queued in the current pass, so it comes out on the next Get.
		_elemLeft.Add(element);
	}
	public bool RemoveFromAll(T element)
	{
		var index = -1;

		index = _elemAll.FindIndex(arg => EqualityComparer<T>.Default.Equals(arg, element));
		if (index != -1)
		{
			if (_elemAll.Count <= 2)
			{
				Debug.LogError("Can't remove an element because list will contain one item or no items at all.");
				return false;
			}
			_elemAll.RemoveAt(index);
			return true;
		}
		return false;
	}
	public bool RemoveLeft(T element)
	{
		return _elemLeft.Remove(element);
	}
	public bool Remove(T element)
	{
		RemoveLeft(element);
		return RemoveFromAll(element);
	}

	public int Count()
	{
		return _elemAll.Count;
	}
	public int CountLeft()
	{
		return _elemLeft.Count;
	}
}
