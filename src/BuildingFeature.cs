/*
 * Base for behaviours attached to a building piece: subclasses override the empty construction,
 * click, selection and upgrade hooks, and the two upgrade hooks toggle isUpgrading, so an override
 * that skips the base call leaves that flag unchanged.
 */
using UnityEngine;

[RequireComponent(typeof(BuildingPiece))]
public abstract class BuildingFeature : GameViewBehaviour
{
    [HideInInspector]
    public bool isBuilt;
    [HideInInspector]
    public bool isUpgrading;
    [HideInInspector]
    BuildingPiece building;

    public BuildingPiece GetBuilding()
	{
		// Looks the BuildingPiece up once and caches it; RequireComponent ensures one sits on the
		// same object.
		if (building == null)
		{
            building = GetComponent<BuildingPiece>();
		}
        return building;
    }

    public virtual void StartConstruction()
	{

	}

    public virtual void AfterConstructed()
    {
        
    }

    //interaction while building is built
    public virtual bool OnClick()
    {
        return false;
    }

    public virtual void OnUpgradeStarted()
    {
        isUpgrading = true;
    }

    public virtual void OnUpgradeFinished()
    {
        isUpgrading = false;
    }

    public virtual void OnSelect()
    {

    }

    public virtual void OnDeselect()
    {

    }
}
