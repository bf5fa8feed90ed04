/*
 * Serializable level gate with a title and banner name; IsMet passes once the player's level
 * reaches it.
 */
using UnityEngine;

[System.Serializable]
public class LevelUnlockCondition
{
	public int level;
	public string title;
	public string bannerName;

	public LevelUnlockCondition(string title, string bannerName, int level)
	{
		this.level = level;
		this.title = title;
		this.bannerName = bannerName;
	}

	public virtual bool IsMet(int playerLevel)
	{
		return playerLevel >= level;
	}
}
