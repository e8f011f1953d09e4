/*
 * Preset asset holding the four colours DaytimeController blends between presets.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewDaytimePreset", menuName = "DaytimePreset")]
public class HippoDaytimePreset : DaytimePreset
{
	public Color lightColor;
	public Color cameraColor;
	public Color ambientColor;
	public Color fogColor;
}
