/*
 * Moves from start to end along a quadratic or quartic speed-up, a half-cosine ease in and out, or
 * an elastic curve that overshoots and swings back.
 */
using UnityEngine;

/* Easing curves: value 0 gives start, 1 gives end
 */
public class Easing
{
    public static float EaseInQuad(float start, float end, float value)
    {
        return start + (end - start) * value * value;
    }

    public static float EaseInQuart(float start, float end, float value)
    {
        return start + (end - start) * value * value * value * value;
    }

    public static float EaseInOutSine(float start, float end, float value)
    {
        return start - (end - start) * 0.5f * (Mathf.Cos(Mathf.PI * value) - 1);
    }

    public static float EaseOutElastic(float start, float end, float value)
    {
        // Without this early return, the formula at 1 lands about 0.05 percent of the span past
        // end.
        if (value == 1) return end;
        float period = 0.3f;
        return start + (end - start) * (Mathf.Pow(2, -10 * value) * Mathf.Sin((value - period / 4) * (2 * Mathf.PI) / period) + 1);
    }
}
