/*
 * Pins an object to a screen edge or corner once, in Start. Its half size comes from either
 * localScale or Size, and it is placed inside screen bounds centred on the origin, offset by
 * Padding.
 */
using UnityEngine;

public class UI_Element : MonoBehaviour {
	public enum _Anchor
	{
		/// <summary>
		/// _Center has no case in Start, so its position is left unchanged.
		/// </summary>
		_Top, _Top_Right, _Right, _Bottom_Right, _Bottom, _Bottom_Left, _Left, _Top_Left, _Center
	}
	public _Anchor Anchor;
	[System.Serializable]
	public class _Padding
	{
		public int Top, Right, Bottom, Left;
	}
	[SerializeField]
	public _Padding Padding;
	/// <summary>
	/// When true, Size gives the full width and height; otherwise localScale x and z are multiplied
	/// by 10 to get them.
	/// </summary>
	public bool OnFBX;
	public Vector2 Size;
	float HalfWidth, HalfHeight;
	float ScreenW, ScreenH;

	void Start () 
	{
		if (!OnFBX)
		{
			// A scale x of 2 gives a HalfWidth of 2 * 10 / 2 = 10.
			HalfWidth = transform.localScale.x * 10/2;
			HalfHeight = transform.localScale.z* 10/2;
		}
		else
		{
			HalfWidth = Size.x / 2;
			HalfHeight = Size.y / 2;
		}

		ScreenW = GUISettings.MyScreen.x;
		ScreenH = GUISettings.MyScreen.y;

		switch (Anchor)
		{
			case _Anchor._Top: SetTop(); break; 
			case _Anchor._Bottom: SetBottom(); break; 
			case _Anchor._Bottom_Left: SetBottom(); SetLeft(); break; 
			case _Anchor._Bottom_Right: SetBottom(); SetRight();  break; 
			case _Anchor._Top_Right: SetTop(); SetRight(); break; 
			case _Anchor._Top_Left: SetTop(); SetLeft(); break;
			case _Anchor._Right: SetRight(); break;
			case _Anchor._Left: SetLeft(); break;
		}
	}

	void SetRight()
	{
		Vector3 position = transform.localPosition;
		// For ScreenW 1024, HalfWidth 50 and Padding.Right 10, x = 512 - 50 - 10 = 452, so the
		// right edge sits 10 units in from the screen edge.
		position.x = ScreenW / 2 - HalfWidth -  Padding.Right;

		transform.localPosition = position;
	}
	void SetLeft()
	{
		Vector3 position = transform.localPosition;
		position.x = -ScreenW / 2 + HalfWidth + Padding.Left;
		
		transform.localPosition = position;
	}
	void SetTop()
	{
		Vector3 position = transform.localPosition;
		// The same rule applies vertically: the top edge sits Padding.Top below ScreenH / 2.
		position.y = ScreenH / 2 - HalfHeight - Padding.Top;
		
		transform.localPosition = position;
	}
	void SetBottom()
	{
		Vector3 position = transform.localPosition;
		position.y = -ScreenH / 2  + HalfHeight + Padding.Bottom;
		
		transform.localPosition = position;
	}
}
