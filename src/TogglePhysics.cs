/*
 * Start registers this instance as the singleton and runs Toggle. Toggle clears allEnabled, sets
 * connection point renderer visibility and, when default physics is off, makes every destroyable
 * piece kinematic and destroys all soldiers. FixedUpdate caches the non-ground pieces once; when
 * default physics is on, it releases kinematic bodies a few per step, highest first, until none
 * remain and allEnabled is set.
 */
using UnityEngine;
using System.Collections.Generic;

public class TogglePhysics : MonoBehaviour 
{
	private static TogglePhysics singleton;
	public static TogglePhysics GetSingleton()
	{
		if(!singleton)
			singleton = FindObjectOfType<TogglePhysics>();

		return singleton;
	}

	public bool showConnectionPoints;
	[System.NonSerialized]
	public bool allEnabled;
    public bool defaultPhysicsEnabled = true;

	DestroyablePiece[] pieces;

    void Start()
    {
        singleton = this;
        Toggle();
    }

	void FixedUpdate()
	{
		if(pieces == null)
		{
			List<DestroyablePiece> nonGroundPieces = new List<DestroyablePiece>();
			foreach(DestroyablePiece piece in FindObjectsOfType<DestroyablePiece>())
			{
				// The as-cast yields null for anything that is not a GroundPiece, so ground pieces
				// are left out.
				if(piece as GroundPiece == null)
				{
					nonGroundPieces.Add(piece);
				}
			}
			// The cache is built only once; destroyed entries are skipped later by the null check.
			pieces = nonGroundPieces.ToArray();
			
		}
		
		if(allEnabled || !defaultPhysicsEnabled)
		{
			return;
		}
		
		// Up to five bodies are released per fixed step. Example: with 12 kinematic pieces, steps
		// release 5, 5, then 2, and in that third step the next pass finds none and sets
		// allEnabled.
		for(int i = 0; i < 5; i ++)
		{
			Rigidbody2D toTurnOnFirst = null;
			foreach(DestroyablePiece p in pieces)
			{
				if(p == null)
				{
					continue;
				}
				Rigidbody2D rg = p.GetComponent<Rigidbody2D>();
				
				if(rg != null)
				{
					if(rg.isKinematic)
					{
						// The kinematic piece with the greatest y position is picked in each pass.
						if(toTurnOnFirst == null || toTurnOnFirst.transform.position.y < p.transform.position.y)
						{
							toTurnOnFirst = rg;
						}
					}
				}
			}
			
			if(toTurnOnFirst != null)
			{
				toTurnOnFirst.isKinematic = false;
			}
			else
			{
				allEnabled = true;
				return;
			}
		}
	}

	public void Toggle()
	{
		allEnabled = false;
		foreach(ConnectionPoint cp in FindObjectsOfType<ConnectionPoint>())
		{
			cp.GetComponentInChildren<MeshRenderer>().enabled = showConnectionPoints && !defaultPhysicsEnabled;
		}
		
		if(!defaultPhysicsEnabled)
		{
			foreach(DestroyablePiece dp in FindObjectsOfType<DestroyablePiece>())
			{
				Rigidbody2D rg = dp.GetComponent<Rigidbody2D>();
				if(rg != null)
				{
					// This is only reached when default physics is off, so it makes the bodies
					// kinematic.
					rg.isKinematic = !defaultPhysicsEnabled;
				}
			}
			
			foreach(SoldierBaseController dp in FindObjectsOfType<SoldierBaseController>())
			{
				Destroy(dp.gameObject);
			}
		}
	}
}
