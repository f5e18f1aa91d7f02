/*
 * Shows frame time and frames per second in the top-left corner, from a smoothed delta time.
 */
using System;
using UnityEngine;

public class FPS : MonoBehaviour
{
	float deltaTime;

	void Update()
	{
		// Moves 10% toward each new frame time, so single spikes barely change the display.
		deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
	}

	void OnGUI()
	{
		int w = Screen.width, h = Screen.height;

		var style = new GUIStyle();

		var rect = new Rect(0,
			0,
			w,
			(h * 2 / 100));
		style.alignment = TextAnchor.UpperLeft;
		// Font size and label height are both 2% of the screen height.
		style.fontSize = (h * 2 / 100);
		style.normal.textColor = new Color(0.0f, 0.0f, 0.5f, 1.0f);
		var msec = deltaTime * 1000.0f;
		var fps = 1.0f / deltaTime;

		var text = String.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);
		GUI.Label(rect, text, style);
	}
}
