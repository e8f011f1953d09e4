/*
 * Draws a dark-blue label in the top-left corner with a smoothed frame time in milliseconds and
 * the matching frames per second.
 */
using UnityEngine;

public class FPSDisplay : MonoBehaviour
{
    private float deltaTime = 0.0f;

    private void Start()
    {
        // The overlay is for developers: it is turned off in release builds (Debug.isDebugBuild false).
        if( !Debug.isDebugBuild )
        {
            enabled = false;
        }
    }

    private void Update()
    {
		// Exponential moving average: each frame moves the estimate 10% toward the new unscaled
		// frame time, so a steady 0.02 s frame settles at 20.0 ms (50 fps).
		deltaTime += ( Time.unscaledDeltaTime - deltaTime ) * 0.1f;
	}

    void OnGUI()
    {
        int w = Screen.width, h = Screen.height;

        GUIStyle style = new GUIStyle();

        Rect rect = new Rect( 0, 0, w, h * 2 / 100 );
        style.alignment = TextAnchor.UpperLeft;
        style.fontSize = h * 2 / 100;
        style.normal.textColor = new Color( 0.0f, 0.0f, 0.5f, 1.0f );
        float msec = deltaTime * 1000.0f;
        float fps = 1.0f / deltaTime;
        string text = string.Format( "{0:0.0} ms ({1:0.} fps)", msec, fps );
        GUI.Label( rect, text, style );
    }
}
