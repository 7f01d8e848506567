/// <summary>
/// Spawns enemy waves when this world trigger fires. For each trigger group it draws one
/// possibility at random, weighted by m_probability. It instantiates a copy of that possibility's
/// wave under this trigger, activates it and targets the hero's target transform, or the hero if
/// that is null. Awake precomputes each group's weight sum for the draw. While suspended by
/// RailWaveManager, firing spawns nothing, and suspension destroys the waves already spawned here.
/// </summary>
public class RailWaveTrigger : WorldTrigger
{
    [System.Serializable]
    public class Possibility
    {
        public RailEnemyWave m_wave;
        public float m_probability = 1f;
    }

    [System.Serializable]
    public class TriggerGroup
    {
        public Possibility[] m_possibilities;

        float m_sum = 0f;

        public float sum
        {
            get
            {
                return m_sum;
            }
            set
            {
                m_sum = value;
            }
        }
    }

    [UnityEngine.SerializeField]
    [UnityEngine.Tooltip("Each Trigger group will trigger 1 wave from it's list of probabilities when the trigger is activated.")]
    public TriggerGroup[] m_triggerGroups;

    [UnityEngine.HideInInspector]
    public RailWaveManager m_manager;

    bool m_combatSuspended = false;

    protected override void Awake()
    {
        foreach(TriggerGroup triggerGroup in m_triggerGroups)
        {
            float sum = 0f;

            foreach(Possibility possibility in triggerGroup.m_possibilities)
            {
                sum += possibility.m_probability;
            }

            if(sum <= 0f)
            {
                Starship.LogError("Probability sum is not positive for TriggerGroup in " + name);
            }

            triggerGroup.sum = sum;
        }

        m_color = UnityEngine.Color.cyan;

        base.Awake();
    }

    protected override void Update()
    {
        base.Update();
    }

    protected override void Trigger()
    {
        base.Trigger();

        if(m_combatSuspended)
        {
            return;
        }

        foreach (TriggerGroup triggerGroup in m_triggerGroups)
        {
            // r falls in [0, sum] and the first possibility whose running total reaches r wins.
            // With weights 1 and 3, r up to 1 picks index 0 and anything above picks index 1; if
            // none is reached, index 0 is used.
            float r = UnityEngine.Random.Range(0f, triggerGroup.sum);
            float lerp = 0f;
            int waveIndex = 0;
            for (int i = 0; i < triggerGroup.m_possibilities.Length; ++i)
            {
                lerp += triggerGroup.m_possibilities[i].m_probability;
                if (r <= lerp)
                {
                    waveIndex = i;
                    break;
                }
            }

            UnityEngine.GameObject newWave = UnityEngine.Object.Instantiate(triggerGroup.m_possibilities[waveIndex].m_wave.gameObject) as UnityEngine.GameObject;
            newWave.SetActive(true);
            newWave.transform.parent = gameObject.transform;
            UnityEngine.Transform target = Singleton<TheGame>.Instance.hero.targetTransform != null ? Singleton<TheGame>.Instance.hero.targetTransform : Singleton<TheGame>.Instance.hero.transform;
            newWave.GetComponent<RailEnemyWave>().Activate(target.gameObject);
        }
    }

    public void SuspendCombat()
    {
        if(m_combatSuspended == false)
        {
            m_combatSuspended = true;

            // Direct children carrying RailEnemyWave are destroyed, which includes the waves
            // Trigger parented here; resuming does not respawn them.
            for (int i = 0; i < transform.childCount; ++i)
            {
                RailEnemyWave wave = transform.GetChild(i).GetComponent<RailEnemyWave>();
                if(wave != null)
                {
                    wave.DestroyWave();
                }
            }
        }
    }

    public void ResumeCombat()
    {
        if(m_combatSuspended)
        {
            m_combatSuspended = false;
        }
    }
}
