/*
 * Logs one named metric in the same "Metric : name = value" form that AddMetric uses.
 */
using UnityEngine;

public class PerfMetricOutput
{
    public static void RecordMetric(string name, float value)
    {
        Starship.Log("Metric : " + name + " = " + value);
    }
}
