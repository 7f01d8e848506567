using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Used for defining sound mix parameters, used by SoundEffectManager
/// </summary>
[Serializable]
public class SoundEffectMix : MonoBehaviour
{
    /// <summary>
    /// This indicates a collection of sound mix parameters.
    /// Consists of a name, and an array of sound parameters
    /// </summary>
    public string m_name;
    public List<Parameters> m_parameters = new List<Parameters>();

    /// <summary>
    /// Defines the type of rolloff to use for a sound
    /// </summary>
    public enum RollOffType
    {
        Logarithmic = 0, // standard logarithmic rolloff
        Linear,
    }

    /// <summary>
    /// A sound parameter definition, used to apply specific setting to a sound as it is played
    /// </summary>
    [Serializable]
    public class Parameters
    {
        /// <summary>
        /// New instances, including ones added in the inspector, start with default values.
        /// </summary>
        public Parameters() { MakeDefault(); }

        public void MakeDefault()
        {
            m_name = "default";
            // Min and max of 1 give no random pitch variation.
            m_randomPitchRangeMin = 1f;
            m_randomPitchRangeMax = 1f;
            m_masterVolume = 1f;
            m_rollOffType = RollOffType.Logarithmic;
            // Full volume out to 1 unit, then attenuation by the roll-off curve until 500 units.
            m_minDistance = 1f; // full volume up to 1m from the emission point
            m_maxDistance = 500f;
            m_dopplerLevel = 1f;
            m_spread = 0f;
            // Pitch follows time scale unless a mix turns this off.
            m_affectedByBulletTime = true;
            m_logWhenTriggered = true;
        }

        public string m_name;

        // pitch
        public float m_randomPitchRangeMin;
        public float m_randomPitchRangeMax;

        // volume
        public float m_masterVolume;

        // sound size params
        public RollOffType m_rollOffType;
        public float m_minDistance;
        public float m_maxDistance;

        // handling
        public float m_dopplerLevel;
        /// <summary>
        /// Spread in degrees; 0 makes a multichannel sound collapse to one point in space.
        /// </summary>
        public float m_spread;                          // 0 degrees angle
        public bool m_affectedByBulletTime;             // pitch affected by bulletttime

        // dev facility
        public bool m_logWhenTriggered;
    }
};
