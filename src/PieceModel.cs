/*
 * Holds one construction piece's saved state: mass, position, scale, rotation as quaternion
 * components, type, level and its start and end point ids.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;


[System.Serializable]
public class PieceModel
{
	public float mass;
	public float rotW;
	public float rotZ;
	public float rotY;
	public float rotX;
	public float scaleY;
	public float scaleX;
	public float posY;
	public float posX;
	public ConstructionPiece.PieceType pieceType;
	public string endPointId;
	public string startPointId;
	public string id;
	public int level = 1;
}
