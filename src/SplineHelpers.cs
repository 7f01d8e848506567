using UnityEngine;

public class SplineHelpers
{
    /// <summary>
    /// wrap a value using a given wrap mode
    /// </summary>
    /// <param name="v">value to wrap</param>
    /// <param name="start">start of the range</param>
    /// <param name="end">end of the range</param>
    /// <param name="wMode">wrap mode to apply</param>
    /// <returns>the wrapped value</returns>
    public static float WrapValue(float v, float start, float end, WrapMode wMode)
    {
        // Other wrap modes return v unchanged.
        switch (wMode)
        {
        case WrapMode.ClampForever:
        case WrapMode.Once:
            v = Mathf.Clamp(v, start, end);
            break;
        case WrapMode.Default:
        case WrapMode.Loop:
            // v is shifted by start before wrapping: start 2, end 5, v 7 gives Repeat(5,3)=2,
            // plus 2 = 4.
            v = Mathf.Repeat(v - start, end - start) + start;
            break;
        case WrapMode.PingPong:
            v = Mathf.PingPong(v - start, end - start) + start;
            break;
        }

        return v;
    }
}
