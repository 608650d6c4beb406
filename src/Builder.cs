/*
 * Keeps every live builder in a static list and lets each one claim at most one piece under
 * construction or upgrade. IBuildHandler broadcasts claim a piece on start and release it on
 * finish. The number of unclaimed builders decides HasBuilderFree, which BuildingPiece.Upgrade
 * checks first.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class Builder : BuildingFeature, IBuildHandler
{
    private static List<Builder> builders = new List<Builder>();

    void Awake()
    {
        base.Awake();
        builders.Add(this);
    }

    void OnDestroy()
    {
        base.OnDestroy();
        builders.Remove(this);
    }

    public override void StartConstruction() { }

    public override void AfterConstructed() { }

    public override bool OnClick() { return false; }

    private BuildingPiece toBuild;

    public static bool HasBuilderFree()
    {
        // In editor mode a builder always counts as free, even when none exists.
        if (ConstructionSingleton.IS_EDITOR)
        {
            return true;
        }
        return GetCurrentBuilderCount() > 0;
    }

    public static int GetTotalBuilderCount()
    {
        return builders.Count();
    }

    public static int GetCurrentBuilderCount()
    {
        // A builder is idle while it holds no piece.
        return builders.Count(x => x.toBuild == null);
    }

    public void OnBuildStarted(BuildingPiece room)
    {
        // The broadcast reaches every builder, but only an idle one claims, and only if no builder
        // already holds this room, so one room ties up one builder.
        if (toBuild == null && !builders.Exists(x => x.toBuild == room))
        {
            toBuild = room;
        }
    }

    public void OnBuildFinished(BuildingPiece room)
    {
        if (toBuild == room)
        {
            toBuild = null;
        }
    }
}
