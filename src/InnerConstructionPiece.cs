/*
 * Holds a room and two connection points, and exposes the points through the ConstructionPieceBase
 * accessors.
 */
using UnityEngine;

public class InnerConstructionPiece : ConstructionPieceBase
{
	public BuildingPiece room;

	public ConnectionPoint startPoint;

	public ConnectionPoint endPoint;

	public ConnectionPoint GetStartPoint()
	{
		return this.startPoint;
	}
	
	public ConnectionPoint GetEndPoint()
	{
		return this.endPoint;
	}
}
