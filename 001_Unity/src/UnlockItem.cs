/*
 * Shows the lock state of a song entry for one unlock condition, either a player level or a score
 * on another song. Each PopulateInfo overload clears old data, stores the condition, looks up the
 * banner song's SongInfo among SongSelect's original song transforms, then calls SetDisplay.
 * SetDisplay recomputes the unlocked flag, switches between the level view and the
 * song-requirement view, builds colored rich text, and starts a coroutine that loads the banner.
 * Disabling the object stops that coroutine; enabling it runs SetDisplay again.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class UnlockItem : MonoBehaviour
{
    public UnlockItem()
    {
        // Same default that ClearInfo restores.
        lockPercentage = (float)0.8;
    }

    public RawImage songBanner;
    public bool unlocked;
    public int lockLevel;
    public string lockSong;
    public int lockDifficulty;
    public int lockDifficultyCategory;
    public float lockPercentage;
    public GameObject unlockObj;
    public GameObject lockLevelObj;
    public TextMeshProUGUI lockLevelText;
    public Image lockLevelIcon;
    public TextMeshProUGUI lockLevelNumber;
    public GameObject lockSongObj;
    public TextMeshProUGUI lockSongText;
    public Color colorSongTitle;
    public Color[] colorDifficulty;

    private string bannerSongName;
    private string bannerFileName;
    private LevelUnlockCondition levelInfo;
    private ScoreUnlockCondition scoreInfo;
    private SongInfo bannerSong;

    public virtual void OnEnable ()
	{
		SetDisplay();
	}

	public virtual void OnDisable ()
	{
		// Abandons a pending FindBanner; OnEnable starts it again through SetDisplay.
		StopAllCoroutines();
	}

	public virtual void PopulateInfo (LevelUnlockCondition levelUnlockInfo)
	{
		ClearInfo();
		
		levelInfo = levelUnlockInfo;
		lockLevel = levelUnlockInfo.level;
		bannerSongName = levelUnlockInfo.title;
		bannerFileName = levelUnlockInfo.bannerName;
		
		// There is no break, so the last song with a matching unique name wins; if none matches,
		// bannerSong is left unassigned here.
		for (int i = 0; i < SongSelect.instance.originalSongTransforms.Count; i++)
		{
			var songInfo = (SongInfo)((Transform)SongSelect.instance.originalSongTransforms[i]).GetComponent(typeof(SongInfo));
			if (songInfo.GetUniqueName() == bannerSongName)
				bannerSong = songInfo;
		}
		
		SetDisplay();
	}
	
	public virtual void PopulateInfo (ScoreUnlockCondition scoreUnlockInfo)
	{
		ClearInfo();
		
		scoreInfo = scoreUnlockInfo;
		lockSong = scoreUnlockInfo.conditionTitle;
		lockDifficulty = scoreUnlockInfo.difficulty;
		lockPercentage = scoreUnlockInfo.percent;
		bannerSongName = scoreUnlockInfo.unlockTitle;
		bannerFileName = scoreUnlockInfo.unlockBannerName;
		
		for (int i = 0; i < SongSelect.instance.originalSongTransforms.Count; i++)
		{
			var songInfo = (SongInfo)((Transform)SongSelect.instance.originalSongTransforms[i]).GetComponent(typeof(SongInfo));
			if (songInfo.GetUniqueName() == bannerSongName)
				bannerSong = songInfo;
		}
		
		SetDisplay();
	}

	public virtual IEnumerator FindBanner (string title, string bannerName)
	{
		// An empty title or banner name skips both the wait and the assignment, leaving the
		// texture null from ClearInfo.
		if (!string.IsNullOrEmpty(title) && !string.IsNullOrEmpty(bannerName))
		{
			// The banner is looked up only after the asset loader has the song selection data for
			// this title.
			yield return StartCoroutine(AssetLoader.instance.WaitForSongSelectionDataToLoad(title, GlobalVars.instance.stereoAudio));
			
			songBanner.texture = AssetLoader.instance.GetBannerImage(title, bannerName, GlobalVars.instance.stereoAudio);
		}
	}

	public virtual void ClearInfo ()
	{	
		lockLevel = 0;
		lockSong = null;
		lockDifficulty = 0;
		lockPercentage = (float)0.8;
		songBanner.texture = null;
		levelInfo = null;
		scoreInfo = null;
		bannerSongName = null;
		bannerFileName = null;
	}
	
	public virtual void SetLock (bool locked)
	{
		if (locked)
		{
			unlocked = false;
			unlockObj.SetActive(false);
		}
		else
		{
			unlocked = true;
			unlockObj.SetActive(true);
		}
	}
	
	public virtual void SetUnlocked ()
	{
		// Because ClearInfo nulls both conditions, only one is set after PopulateInfo; if both
		// were set, the level check would override the score check. A bought unlock can only turn
		// false into true.
		unlocked = false;
		
		if (scoreInfo != null)
			unlocked = scoreInfo.IsMet();
		
		if (levelInfo != null)
			unlocked = levelInfo.IsMet(GlobalVars.playerLevel);
			
		if (bannerSong != null && !unlocked)
			unlocked = unlocked || bannerSong.BoughtUnlock();
	}
	
	public virtual void SetDisplay ()
	{
		SetUnlocked();
		unlockObj.SetActive(unlocked);
		
		// Score conditions leave lockLevel at 0 from ClearInfo, so they take the song-requirement
		// view.
		if (lockLevel > 0)
		{
			lockLevelObj.SetActive(true);
			lockSongObj.SetActive(false);
			lockLevelText.text = Lang.Str("mob_unlock_songnext", string.Empty);
			
			// Without an Assets instance, the badge icon is left unchanged.
			if (Assets.instance != null)
				Assets.instance.GetBadge(lockLevelIcon, lockLevel);
				
			lockLevelNumber.text = lockLevel.ToString("F0");
		}
		else
		{
			lockLevelObj.SetActive(false);
			lockSongObj.SetActive(true);
			
			string diff = null;
			
			// Get difficulty string and highest category reached
			if (Notefield.instance != null && lockDifficulty == 0)
			{
				diff = Notefield.instance.difficultyBeginnerName;
				lockDifficultyCategory = 0;
			}
			else if (Notefield.instance != null && lockDifficulty < 0)
			{
				diff = Notefield.instance.difficultyProName;
				lockDifficultyCategory = colorDifficulty.Length-1; // Last category is Pro-level color
			}
			else if (Notefield.instance != null)
			{
				// Scans from the highest threshold down, and the empty check keeps the first
				// match: with thresholds 1, 5, 9, difficulty 6 fails 9, matches 5, and gets
				// category 1.
				for (int i = Notefield.instance.difficultyThresholds.Length-1; i >= 0; i--)
				{
					if (lockDifficulty >= Notefield.instance.difficultyThresholds[i] && string.IsNullOrEmpty(diff))
					{
						diff = Notefield.instance.difficultyNamesShort[i];
						lockDifficultyCategory = i;
					}
				}
			}
			
			// If no branch set diff, null is wrapped and lockDifficultyCategory keeps its earlier
			// value.
			lockSongText.text = Lang.Str("mob_unlock_songrequirement", ColorTextTitle(lockSong) + "\n", ColorTextDiff(diff), ColorTextDiff(lockPercentage.ToString("F0") + "%"));
		}
		
		// Unity does not start coroutines on an inactive GameObject, so the banner load waits for
		// OnEnable.
		if (gameObject.activeInHierarchy)
			StartCoroutine(FindBanner(bannerSongName, bannerFileName));
	}
	
	public virtual string ColorTextTitle(string title)
	{
		// Wraps the title in a rich-text color tag for the TextMeshPro label.
		return "<color=" + Helpers.ColorToHex(colorSongTitle) + ">" + title + "</color>";
	}
	
	public virtual string ColorTextDiff(string diff)
	{
		// Clamps the stored category to the last color index, so the array lookup stays in range.
		if (lockDifficultyCategory >= colorDifficulty.Length)
			lockDifficultyCategory = colorDifficulty.Length-1;
			
		return "<color=" + Helpers.ColorToHex(colorDifficulty[lockDifficultyCategory]) + ">" + diff + "</color>";
	}

	public virtual void ShowSongInfoWindow()
	{
		StartCoroutine(SongSelectGUI.instance.ShowSongInfoWindow(bannerSongName));
	}

	public void Main()
	{
	}
}
