/*
 * Measures how much frame time each listed GameObject or component costs by sampling frames with
 * it on and then off. Start builds one Datum per entry, and Update then runs a one-step-per-frame
 * cycle over the Step sequence. Each cycle picks a random Datum, skips three frames, and records
 * four unscaled frame deltas while the feature is on. It then disables the feature, skips three
 * more frames, records four deltas while it is off, and re-enables it. At every End step
 * DoFullReport is tried, but it only logs once m_totalTime reaches m_totalTestTime, and then it
 * destroys this component.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FeatureTimingMetrics : MonoBehaviour
{
    public GameObject[] m_testGameObjects;
    public MonoBehaviour[] m_testComponents;

    public float m_totalTestTime = 60;

    float m_totalTime = 0;

    /// <summary>
    /// Holds the samples for one feature. Start sets only one of the two source fields. Both sample
    /// lists hold seconds.
    /// </summary>
    private class Datum
    {
        public GameObject m_sourceGameObject;
        public MonoBehaviour m_sourceComponent;
        public string m_objectName;
        public List<float> m_timeWhenOn = new List<float>();
        public List<float> m_timeWhenOff = new List<float>();

        /// <summary>
        /// Each source is checked for null, so the same method toggles either kind of entry.
        /// </summary>
        public void Enable(bool enable)
        {
            if (m_sourceComponent != null)
            {
                m_sourceComponent.enabled = enable;
            }
            if (m_sourceGameObject != null)
            {
                m_sourceGameObject.SetActive(enable);
            }
        }
    }

    void Start()
    {
        int index = 0;
        // Game objects take the first indices and components follow, because both loops share the
        // running index.
        m_data = new Datum[m_testComponents.Length + m_testGameObjects.Length];
        foreach (var go in m_testGameObjects)
        {
            var datum = new Datum();
            datum.m_sourceGameObject = go;
            datum.m_objectName = "GO: " + go.name;
            m_data[index++] = datum;
        }
        foreach (var comp in m_testComponents)
        {
            var datum = new Datum();
            datum.m_sourceComponent = comp;
            datum.m_objectName = "Component: " + comp.name + " : " + comp.GetType().FullName;
            m_data[index++] = datum;
        }
    }

    /// <summary>
    /// Called at every End step. It returns early until the scaled test time has run out. After
    /// that it logs, for each feature, the mean of the middle third of the sorted samples, on minus
    /// off, in milliseconds.
    /// </summary>
    void DoFullReport()
    {
        if (m_totalTime < m_totalTestTime)
            return; // still gathering data

        Starship.Log("Full performance report...");
        foreach (var datum in m_data)
        {
            var on = datum.m_timeWhenOn;
            var off = datum.m_timeWhenOff;
            on.Sort();
            off.Sort();
            // For example, 12 samples give cut = 4, so GetRange keeps sorted indices 4 to 7 and
            // drops the four fastest and four slowest frames.
            int cut = on.Count / 3; // 1/3 chop
            on = on.GetRange(cut, cut);
            // The off list uses the cut worked out from the on list. Each cycle adds four samples
            // to both lists of the same Datum, so the two counts match. A Datum that was never
            // picked has empty lists, a cut of 0 and a reported diff of 0.
            off = off.GetRange(cut, cut);
            float totalOn = 0;
            float totalOff = 0;
            foreach (float f in on)
            {
                totalOn += f / on.Count;
            }
            foreach (float f in off)
            {
                totalOff += f / off.Count;
            }
            // Converts seconds to milliseconds. A positive diff means frames were slower while the
            // feature was on.
            totalOn *= 1000;
            totalOff *= 1000;
            float diff = totalOn - totalOff;
            Starship.Log("Feature : " + datum.m_objectName + " : " + diff + " msec (" + totalOff + " dt off " + totalOn + " dt on)");
        }
        Starship.Log("END Full performance report...");

        // Removing the component stops Update, so the report is produced only once.
        Destroy(this);
    }

    private Datum[] m_data;

    /// <summary>
    /// Update advances with ++, so the order of declaration is the order of the cycle. Wait steps
    /// record nothing, so the first frames after a pick or a switch are never sampled.
    /// </summary>
    private enum Step
    {
        Begin,
        Wait1, Wait2, Wait3, Time1, Time2, Time3, Time4, // on
        Switch,
        Wait1B, Wait2B, Wait3B, Time1B, Time2B, Time3B, Time4B, // off
        End
    }

    private Step m_currentStep = Step.Begin;
    private Datum m_currentDatum = null;

    void Update()
    {
        // The test length is counted in scaled time, but the samples use unscaledDeltaTime.
        m_totalTime += Time.deltaTime;
        switch (m_currentStep)
        {
            case Step.Begin:
                // Begin only picks the Datum. The feature is still on, from its initial state or
                // from the previous End step.
                m_currentDatum = m_data[UnityEngine.Random.Range(0, m_data.Length)];
                break;

            case Step.Wait1:
            case Step.Wait2:
            case Step.Wait3:
                break;

            case Step.Time1:
            case Step.Time2:
            case Step.Time3:
            case Step.Time4:
                m_currentDatum.m_timeWhenOn.Add(Time.unscaledDeltaTime);
                break;

            case Step.Switch:
                // The frame that disables the feature is not itself sampled.
                m_currentDatum.Enable(false);
                break;

            case Step.Wait1B:
            case Step.Wait2B:
            case Step.Wait3B:
                break;

            case Step.Time1B:
            case Step.Time2B:
            case Step.Time3B:
            case Step.Time4B:
                m_currentDatum.m_timeWhenOff.Add(Time.unscaledDeltaTime);
                break;

            case Step.End:
                // Turns the feature back on before the report check, so no feature is left
                // disabled when the component is destroyed.
                m_currentDatum.Enable(true);
                DoFullReport();
                break;
        }
        // After End the cycle wraps back to Begin. Every other step moves on to the next enum
        // value.
        if (m_currentStep == Step.End)
            m_currentStep = Step.Begin;
        else
            ++m_currentStep;
    }
}
