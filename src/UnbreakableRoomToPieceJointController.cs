/*
 * Tags the HingeJoint2D that pins a room to its floor piece.
 */
using UnityEngine;

public class UnbreakableRoomToPieceJointController : MonoBehaviour
{
	public HingeJoint2D controlledJoint;
}
