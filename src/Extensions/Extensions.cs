/*
 * Static extension helpers for lists, math, enums, DOTween tweens and Unity animation.
 * EraseRandomGot, Shuffle and GetLastAndRemove change the list they are called on, and Shuffle is
 * built on EraseRandomGot.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using DG.Tweening;
using DG.Tweening.Core;


namespace Extensions
{
	public static class EList
	{
		public static List<T> ToList<T>(this T[] array)
		{
			List<T> list = new List<T>();
			for (int i = 0; i < array.Length; i++)
			{
				list.Add(array[i]);
			}
			return list;
		}

		/// <summary>
		/// Array is created with indexes from Count-1 to 0.
		/// </summary>
		public static List<int> ToListOfIndexes(this int count)
		{
			List<int> indexes = new List<int>();
			// Example: 3 gives [2, 1, 0]; zero or a negative count gives an empty list.
			while (count > 0)
			{
				count -= 1;
				indexes.Add(count);
			}
			return indexes;
		}

		/// <summary>
		/// Erases random element from 'list' (and receives the value).
		/// </summary>
		public static T EraseRandomGot<T>(this List<T> list)
		{
			if (list.Count <= 0)
			{
				throw new Exception("List is empty.");
			}

			int randomIndex;
			T randomElement;

			// Integer Range excludes the upper bound, so the index runs from 0 to Count-1.
			randomIndex = UnityEngine.Random.Range(0, list.Count);
			randomElement = list[randomIndex];
			list.RemoveAt(randomIndex);

			return randomElement;
		}
		/// <summary>
		/// Reorders 'list' elements randomly.
		/// </summary>
		public static void Shuffle<T>(this List<T> list)
		{
			List<T> copy = new List<T>();
			copy.AddRange(list);
			list.Clear();

			// Each pick is uniform over what remains, so every ordering is equally likely.
			while (copy.Count != 0)
			{
				list.Add(copy.EraseRandomGot());
			}
		}

		public static int GetCyclicIndexByDelta<T>(this List<T> list, int indexOrigin, int deltaIndexes)
		{
			// % binds before +, so only the delta is reduced, and C# keeps its sign. Count 5,
			// origin 1, delta -7: -7 % 5 = -2, index -1, corrected to 4. Origin 4, delta 3 gives 7
			// % 5 = 2. An empty list divides by zero.
			int index = indexOrigin + deltaIndexes % list.Count;
			return (index < 0 ? index + list.Count : index) % list.Count;
		}
		public static T GetLastAndRemove<T>(this List<T> list)
		{
			if (list.Count == 0)
			{
				// An empty list yields default instead of throwing.
				return default(T);
			}
			int index = list.Count - 1;
			T element = list[index];

			list.RemoveAt(index);
			return element;
		}
	}

	public static class EMath
	{
		public static float GetTimeBySpeed(Vector3 start, Vector3 end, float speed)
		{
			// Zero speed gives infinity, or NaN when the points coincide.
			return (end - start).magnitude / speed;
		}
	}

	public static class Extensions
	{
		public static int GetEnumSize<EnumType>()
		{
			// Counts names, so enum members sharing a value each count.
			return Enum.GetNames(typeof(EnumType)).Length;
		}

		public static int GetEnumSize(this Enum enumValue)
		{
			return Enum.GetNames(enumValue.GetType()).Length;
		}

		public static void KillIfPlaying(this Tween tween, bool complete = false)
		{
			// Null, killed or finished tweens are left alone; passing complete as true jumps the
			// tween to its end before killing.
			if ((tween != null) && tween.IsActive() && !tween.IsComplete())
			{
				tween.Kill(complete);
			}
		}

		public static float GetTimeBetweenAnimationEvents(this AnimationClip animationClip, string eventAFuncName, string eventBFuncName)
		{
			if (animationClip.events.Length >= 2)
			{
				AnimationEvent eventA = null;
				AnimationEvent eventB = null;
				int eventsCount = animationClip.events.Length;

				// Only the first event with each function name is used; if both names are the
				// same, the result is 0.
				for (int i = 0; i < eventsCount; i++)
				{
					if (animationClip.events[i].functionName == eventAFuncName)
					{
						eventA = animationClip.events[i];
						break;
					}
				}
				for (int i = 0; i < eventsCount; i++)
				{
					if (animationClip.events[i].functionName == eventBFuncName)
					{
						eventB = animationClip.events[i];
						break;
					}
				}

				if (eventA != null && eventB != null)
				{
					return Mathf.Abs(eventA.time - eventB.time);
				}
				else
				{
					if (eventA == null)
					{
						Debug.LogWarning("There is no event with " + eventAFuncName + " functionName.");
					}
					if (eventB == null)
					{
						Debug.LogWarning("There is no event with " + eventBFuncName + " functionName.");
					}
					return 0;
				}

			}
			else
			{
				Debug.LogWarning("There are not enough events in " + animationClip.name + " for determining the time interval.");
				return 0;
			}
		}

		public static AnimationClip GetClip(this Animator animator, string clipName)
		{
			int listSize = animator.runtimeAnimatorController.animationClips.Length;

			// Linear search by clip name; the first match wins, and the result is null when none
			// matches.
			for (int i = 0; i < listSize; i++)
			{
				AnimationClip elem = animator.runtimeAnimatorController.animationClips[i];
				if (elem.name == clipName)
				{
					return elem;
				}
			}
			return null;
		}
	}
}
