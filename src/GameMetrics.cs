/*
 * Provides static logging and metric entry points whose bodies are empty, so every call does
 * nothing. It also holds inspector settings for timeouts, FPS and memory logging, sampling rate
 * and a screenshot pass, which nothing in this class reads.
 */
using UnityEngine;

public class GameMetrics : MonoBehaviour
{
    public static void Reset()
    {
    }

    public static void AddMetric(string strMetric)
    {
    }

    public static void SetTag(string strTag)
    {
    }


    public static void AddLogItem(string strLog)
    {
    }

    public static void Log(string s)
    {
    }

    public static void LogStart(string s)
    {
    }

    public static void LogEnd(string s)
    {
    }

    public bool ChangeSceneAfterTimeout = false;
    public bool SkipFirstSection = false;
    public float MetricTimeout = 20.0f;
    public bool LogFPS = true;
    public bool LogMemoryUsage = true;
    public int SampleEveryNFrames = 1;
    public bool DoScreenshotPass = true;

}
