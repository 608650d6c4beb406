using UnityEngine;
using System;
using UnityEngine.UI;

public static class Helper 
{
    public static double debugJumpedTime = 0;
	public class TimeToWait
	{
		public int days;
		public int hours;
		public int minutes;
		public int seconds;

		public int ToInt()
		{
			return seconds + minutes * 60 + hours * 60 * 60 + days * 24 * 60 * 60;
		}
	}


	public static bool DoLinesIntersect(Vector3 L1P1, Vector3 L1P2, Vector3 L2P1, Vector3 L2P2)
    {
        Vector3 ignored = new Vector3();
        return Helper.DoLinesIntersect(L1P1, L1P2, L2P1, L2P2, ref ignored);
    }

    // Determines if there is an intersection between the line segment L1P1-L1P2 and the line
    // segment starting at L2P1 and ending at L2P2.  If so, the intersection point is
    // stored in ptIntersection
    public static bool DoLinesIntersect(Vector3 L1P1, Vector3 L1P2, Vector3 L2P1, Vector3 L2P2, ref Vector3 ptIntersection)
    {
        // Denominator for ua and ub are the same, so store this calculation
        float d =
            (L2P2.y - L2P1.y)
            * (L1P2.x - L1P1.x)
            - (L2P2.x - L2P1.x)
            * (L1P2.y - L1P1.y);

        //n_a and n_b are calculated as seperate values for readability
        float n_a =
            (L2P2.x - L2P1.x)
                * (L1P1.y - L2P1.y)
            -
            (L2P2.y - L2P1.y)
                * (L1P1.x - L2P1.x);

        float n_b =
            (L1P2.x - L1P1.x)
                * (L1P1.y - L2P1.y)
            -
            (L1P2.y - L1P1.y)
                * (L1P1.x - L2P1.x);

        // Make sure there is not a division by zero - this also indicates that
        // the lines are parallel.  
        // If n_a and n_b were both equal to zero the lines would be on top of each
        // other (coincidental).  This check is not done because it is not
        // necessary for this implementation (the parallel check accounts for this).
        if (d == 0)
            return false;

        // Calculate the intermediate fractional point that the lines potentially intersect.
        float ua = n_a / d;
        float ub = n_b / d;

        // The fractional point will be between 0 and 1 inclusive if the lines
        // intersect.  If the fractional calculation is larger than 1 or smaller
        // than 0 the lines would need to be longer to intersect.
        if (ua >= 0 && ua <= 1 && ub >= 0 && ub <= 1)
        {
            ptIntersection.x = L1P1.x + (ua * (L1P2.x - L1P1.x));
            ptIntersection.y = L1P1.y + (ua * (L1P2.y - L1P1.y));

            bool isNotTouching = Vector3.Distance(ptIntersection, L1P1) >= 0.1f && Vector3.Distance(ptIntersection, L1P2) >= 0.1f;
            return isNotTouching;
        }

        return false;
    }

    public static double GetDebuggedTimestamp()
    {
        return GetTimestamp () + debugJumpedTime;
    }

	public static double GetTimestamp()
    {
        return (DateTime.UtcNow - new System.DateTime(1970, 1, 1)).TotalSeconds;
    }

	public static string GetTimeLeft(double seconds)
	{
		return GameViewBehaviour.FormatTime (Mathf.RoundToInt((float) seconds), false);
	}

	public static Vector3 MousePosOnGrid()
	{
		var ray = Camera.main.ScreenPointToRay (Input.mousePosition);
		int gridMask = 1 << LayerMask.NameToLayer ("Grid");
		return (Vector3)Physics2D.GetRayIntersection (ray, float.PositiveInfinity, gridMask).point;
	}

    public static string GetBuildingName(BuildingPiece.BuildingType type)
    {
        switch (type)
        {
            case BuildingPiece.BuildingType.ALCHEMIST:
                return "Alchemist";
            case BuildingPiece.BuildingType.ARCHERS_TOWER:
                return "Archer's tower";
            case BuildingPiece.BuildingType.ARMORY:
                return "Armory";
            case BuildingPiece.BuildingType.GOLD_GENERATOR:
                return "Gold generator";
            case BuildingPiece.BuildingType.GOLD_STORAGE:
                return "Gold storage";
            case BuildingPiece.BuildingType.MANA_GENERATOR:
                return "Mana generator";
            case BuildingPiece.BuildingType.MANA_STORAGE:
                return "Mana storage";
            case BuildingPiece.BuildingType.SLEEPING_QUARTERS:
                return "Sleeping quarters";
            case BuildingPiece.BuildingType.THRONE_ROOM:
                return "Throne room";
                default:
                return type.ToString();
        }
    }

    public static bool IsClose(float first, float sec)
    {
        return Mathf.Abs(first - sec) < 0.1f;
    }

    public static Vector3 RoundPositionToGrid(Vector3 worldPos, Vector2 offset = new Vector2())
    {
        float cX = Mathf.Clamp(worldPos.x, Mathf.Floor(worldPos.x), Mathf.Ceil(worldPos.x));
        int signX = cX == Mathf.Floor(worldPos.x) ? -1 : 1;
        float cY = Mathf.Clamp(worldPos.y, Mathf.Floor(worldPos.y), Mathf.Ceil(worldPos.y));
        int signY = cY == Mathf.Floor(worldPos.y) ? -1 : 1;
        return new Vector3(Mathf.Round(worldPos.x / 2.0f) * 2.0f + signX * offset.x, Mathf.Round(worldPos.y/2.0f)*2.0f + signY * offset.y, 0);
    }

    public static double LongMillisecondsToDoubleSeconds(long longTimestamp)
    {
        return longTimestamp / 1000.0;
    }

    public static string WhenHappened(double timestamp)
    {
        return GetTimeLeft(GetTimestamp() - timestamp);
    }
}
