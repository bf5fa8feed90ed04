/*
 * A singleton holding light-flash state in 10 slots: a timer, a starting maximum and a color for
 * each. Flash writes all three, and tube flashes target slots 5 to 7 together. Two color helpers
 * push a color toward full brightness.
 */
using UnityEngine;

[System.Serializable]
public class Lights : MonoBehaviour {
	[System.NonSerialized]
	public static Lights instance;

	[System.NonSerialized]
	//Used to properly modify navigation on Options
	public static bool transitioningToGameplay;
	public float defaultFlashTime;
	public float defaultTubeFlashTime;
	/// <summary>
	/// Each Flash call sets flashTime and flashTimeMax to the same value.
	/// </summary>
	public float[] flashTime;
	public float[] flashTimePriority;
	public float[] flashTimeMax;
	public Color[] flashColor;
	public Color tubeColor;
	public Color tubeStartColor;
	public float lightTubeCycleTimeMax;
	public float[] lightTubeCycleTime;
	public Color[] lightTubeLastColor;
	public Color[] lightTubeNextColor;
	public int[] clickyPress;
	private bool isWelvovia;

	public Lights() {
		defaultFlashTime = 0.25f;
		defaultTubeFlashTime = 0.5f;
		flashTime = new float[10];
		flashTimePriority = new float[10];
		flashTimeMax = new float[10];
		flashColor = new Color[10];
		lightTubeCycleTimeMax = 0.25f;
		lightTubeCycleTime = new float[3];
		lightTubeLastColor = new Color[3];
		lightTubeNextColor = new Color[3];
		clickyPress = new int[4];
	}

	public virtual void Awake() {
		// Only the most recently awakened instance is reachable through instance.
		instance = this;
	}

	public virtual bool CompareVecColor(Vector3 inVec, Color inCol) {
		// Uses exact float equality on r, g and b; alpha is ignored.
		if (inVec.x == inCol.r && inVec.y == inCol.g && inVec.z == inCol.b) {
			return true;
		}

		return false;
	}

	/// <summary>
	/// Scales all three channels so the largest becomes 1 and the ratios are kept, e.g. (0.2, 0.4,
	/// 0.1) scales by 2.5 to (0.5, 1, 0.25). Alpha is unchanged.
	/// </summary>
	public virtual Color BrightestColors(Color inputColor) {
		float inputColorBright;
		float colScale;
		inputColorBright = Mathf.Max(inputColor.r, inputColor.g);
		inputColorBright = Mathf.Max(inputColorBright, inputColor.b);
		colScale = (1 / inputColorBright);
		inputColor.r = inputColor.r * colScale;
		inputColor.g = inputColor.g * colScale;
		inputColor.b = inputColor.b * colScale;
		return inputColor;
	}

	//Same as BrightestColors, but do not trace back white color input
	public virtual Color BrightestColorsNonwhite(Color inputColor) {
		float inputColorBright;
		inputColorBright = Mathf.Max(inputColor.r, inputColor.g);
		inputColorBright = Mathf.Max(inputColorBright, inputColor.b);

		if (inputColor.r == inputColorBright) {
			inputColor.r = 1;
		} else if (inputColor.g == inputColorBright) {
			inputColor.g = 1;
		} else if (inputColor.b == inputColorBright) {
			inputColor.b = 1;
		}

		return inputColor;
	}

	/// <summary>
	/// Overwrites any flash still running in that slot.
	/// </summary>
	public virtual void Flash(int buttonID, Color fColor, float fTime) {
		flashTime[buttonID] = fTime;
		flashTimeMax[buttonID] = fTime;
		flashColor[buttonID] = fColor;
	}

	//Overload flash with optional inputs (if not given, default to color white and time default)
	public virtual void Flash(int buttonID) {
		Flash(buttonID, Color.white, defaultFlashTime);
	}

	public virtual void Flash(int buttonID, Color fColor) {
		Flash(buttonID, fColor, defaultFlashTime);
	}

	public virtual void TubeFlash(Color fColor) {
		TubeFlash(fColor, defaultTubeFlashTime);
	}

	/// <summary>
	/// Starts only when all three tube slots have at most 0.1 s left; otherwise the request is
	/// dropped, not queued.
	/// </summary>
	public virtual void TubeFlash(Color fColor, float fTime) {
		//Only flash lighting tubes if they are not flashing a miss/hit
		if (!(flashTime[5] > 0.1f)) {
			if (!(flashTime[6] > 0.1f)) {
				if (!(flashTime[7] > 0.1f)) {
					Flash(5, fColor, fTime);
					Flash(6, fColor, fTime);
					Flash(7, fColor, fTime);
					return;
				}

				return;
			}

			return;
		}
	}

	/// <summary>
	/// Zeroing the three tube timers makes the TubeFlash check pass, so this flash always starts,
	/// using the default tube time.
	/// </summary>
	public virtual void TubeFlashPriority(Color fColor) {
		flashTime[5] = 0;
		flashTime[6] = 0;
		flashTime[7] = 0;
		TubeFlash(fColor);
	}
}
