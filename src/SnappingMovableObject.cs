/*
 * Drag logic for a room. While the room moves, a downward box cast finds the nearest floor-like
 * piece and only sets placedToAFloor. When the move ends, the room is hinged rigidly to that
 * piece. Every position update first destroys the old hinge, so a dragged room is never held by
 * its previous floor. An unattached room retries whenever any piece is placed, and tutorial states
 * lock it in place.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(BuildingPiece))]
public class SnappingMovableObject : MovableObject, IPiecePlacedHandler, IPreValidatedObject, IEnterTutorialStateHandler
{
	public DestroyablePiece connectedPiece;

	public UnbreakableRoomToPieceJointController jointController;
	
	private BuildingPiece room;

	private int layerMask;
	
	protected override void OnStart()
	{
		// Rooms snap only onto the Pieces and Ground layers.
		layerMask = 1 << LayerMask.NameToLayer("Pieces") | 1 << LayerMask.NameToLayer("Ground");
		this.room = GetComponent<BuildingPiece>();
	}
	
	protected override void OnUpdate()
	{
		base.OnUpdate();
        // Stops here if the component was destroyed during the base update.
        if (this == null)
		{
			return;
		}
		// Rooms that are built or being built get a transparent tint. Unbuilt rooms show cyan.
		if (this.room.buildingStartedTimestamp > 0.0 || this.room.isBuilt)
		{
			this.ColorizeObject(new Color(1f, 1f, 1f, 0f));
		}
		else
		{
			this.ColorizeObject(new Color(0f, 1f, 1f, 1f));
		}
	}
	public override void UpdateObjectPos()
	{
		// The old connection and joint are removed before moving so the room is free to follow the
		// cursor.
		this.connectedPiece = null;
		if (this.jointController != null)
		{
			UnityEngine.Object.Destroy(this.jointController.controlledJoint);
			UnityEngine.Object.Destroy(this.jointController);
			this.jointController = null;
		}
		base.UpdateObjectPos();
		if (this.moving)
		{


            BoxCollider2D boxCollider = this.room.buildModeCollider;
            
            float distance = float.PositiveInfinity;
            DestroyablePiece newConnectedPiece = null;
            // A 1x1 box sweeps straight down for half the collider height, minus its y offset,
            // plus 0.5. For example, size.y 4 and offset 0 give 2.5, which reaches just past the
            // room's bottom.
            RaycastHit2D[] hits = Physics2D.BoxCastAll(this.transform.position, Vector2.one, 0f, Vector2.down, boxCollider.size.y / 2f - boxCollider.offset.y + 0.5f, layerMask);
			foreach (RaycastHit2D hit in hits)
			{
                float d = Vector2.Distance(this.transform.position, hit.point);
				// Keeps the hit closest to the room's centre.
				if (d < distance)
				{
                    DestroyablePiece destroyablePiece = hit.collider.gameObject.GetComponent<DestroyablePiece>();
					if (destroyablePiece != null)
					{
						ConstructionPiece constructionPiece = hit.collider.gameObject.GetComponent<ConstructionPiece>();
						// Any non-ConstructionPiece counts as a floor. A ConstructionPiece counts
						// only within 0.5 degrees of 90 or 270, because a piece's length runs
						// along its local y axis and at those angles it lies horizontal.
						if (constructionPiece == null || (Mathf.Abs(hit.collider.gameObject.transform.rotation.eulerAngles.z - 270f) <= 0.5f || Mathf.Abs(hit.collider.gameObject.transform.rotation.eulerAngles.z - 90f) <= 0.5f))
						{
							newConnectedPiece = destroyablePiece;
							distance = d;
						}
					}
				}
			}
			if (newConnectedPiece != null)
			{
				// During the drag this only sets a flag. No joint is made.
				this.room.placedToAFloor = this.room.IsValidPosition();
			}
			else
			{
				this.room.placedToAFloor = false;
			}
		}
	}
	
	public override void MoveDone()
	{
		base.MoveDone();
        if (this == null)
		{
			return;
		}
        BoxCollider2D boxCollider = this.room.buildModeCollider;

        float distance = float.PositiveInfinity;
        DestroyablePiece newConnectedPiece = null;
        RaycastHit2D[] hits = Physics2D.BoxCastAll(this.transform.position, Vector2.one, 0f, Vector2.down, boxCollider.size.y / 2f - boxCollider.offset.y + 0.5f, layerMask);
        foreach (RaycastHit2D hit in hits)
        {
            float d = Vector2.Distance(this.transform.position, hit.point);
            if (d < distance)
            {
                DestroyablePiece destroyablePiece = hit.collider.gameObject.GetComponent<DestroyablePiece>();
                if (destroyablePiece != null)
                {
                    ConstructionPiece constructionPiece = hit.collider.gameObject.GetComponent<ConstructionPiece>();
					if (constructionPiece == null || (Mathf.Abs(hit.collider.gameObject.transform.rotation.eulerAngles.z - 270f) <= 0.5f || Mathf.Abs(hit.collider.gameObject.transform.rotation.eulerAngles.z - 90f) <= 0.5f))
                    {
                        newConnectedPiece = destroyablePiece;
                        distance = d;
                    }
                }
            }
        }
        if (newConnectedPiece != null)
		{
			this.connectedPiece = newConnectedPiece;
			newConnectedPiece = null;
			// Min and max limits of 0 lock the relative angle, so the room cannot swing on the
			// hinge.
			JointAngleLimits2D limits = default(JointAngleLimits2D);
			limits.min = 0f;
			limits.max = 0f;
			this.jointController = base.gameObject.AddComponent<UnbreakableRoomToPieceJointController>();
			this.jointController.controlledJoint = base.gameObject.AddComponent<HingeJoint2D>();
			this.jointController.controlledJoint.connectedBody = this.connectedPiece.GetComponent<Rigidbody2D>();
			this.jointController.controlledJoint.limits = limits;
			this.jointController.controlledJoint.useLimits = true;
			// The anchor is set from the room-to-piece offset in world units.
			Vector3 anchorOffset = this.connectedPiece.transform.position - this.transform.position;
			this.jointController.controlledJoint.anchor = new Vector2(anchorOffset.x, anchorOffset.y);
			this.room.placedToAFloor = true;
		}
		else
		{
			this.room.placedToAFloor = false;
		}
	}
	
	/// <summary>
	/// Returns true only after a drop has attached the room to a piece.
	/// </summary>
	public bool IsValid()
	{
		return this.connectedPiece != null;
	}
	
	/// <summary>
	/// An unattached room re-runs the snap as if it were dropped again, so a beam built under it
	/// later picks it up.
	/// </summary>
	public void OnPiecePlaced(ConstructionPiece piece)
	{
		if (this.connectedPiece == null)
		{
			this.UpdateObjectPos();
			this.MoveDone();
		}
	}
	
	/// <summary>
	/// Any tutorial state except Done makes the room immovable, and nothing here makes it movable
	/// again.
	/// </summary>
	public void OnEnterTutorialState(TutorialManager tutorialManager, TutorialManager.TutorialState newState)
	{
		if (newState != TutorialManager.TutorialState.Done)
		{
			this.movable = false;
		}
	}
}
