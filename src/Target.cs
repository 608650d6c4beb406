using System;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using UnityEngine.EventSystems;


public interface ITargetHandler : IEventSystemHandler
{
    Target.Team GetTeam();
    GameObject GetGameObject();
    Target.TargetTag[] GetTargetingTags();
    bool IsTargetable();
    int GetTargetPriority();
    Vector3 GetTargetablePoint();
}

public static class TargetHandlerExtensions
{
	//----------------------------------------------------------------------------------------------
	// CONCRETE PUBLIC METHODS
	//----------------------------------------------------------------------------------------------
	public static bool HasAllTargetingTags(this ITargetHandler handler, params Target.TargetTag[] tags)
	{
		foreach (Target.TargetTag tag in tags)
		{
			if (tag == Target.TargetTag.Flying)
			{
				bool failedToFindFlyingInThisCase = true;
				DestroyablePiece destroyablePiece = handler.GetGameObject().GetComponent<DestroyablePiece>();
				if (destroyablePiece != null && destroyablePiece.GetBuildingPiece() != null && destroyablePiece.GetBuildingPiece().IsFlyingBuilding) failedToFindFlyingInThisCase = false;
				else if (handler as ShootingDefense != null && handler.GetGameObject().transform.parent != null && handler.GetGameObject().transform.parent.gameObject && handler.GetGameObject().transform.parent.gameObject.GetComponent<BuildingPiece>() != null && handler.GetGameObject().transform.parent.gameObject.GetComponent<BuildingPiece>().IsFlyingBuilding) failedToFindFlyingInThisCase = false;
				if (failedToFindFlyingInThisCase) return false;
			}
			if (!handler.GetTargetingTags().Contains(tag))
				return false;
		}

		return true;
	}
	public static bool HasAnyTargetingTag(this ITargetHandler handler, params Target.TargetTag[] tags)
	{
		foreach (Target.TargetTag tag in tags)
		if (handler.GetTargetingTags().Contains(tag))
			return true;

		return false;
	}
}

public class Target
{
    public enum TargetTag {Troop, Room, Defensive, Projectile, Flying, Wall, Room_HQ}
    public enum Team {Attacker, Defender}

    static Dictionary<Team, List<ITargetHandler>> targets = new Dictionary<Team, List<ITargetHandler>>();

    public static void TargetCreated(ITargetHandler target)
    {
        Team team = target.GetTeam();
        if(!targets.ContainsKey(team))
        {
            targets[team] = new List<ITargetHandler>();
        }

        targets[team].Add(target);
    }

    public static void TargetDestroyed(ITargetHandler target)
    {
        Team team = target.GetTeam();
        if (targets.ContainsKey(team))
        {
            targets[team].Remove(target);
        }
        else
        {
            Debug.LogWarning("Target was not added to the list when created");
        }
    }

    public static List<ITargetHandler> GetTargetsWithAllTags(Team team, List<TargetTag> requiredTags, bool requireAll = true)
    {
        if (!targets.ContainsKey(team))
		{
			return new List<ITargetHandler>();
		}

        return targets[team].Where(x => x.IsTargetable() && (requireAll ? x.HasAllTargetingTags(requiredTags.ToArray()) : x.HasAnyTargetingTag(requiredTags.ToArray()))).ToList();
    }

    public static List<ITargetHandler> GetTargetsWithAllTags(Vector3 worldPosition, float maxDistance, Team team, List<TargetTag> requiredTags)
    {
        return GetTargets(worldPosition, maxDistance, team, requiredTags, true);
    }

    public static List<ITargetHandler> GetTargets(Vector3 worldPosition, float maxDistance, Team team, List<TargetTag> requiredTags, bool requireAll)
    {
        List<GameObject> allObjects = GameViewBehaviour.GetAllGameObjectsWithInterface<ITargetHandler>();
        List<ITargetHandler> results = new List<ITargetHandler>();
        foreach(GameObject go in allObjects)
        {
            if(maxDistance < float.PositiveInfinity && Vector3.Distance(worldPosition, go.transform.position) > maxDistance)
            {
                continue;
            }

            ExecuteEvents.Execute<ITargetHandler>(go, null, (x, y) => {
                bool tagsOk = requireAll ? x.HasAllTargetingTags(requiredTags.ToArray()) : x.HasAnyTargetingTag(requiredTags.ToArray());
                if (x.IsTargetable() && tagsOk && x.GetTeam() == team)
                {
                    results.Add(x);
                }
            });
        }

        return results;
    }

    public static ITargetHandler GetClosestTarget(Vector3 worldPosition, float maxDistance, Team team, List<TargetTag> requiredTags)
    {
        List<ITargetHandler> targets = GetTargets(worldPosition, maxDistance, team, requiredTags, true);
        float closestDistance = float.PositiveInfinity;
        ITargetHandler closestTarget = null;
        foreach (ITargetHandler target in targets)
        {
            float distance = Vector3.Distance(worldPosition, target.GetGameObject().transform.position);
            if(distance < closestDistance)
            {
                closestDistance = distance;
                closestTarget = target;
            }
        }

        return closestTarget;
    }



    public static List<ITargetHandler> GetTargetsWithAnyTag(Team team, List<TargetTag> anyOfTags)
    {
        return GetTargetsWithAllTags(team, anyOfTags, false);
    }

}
