/*
 * Turns UI button events into per-index flags in InputOptions.instance (neonTouchButtons,
 * neonSwipeButtons) and handles the mobile settings buttons for skin, note speed and lane mode. A
 * tap is a two-step sequence: TapButtonDown marks a tap in progress, and TapButtonUp writes the
 * flag only if that mark survived, then AutoRelease clears it one frame later. Leaving the button
 * or dragging cancels the tap. Most handlers do nothing while the game is paused or a loading
 * screen is showing.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[System.Serializable]
public class InputTouch : MonoBehaviour {
	private Image imageCom;
	/// <summary>
	/// Set by the two TapButtonDown variants and cleared by TapButtonExit, TapDragMoveFocus and
	/// AutoRelease, so a pointer that leaves or drags before release never registers a press.
	/// </summary>
	public bool tapInProgress;
	public GameObject scrollerObject;
	public GameObject selectObject;
	private bool testDownState;

	/// <summary>
	/// Sets alpha 0.25 on every active UIEmptyGraphic on this object and its children, keeping each
	/// one's hue.
	/// </summary>
	public virtual void Awake() {
		UIEmptyGraphic[] components;
		components = this.GetComponentsInChildren<UIEmptyGraphic>();
		for (var i = 0; i < components.Length; i++) {
			var ca = components[i].color;
			ca.a = 0.25f;
			components[i].color = ca;
		}
	}

	//CALLED BY BUTTON
	public virtual void InputButton(int buttonNum) {
		if (GlobalVars.pauseState || GlobalVars.loadingScreenShowing) {
			return;
		}

		InputOptions.instance.neonTouchButtons[buttonNum] = 1;
	}

	public virtual void TapButtonDown(int buttonNum) {
		if (GlobalVars.pauseState || GlobalVars.loadingScreenShowing) {
			return;
		}

		tapInProgress = true;
	}

	/// <summary>
	/// Skips the pause and loading checks, so a tap can start in those states; TapButtonUp has no
	/// such check either.
	/// </summary>
	public virtual void TapButtonDownAlways(int buttonNum) {
		tapInProgress = true;
	}

	public virtual void TapButtonUp(int buttonNum) {
		if (!tapInProgress) {
			return;
		}

		InputOptions.instance.neonTouchButtons[buttonNum] = 1;
		StartCoroutine(this.AutoRelease(buttonNum));
	}

	public virtual void TapButtonExit() {
		tapInProgress = false;
	}

	/// <summary>
	/// Cancels the tap, ends the drag on this object, then hands the pointer to InputDragSongs with
	/// scrollerObject, so the gesture scrolls the list instead of pressing.
	/// </summary>
	public virtual void TapDragMoveFocus(BaseEventData data) {
		PointerEventData pointer_Data = (PointerEventData)data;
		tapInProgress = false;
		ExecuteEvents.Execute(this.gameObject, data, ExecuteEvents.endDragHandler);
		InputDragSongs.instance.PassControlToScroll(pointer_Data, scrollerObject);
	}

	public virtual IEnumerator AutoRelease(int buttonNum) {
		// Waiting one frame leaves the flag set by TapButtonUp visible for a frame before it is
		// cleared.
		yield return null;
		ReleaseButton(buttonNum);
		tapInProgress = false;
	}

	public virtual void SwipeButton(int buttonNum) {
		// Only pause blocks swipes; a loading screen does not.
		if (GlobalVars.pauseState) {
			return;
		}

		InputOptions.instance.neonSwipeButtons[buttonNum] = 1;
	}

	public virtual void ReleaseButton(int buttonNum) {
		// Clears both the touch flag and the swipe flag at that index.
		InputOptions.instance.neonTouchButtons[buttonNum] = 0;
		InputOptions.instance.neonSwipeButtons[buttonNum] = 0;
	}

	public virtual void InputTest() {
		// Raises the image alpha to 0.75 as visible press feedback; ReleaseTest drops it to 0.1.
		var ca = imageCom.color;
		ca.a = 0.75f;
		imageCom.color = ca;
		testDownState = true;
	}

	public virtual void ReleaseTest() {
		var ca = imageCom.color;
		ca.a = 0.1f;
		imageCom.color = ca;
		testDownState = false;
	}

	public virtual void ChangeColor() {
		if (GlobalVars.pauseState || GlobalVars.loadingScreenShowing) {
			return;
		}

		Assets.instance.SwitchSkin();
		GlobalVars.instance.SaveSettings();
	}

	public virtual void ChangeSpeed() {
		if (GlobalVars.pauseState || GlobalVars.loadingScreenShowing) {
			return;
		}

		// The multiplier is counted in quarter steps and stepped up by one; past 10 it wraps to
		// -10 and 0 is skipped, e.g. 10 → 11 → -10 and -1 → 0 → 1. The note speed is the step
		// divided by 4.
		var targetSpeed = SongOptions.instance.speedNewMultiplier * 4;
		targetSpeed++;
		if (targetSpeed <= 10) {
			// Good
		} else {
			targetSpeed = -10;
		}

		if (targetSpeed == 0) {
			targetSpeed++;
		}

		GlobalVars.playerNoteSpeed = (targetSpeed / 4);
		SongOptions.instance.speedNewMultiplier = GlobalVars.playerNoteSpeed;
		// A negative speed turns on the inverted screen.
		if (SongOptions.instance.speedNewMultiplier < 0) {
			GlobalVars.inverseScreen = true;
		} else {
			GlobalVars.inverseScreen = false;
		}

		Software.instance.ForceCheckViewports();
		Software.instance.SetupMobileUI();
		// SongSelect may not exist in the current scene; the label shows the step count, not the
		// divided speed.
		if (SongSelect.instance != null) {
			SongSelect.instance.mobileSpeed.text = targetSpeed.ToString("F0");
		}

		GlobalVars.instance.SaveSettings();
	}

	public virtual void ChangeLanes() {
		if (GlobalVars.pauseState || GlobalVars.loadingScreenShowing) {
			return;
		}

		GlobalVars.instance.ToggleMod(mod.triple);
		// Triple mode off shows lane graphic 1 in mobile option slot 2, and on shows graphic 0.
		if (!GlobalVars.instance.tripleMode) {
			SongSelect.instance.mobileOptions[2].sprite = SongSelect.instance.mobileLaneGraphics[1];
		} else {
			SongSelect.instance.mobileOptions[2].sprite = SongSelect.instance.mobileLaneGraphics[0];
		}

		GlobalVars.instance.SaveSettings();
	}
}
