// Stand-in for the SuperSplines package: a Catmull-Rom curve through the world positions of its
// SplineNodes (the splineNodesArray list, or the child nodes when the list is empty), with an
// arc-length table for distance/parameter conversion and closest-point searches.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Spline : MonoBehaviour
{
	public enum RotationMode { Node, Tangent }

	public RotationMode rotationMode = RotationMode.Tangent;
	public List<SplineNode> splineNodesArray = new List<SplineNode>();

	const int SamplesPerSegment = 16;
	SplineNode[] nodes = new SplineNode[0];
	Vector3[] points = new Vector3[0];
	float[] distances = { 0f };

	public SplineNode[] SplineNodes { get { Refresh(false); return nodes; } }
	// an open spline: every node starts or ends a segment
	public SplineNode[] SegmentNodes => SplineNodes;
	public float Length { get { Refresh(false); return distances[distances.Length - 1]; } }

	public void UpdateSpline() { Refresh(true); }

	void Refresh(bool force)
	{
		SplineNode[] current = splineNodesArray.Count > 0 ? splineNodesArray.FindAll(n => n != null).ToArray() : GetComponentsInChildren<SplineNode>();
		bool changed = force || current.Length != nodes.Length;
		for (int i = 0; !changed && i < current.Length; i++)
			changed = current[i] != nodes[i] || current[i].Position != points[i];
		if (!changed) return;

		nodes = current;
		points = Array.ConvertAll(nodes, n => n.Position);
		int samples = Math.Max(1, (points.Length - 1) * SamplesPerSegment);
		distances = new float[samples + 1];
		Vector3 prev = Evaluate(0f);
		for (int i = 1; i <= samples; i++)
		{
			Vector3 p = Evaluate((float)i / samples);
			distances[i] = distances[i - 1] + (p - prev).magnitude;
			prev = p;
		}
	}

	// The segment a parameter falls in and the local parameter within it.
	int Segment(float param, out float u)
	{
		int segments = points.Length - 1;
		float t = Mathf.Clamp01(param) * segments;
		int seg = Mathf.Min((int)t, segments - 1);
		u = t - seg;
		return seg;
	}

	void ControlPoints(int seg, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3)
	{
		p1 = points[seg];
		p2 = points[seg + 1];
		p0 = seg > 0 ? points[seg - 1] : 2f * p1 - p2;
		p3 = seg + 2 < points.Length ? points[seg + 2] : 2f * p2 - p1;
	}

	public Vector3 GetPositionOnSpline(float param)
	{
		Refresh(false);
		return Evaluate(param);
	}

	Vector3 Evaluate(float param)
	{
		if (points.Length == 0) return transform.position;
		if (points.Length == 1) return points[0];
		float u;
		Vector3 p0, p1, p2, p3;
		ControlPoints(Segment(param, out u), out p0, out p1, out p2, out p3);
		return 0.5f * (2f * p1 + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (u * u) + (3f * p1 - p0 - 3f * p2 + p3) * (u * u * u));
	}

	Vector3 GetTangentOnSpline(float param)
	{
		if (points.Length < 2) return Vector3.zero;
		float u;
		Vector3 p0, p1, p2, p3;
		ControlPoints(Segment(param, out u), out p0, out p1, out p2, out p3);
		return 0.5f * ((p2 - p0) + 2f * (2f * p0 - 5f * p1 + 4f * p2 - p3) * u + 3f * (3f * p1 - p0 - 3f * p2 + p3) * (u * u));
	}

	public Quaternion GetOrientationOnSpline(float param)
	{
		Refresh(false);
		if (points.Length == 0) return Quaternion.identity;
		if (points.Length == 1) return nodes[0].transform.rotation;
		float u;
		int seg = Segment(param, out u);
		if (rotationMode == RotationMode.Node)
			return Quaternion.Slerp(nodes[seg].transform.rotation, nodes[seg + 1].transform.rotation, u);
		Vector3 tangent = GetTangentOnSpline(param);
		return tangent == Vector3.zero ? Quaternion.identity : Quaternion.LookRotation(tangent, Vector3.up);
	}

	public float GetCustomValueOnSpline(float param)
	{
		Refresh(false);
		if (nodes.Length == 0) return 0f;
		if (nodes.Length == 1) return nodes[0].customValue;
		float u;
		int seg = Segment(param, out u);
		return Mathf.Lerp(nodes[seg].customValue, nodes[seg + 1].customValue, u);
	}

	public float ConvertNormalizedParameterToDistance(float param)
	{
		Refresh(false);
		float f = Mathf.Clamp01(param) * (distances.Length - 1);
		int i = Mathf.Min((int)f, distances.Length - 2);
		return i < 0 ? 0f : Mathf.Lerp(distances[i], distances[i + 1], f - i);
	}

	public float ConvertDistanceToNormalizedParameter(float distance)
	{
		Refresh(false);
		int last = distances.Length - 1;
		if (last == 0 || distance <= 0f) return 0f;
		if (distance >= distances[last]) return 1f;
		int i = Array.BinarySearch(distances, distance);
		if (i >= 0) return (float)i / last;
		i = ~i - 1;
		return (i + (distance - distances[i]) / (distances[i + 1] - distances[i])) / last;
	}

	public float GetClosestPointParam(Vector3 point, int iterations, float start = 0f, float end = 1f, float step = 0.01f, float tolerance = 0.01f)
	{
		return ClosestParam(p => (p - point).magnitude, iterations, start, end, step, tolerance);
	}

	public float GetClosestPointParamToRay(Ray ray, int iterations, float start = 0f, float end = 1f, float step = 0.01f, float tolerance = 0.01f)
	{
		return ClosestParam(p =>
		{
			Vector3 v = p - ray.origin;
			float along = Vector3.Dot(v, ray.direction);
			return along <= 0f ? v.magnitude : (v - ray.direction * along).magnitude;
		}, iterations, start, end, step, tolerance);
	}

	// Scans all of [start, end] by step for the closest sample, then halves the step around it for
	// each iteration; the refining stops once the point lies within tolerance (world units).
	float ClosestParam(Func<Vector3, float> distanceTo, int iterations, float start, float end, float step, float tolerance)
	{
		Refresh(false);
		if (step <= 0f) step = 0.01f;
		float best = start, bestDist = distanceTo(Evaluate(start));
		for (float t = start; ; t += step)
		{
			float d = distanceTo(Evaluate(Mathf.Min(t, end)));
			if (d < bestDist) { best = Mathf.Min(t, end); bestDist = d; }
			if (t >= end) break;
		}
		for (int i = 0; i < iterations && bestDist > tolerance; i++)
		{
			step *= 0.5f;
			float found = best;
			foreach (float t in new[] { best - step, best + step })
			{
				if (t < start || t > end) continue;
				float d = distanceTo(Evaluate(t));
				if (d < bestDist) { found = t; bestDist = d; }
			}
			best = found;
		}
		return best;
	}
}

public class SplineNode : MonoBehaviour
{
	public float customValue = 1f;

	public Vector3 Position
	{
		get { return transform.position; }
		set { transform.position = value; }
	}
}
