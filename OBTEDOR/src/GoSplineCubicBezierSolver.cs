/*
 * Evaluates one cubic Bezier segment stored as start, end, then two controls, so node 1 is the
 * endpoint. closePath does nothing, and gizmos draw both handles in red.
 */
using UnityEngine;
using System.Collections.Generic;

public class GoSplineCubicBezierSolver : AbstractGoSplineSolver
{
	public GoSplineCubicBezierSolver( List<Vector3> nodes )
	{
		_nodes = nodes;
	}
	
	
	public override void closePath()
	{
	}
	
	
	public override Vector3 getPoint( float t )
	{
		float d = 1f - t;
		return d * d * d * _nodes[0] + 3f * d * d * t * _nodes[2] + 3f * d * t * t * _nodes[3] + t * t * t * _nodes[1];
	}


	public override void drawGizmos()
	{
		var temp = Gizmos.color;
		Gizmos.color = Color.red;
		Gizmos.DrawLine( _nodes[0], _nodes[2] );
		Gizmos.DrawLine( _nodes[3], _nodes[1] );
		Gizmos.color = temp;
	}
	
}
