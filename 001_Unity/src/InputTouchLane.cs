/*
 * Makes one touch lane: entering it sets that lane's touch and tap flags in InputOptions, and
 * leaving it clears the touch flag. Each press restarts two effects, a scale bounce on
 * animateObject and a flash image that stays while the touch flag is set and fades once it returns
 * to 0. Awake tints the lane's UIEmptyGraphic by its neonButton index and caches the starting
 * scale and alpha, which the effects use as their rest values. When fadeInWhenEnabled is set, the
 * lane image also fades in each time the lane is enabled.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class InputTouchLane : MonoBehaviour {
	public int neonButton;
	public Transform animateObject;
	public Image flashImage;
	public bool fadeInWhenEnabled;
	private Vector3 animateTransformInitial;
	private float animateColorAlphaInitial;
	private Image animateImage;
	private float flashImageMaxAlpha;
	private Coroutine flashButton;
	private Coroutine buttonBounce;
	/// <summary>
	/// Holds the PreciseTime.time of the last enter for each index, 0 to 10; OnPointerExit compares
	/// against it.
	/// </summary>
	private double[] lastPointerEnter;

	public InputTouchLane() {
		flashImageMaxAlpha = 0.8f;
		lastPointerEnter = new double[11];
	}

	public virtual void Awake() {
		if (animateObject != null) {
			// These cached values are the rest state that ButtonBounce and AnimateFadeIn return
			// to.
			animateTransformInitial = animateObject.localScale;
			animateImage = (Image) animateObject.GetComponent(typeof(Image));
			if (animateImage != null) {
				animateColorAlphaInitial = ((Image) animateObject.GetComponent(typeof(Image))).color.a;
			}
		}

		var graphicComponent = (UIEmptyGraphic) this.GetComponent(typeof(UIEmptyGraphic));
		// Index 5 and any value above 9 fall through to white.
		switch (neonButton) {
			case 0:
				graphicComponent.color = Color.green;
				break;
			case 1:
				graphicComponent.color = Color.blue;
				break;
			case 2:
				graphicComponent.color = Color.magenta;
				break;
			case 3:
				graphicComponent.color = Color.red;
				break;
			case 4:
				graphicComponent.color = Color.yellow;
				break;
			case 6:
				graphicComponent.color = Color.cyan;
				break;
			case 7:
				graphicComponent.color = Color.cyan;
				break;
			case 8:
				graphicComponent.color = Color.red;
				break;
			case 9:
				graphicComponent.color = Color.blue;
				break;
			default:
				graphicComponent.color = Color.white;
				break;
		}

		if (graphicComponent != null) {
			// Every lane's hue is shown at a fixed 25% alpha.
			var va = 0.25f;
			var ca = graphicComponent.color;
			ca.a = va;
			graphicComponent.color = ca;
		}

		// The flash stays hidden and fully transparent until the first press.
		if (flashImage != null) {
			flashImage.gameObject.SetActive(false);
			var alphaNum = 0;
			var ca = flashImage.color;
			ca.a = alphaNum;
			flashImage.color = ca;
		}
	}

	public virtual void OnEnable() {
		if (fadeInWhenEnabled) {
			if (animateObject != null && animateImage != null) {
				StartCoroutine("AnimateFadeIn");
			}
		}
	}

	/// <summary>
	/// Starts at alpha 0 and waits until animateObject is active. It then adds half the initial
	/// alpha per second, reaching it in about 2 s (initial 0.8 rises at 0.4/s), and finally snaps
	/// to the exact initial value to remove overshoot.
	/// </summary>
	public virtual IEnumerator AnimateFadeIn() {
		var fadeTimer = 0f;
		var alphaNum = fadeTimer;
		var ca = animateImage.color;
		ca.a = alphaNum;
		animateImage.color = ca;
		while (!animateObject.gameObject.activeSelf) {
			yield return null;
		}

		while (true) {
			var va = animateImage.color.a + animateColorAlphaInitial * 0.5f * PreciseTime.deltaTime;
			var ca_2 = animateImage.color;
			ca_2.a = (float)va;
			animateImage.color = ca_2;
			// Yield using our Precise time intead of WaitForSeconds()
			if (animateImage.color.a < animateColorAlphaInitial) {
				yield return null;
				continue;
			}
			break;
		}

		var alphaNum_2 = animateColorAlphaInitial;
		var ca_3 = animateImage.color;
		ca_3.a = alphaNum_2;
		animateImage.color = ca_3;
	}

	public virtual void OnPointerEnter() {
		// A time scale of 0 blocks all touch input here.
		if (PreciseTime.timeScale != 0) {
			InputOptions.instance.neonTouchButtons[neonButton] = 1;
			InputOptions.instance.neonButtonsTouchTap[neonButton] = 1;
			lastPointerEnter[neonButton] = PreciseTime.time;
			if (animateObject != null) {
				// The running bounce is stopped before a new one starts, so repeated taps restart
				// it from 80% instead of stacking two coroutines on one transform.
				if (buttonBounce != null) {
					StopCoroutine(buttonBounce);
				}

				buttonBounce = StartCoroutine(ButtonBounce());
			}

			if (flashImage != null) {
				if (flashButton != null) {
					StopCoroutine(flashButton);
				}

				flashButton = StartCoroutine(FlashButton());
			}
		}
	}

	/// <summary>
	/// Shows the flash at 0.8 alpha and holds it while the lane's touch flag is nonzero. Once the
	/// flag is 0, it fades by 4 per second, 0.8 to 0 in 0.2 s. If the lane is pressed again
	/// mid-fade, the fade pauses at its current alpha.
	/// </summary>
	public virtual IEnumerator FlashButton() {
		var fa = flashImageMaxAlpha;
		var ca = flashImage.color;
		ca.a = fa;
		flashImage.color = ca;
		flashImage.gameObject.SetActive(true);
		while (true) {
			if (InputOptions.instance.neonTouchButtons[neonButton] == 0) {
				if (flashImage.color.a > 0) {
					var va = flashImage.color.a - 4f * PreciseTime.deltaTime;
					var ca_6 = flashImage.color;
					ca_6.a = (float)va;
					flashImage.color = ca_6;
				} else {
					break;
				}
			}

			// Yield using our Precise time instead of WaitForSeconds()
			yield return null;
		}

		var alphaNum = 0;
		var ca_7 = flashImage.color;
		ca_7.a = alphaNum;
		flashImage.color = ca_7;
		flashImage.gameObject.SetActive(false);
	}

	/// <summary>
	/// Shrinks x and y to 80% of the initial scale, then grows them by the initial scale per
	/// second. The loop ends when the absolute x scale reaches 1, then both reset to the initial
	/// values; with an initial scale of 1, 0.8 → 1 takes 0.2 s.
	/// </summary>
	public virtual IEnumerator ButtonBounce() {
		var scale = animateObject.localScale;
		scale.x = animateTransformInitial.x * 0.8f;
		scale.y = animateTransformInitial.y * 0.8f;
		animateObject.localScale = scale;
		while (true) {
			scale = animateObject.localScale;
			scale.x = (float)(animateObject.localScale.x + animateTransformInitial.x * PreciseTime.deltaTime);
			scale.y = (float)(animateObject.localScale.y + animateTransformInitial.y * PreciseTime.deltaTime);
			animateObject.localScale = scale;
			if (Mathf.Abs(animateObject.localScale.x) < 1) {
				// Yield using our Precise time instead of WaitForSeconds()
				yield return null;
				continue;
			}

			break;
		}

		scale = animateObject.localScale;
		scale.x = animateTransformInitial.x;
		scale.y = animateTransformInitial.y;
		animateObject.localScale = scale;
	}

	public virtual void OnPointerExit() {
		// An exit in the same tick as the enter is ignored, so each press is held for at least one
		// tick. The tap flag is never cleared here.
		if (PreciseTime.timeScale != 0 && lastPointerEnter[neonButton] != PreciseTime.time) {
			InputOptions.instance.neonTouchButtons[neonButton] = 0;
		}
	}
}
