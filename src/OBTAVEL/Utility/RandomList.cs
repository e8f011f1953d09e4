/*
 * Hands out items in a cycle, passing the list to Utils.Shuffle on first use, after ForceShuffle,
 * or once Count has moved by more than one since then.
 */
using System;
using System.Collections.Generic;


namespace OBTAVEL.Utility{
	[System.Serializable]
	public class RandomList<T> : List<T>{
		public int index {get; private set;}
		public RandomList(int capacity = 0) : base(capacity){}

		private int last_shuffled = -3;

		public T Get(){
			if(Count ==0){ return default(T); }
			if(Math.Abs(last_shuffled-Count) >1){
				Utils.Shuffle(this, false);
				last_shuffled = Count;
				index =0;
			}
			index=(index+1)%Count;
			return this[index];
		}

		public void ForceShuffle(){last_shuffled=-3;}
	}
}
