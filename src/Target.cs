/*
 * Keeps a static registry of ITargetHandler objects grouped by team, filled by TargetCreated and
 * TargetDestroyed. Team-wide tag queries read that registry. Position-based queries instead scan
 * the scene through a GameViewBehaviour helper and filter by distance, tags, targetability and
 * team. GetClosestTarget picks the nearest result of that scan.
 */
using System;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using UnityEngine.EventSystems;


public class Target
{
    public enum TargetTag {Troop, Room, Defensive, Projectile, Flying, Wall, Room_HQ}
    public enum Team {Attacker, Defender}

    /// <summary>
    /// This is static state shared by every caller; a team's list is created when its first target
    /// registers.
    /// </summary>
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
        // A team with no list logs a warning; a target missing from an existing list is ignored
        // silently by List.Remove.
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
        // An unknown team yields a new empty list, not null.
        if (!targets.ContainsKey(team))
		{
			return new List<ITargetHandler>();
		}

        // requireAll chooses between the all-tags and any-tag checks, and only targetable entries
        // pass; the result is a new list, so the registry itself is not changed.
        return targets[team].Where(x => x.IsTargetable() && (requireAll ? x.HasAllTargetingTags(requiredTags.ToArray()) : x.HasAnyTargetingTag(requiredTags.ToArray()))).ToList();
    }

    public static List<ITargetHandler> GetTargetsWithAllTags(Vector3 worldPosition, float maxDistance, Team team, List<TargetTag> requiredTags)
    {
        return GetTargets(worldPosition, maxDistance, team, requiredTags, true);
    }

    public static List<ITargetHandler> GetTargets(Vector3 worldPosition, float maxDistance, Team team, List<TargetTag> requiredTags, bool requireAll)
    {
        // The registry is not used here; every object the helper finds is checked.
        List<GameObject> allObjects = GameViewBehaviour.GetAllGameObjectsWithInterface<ITargetHandler>();
        List<ITargetHandler> results = new List<ITargetHandler>();
        foreach(GameObject go in allObjects)
        {
            // An infinite maxDistance skips the distance test. Example: with maxDistance 10, an
            // object 12 units away is skipped before its handlers run.
            if(maxDistance < float.PositiveInfinity && Vector3.Distance(worldPosition, go.transform.position) > maxDistance)
            {
                continue;
            }

            // Execute runs the lambda for each ITargetHandler component on the object, so an
            // object with several such components can add several results.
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
        // The strict comparison keeps the first of equally distant targets; with no candidates the
        // result is null.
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
        // Delegates with requireAll set to false, so a target needs only one of the listed tags.
        return GetTargetsWithAllTags(team, anyOfTags, false);
    }

}
