using UnityEngine;

/// <summary>
/// GUI sizes are given for the reference screen, 1080 x 1920, and Dim scales them to the real one.
/// Left and Top are that far from the left and top edges, Right and Bottom that far from the right
/// and bottom edges, Center and Middle offsets from the middle of the screen.
/// </summary>
public static class Gu
{
	public const float WIDTH = 1080f;

	public static float Dim(float size)
	{
		return size * Screen.width / WIDTH;
	}

	public static float Left(float x)
	{
		return Dim(x);
	}

	public static float Top(float y)
	{
		return Dim(y);
	}

	public static float Right(float x)
	{
		return Screen.width - Dim(x);
	}

	public static float Bottom(float y)
	{
		return Screen.height - Dim(y);
	}

	public static float Center(float x)
	{
		return Screen.width / 2f + Dim(x);
	}

	public static float Middle(float y)
	{
		return Screen.height / 2f + Dim(y);
	}

	/// <summary>A button in the skin's button style at that font size; true when pressed.</summary>
	public static bool Button(float x, float y, float w, float h, float fontSize, string text)
	{
		GUI.skin.button.fontSize = (int)fontSize;
		return GUI.Button(new Rect(x, y, w, h), text);
	}

	/// <summary>A label at that font size; x is its left edge, or with centered its middle.</summary>
	public static void Label(float x, float y, float fontSize, string text, bool centered = false)
	{
		GUI.skin.label.fontSize = (int)fontSize;
		float w = text.Length * fontSize * 0.6f;
		GUI.Label(new Rect(centered ? x - w / 2 : x, y, w, fontSize * 1.5f), text);
	}
}
