/*
 * Shows the check marks and unlock condition on a song info window each time it is enabled, using
 * static flags and static text and object references shared with other code. Those references must
 * be assigned before the component is enabled.
 */
using System;
using ArabicSupport;
using TMPro;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

[System.Serializable]
public class SongInfoWindow : MonoBehaviour
{
	public RawImage banner;
	[System.NonSerialized]
	public static TextMeshProUGUI artist;
	[System.NonSerialized]
	public static TextMeshProUGUI title;
	[System.NonSerialized]
	public static TextMeshProUGUI genre;
	[System.NonSerialized]
	public static TextMeshProUGUI bio;
	[System.NonSerialized]
	public static TextMeshProUGUI unlockCondition;
	[System.NonSerialized]
	public static TextMeshProUGUI unlockValue;
	[System.NonSerialized]
	public static GameObject unlockCheck;
	[System.NonSerialized]
	public static TextMeshProUGUI buyValue;
	[System.NonSerialized]
	public static GameObject buyCheck;
	[System.NonSerialized]
	public static bool isAnUnlockable;
	[System.NonSerialized]
	public static bool hasUnlocked;
	[System.NonSerialized]
	public static bool hasBought;
	[System.NonSerialized]
	public static string shortTitle;

	public virtual void OnEnable()
	{
		// Resets to the default layout first so checks from a previously shown song don't stay
		// visible, then the flags only turn items on. For example, an unlockable song that was
		// bought shows the condition, the unlock check and the buy check.
		unlockCondition.gameObject.SetActive(true);
		unlockCheck.gameObject.SetActive(false);
		buyCheck.gameObject.SetActive(false);

		if (!isAnUnlockable)
		{
			unlockCondition.gameObject.SetActive(false);
			unlockCheck.gameObject.SetActive(true);
		}
		if (hasUnlocked || hasBought)
			unlockCheck.gameObject.SetActive(true);
		if (hasBought)
			buyCheck.gameObject.SetActive(true);
	}
}
