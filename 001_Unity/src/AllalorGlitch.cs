/*
 * Renders a full-screen glitch effect for the attached camera by copying each frame through a
 * glitch shader. When the camera renders, OnRenderImage calls CheckResources to build or reuse the
 * material, and falls back to a plain copy if the effect is unsupported. Otherwise it draws fresh
 * random offsets, angle, amount and hue shift on every frame, scales them by the inspector
 * settings, and hands them to the material before blitting with shader pass 1.
 */
using System;
using Boo.Lang;
using UnityEngine;

[AddComponentMenu("Image Effects/AllalorGlitch")]
[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
[Serializable]
public class AllalorGlitch : PostEffectsBase
{
	[NonSerialized]
	private static float TILE_AMOUNT = 64f;

	[Range(0f, 5f)]
	public float intensityMultiplier;

	[Range(-2f, 2f)]
	public float glitchAmount;

	[Range(1f, 100f)]
	public float blockSize;

	[Range(0f, 0.2f)]
	public float hueShift;

	public FilterMode filterMode;

	public Shader glitchShader;

	private Material glitchMaterial;

	public AllalorGlitch()
	{
		intensityMultiplier = 0.25f;
		glitchAmount = 1f;
		blockSize = 15f;
		hueShift = 0.01f;
		filterMode = FilterMode.Point;
	}

	/// <summary>
	/// Reuses the existing material when possible; a false result makes OnRenderImage copy the
	/// frame unchanged.
	/// </summary>
	public override bool CheckResources()
	{
		CheckSupport(false);
		glitchMaterial = CheckShaderAndCreateMaterial(glitchShader, glitchMaterial);
		if (!isSupported)
		{
			ReportAutoDisable();
		}
		return isSupported;
	}

	public virtual void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
		if (!CheckResources())
		{
			Graphics.Blit(source, destination);
			return;
		}
		// Matches the source size so that _ScreenSize below reports the frame's own dimensions; it
		// is released once the blit finishes.
		RenderTexture renderTexture = RenderTexture.GetTemporary(source.width, source.height);
		float amountScale = 0.7f;
		float scaledAmount = amountScale * glitchAmount;
		float seed = UnityEngine.Random.value;
		// The offset lies within ±0.7·glitchAmount·seed/5; for example, glitchAmount 1, seed 0.5
		// and a draw of 0.75 give 0.5·0.7·0.1 = 0.035.
		float x = (UnityEngine.Random.value * 2f - 1f) * scaledAmount * (seed / 5f);
		float y = (UnityEngine.Random.value * 2f - 1f) * scaledAmount * (seed / 5f);
		glitchMaterial.SetVector("_seed_xy", new Vector2(x, y));
		glitchMaterial.SetFloat("_seed", seed);
		glitchMaterial.SetFloat("_distortion_x", UnityEngine.Random.value);
		glitchMaterial.SetFloat("_distortion_y", UnityEngine.Random.value);
		// Maps a 0..1 draw onto an angle from -π to π.
		glitchMaterial.SetFloat("_angle", UnityEngine.Random.value * 3.14159f * 2f - 3.14159f);
		// Peaks at 0.007 when glitchAmount is 1.
		glitchMaterial.SetFloat("_amount", UnityEngine.Random.value * scaledAmount * 0.01f);
		glitchMaterial.SetFloat("_intensityMultiplier", intensityMultiplier);
		glitchMaterial.SetFloat("_blocksize", blockSize);
		// Each axis gets its own draw within ±hueShift.
		glitchMaterial.SetVector("_hueshift", new Vector2(hueShift * (UnityEngine.Random.value * 2f - 1f), hueShift * (UnityEngine.Random.value * 2f - 1f)));
		glitchMaterial.SetTexture("_glitchTex", renderTexture);
		Vector3 vector = new Vector3(renderTexture.width, renderTexture.height);
		glitchMaterial.SetVector("_ScreenSize", vector);
		Graphics.Blit(source, destination, glitchMaterial, 1);
		RenderTexture.ReleaseTemporary(renderTexture);
	}

	public virtual void Main()
	{
	}
}
