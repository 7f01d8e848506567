using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The arc a mortar will fly when thrown, shown as a line while the hero aims. The arc is traced in
/// time steps until it hits something other than the thrower; that point and the time to reach it
/// are kept for the tracking camera.
/// </summary>
public class HeroProjectileMortarPath : MonoBehaviour
{
	private LineRenderer m_line;
	private List<Vector3> m_points = new List<Vector3>();
	private Vector3 m_landingPoint;
	private float m_flightTime;
	private BadGuy m_target;

	public Vector3 landingPoint { get { return m_landingPoint; } }
	public float flightTime { get { return m_flightTime; } }
	// The bad guy the arc snapped to, or null when it is aimed at no one.
	public BadGuy target { get { return m_target; } }

	void Awake()
	{
		m_line = GetComponent<LineRenderer>();
	}

	void OnEnable()
	{
		if (m_line != null)
		{
			m_line.enabled = true;
		}
	}

	void OnDisable()
	{
		if (m_line != null)
		{
			m_line.enabled = false;
		}
	}

	/// <summary>
	/// Traces the arc for a throw at the given elevation angle (degrees), direction and speed. With
	/// snapping, a live bad guy within snapRadius of where the arc lands gets the throw: direction
	/// and speed are changed so that the arc ends on him.
	/// </summary>
	public void UpdateParabola(float timeStep, float maxTime, Vector3 start, ref Vector2 horizDir, float angle, ref float speed,
	                           bool aimValid, bool snapToNearbyTargets, float snapRadius, Color colour, GameObject owner)
	{
		TraceArc(timeStep, maxTime, start, horizDir, angle, speed, owner);
		m_target = null;

		if (aimValid && snapToNearbyTargets)
		{
			BadGuy target = null;
			float closestSqDist = snapRadius * snapRadius;
			foreach (BadGuy badGuy in BadGuy.activeBadGuys)
			{
				Vector3 diff = badGuy.transform.position - m_landingPoint;
				diff.y = 0f;
				if (!badGuy.IsDead() && diff.sqrMagnitude <= closestSqDist)
				{
					closestSqDist = diff.sqrMagnitude;
					target = badGuy;
				}
			}

			if (target != null)
			{
				Vector3 toTarget = target.transform.position - start;
				float height = toTarget.y;
				toTarget.y = 0f;
				float distance = toTarget.magnitude;
				float elevation = angle * Mathf.Deg2Rad;
				float cos = Mathf.Cos(elevation);
				// Launch speed for a given angle: v^2 = g d^2 / (2 cos^2(a) (d tan(a) - h)).
				float denominator = 2f * cos * cos * (distance * Mathf.Tan(elevation) - height);
				if (distance > 0.01f && denominator > 0f)
				{
					horizDir = new Vector2(toTarget.x, toTarget.z) / distance;
					speed = Mathf.Sqrt(-Physics.gravity.y * distance * distance / denominator);
					TraceArc(timeStep, maxTime, start, horizDir, angle, speed, owner);
					m_target = target;
				}
			}
		}

		if (m_line != null)
		{
			m_line.SetVertexCount(m_points.Count);
			for (int i = 0; i < m_points.Count; i++)
			{
				m_line.SetPosition(i, m_points[i]);
			}
			if (m_line.sharedMaterial != null)
			{
				m_line.material.color = aimValid ? colour : Color.red;
			}
		}
	}

	private void TraceArc(float timeStep, float maxTime, Vector3 start, Vector2 horizDir, float angle, float speed, GameObject owner)
	{
		float elevation = angle * Mathf.Deg2Rad;
		Vector3 velocity = new Vector3(horizDir.x, 0f, horizDir.y).normalized * (speed * Mathf.Cos(elevation))
			+ Vector3.up * (speed * Mathf.Sin(elevation));

		m_points.Clear();
		m_points.Add(start);
		Vector3 previous = start;
		for (float t = timeStep; t <= maxTime; t += timeStep)
		{
			Vector3 point = start + velocity * t + Physics.gravity * (0.5f * t * t);
			Vector3 segment = point - previous;
			RaycastHit hit;
			if (RaycastIgnoring(previous, segment, owner, out hit))
			{
				m_points.Add(hit.point);
				m_landingPoint = hit.point;
				m_flightTime = t - timeStep + timeStep * (hit.distance / segment.magnitude);
				return;
			}
			m_points.Add(point);
			previous = point;
			m_landingPoint = point;
			m_flightTime = t;
		}
	}

	// The nearest hit along the segment that is not part of the thrower.
	private static bool RaycastIgnoring(Vector3 origin, Vector3 segment, GameObject owner, out RaycastHit nearest)
	{
		nearest = new RaycastHit();
		bool found = false;
		foreach (RaycastHit hit in Physics.RaycastAll(origin, segment.normalized, segment.magnitude))
		{
			if (owner != null && hit.collider.transform.IsChildOf(owner.transform))
			{
				continue;
			}
			if (!found || hit.distance < nearest.distance)
			{
				nearest = hit;
				found = true;
			}
		}
		return found;
	}
}
