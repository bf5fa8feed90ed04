using System.Collections;
using UnityEngine;

/// <summary>
/// Helpers for the screen filter effects.
/// </summary>
public static class BloomAndFilters {

	/// <summary>
	/// Fades every pixel of the texture from its present colour to color over duration seconds
	/// (the water-drop parameter textures hold one value as a grey level). A texture that is not a
	/// Texture2D is left alone.
	/// </summary>
	public static IEnumerator LerpColors(Texture texture, Color color, float duration) {
		Texture2D texture2D = texture as Texture2D;
		if (texture2D == null) yield break;
		Color[] from = texture2D.GetPixels();
		Color[] pixels = new Color[from.Length];
		float elapsed = 0f;
		while (true) {
			float t = (duration > 0f) ? Mathf.Clamp01(elapsed / duration) : 1f;
			for (int i = 0; i < pixels.Length; i++) {
				pixels[i] = Color.Lerp(from[i], color, t);
			}
			texture2D.SetPixels(pixels);
			texture2D.Apply();
			if (t >= 1f) yield break;
			yield return null;
			elapsed += (float)PreciseTime.deltaTime;
		}
	}
}
