using UnityEngine;
using System.Collections.Generic;

public class MemoryGrowTest : MonoBehaviour 
{
	List<byte[]> m_bigChunksOfMemory = new List<byte[]>();

	void Start()
	{
		// Starts after 5 s, then allocates every second and never frees, because every chunk stays
		// referenced in the list.
		InvokeRepeating("GrowMemory", 5.0f, 1.0f);
	}

	private void GrowMemory()
	{
		// create a big chunk of memory, every iteration to stress the heap
		byte[] smallChunkOfMemory = new byte[1024*1024* AndroidDebugStartup.testMemoryLimitIncrement];

		// make sure the memory is completely in use
		for (int i = 0; i < smallChunkOfMemory.Length; i += 64)
		{
			// Writing one byte every 64 bytes touches each page, so the memory is actually
			// committed.
			smallChunkOfMemory[i] = (byte)Random.Range(0, 256);			
		}

		m_bigChunksOfMemory.Add(smallChunkOfMemory);
	}
}
