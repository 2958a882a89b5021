/*
 * Evaluates a Catmull-Rom spline whose first and last nodes are control points only. closePath
 * rewrites the stored list, which the caller also holds, into a loop.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class GoSplineCatmullRomSolver : AbstractGoSplineSolver
{
	public GoSplineCatmullRomSolver( List<Vector3> nodes )
	{
		_nodes = nodes;
	}

	public override void closePath()
	{
		_nodes.RemoveAt( 0 );
		_nodes.RemoveAt( _nodes.Count - 1 );

		if( _nodes[0] != _nodes[_nodes.Count - 1] )
			_nodes.Add( _nodes[0] );

		var dA = Vector3.Distance( _nodes[0], _nodes[1] );
		var dB = Vector3.Distance( _nodes[0], _nodes[_nodes.Count - 2] );
		var dist = dB / Vector3.Distance( _nodes[1], _nodes[0] );
		// addNodeA lies toward the second node at the distance from the first node to the
		// second-to-last node; addNodeB mirrors it, shaping the loop's seam.
		var addNodeA = _nodes[0] + ( _nodes[1] - _nodes[0] ) * dist;
		var distB = dA / Vector3.Distance( _nodes[_nodes.Count - 2], _nodes[0] );
		var addNodeB = _nodes[0] + ( _nodes[_nodes.Count - 2] - _nodes[0] ) * distB;
		_nodes.Insert( 0, addNodeB );
		_nodes.Add( addNodeA );
	}

	public override Vector3 getPoint( float t )
	{
		int numSections = _nodes.Count - 3;
		// Clamping keeps t = 1 in the last section with u = 1. With six nodes, t = 0.5 gives
		// currPt 1 and u 0.5, using nodes 1 to 4.
		int currPt = Mathf.Min( Mathf.FloorToInt( t * numSections ), numSections - 1 );
		float u = t * numSections - currPt;

		Vector3 a = _nodes[currPt];
		Vector3 b = _nodes[currPt + 1];
		Vector3 c = _nodes[currPt + 2];
		Vector3 d = _nodes[currPt + 3];

		return 0.5f * ( ( -a + 3f * b - 3f * c + d ) * ( u * u * u ) +
						 ( 2f * a - 5f * b + 4f * c - d ) * ( u * u ) +
						 ( -a + c ) * u +
						 2f * b );
	}


	public override void drawGizmos()
	{
		if( _nodes.Count < 2 )
			return;

		var temp = Gizmos.color;
		Gizmos.color = new Color( 1, 1, 1, 0.3f );
		Gizmos.DrawLine( _nodes[0], _nodes[1] );
		Gizmos.DrawLine( _nodes[_nodes.Count - 1], _nodes[_nodes.Count - 2] );
		Gizmos.color = temp;
	}
}
