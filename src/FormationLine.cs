using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A drawn polyline that a group formation is laid along. The formation is centred on the middle of
/// the line by length; a formation longer than the line runs on past its ends along the end
/// segments. Directions are the line's normal, on the right-hand side of the drawing direction.
/// </summary>
public class FormationLine
{
	/// <summary>
	/// Points closer than this to the last one are not added.
	/// </summary>
	private const float MinPointsDistance = 15f;

	private readonly List<Vector2> points = new List<Vector2>();
	/// <summary>
	/// Length of the line from the first point to each point.
	/// </summary>
	private readonly List<float> distances = new List<float>();

	public GroupFormation Formation { get; set; }

	public List<Vector2> Points { get { return points; } }

	public bool IsValid { get { return points.Count >= 2; } }

	private float Length { get { return distances.Count > 0 ? distances[distances.Count - 1] : 0f; } }

	/// <summary>
	/// The middle of the line by length; the first point while the line is not valid yet.
	/// </summary>
	public Vector2 RootPoint
	{
		get
		{
			Vector2 root, direction;
			if (Interpolate(0.5f, 0f, out root, out direction))
				return root;
			return points.Count > 0 ? points[0] : Vector2.zero;
		}
	}

	public void Reset()
	{
		points.Clear();
		distances.Clear();
	}

	public bool TryToAddPoint(Vector2 point)
	{
		if (points.Count > 0)
		{
			float dist = Vector2.Distance(points[points.Count - 1], point);
			if (dist < MinPointsDistance)
				return false;
			distances.Add(Length + dist);
		}
		else
		{
			distances.Add(0f);
		}
		points.Add(point);
		return true;
	}

	/// <summary>
	/// Point at relativeOffset (0..1) of a formation of formationLength centred on the line, and the
	/// line's normal there. False while the line has fewer than two points.
	/// </summary>
	public bool Interpolate(float relativeOffset, float formationLength, out Vector2 offset, out Vector2 direction)
	{
		if (!IsValid)
		{
			offset = Vector2.zero;
			direction = Vector2.zero;
			return false;
		}

		float dist = Length * 0.5f + (relativeOffset - 0.5f) * formationLength;
		int i = 1;
		while (i < points.Count - 1 && distances[i] < dist)
			i++;

		Vector2 tangent = (points[i] - points[i - 1]) / (distances[i] - distances[i - 1]);
		offset = points[i - 1] + tangent * (dist - distances[i - 1]);
		direction = new Vector2(tangent.y, -tangent.x);
		return true;
	}
}
