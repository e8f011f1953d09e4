/*
 * A click loads the scene named after the selected Scenes enum value by passing that value's name
 * to the scene loader.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using OBTAVEL.Audio;

namespace OBTAVEL.SceneManagement
{
	[DisallowMultipleComponent, AddComponentMenu( "Miscellaneous/Go To Scene Button" )]
	public class GoToSceneButton : PointerClickBase
	{
		public Scenes target;

		public override void Click( PointerEventData eventData = null )
		{
			SceneLoaderBase.SwitchToScene(target.ToString());
		}
	}
}
