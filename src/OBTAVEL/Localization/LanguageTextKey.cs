using OBTAVEL;

using UnityEngine;
using UnityEngine.UI;

using Language = Languages.Language;

namespace OBTAVEL.Localization{
	[DisallowMultipleComponent]
	[RequireComponent(typeof(UnityEngine.UI.Text))]
	[AddComponentMenu("UI/OBTAVEL/Localized Text")]
	public class LanguageTextKey : MonoBehaviour {
		[LocalizedTextKeyAttribute]
		public string text_key;

		protected string defaultValue;

		/// <summary>
		/// Refreshes right away so text is correct even if a language loaded while disabled.
		/// </summary>
		protected void OnEnable(){
			Refresh();
			LocalizationManager.OnLanguageLoaded += Refresh;
		}
		
		protected void OnDisable(){
			LocalizationManager.OnLanguageLoaded -= Refresh;
		}
		
		/// <summary>
		/// The language argument only matches the event signature; the text is looked up by key
		/// alone.
		/// </summary>
		public void Refresh(Language any_lang = Language.unknown){
			Text text = GetComponent<Text>();
			
			// The text as first shown, empty too, is kept as the fallback for keys with no translation.
			if(defaultValue == null){
				defaultValue = text.text;
			}
			text.text = LocalizationManager.GetString(text_key, defaultValue);
		}
	}
}
