using UnityEngine;

namespace OBTAVEL{
	public static class WeightedRandom{
		/*
		 * Weighted random algorithm is:
		 * 
		 * foreach item in set:
		 *    weight = get_weight($item)
		 *    sum += weight
		 *    lookup.set(sum, $item)
		 * 
		 * n = generate_number(0.0001, sum)
		 * selected = lookup.first { $_ >= n }
		 */
		public static float[] CalcLookups(float[] weights){
			float sum = 0f;
			for(int i=0;i<weights.Length;i++){sum+=weights[i];}
			float[] lookups = new float[weights.Length];
			for(int i=0;i<weights.Length;i++){
				// Cumulative share of the total, e.g. weights {1,3} give {0.25, 1}; a zero total
				// sum gives NaN entries.
				lookups[i] = weights[i]/sum + (i==0?0f:lookups[i-1]);
			}
			return lookups;
		}
		/// <summary>
		/// Returns the first index whose cumulative value is at least the needle.
		/// </summary>
		private static int binary_search(float needle, float[] lookups){
			int lb = 0, index = 0, rb = lookups.Length - 1;
			// A single entry is always picked, whatever the needle.
			if(lookups.Length < 2){
				return 0;
			}
			while (lb < rb){
				index = (rb + lb) / 2;
				if (lookups[index] < needle){
					lb =  index + 1;
				}
				else if (lookups[index] > needle){
					rb =  index - 1;
				}
				else{
					return index;
				}
			}
			if(lb != rb)
				return index;
			// When the bounds meet on a value below the needle, the next slot holds the first
			// value that covers it; past the last value (rounded just below one) the last is kept.
			return lookups[lb] < needle && lb+1 < lookups.Length ? lb+1 : lb;
		}

		/// <summary>Returns an index in the array controlled by weights it contains.</summary>
		/// <param name="weights">Float array of weights.</param>
		/// <returns>Random index in the array controlled by weights it contains.</returns>
		public static int RandomW(float[] weights){
			var lookups = CalcLookups(weights); // Create a set of lookups for the weights
			return PrecalculatedRandomW(lookups);
		}

		public static int PrecalculatedRandomW(float[] lookups){
			// An empty set selects nothing.
			if(lookups.Length == 0){
				return -1;
			}

			// Generate a number between 0 and the total value
			var n = Random.value;

			// And select the first object that satisfies the weighted value.
			return binary_search(n, lookups);
		}
	}
}
