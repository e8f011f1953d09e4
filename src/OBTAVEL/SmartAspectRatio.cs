/*
 * Adjusts an orthographic camera's size once at startup when the screen's proportions differ from
 * a default aspect, then removes this component. The long-to-short side ratio is checked against a
 * table of ratios in descending order, and the first entry the screen reaches supplies a fraction;
 * 0 leaves the size alone.
 */
using UnityEngine;

namespace OBTAVEL{
	[DisallowMultipleComponent]
	[RequireComponent(typeof(Camera))]
	[AddComponentMenu("Miscellaneous/Smart Aspect Ratio")]
	public class SmartAspectRatio :MonoBehaviour {
		[System.Serializable]
		public struct Aspect{
			public int x, y;
			public float type;
			public Aspect(int x, int y,float fraction){
				this.x = x;
				this.y = y;
				type = fraction;
			}
		}

		public int defaultAspectX = 16;
		public int defaultAspectY = 9;
		public Aspect[] aspects = {
			new Aspect(37, 18,1f),
			new Aspect(18, 9,1f),
			new Aspect(16, 9,0f),
			new Aspect(17, 10,2f),
			new Aspect(16, 10,2f),
			new Aspect(3, 2,1f),
			new Aspect(4, 3,1f),
		};
		protected void Awake(){
			float height =Screen.height;
			float width =Screen.width;
			float defaultAspect, screenAspect;
			if(height<width){
				defaultAspect= (float)defaultAspectX/defaultAspectY;
				screenAspect =width/height;
			}else{
				defaultAspect= (float)defaultAspectY/defaultAspectX;
				screenAspect =height/width;
			}
			if(Mathf.Approximately(screenAspect,defaultAspect)){return;}
			// The screen ratio is rounded and the table ratios are truncated to two decimals:
			// 2340×1080 gives 2.17, which passes 37:18 (2.05) first, and 16:10 matches 1.6
			// exactly.
			screenAspect = Mathf.Round(screenAspect * 100f)/100f;
			float type = 0f;
			for(int i=0; i < aspects.Length; i++){
				float aspect =(int)(((float)aspects[i].x/aspects[i].y) * 100f)/100f;
				if(screenAspect>aspect//>=
				   ||Mathf.Approximately(screenAspect,aspect) //plus explicit equals
				   ){
					type=aspects[i].type;
					break;
				}
			}
			// Screens narrower than every entry, such as 5:4, find no match and keep type 0.
			if(type!=0f){
				Camera cellCamera = GetComponent<Camera>();
				cellCamera.orthographicSize = SizeForAspect(cellCamera.orthographicSize, cellCamera.aspect, type, defaultAspect);
			}
			Destroy(this);
		}
		/// <summary>
		/// Gets the size for aspect and fraction of changing.
		/// </summary>
		/// <returns>The size for aspect.</returns>
		/// <param name="size">Size.</param>
		/// <param name="aspect">Aspect.</param>
		/// <param name="fraction">Fraction of aspect change. 0 keeps the size unchanged, 2 fits the size fully to the aspect.</param>
		/// <param name="defaultAspect">Default aspect.</param>
		public static float SizeForAspect(float size, float aspect, float fraction, float defaultAspect)
		{
			// Blends from the default aspect at fraction 0 to the real aspect at fraction 2: with
			// size 5, a default of 1.78, an aspect of 1.6 and fraction 2, this gives 5×1.78/1.6 ≈
			// 5.56.
			float fractionAspectChange= aspect + (defaultAspect - aspect) * (1f-fraction*.5f);
			return size*defaultAspect / fractionAspectChange;
		}
	}
}
