/*
 * Turns a Color's 0–1 channels into "#RRGGBB": each channel is multiplied by 255, floored and
 * written as two hex digits, so 0.5 becomes floor(127.5) = 127, which is "7F".
 */
using UnityEngine;

public static class ColorUtils  
{

	private static string intToHex(int value)
	{
		return value.ToString ("X2");
	}

	public static string ColorToHexString(Color color)
	{
		return RGBToHexString (color.r, color.g, color.b, color.a);
	}

	public static string RGBToHexString(float r, float g, float b, float a)
	{
		r = r * 255;
		g = g * 255;
		b = b * 255;
		
		string red = intToHex( Mathf.FloorToInt(r) );
		string green = intToHex( Mathf.FloorToInt(g) );
		string blue = intToHex( Mathf.FloorToInt(b) );
		return "#"+red+green+blue;
	}
}
