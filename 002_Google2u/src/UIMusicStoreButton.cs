/*
 * Configures one store link. SetButton builds the store's URL from urlInfo and enables only the
 * icon whose index equals the store's enum value, so storeIcons must follow the enum order
 * starting with Itunes at 0. MusicStore.None (-1) matches no icon, makes the button
 * non-interactable and hides it. OnHitStoreButton opens the stored URL only when it is non-empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMusicStoreButton : MonoBehaviour
{
	public enum MusicStore
	{
		None = -1,
		Itunes = 0,
		AppleMusic,
		AmazonMP3,
		Spotify,
		Beatport,
		Bandcamp,
		GooglePlayMusic
	}

	[SerializeField] private Button buttonControl;
	[SerializeField] private Image[] storeIcons;
	private string storeURL = string.Empty;

	public void SetButton(MusicStore store, string urlInfo)
  {
    storeURL = GetStoreURL(store, urlInfo);

    for(int i = 0; i < storeIcons.Length; i++)
    {
      storeIcons[i].enabled = i == (int)store;
		}

		buttonControl.interactable = store != MusicStore.None;
		gameObject.SetActive(store != MusicStore.None);
	}

  private string GetStoreURL(MusicStore store, string urlInfo)
  {
    string affiliateInfo = string.Empty;
    switch(store)
    {
      case MusicStore.Itunes:
      return string.Format("https://itunes.apple.com/album/{0}&app=itunes", urlInfo);
      case MusicStore.AppleMusic:
      return string.Format("https://itunes.apple.com/album/{0}&app=music", urlInfo);
      case MusicStore.AmazonMP3:
      affiliateInfo = "?tag=AFFILIATE_TAG";
      return string.Format("https://www.amazon.com/dp/{0}" + affiliateInfo, urlInfo);
      case MusicStore.Spotify:
      // Spotify uses its app URI scheme instead of a web link, and the Bandcamp case expects
      // urlInfo to hold both the host and the path.
      return string.Format("spotify:track:{0}", urlInfo);
      case MusicStore.Beatport:
      return string.Format("https://www.beatport.com/track/{0}", urlInfo);
      case MusicStore.Bandcamp:
      return string.Format("https://{0}", urlInfo);
      case MusicStore.GooglePlayMusic:
      return string.Format("https://play.google.com/store/music/album?id={0}", urlInfo);
    }

    return string.Empty;
  }

	public void OnHitStoreButton()
	{
		if(!string.IsNullOrEmpty(storeURL))
    {
			Application.OpenURL(storeURL);
		}
	}
}
