/*
 * Shows one player entry in a multiplayer list. Setup runs four steps in order: the difficulty tag
 * color, a "YOU" tag for the local player, the avatar coroutine and the text fields. The avatar
 * coroutine runs synchronously up to its first yield, so the default texture is applied at once,
 * and a custom avatar download can finish after SetData has already filled the text.
 */
using System.Collections;
using TMPro;
using UnityEngine;

[System.Serializable]
public class MultiplayerItem : MonoBehaviour {
	/// <summary>
	/// This is compared with GlobalVars.netPlayerCom.connectionID to tell whether the entry is the
	/// local player.
	/// </summary>
	public int netPlayerConnectionID;
	public string playerUser;
	public string playerName;
	public string playerNameDisplay;
	public int playerSongCount;
	public float playerBestScore;
	public float playerBestPercent;
	public float playerGameScore;
	public float playerNoteScore;
	public int playerLevel;
	public int playerDifficulty;
	public int playerDifficultyCategory;
	public int venueID;
	public string venueUser;
	public string venueName;
	public string venuePlayer;
	public bool playerAvatarCustom;
	/// <summary>
	/// It is set before the download starts, so later SetAvatar calls skip rebuilding the material
	/// and downloading again.
	/// </summary>
	public bool playerAvatarCustomSet;
	public TextMeshPro nameMesh;
	public TextMeshPro venueMesh;
	public TextMeshPro scoreMesh;
	public TextMeshPro gameScoreMesh;
	public TextMeshPro difficultyScoreMesh;
	public GameObject avatarObj;
	public Material avatarMaterialSource;
	public MultiUV difficultyTag;
	private Material avatarMaterial;
	private Texture2D avatarTexture;
	private GameObject infoIcon;
	public bool joined;
	
	public virtual void Setup() {
		SetDifficultyColor();
		SetInfo();
		StartCoroutine_Auto(SetAvatar());
		SetData();
	}
	
	public virtual void SetDifficultyColor() {
		// The displayed selection is the category plus one, so category 0 shows selection 1; Start
		// is called again so the change takes effect.
		difficultyTag.selectionnum = playerDifficultyCategory + 1;
		difficultyTag.Start();
	}

	public virtual void SetInfo() {
		//Special Case: This is the current player
		if (GlobalVars.netPlayerCom != null && GlobalVars.netPlayerCom.connectionID == netPlayerConnectionID) {
			if (infoIcon == null) {
				infoIcon = (GameObject) Instantiate(Assets.instance.textItems[3], transform.position, transform.rotation);
				infoIcon.name = "TAG: YOU";
				infoIcon.transform.SetParent(this.transform, true);

				var posX = 3.43f;
				var localPos = infoIcon.transform.localPosition;
				localPos.x = posX;
				infoIcon.transform.localPosition = localPos;
			}

			infoIcon.SetActive(true);
		} else if (infoIcon != null) {
			infoIcon.SetActive(false);
		}
	}

	public virtual IEnumerator SetAvatar() {
		//Only use temporary texture if not already loaded from disk via customAvatarUser
		if (GlobalVars.online && playerAvatarCustomSet == false) {
			// Each entry gets its own material copy, so setting mainTexture leaves
			// avatarMaterialSource unchanged.
			avatarMaterial = new Material(avatarMaterialSource);
			avatarMaterial.mainTexture = Assets.instance.defaultAvatar;
			//Special case: This is the current player. Use our offline texture instead
			if (GlobalVars.netPlayerCom != null && GlobalVars.netPlayerCom.connectionID == netPlayerConnectionID && GlobalVars.playerAvatarCustom) {
				avatarMaterial.mainTexture = GlobalVars.instance.playerAvatar;
			} else if (playerAvatarCustom) {
				//If the user has a custom avatar
				TextureFormat texFormat = TextureFormat.ETC_RGB4;
				playerAvatarCustomSet = true;
				avatarTexture = new Texture2D(128, 128, texFormat, false);
				// The address is the decrypted base URL plus the player's user name and ".jpg".
				string customAvatarUrl = HelperMethods.Decrypt(Communications.instance.avatarUrl) + playerUser + ".jpg";

				WWW customAvatarTexture = new WWW(customAvatarUrl);
				// Execution resumes after the download completes, and only then is the image
				// loaded into the texture.
				yield return customAvatarTexture;
				customAvatarTexture.LoadImageIntoTexture(avatarTexture);
				avatarMaterial.mainTexture = avatarTexture;
			}

			avatarObj.GetComponent<Renderer>().material = avatarMaterial;
		}
	}

	public virtual void SetData() {
		nameMesh.text = playerNameDisplay;
		// The venue line is blank when it matches the display name.
		if (string.Equals(playerNameDisplay, venueName)) {
			venueMesh.text = string.Empty;
		} else {
			venueMesh.text = venueName;
		}

		if (playerBestScore > 0) {
			// Shows the score ×10 and the percent ×100 with two decimals, e.g. 1234.5 and 0.9876
			// become "12345  98.76%". Zero or negative scores leave the line blank.
			scoreMesh.text = (playerBestScore * 10).ToString("F0") + "  " + (playerBestPercent * 100).ToString("F2") + "%";
		} else {
			scoreMesh.text = string.Empty;
		}

		//Game Score
		if (playerGameScore > 0) {
			// N0 adds group separators.
			gameScoreMesh.text = (playerGameScore * 10).ToString("N0");
		} else {
			gameScoreMesh.text = string.Empty;
		}

		difficultyScoreMesh.text = playerDifficulty.ToString("F0");
		nameMesh.text = nameMesh.text.ToUpper();
		venueMesh.text = venueMesh.text.ToUpper();
		// The value from ScaleMultiple is applied only to the x scale of each text mesh; y and z
		// are left as they were.
		var numScale = Helpers.ScaleMultiple(nameMesh, 12, 1, BoundsType.Constrain);
		var nameScale = nameMesh.transform.localScale;
		nameScale.x = numScale;
		nameMesh.transform.localScale = nameScale;
		numScale = Helpers.ScaleMultiple(venueMesh, 12, 1, BoundsType.Constrain);
		var venueScale = venueMesh.transform.localScale;
		venueScale.x = numScale;
		venueMesh.transform.localScale = venueScale;
	}
}
