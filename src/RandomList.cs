/*
 * Deals elements in random order, each once per pass, refilling and shuffling when a pass ends and
 * avoiding an immediate repeat.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Extensions;

public class RandomList<T>
{
	private List<T> _elemAll;
	private List<T> _elemLeft;

	private T _lastRandomGot;

	public RandomList(List<T> elementsList)
	{
		// Stores the caller's list itself, so changes on either side show up in both.
		_elemAll = elementsList;
		_elemLeft = new List<T>();
	}
	public RandomList(T[] elementsArray)
	{
		_elemAll = elementsArray.ToList();
		_elemLeft = new List<T>();
	}

	public T Get()
	{
		if (_elemLeft.Count == 0)
		{
			_elemLeft.AddRange(_elemAll);
			_elemLeft.Shuffle();

			if (_elemLeft.Count == 0)
			{
				// An empty source list yields default.
				return default(T);
			}
		}

		int index;
		var random = new System.Random();
		index = random.Next(0, _elemLeft.Count);


		var candidate = _elemLeft[index];
		// Example: left [A, B, C], last returned B; a pick of 1 lands on B and moves to C. With
		// one element left, a repeat cannot be avoided.
		if (candidate.Equals(_lastRandomGot))
		{
			index += 1;
			index = index % _elemLeft.Count;
		}
		_lastRandomGot = _elemLeft[index];

		_elemLeft.RemoveAt(index);

		return _lastRandomGot;
	}

	public void Add(T element)
	{
		_elemAll.Add(element);
		_elemLeft.Add(element);
	}
	public bool RemoveFromAll(T element)
	{
		var index = -1;

		index = _elemAll.FindIndex(arg => EqualityComparer<T>.Default.Equals(arg, element));
		if (index != -1)
		{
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
