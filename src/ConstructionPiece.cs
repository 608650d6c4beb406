/*
 * Turns a beam of wood, stone, steel or rope into a scalable piece that keeps its own static
 * registry and links to a start and an end ConnectionPoint. Init applies the level configuration,
 * then SetLength resizes the child colliders and lets the PieceModelPlacer pick the matching
 * model, and a level above 1 gets a floating number label. Hits pass through the base damage logic
 * and then refresh the placer's mint or damaged model. Deleting a piece logs it, tells the
 * inventory, unhooks it from both points and destroys it. A tilted piece with nothing above it
 * becomes a roof.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ConstructionPiece : DestroyablePiece, ConstructionPieceBase
{
	public enum PieceType
	{
		WOOD,
		STONE,
		STEEL,
		ROPE
	}

	public int pieceLevel = 1;
	public float pieceLength;
	public BoxCollider2D pieceCollider;
	public float hingeBreakForce;
	public float hingeBreakAngle;
	public float hingeMotorTorque;
	public ConnectionPoint startPoint;
	public ConnectionPoint endPoint;
	public ConstructionPiece.PieceType type;
	public int buildingCost;
	public int materialMultiplier;
	public int upgradeMaterialMultiplier;
	public PieceModelPlacer placer;
	public bool isRoof;

	[HideInInspector]
	public float maxStressGained;

	[HideInInspector]
	public bool onlyVertical;

	/// <summary>
	/// Awake adds and OnDestroy removes each piece, and both also call the base versions, so a
	/// piece sits in this list and in DestroyablePiece's list at the same time.
	/// </summary>
	private static  List<ConstructionPiece> allPieces = new  List<ConstructionPiece>();

	public ConnectionPoint GetStartPoint()
	{
		return this.startPoint;
	}

	public ConnectionPoint GetEndPoint()
	{
		return this.endPoint;
	}
	/// <summary>
	/// Returns a new list rather than the registry itself, so callers can destroy pieces while
	/// looping without changing the list they are walking.
	/// </summary>
	public static List<ConstructionPiece> GetAllPieces()
	{
		List<ConstructionPiece> result = new List<ConstructionPiece> ();
		
		for (int i = 0; i < ConstructionPiece.allPieces.Count; i++)
		{
			result.Add(ConstructionPiece.allPieces[i]);
		}
		return result;
	}

	private void Awake()
	{
		base.Awake ();
		ConstructionPiece.allPieces.Add(this);
	}

	private void OnDestroy()
	{
		base.OnDestroy ();
		ConstructionPiece.allPieces.Remove(this);
	}

	protected override void Start()
	{
		base.Start ();
		Vector3 localScale = base.transform.localScale;
		// Every piece gets its own z scale, jittered by up to ±0.05.
		localScale.z += UnityEngine.Random.Range(-0.05f, 0.05f);
        base.transform.localScale = localScale;
	}
    
    public void Init()
    {
        // SetLength runs after SetConfigs and uses pieceLength as it stands at that point.
        PieceConfigurations.SetConfigs(this, this.pieceLevel);
        this.SetLength(this.pieceLength);
        if (this.pieceLevel > 1)
        {
            TextMesh levelLabel = base.GetComponentInChildren<TextMesh>();
            // An existing TextMesh is reused, so calling Init again does not stack up labels.
            if (levelLabel == null)
            {
                
                GameObject labelObject = new GameObject();
                labelObject.transform.SetParent(base.transform);
                labelObject.transform.localPosition = new Vector3(0f, 0f, -1.05f);
                levelLabel = labelObject.AddComponent<TextMesh>();
                levelLabel.characterSize = 0.2f;
                levelLabel.fontSize = 50;
                levelLabel.anchor = TextAnchor.MiddleCenter;
            }
            levelLabel.text = this.pieceLevel.ToString();
        }
    }
    
    public void CheckAndMaybeConvertToRoof()
	{
		// A piece lying at 0 or 180 degrees is never turned into a roof. Only tilted pieces are
		// tested.
		if (Helper.IsClose(base.transform.eulerAngles.z, 0f) || Helper.IsClose(base.transform.eulerAngles.z, 180f))
		{
			return;
		}
		int layerMask = (1 << LayerMask.NameToLayer("Pieces")) | (1 << LayerMask.NameToLayer("Rooms"));

		bool isRoof = true;
		// The box starts 0.5 above the piece, is 60% of its collider size and rotated with it, and
		// sweeps 1000 units upward through Pieces and Rooms. Any hit other than the piece itself
		// means something sits above it, so it is not a roof. Nothing here ever sets isRoof back
		// to false.
		RaycastHit2D[] hitsAbove = Physics2D.BoxCastAll(this.transform.position + new Vector3(0f, 0.5f), (this.pieceCollider.size * 0.6f), base.transform.eulerAngles.z, Vector2.up, 1000f, layerMask);
		foreach (RaycastHit2D hit in hitsAbove)
		{
			if (hit.collider.gameObject == base.gameObject || hit.collider.gameObject == null)
			{
				continue;
			}
			isRoof = false;
			break;
		}
		if (isRoof)
		{
			this.isRoof = isRoof;
            this.gameObject.name = "Roof";
            this.placer.SetAsRoof();
		}
	}

	protected override void Update()
	{
		base.Update ();
	}
	public void ShowStressLevel(float stressLevel)
	{

		GameViewBehaviour.BroadcastToAllGameObjectsWithInterface<IShowWeakPointHandler>(delegate(IShowWeakPointHandler x, bool y)
        {
            x.OnShowWeakPoint(this, stressLevel);
            return;
        });
	}

	/// <summary>
	/// Returns the highest stressLevel among the BreakableHingeJointControllers on either point
	/// whose joint is connected to this body, or 0 if there are none. For example, 0.3 and 0.7
	/// return 0.7, and because that is above 0.5 each call also plays a creak.
	/// </summary>
	public float GetStressLevel()
	{
		float maxStress = 0f;
		if (this.startPoint != null)
		{
			foreach (BreakableHingeJointController hinge in this.startPoint.GetComponents<BreakableHingeJointController>())
			{
				if (hinge.controlledJoint.connectedBody == base.GetComponent<Rigidbody2D>() && hinge.stressLevel > maxStress)
				{
					maxStress = hinge.stressLevel;
				}
			}
		}
		if (this.endPoint != null)
		{
			foreach (BreakableHingeJointController hinge in this.endPoint.GetComponents<BreakableHingeJointController>())
			{
				if (hinge.controlledJoint.connectedBody == base.GetComponent<Rigidbody2D>() && hinge.stressLevel > maxStress)
				{
					maxStress = hinge.stressLevel;
				}
			}
		}
		if (maxStress > 0.5f)
		{
            GameViewBehaviour.PlayWorldSoundEvent("construction.creaking", transform.position, 1f);
		}
		return maxStress;
	}

	protected override void DoOnMouseDown ()
	{
		base.DoOnMouseDown ();
	}

	public override void DoDeletePiece()
	{
		this.DoDeletePiece (true);
	}

	/// <summary>
	/// addToMaterial is passed on to the inventory. The parameterless override always passes true.
	/// </summary>
	public void DoDeletePiece(bool addToMaterial)
	{
		LoggingHelper.Logger.Log("piece_delete", new Dictionary<string, object>{
            {
                "type",
                this.type
            },
            {
                "level",
                this.pieceLevel
            }
        });
		this.RemovePiece (addToMaterial);
	}
	/// <summary>
	/// The inventory is told first, then the piece is taken out of both points' piece lists, and
	/// then DestroyPiece also calls RemovePieceConnection on each point. Both points must be set
	/// here.
	/// </summary>
	private void RemovePiece(bool addToMaterial)
	{
		ConstructionInventory.GetSingleton().PieceRemoved(this, addToMaterial);

		this.startPoint.pieces.Remove(this);
		this.endPoint.pieces.Remove(this);
		this.DestroyPiece();
	}

	/// <summary>
	/// Every destruction path ends here: deletion, falling below y -40, and damage over the limit.
	/// Each of them unhooks the piece from its points before the object is destroyed.
	/// </summary>
	protected override void DestroyPiece()
	{
		if (startPoint != null)
			this.startPoint.RemovePieceConnection (this);
		if (endPoint != null)
			this.endPoint.RemovePieceConnection (this);
		base.DestroyPiece ();
	}

	/// <summary>
	/// Gives the start point and then the end point. Remove(null) drops the first null entry, so a
	/// piece missing one point yields a one-element list.
	/// </summary>
	public override List<ConnectionPoint> GetPoints()
	{
		List<ConnectionPoint> list =  new List<ConnectionPoint> ();
		list.Add (this.startPoint);
		list.Add (this.endPoint);
		list.Remove (null);
		return list;
	}
	public override void HitDamage(float damage, bool isStructural)
	{
		base.HitDamage (damage, isStructural);
		// The placer gets max = forceToEndure and current = forceToEndure - forceTaken. For
		// example, 10 and 6 give 4/10, which shows the damaged model. Object.Destroy is deferred,
		// so the placer can still be reached even if the hit broke the piece.
		this.placer.UpdateDamage (this.forceToEndure, this.forceToEndure - this.forceTaken);
	}

	protected override void OnCollisionEnter2D(Collision2D collision)
	{
		base.OnCollisionEnter2D (collision);
	}

	/// <summary>
	/// Each child ScalableCollider sets its height to length times its initial height. The placer's
	/// y scale becomes length before Init picks and scales the model variant.
	/// </summary>
	public void SetLength(float length)
	{
		this.pieceLength = length;
		foreach (ScalableCollider scalableCollider in base.GetComponentsInChildren<ScalableCollider>())
		{
			scalableCollider.SetLength(length);
		}


		this.placer.transform.localScale = new Vector3(1f, length, 1f);
		this.placer.Init(length);
	}
	/// <summary>
	/// The piece turns to angle. For angles strictly between 90 and 270 the placer's z ends up as
	/// angle - 180, so 200 gives 20 while 45 stays 45, which keeps the model from being drawn
	/// upside down.
	/// </summary>
	public void SetRotation(float angle)
	{
		base.transform.eulerAngles = new Vector3(0f, 0f, angle);
		Vector3 eulerAngles = this.placer.transform.eulerAngles;
		if (angle > 90f && angle < 270f)
		{
			eulerAngles.z = 180f;
		}
		else
		{
			eulerAngles.z = 0f;
		}
		this.placer.transform.eulerAngles = base.transform.eulerAngles - eulerAngles;
	}
	/// <summary>
	/// This does nothing, so collisions and hits only add to forceTaken and have no extra reaction
	/// here.
	/// </summary>
	protected override void OnDamageReceived (float damage)
	{

	}
}
