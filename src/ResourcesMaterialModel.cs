/*
 * Saved gold, mana and crystal amounts plus free wood and stone counts.
 */
using System;

[System.Serializable]
public class ResourcesMaterialModel
{
	public int goldAmount;
	public int manaAmount;
	public int crystalAmount;
	
	public int woodCount;
	public int stoneCount;
}
