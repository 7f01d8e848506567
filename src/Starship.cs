/*
 * Provides Unity-style assert, memory and logging entry points, all with empty bodies, so every
 * call returns with no output; callers still evaluate and concatenate their message arguments
 * first.
 */
using System;
using UnityEngine;

public static class Starship
{
	public static void Assert(bool condition, string message)
	{
	}

	public static void LogMem(string message)
	{
	}

	public static void Log(object message)
	{
	}

	public static void Log(object message, UnityEngine.Object context)
	{
	}

	public static void LogWarning(object message)
	{
	}

	public static void LogWarning(object message, UnityEngine.Object context)
	{
	}

	public static void LogError(object message)
	{
	}

	public static void LogError(object message, UnityEngine.Object context)
	{
	}

	public static void LogException(Exception except)
	{
	}

	public static void LogException(Exception except, UnityEngine.Object context)
	{
	}
}
