using UnityEngine;

/// <summary>
/// Names the song and banner image a banner widget shows; GrabSongBanner loads the image once
/// both are set.
/// </summary>
[System.Serializable]
public class UIBannerInfo : MonoBehaviour {
	public string songName;
	public string bannerName;

	public virtual void SetInfo(string songName, string bannerName) {
		this.songName = songName;
		this.bannerName = bannerName;
	}
}
