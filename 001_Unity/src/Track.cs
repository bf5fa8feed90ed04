using UnityEngine;

/// <summary>
/// The playfield track. Hits light it up (the lanes take their brightness from it), a miss
/// darkens it, and losing a life flashes it for the death-flash time; it then settles back to
/// restBrightness.
/// </summary>
[System.Serializable]
public class Track : MonoBehaviour {
	[System.NonSerialized]
	public static Track instance;

	public Transform trackMobile;
	public Renderer[] trackRenderers;
	public Color trackColor = Color.white;
	public Color deathFlashColor = Color.red;
	public float restBrightness = 0.5f;
	public float brightnessFadeSpeed = 2f;
	public float laneBrightness;
	public float deathFlashDuration;
	public float deathFlashDurationRem;

	public virtual void Awake() {
		instance = this;
		laneBrightness = restBrightness;
	}

	/// <summary>
	/// inaccuracyPercent runs from -1 (earliest) through 0 (exact) to 1 (latest); the more exact
	/// the hit, the brighter the track.
	/// </summary>
	public virtual void Hit(float inaccuracyPercent) {
		laneBrightness = Mathf.Max(laneBrightness, 1f - Mathf.Clamp01(Mathf.Abs(inaccuracyPercent)));
	}

	public virtual void Miss() {
		laneBrightness = 0;
	}

	public virtual void Update() {
		float deltaTime = (float)PreciseTime.deltaTime;
		laneBrightness = Mathf.MoveTowards(laneBrightness, restBrightness, brightnessFadeSpeed * deltaTime);
		if (deathFlashDurationRem > 0)
			deathFlashDurationRem = Mathf.Max(0, deathFlashDurationRem - deltaTime);

		Color color = new Color(trackColor.r * laneBrightness, trackColor.g * laneBrightness, trackColor.b * laneBrightness, trackColor.a);
		if (deathFlashDuration > 0)
			color = Color.Lerp(color, deathFlashColor, deathFlashDurationRem / deathFlashDuration);
		for (int i = 0; i < trackRenderers.Length; i++) {
			if (trackRenderers[i] != null)
				trackRenderers[i].material.color = color;
		}
	}
}
