/*
 * Keeps running sums of contact positions and normals so a set of contacts reduces to one mean
 * point and one unit normal. Update replaces the sums from an array, and Add extends them by one
 * contact.
 */
using UnityEngine;

public class AveragedContactPoint
{
	public AveragedContactPoint(Vector3 point, Vector3 norm)
	{
		m_pointSum = point;
		m_normalSum = norm;
		m_numAdded = 1;
	}
	
	public AveragedContactPoint(ContactPoint[] points)
	{
		Update(points);
	}
	
	public void Update(ContactPoint[] points)
	{
		m_pointSum.x = 0.0f;
		m_pointSum.y = 0.0f;
		m_pointSum.z = 0.0f;
		
		m_normalSum.x = 0.0f;
		m_normalSum.y = 0.0f;
		m_normalSum.z = 0.0f;		
		
		foreach (ContactPoint point in points)
		{
			m_pointSum += point.point;
			m_normalSum += point.normal;
		}
		
		m_numAdded = points.Length;
	}
	
	public void Add(Vector3 point, Vector3 norm)
	{
		m_pointSum += point;
		m_normalSum += norm;
		m_numAdded++;
	}
	
	public Vector3 GetAveragedPoint()
	{
		// The mean divides by the count, so an empty array leaves a zero count and gives 0/0 in
		// each component.
		return m_pointSum / (float)m_numAdded;
	}
	
	public Vector3 GetAveragedNorm()
	{
		return m_normalSum.normalized;
	}
	
	private Vector3 m_pointSum;
	private Vector3 m_normalSum;
	
	private int m_numAdded;
}
