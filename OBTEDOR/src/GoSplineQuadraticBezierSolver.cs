/*
 * Evaluates one quadratic Bezier segment from start, control and end nodes, and gives
 * quadBezierLength, an exact arc length for such a curve. closePath does nothing, and gizmos draw
 * the control polygon.
 */
using UnityEngine;
using System.Collections.Generic;


public class GoSplineQuadraticBezierSolver : AbstractGoSplineSolver
{
	public GoSplineQuadraticBezierSolver( List<Vector3> nodes )
	{
		_nodes = nodes;
	}
	
	protected float quadBezierLength( Vector3 startPoint, Vector3 controlPoint, Vector3 endPoint )
	{
		Vector3[] A = new Vector3[2];
		A[0] = controlPoint - startPoint;
		A[1] = startPoint - 2 * controlPoint + endPoint;

		float quadBezierLength;

		if( A[1] != Vector3.zero )
		{

			// The derivative is 2(A[0] + A[1] t), so the squared speed is a t² + b t + c, and the
			// lines below integrate its square root over t from 0 to 1.
			float a = 4 * Vector3.Dot( A[1], A[1] );
			float b = 8 * Vector3.Dot( A[0], A[1] );
			float c = 4 * Vector3.Dot( A[0], A[0] );

			float ac4mbb = 4 * c * a - b * b;
			float ap2b = 2 * a + b;
			float apbpc = a + b + c;
			float inv4a = 0.25f / a;
			float logFactor = ac4mbb / ( 8 * Mathf.Pow( a, 1.5f ) );

			quadBezierLength = inv4a * ( ap2b * Mathf.Sqrt( apbpc ) - b * Mathf.Sqrt( c ) );
			// Collinear points give a zero factor, and the logarithm may then be of zero.
			if( logFactor != 0 )
				quadBezierLength += logFactor * ( Mathf.Log( 2 * Mathf.Sqrt( a * apbpc ) + ap2b ) - Mathf.Log( 2 * Mathf.Sqrt( a * c ) + b ) );
		}
		else
		{
			// A zero A[1] means the control is the midpoint, so the curve is a straight line.
			// Start (0,0,0) with control (1,0,0) gives a length of 2.
			quadBezierLength = 2.0f * A[0].magnitude;
		}

		return quadBezierLength;
	}
	
	
	public override void closePath()
	{
	}
	
	
	public override Vector3 getPoint( float t )
	{
		float d = 1f - t;
		return d * d * _nodes[0] + 2f * d * t * _nodes[1] + t * t * _nodes[2];
	}
	
	
	public override void drawGizmos()
	{
		var temp = Gizmos.color;
		Gizmos.color = Color.red;
		Gizmos.DrawLine( _nodes[0], _nodes[1] );
		Gizmos.DrawLine( _nodes[1], _nodes[2] );
		Gizmos.color = temp;
	}
}
