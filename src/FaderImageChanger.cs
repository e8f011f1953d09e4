/*
 * Gives a full-screen fader a different look each time it is shown. On every enable it draws a
 * skin from a RandomList built once in Awake, applies its fader and label sprites and tints every
 * endless indicator.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FaderImageChanger : MonoBehaviour
{

	[SerializeField] private Image _faderImage;
	[SerializeField] private Image _labelImage;
	[SerializeField] private List<RawImage> _endlessIndicator;
	[SerializeField] private List<FaderSkin> _avaliableSkins;
	private RandomList<FaderSkin> _randomSkins;

	private void Awake()
	{
		InitFaderImage();
	}

	private void OnEnable()
	{
		SwitchSkin();
	}

	private void InitFaderImage()
	{
		// Awake runs before the first OnEnable, so the list exists when SwitchSkin needs it;
		// RandomList keeps this serialized list itself, not a copy.
		_randomSkins = new RandomList<FaderSkin>(_avaliableSkins);
	}
	private void SwitchSkin()
	{
		var skin = _randomSkins.Get();
		_faderImage.overrideSprite = skin.FaderSprite;
		_labelImage.overrideSprite = skin.LabelSprite;

		foreach (var item in _endlessIndicator)
		{
			item.color = skin.EndlessIndicatorColor;
		}
	}
}

[System.Serializable]
public class FaderSkin
{
	[SerializeField] private Sprite _faderSprite;
	[SerializeField] private Sprite _labelSprite;
	[SerializeField] private Color _endlesIndicatorColor;

	public Sprite FaderSprite { get { return _faderSprite; } }
	public Sprite LabelSprite { get { return _labelSprite; } }
	public Color EndlessIndicatorColor { get { return _endlesIndicatorColor; } }
}
