/*
 * Keeps four per-type tables for construction pieces: material placed in the scene, free material
 * in stock, the cap granted by the buildings present, and the highest piece level they allow.
 * CalculateMaterialCounts rebuilds these tables from the scene and must run before CanBuild,
 * Build, CanUpgrade or Upgrade, which index the tables directly and would throw on a missing type.
 * Building and upgrading spend free stock first and pay any remainder in gold through an
 * asynchronous ResourceManager call. A failed payment deletes the new piece or rolls back the
 * upgrade bookkeeping.
 */
using UnityEngine;
using System.Collections.Generic;

public class ConstructionInventory : MonoBehaviour
{

	/// <summary>
	/// Placed material per type: each piece adds its materialMultiplier, not 1.
	/// </summary>
	Dictionary<ConstructionPiece.PieceType, int> materialCount = new Dictionary<ConstructionPiece.PieceType, int>();
	/// <summary>
	/// Free material per type, spent before gold when building or upgrading.
	/// </summary>
	Dictionary<ConstructionPiece.PieceType, int> materialInventory = new Dictionary<ConstructionPiece.PieceType, int>();
	/// <summary>
	/// Cap on placed material per type, summed over every building's configured allowance.
	/// </summary>
	Dictionary<ConstructionPiece.PieceType, int> materialCaps = new Dictionary<ConstructionPiece.PieceType, int>();
	/// <summary>
	/// Highest piece level any building allows per type; it is never cleared, so a recalculation
	/// can raise a value but not lower it.
	/// </summary>
	Dictionary<ConstructionPiece.PieceType, int> maxAllowedLevel = new Dictionary<ConstructionPiece.PieceType, int>();

	private static ConstructionInventory singleton;

	public static ConstructionInventory GetSingleton()
	{
		// Unity's overloaded bool test also treats a destroyed instance as missing, so a fresh
		// scene search replaces it.
		if (!singleton)
		{
			singleton = FindObjectOfType<ConstructionInventory>();
		}
		return singleton;
	}

    // Use this for initialization
    void Start () {

		singleton = this;


		// Builds the tables at startup so the direct dictionary lookups in CanBuild, Build and the
		// rest find every type.
		CalculateMaterialCounts(ConstructionSingleton.GetSingleton().gameObject);
    }

	/// <summary>
	/// Only wood and stone come from saved data; other types keep their current stock, or get zero
	/// during the rebuild that follows.
	/// </summary>
	public void InitWith(SaveGameStateManager.EconomyData data)
	{
		materialInventory[ConstructionPiece.PieceType.WOOD] = data.resourceMaterialModel.woodCount;
		materialInventory[ConstructionPiece.PieceType.STONE] = data.resourceMaterialModel.stoneCount;
				
		CalculateMaterialCounts(ConstructionSingleton.GetSingleton().gameObject);
	}

	/// <summary>
	/// Example: two buildings allowing 5 and 3 wood give a wood cap of 8. The fallback cap of 10
	/// applies only when no building exists, because any single building adds an entry for every
	/// enum value.
	/// </summary>
	public void CalculateMaterialCounts(GameObject parent)
	{
		
		materialCount.Clear();
		foreach (ConstructionPiece piece in FindObjectsOfType<ConstructionPiece>())
		{
			if (!materialCount.ContainsKey(piece.type))
			{
				materialCount[piece.type] = 0;
			}
			materialCount[piece.type] += piece.materialMultiplier;
		}

		materialCaps.Clear();

		BuildingConstructionEnabler[] buildings = FindObjectsOfType<BuildingConstructionEnabler>();
		foreach (var buildingEnabler in buildings){
			var building = buildingEnabler.GetComponent<BuildingPiece>();
			foreach (ConstructionPiece.PieceType t in System.Enum.GetValues(typeof(ConstructionPiece.PieceType)))
			{
				if (!materialCaps.ContainsKey(t))
				{
					materialCaps[t] = 0;
				}
				materialCaps[t] += Configurations.GetSingleton().GetAllowedPiecesAmount(building.type, building.buildingLevel, t);

				if (!maxAllowedLevel.ContainsKey(t))
				{
					maxAllowedLevel[t] = 0;
				}
				maxAllowedLevel[t] = Mathf.Max(maxAllowedLevel[t], Configurations.GetSingleton().GetAllowedPiecesLevel(building.type, building.buildingLevel, t));

			}
		}

		foreach (ConstructionPiece.PieceType t in System.Enum.GetValues(typeof(ConstructionPiece.PieceType)))
		{
			if (!materialCount.ContainsKey(t))
			{
				materialCount[t] = 0;
			}
			if (!materialInventory.ContainsKey(t))
			{
				materialInventory[t] = 0;
			}
			if (!materialCaps.ContainsKey(t))
			{
				materialCaps[t] = 10;
			}
			if (!maxAllowedLevel.ContainsKey(t))
			{
				maxAllowedLevel[t] = 0;
			}
			// Editor mode lifts every cap to 100000 so placement is effectively unlimited.
			if (ConstructionSingleton.IS_EDITOR)
			{
				materialCaps[t] = 100000;
			}
			MaterialUpdated(t);
		}
	}

	public int GetFreeMaterialCount(ConstructionPiece.PieceType type)
	{
		if (materialInventory.ContainsKey(type))
		{
			return materialInventory[type];
		}
		return 0;
	}
    
	/// <summary>
	/// Allowed when any free stock remains, or when placed material is still below the cap so the
	/// piece can be paid for in gold.
	/// </summary>
	public bool CanBuild(ConstructionPiece.PieceType type)
	{
		if (materialInventory[type] > 0)
		{
			return true;
		}

		if (HaveCapacityFor(type))
		{
			return true;
		}

		return false;
	}

	public void Build(ConstructionPiece piece)
	{
		ConstructionPiece.PieceType type = piece.type;
        // The placed count rises before payment is known; on a free-stock build the stock drops by
        // one, otherwise the gold cost comes from the level 1 configuration for this type.
        materialCount[type]++;

		if (materialInventory[type] > 0)
		{
			materialInventory[type]--;
			DoBuild(true, piece);
		}
		else
		{
			ResourceManager.GetSingleton().AsyncTryConsumeResource(ResourceManager.ResourceType.GOLD, Configurations.GetSingleton().GetPieceConfigurations(type, 1).buildingCost,
				delegate(bool successful)
				{
					// Failure deletes the piece without refunding material.
					DoBuild(successful, piece);
				});
		}
	}

	void DoBuild(bool successful, ConstructionPiece piece)
	{
		if (successful)
		{
			MaterialUpdated(piece.type);
		}
		else
		{
			piece.DoDeletePiece(false);
		}
	}


	/// <summary>
	/// Strict test for one more unit: cap 10 with 9 placed passes, 10 placed fails.
	/// </summary>
	private bool HaveCapacityFor(ConstructionPiece.PieceType type)
	{
		return (materialCaps[type] > materialCount[type]);
	}

	/// <summary>
	/// Inclusive test for a batch: cap 10, 8 placed and 2 more passes since 10 &gt;= 10.
	/// </summary>
	private bool HaveCapacityFor(ConstructionPiece.PieceType type, int count)
	{
		return (materialCaps[type] >= materialCount[type] + count);
	}

	public bool CanUpgrade(ConstructionPiece piece)
	{
		// Outside editor mode, upgrading stops at the configured maximum level for the piece or at
		// the highest level the buildings allow.
		if (!ConstructionSingleton.IS_EDITOR)
		{
			if (PieceConfigurations.MaxLevel(piece) == piece.pieceLevel || maxAllowedLevel[piece.type] == piece.pieceLevel)
			{
				return false;
			}
		}
		// Example: the upgrade needs 4 units, the piece has 2, so 2 are lacking; with 1 in stock,
		// 1 would need gold. That gold route is accepted only if all 2 lacking units fit under the
		// cap. The gold balance itself is not checked here.
		int lacking = piece.upgradeMaterialMultiplier - piece.materialMultiplier;
		int lackingByGold = lacking;
		if (materialInventory[piece.type] > 0)
		{
			int inv = Mathf.Min(materialInventory[piece.type], lacking);
			lackingByGold -= inv;
		}

		if (lackingByGold > 0 && HaveCapacityFor(piece.type, lacking))
		{
			lackingByGold = 0;
		}

		return (lackingByGold == 0);
	}

	public void Upgrade(ConstructionPiece piece)
	{
		int lacking = piece.upgradeMaterialMultiplier - piece.materialMultiplier;
		int inv = 0;
        // The full lacking amount is counted as placed up front and undone in the callback if
        // payment fails.
        materialCount[piece.type] += lacking;
		if (materialInventory[piece.type] > 0)
		{
			inv = Mathf.Min(materialInventory[piece.type], lacking);
			materialInventory[piece.type] -= inv;
			lacking -= inv;
		}

		if (lacking > 0)
		{
			// Gold cost is the piece's buildingCost per unit not covered by stock.
			ResourceManager.GetSingleton().AsyncTryConsumeResource(ResourceManager.ResourceType.GOLD, piece.buildingCost * lacking,
				delegate(bool successful)
				{
					if (!successful)
					{
						// After lacking -= inv, lacking + inv equals the original shortfall.
						// Example: shortfall 3 with 1 from stock removes 3 from the count and
						// returns 1 to stock.
						materialCount[piece.type] -= lacking + inv;
						materialInventory[piece.type] += inv;
					}
					DoUpgrade(successful, piece);
				});
		}
		else
		{
			DoUpgrade(true, piece);
		}
	}

	void DoUpgrade(bool successful, ConstructionPiece piece)
	{
		if (successful)
		{
			MaterialUpdated(piece.type);
			// The level is raised before Init so Init sees the new level.
			piece.pieceLevel++;
			piece.Init();
			LoggingHelper.Logger.Log("piece_upgraded", new Dictionary<string, object>()
			{
				{ "type", piece.type },
				{ "level", piece.pieceLevel }
			});
		}
	}

	public int GetCapacity(ConstructionPiece.PieceType type)
	{
		// Both getters return 0 for a type not yet in the tables.
		if (materialCaps.ContainsKey(type))
		{
			return materialCaps[type];
		}
		return 0;
	}

	public int GetCount(ConstructionPiece.PieceType type)
	{
		if (materialCount.ContainsKey(type))
		{
			return materialCount[type];
		}
		return 0;
	}

	void MaterialUpdated(ConstructionPiece.PieceType type)
	{
		if (!materialCount.ContainsKey(type) || !materialInventory.ContainsKey(type))
		{
			return;
		}
	}

	//use when pieces are deleted
	public void PieceRemoved(ConstructionPiece piece, bool addToMaterial)
	{
		// A refund returns the piece's whole materialMultiplier to stock; the placed count drops
		// either way, and rooms are solved again with the construction backdrop materials.
		if (addToMaterial)
		{
			materialInventory[piece.type] += piece.materialMultiplier;
		}
		materialCount[piece.type] -= piece.materialMultiplier;
		MaterialUpdated(piece.type);
		RoomSolver.SolveRooms(ConstructionSingleton.GetSingleton().backdropMaterial, ConstructionSingleton.GetSingleton().buildingBackdropMaterial);
	}
}
