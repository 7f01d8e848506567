/*
 * Benchmarks a float escape-time loop once per frame. Each Update times one PerfTest_Mandelbrot
 * call with realtimeSinceStartup, then logs the result and the time in milliseconds. It then sets
 * the step for the next frame from that time.
 */
using UnityEngine;

public class PerformanceTests : MonoBehaviour 
{
    float   curStep = 0.01f; // used for mandelbrot test

	// Use this for initialization
	void Start () 
    {
	    
	}
	
	// Update is called once per frame
	void Update () 
    {
        float       timerStart = Time.realtimeSinceStartup;        
        float       result = PerfTest_Mandelbrot( curStep );
        float       timerEnd = Time.realtimeSinceStartup;

        Starship.Log("PerfTest_Mandelbrot = " + result + " (" + ((timerEnd-timerStart) * 1000.0f) + " msec) CurStep=" + curStep);

        // The elapsed seconds are divided by a very large constant, so the fraction is close to
        // zero and curStep stays just above 0.01.
        float       fraction = (timerEnd - timerStart) / (60 * 60 * 24 * 365.0f);

        curStep = Mathf.Lerp( 0.01f, 0.011f, fraction );
	}

    /// <summary>
    /// Returns the average iterations per sample point over the square from -2 to 2 on both axes.
    /// Each point stops once x²+y² reaches 4 or after 200 iterations.
    /// </summary>
    static float PerfTest_Mandelbrot( float step )
    {
        int     totalIters = 0;
        int     totalCoords = 0;

	    for( float cx=-2.0f; cx <= 2.0f; cx += step )
	    {	
		    for( float cy=-2.0f; cy <= 2.0f; cy += step )
		    {	
			    float		x = cx;
			    float		y = cy;

			    int	iters=0;

			    while((x*x + y*y < 4.0f) && (iters < 200))
			    {    
                    float   x2 = 2.0f*x*y;
                    float   y2 = y*y - x*x;

				    x = x2;
				    y = y2;

				    iters++;
			    }
                totalCoords++;
			    totalIters += iters;
		    }
	    }

        return (float)totalIters / (float)totalCoords;
    }

}
