// Stand-in for the Unity engine: Profiler (memory figures come from the .NET garbage collector; a texture's or mesh's size from its own data).
using System;

namespace UnityEngine
{
	public static class Profiler
	{
		public static uint usedHeapSize => (uint)GC.GetTotalMemory(false);
		public static int GetRuntimeMemorySize(Object o) => o is Texture2D t ? t.DataSize : o is Mesh m ? m.DataSize : 0;
		public static uint GetTotalAllocatedMemory() => (uint)GC.GetTotalMemory(false);
		public static uint GetTotalReservedMemory() => (uint)GC.GetGCMemoryInfo().HeapSizeBytes;
		public static uint GetMonoUsedSize() => (uint)GC.GetTotalMemory(false);
		public static uint GetMonoHeapSize() => (uint)GC.GetGCMemoryInfo().HeapSizeBytes;
	}
}
