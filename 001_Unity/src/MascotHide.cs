/*
 * Shows or hides the mascot image on each enable, based on GlobalVars.instance.showMascots. It
 * waits for GlobalVars to exist, and any pending wait is stopped on disable or on re-enable.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class MascotHide : MonoBehaviour {
	public Image mascotGraphic;
	public Coroutine enableCoro;

	/// <summary>
	/// Unity calls Reset in the editor when the component is added or reset; it fills mascotGraphic
	/// from this object's Image.
	/// </summary>
	public virtual void Reset() {
		if (mascotGraphic == null) {
			mascotGraphic = (Image) this.GetComponent(typeof(Image));
		}
	}

	public virtual void OnEnable() {
		if (enableCoro != null) {
			StopCoroutine(enableCoro);
			enableCoro = null;
		}

		enableCoro = StartCoroutine(ShowHideMascots());
	}

	public virtual void OnDisable() {
		if (enableCoro != null) {
			StopCoroutine(enableCoro);
			enableCoro = null;
		}
	}

	public virtual IEnumerator ShowHideMascots() {
		while (GlobalVars.instance == null) {
			yield return null;
		}

		if (GlobalVars.instance.showMascots) {
			mascotGraphic.enabled = true;
		} else {
			mascotGraphic.enabled = false;
		}
	}
}
