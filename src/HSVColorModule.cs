/*
 * Converts colours between RGB and HSV, with hue in degrees and saturation, value and alpha in the
 * same units as the Color channels; the two static methods share no state.
 */
using UnityEngine;

[System.Runtime.CompilerServices.CompilerGlobalScope]
public sealed class HSVColorModule
{
	private HSVColorModule()
	{
	}

	public static Color HSV2RGB(float h, float s, float v, float a)
	{
		Color color;

		if (s == 0)
			return new Color(v, v, v, a);

		// Splits hue into a sector index and a fraction; h=90 gives c=1.5, i=1, f=0.5.
		float c = h / 60;
		int i = (int)Mathf.Floor(c);
		float f = c - i;
		float p = v * (1 - s);
		float q = v * (1 - s * f);
		float t = v * (1 - s * (1 - f));

		color = new Color(0, 0, 0, a);

		if (i == 0) {
			color.r = v;
			color.g = t;
			color.b = p;
		} else if (i == 1) {
			color.r = q;
			color.g = v;
			color.b = p;
		} else if (i == 2) {
			color.r = p;
			color.g = v;
			color.b = t;
		} else if (i == 3) {
			color.r = p;
			color.g = q;
			color.b = v;
		} else if (i == 4) {
			color.r = t;
			color.g = p;
			color.b = v;
		} else {
			color.r = v;
			color.g = p;
			color.b = q;
		}

		return color;
	}

	public static Vector3 RGB2HSV(Color color)
	{
		float h;
		float s;
		float v;

		float minVal = Mathf.Min(Mathf.Min(color.r, color.g), color.b);
		float maxVal = Mathf.Max(Mathf.Max(color.r, color.g), color.b);

		float delta = maxVal - minVal;

		v = maxVal;

		// Black and greys return hue -1 because they have no hue.
		if (!Mathf.Approximately(maxVal, 0)) {
			s = delta / maxVal;
		} else {
			s = 0;
			h = -1;
			return new Vector3(h, s, v);
		}

		if (Mathf.Approximately(minVal, maxVal)) {
			v = maxVal;
			s = 0;
			h = -1;
			return new Vector3(h, s, v);
		}

		// For r=1, g=0.5, b=0: delta=1, h=0.5, times 60 gives 30 degrees.
		if (color.r == maxVal)
			h = (color.g - color.b) / delta;
		else if (color.g == maxVal)
			h = 2 + (color.b - color.r) / delta;
		else
			h = 4 + (color.r - color.g) / delta;

		h *= 60;

		// A red maximum with blue above green gives negative hue, wrapped into 0–360.
		if (h < 0)
			h = h + 360;

		return new Vector3(h, s, v);
	}
}
