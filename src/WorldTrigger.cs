using UnityEngine;

// Inheriting object types might need their own OnTriggerEnter/OnTriggerExit checks, since
// we could end up getting lots of them mashed together on e.g a waypoint trigger

[ExecuteInEditMode]
[RequireComponent(typeof(Collider))]
public class WorldTrigger : MonoBehaviour
{
	private float m_timeSinceLastTrigger = 0;
	private bool m_active = false;

	protected Color m_color = Color.green;
	private static string m_layerName = "WorldTrigger";

	protected virtual void Awake()
	{
		// Starts above the 0.5 second threshold so the first enter and exit events are never
		// rejected.
		m_timeSinceLastTrigger = 20.0f;
		gameObject.layer = LayerMask.NameToLayer(m_layerName);
	}

	protected virtual void Start()
	{
		m_active = false;
	}

	protected virtual void Update()
	{ }

	void OnTriggerEnter(Collider other)
	{
		// m_timeSinceLastTrigger is never changed after Awake, so this check passes on every event
		// as the code stands.
		if (m_timeSinceLastTrigger > 0.5f)
		{
			// m_active keeps enter and exit paired: repeated enters call Trigger only once until
			// an exit arrives.
			if (m_active == false)
			{
				m_active = true;
				Trigger();
			}
		}
		else
		{
			Starship.LogWarning("WorldTrigger events occured suspiciously close together (OnTriggerEnter)");
		}
	}

	void OnTriggerExit(Collider other)
	{
		if (m_timeSinceLastTrigger > 0.5f)
		{
			if (m_active == true)
			{
				m_active = false;
				TriggerExit();
			}
		}
		else
		{
			Starship.LogWarning("WorldTrigger events occured suspiciously close together (OnTriggerExit)");
		}
	}

	protected virtual void Trigger()
	{ }

	protected virtual void TriggerExit()
	{ }

	public virtual void OnDrawGizmos()
	{ }
	
}
