/*
 * Resamples a polyline into a smooth curve using centripetal Catmull-Rom interpolation. The list
 * overload adds a mirrored point at each end, walks every window of four consecutive points, and
 * joins the samples returned by the index overload. The index overload sets knot times from the
 * square root of each chord length and evaluates the curve with the private three-level blend.
 */
using UnityEngine;
using System.Collections.Generic;

public static class Spline
{
	public static List<Vector2> Interpolate (List<Vector2> coordinates, int pointsPerSegment)
	{
		List<Vector2> points = new List<Vector2> (coordinates);

		if (pointsPerSegment < 2) {
			return points;
		}

		if (points.Count < 3) {
			return points;
		}

		// The extra start point mirrors the second point through the first: points (0,0), (1,0),
		// (2,1) get (-1,0) in front and, by the same rule, (3,2) at the end.
		var d = points [1].x - points [0].x;
		var dy = points [1].y - points [0].y;
		var p0x = points [0].x - d;
		var p0y = points [0].y - dy;

		var startPoint = new Vector2 (p0x, p0y);

		var pIndex = points.Count - 1;

		d = points [pIndex].x - points [pIndex - 1].x;
		dy = points [pIndex].y - points [pIndex - 1].y;
		var pNx = points [pIndex].x + d;
		var pNy = points [pIndex].y + dy;

		var endPoint = new Vector2 (pNx, pNy);

		points.Insert (0, startPoint);
		points.Add (endPoint);

		var result = new List<Vector2> ();

		for (var i = 0; i < points.Count - 3; i++) {
			var currentResults = Interpolate (points, i, pointsPerSegment);
            
			// Each segment starts on the previous segment's last point, so that duplicate is
			// dropped; n input points give (n-1)*(pointsPerSegment-1)+1 outputs, so 3 points at 4
			// per segment give 7.
			if (result.Count > 0)
				currentResults.RemoveAt(0);
            
			result.AddRange (currentResults);
		}

		return result;
	}

	public static List<Vector2> Interpolate (List<Vector2> points, int index, int pointsPerSegment)
	{
		List<Vector2> result = new List<Vector2> ();

		var pX = new float[4];
		var pY = new float[4];
		var time = new float[4];

		for (var i = 0; i < 4; i++) {
			pX [i] = points [index + i].x;
			pY [i] = points [index + i].y;
			time [i] = i;
		}

		float total = 0;
		
		for (var i = 1; i < 4; i++) {
			var dx = pX [i] - pX [i - 1];
			var dy = pY [i] - pY [i - 1];
			
			// Squared length to the power 0.25 is the chord length to the power 0.5. Consecutive
			// equal points give equal knots, and the divisions in the evaluator then produce NaN
			// or infinity.
			total += Mathf.Pow(dx * dx + dy * dy, 0.25f);
			time[i] = total;
		}

		var tstart = time [1];
		var tend = time [2];

		var segments = pointsPerSegment - 1;
		result.Add (points [index + 1]);
		
		// Places segments-1 interior samples evenly in knot time between time[1] and time[2]; with
		// 4 points per segment they fall at one third and two thirds.
		for (var i = 1; i < segments; i++) {
			var x = Interpolate (pX, time, tstart + (i * (tend - tstart)) / segments);
			var y = Interpolate (pY, time, tstart + (i * (tend - tstart)) / segments);
			result.Add (new Vector2 (x, y));
		}
		
		result.Add (points [index + 2]);

		return result;
	}

	/// <summary>
	/// Barry-Goldman pyramid: three linear blends over adjacent knots, two second-level blends, and
	/// a final blend between time[1] and time[2].
	/// </summary>
	static float Interpolate (float[] p, float[] time, float t)
	{
		float L01 = p [0] * (time [1] - t) / (time [1] - time [0]) +
        	p [1] * (t - time [0]) / (time [1] - time [0]);
		
		float L12 = p [1] * (time [2] - t) / (time [2] - time [1]) +
            p [2] * (t - time [1]) / (time [2] - time [1]);

		float L23 = p [2] * (time [3] - t) / (time [3] - time [2]) +
            p [3] * (t - time [2]) / (time [3] - time [2]);

		float L012 = L01 * (time [2] - t) / (time [2] - time [0]) +
			L12 * (t - time [0]) / (time [2] - time [0]);

		float L123 = L12 * (time [3] - t) / (time [3] - time [1]) +
			L23 * (t - time [1]) / (time [3] - time [1]);

		float C12 = L012 * (time [2] - t) / (time [2] - time [1]) +
			L123 * (t - time [1]) / (time [2] - time [1]);

		return C12;
	}
}
