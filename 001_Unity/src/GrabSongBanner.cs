/*
 * Loads a song's banner texture into this object's raw image once the song data is ready. Each
 * time the object is enabled, a coroutine waits for both components and for the banner info to
 * name a song and a banner, then waits on the asset loader before fetching the texture. Disabling
 * stops the wait, so the next enable starts over.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class GrabSongBanner : MonoBehaviour
{
	// Component References
	UIBannerInfo bannerInfo;
	RawImage banner;
	
	
	
	public void Awake()
	{
		// Set component references
		banner = GetComponent<RawImage>();
		bannerInfo = GetComponent<UIBannerInfo>();
	}
	
	public void OnEnable()
	{
		StartCoroutine(GetBanner());
	}
	
	public void OnDisable()
	{
		StopAllCoroutines();
	}
	
	public virtual System.Collections.IEnumerator GetBanner()
	{
		while(banner == null || bannerInfo == null)
			yield return null;
			
		while(string.IsNullOrEmpty(bannerInfo.songName) || string.IsNullOrEmpty(bannerInfo.bannerName))
			yield return null;

		// The same stereo setting goes to both the wait and the fetch, so the image comes from the
		// data set that was just loaded.
		yield return StartCoroutine(AssetLoader.instance.WaitForSongSelectionDataToLoad(bannerInfo.songName, GlobalVars.instance.stereoAudio));

		banner.texture = (Texture)AssetLoader.instance.GetBannerImage(bannerInfo.songName, bannerInfo.bannerName, GlobalVars.instance.stereoAudio);
		
	}
}
