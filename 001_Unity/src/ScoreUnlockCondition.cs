/*
 * Serializable score-based unlock rule holding a percent, difficulty and display strings; IsMet
 * just reports the unlocked flag, which starts false.
 */
using UnityEngine;

[System.Serializable]
public class ScoreUnlockCondition
{
	public float percent;
	public int difficulty;
	public string conditionTitle;
	public string unlockTitle;
	public string unlockBannerName;
	public bool unlocked;

	public ScoreUnlockCondition(string conditionTitle, string unlockTitle, string unlockBannerName, float percent, int difficulty)
	{
		this.percent = percent;
		this.difficulty = difficulty;
		this.conditionTitle = conditionTitle;
		this.unlockTitle = unlockTitle;
		this.unlockBannerName = unlockBannerName;
	}

	/// <summary>
	/// Hands this object to a Communications coroutine; IsMet stays false until something sets
	/// unlocked, so the result can lag this call.
	/// </summary>
	public virtual void RefreshUnlock()
	{
		Communications.instance.StartCoroutine(Communications.instance.PullScoreWithConditions(this));
	}

	public virtual bool IsMet()
	{
		return unlocked;
	}
}
