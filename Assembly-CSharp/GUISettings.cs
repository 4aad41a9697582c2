using UnityEngine;

/// <summary>
/// The screen size in pixels, which the layout code measures from the screen center.
/// </summary>
public class GUISettings {
	public static Vector2 MyScreen
	{
		get { return new Vector2(Screen.width, Screen.height); }
	}
}
