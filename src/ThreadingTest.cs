/*
 * Every 3 seconds, starts one more busy-loop thread, up to 4. All threads poll a shared static
 * flag, which OnDisable sets so that they leave their loops.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Threading;

public class ThreadingTest : MonoBehaviour {

	/// <summary>
	/// It is volatile, so each worker thread sees the write from OnDisable and its spin loop ends.
	/// </summary>
	static volatile	bool		abortThreads = false;
	static		int			numIncs = 0;
	float     	nextThread = 3.0f;

	static List<Thread> threads = new List<Thread>();

	// Use this for initialization
	void Start () 
	{	
	}

	static	void	ThreadTest()
	{
		int count = 0;

		while( !abortThreads )
		{
			count++;
		}
	}
	void	OnDisable()
	{
		Starship.Log("Aborting "+threads.Count+" threads");

		abortThreads = true;

		Starship.Log("Aborts sent");
	}
	
	// Update is called once per frame
	void Update () 
	{
		Starship.Log("Now "+threads.Count+" threads running");

		nextThread -= Time.deltaTime;

		if( nextThread < 0.0f )
		{
			// After the fourth thread the timer is not reset, so this check runs each frame but
			// starts nothing more.
			if( threads.Count < 4 )
			{
				Thread thread = new Thread( ThreadTest );

				thread.Start();

				threads.Add( thread );

				nextThread = 3.0f;
			}
		}
	}
}
