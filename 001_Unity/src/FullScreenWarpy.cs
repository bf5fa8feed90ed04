/*
 * Applies an animated warp and a hue, saturation and luma adjustment to the camera image. On each
 * rendered frame, OnRenderImage advances both warp phases and the hue shift by
 * PreciseTime.deltaTime times their rates and keeps them wrapped. It then hands them to the
 * material along with the scale, speed and multiplier settings, and blits with pass 0. The phase
 * fields therefore hold state across frames.
 */
using System;
using Boo.Lang;
using UnityEngine;

[Serializable]
[AddComponentMenu("Image Effects/Full Screen Warpy")]
[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
public class FullScreenWarpy : PostEffectsBase
{
	public float HueShift;

	public float HueMux;

	public float SatMux;

	public float LumaMux;

	public float WarpXScale;

	public float WarpYScale;

	public float WarpXSpeed;

	public float WarpYSpeed;

	public float WarpXPhase;

	public float WarpYPhase;

	public float WarpXTime;

	public float WarpYTime;

	public float HueTime;

	public Shader WarpyShader;

	private Material WarpyMaterial;

	public FullScreenWarpy()
	{
		// Multipliers of 1 leave hue, saturation and luma at full strength.
		HueMux = 1f;
		SatMux = 1f;
		LumaMux = 1f;
	}

	public override bool CheckResources()
	{
		CheckSupport(false);
		WarpyMaterial = CheckShaderAndCreateMaterial(WarpyShader, WarpyMaterial);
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
		RenderTexture renderTexture = RenderTexture.GetTemporary(source.width, source.height);
		Vector3 vector = new Vector3(renderTexture.width, renderTexture.height);
		// WarpXTime and WarpYTime are rates in radians per second.
		WarpXPhase += (float)PreciseTime.deltaTime * WarpXTime;
		WarpYPhase += (float)PreciseTime.deltaTime * WarpYTime;
		// Removing one 2π step keeps the phase bounded as long as a frame's step is under 2π; for
		// example, 6.2 + 0.1 becomes about 0.017.
		if (WarpXPhase > 6.28318f)
		{
			WarpXPhase -= 6.28318f;
		}
		if (WarpYPhase > 6.28318f)
		{
			WarpYPhase -= 6.28318f;
		}
		if (WarpXPhase < -6.28318f)
		{
			WarpXPhase += 6.28318f;
		}
		if (WarpYPhase < -6.28318f)
		{
			WarpYPhase += 6.28318f;
		}
		WarpyMaterial.SetFloat("_WarpXScale", WarpXScale);
		WarpyMaterial.SetFloat("_WarpYScale", WarpYScale);
		WarpyMaterial.SetFloat("_WarpXPhase", WarpXPhase);
		WarpyMaterial.SetFloat("_WarpYPhase", WarpYPhase);
		WarpyMaterial.SetFloat("_WarpXSpeed", WarpXSpeed);
		WarpyMaterial.SetFloat("_WarpYSpeed", WarpYSpeed);
		// Wraps within ±6 and is divided by 6 below, so the shader receives a value between -1 and
		// 1.
		HueShift += (float)PreciseTime.deltaTime * HueTime;
		if (HueShift > 6f)
		{
			HueShift -= 6f;
		}
		if (HueShift < -6f)
		{
			HueShift += 6f;
		}
		WarpyMaterial.SetFloat("_HueShift", HueShift / 6f);
		// Packed as x = hue, y = saturation, z = luma.
		WarpyMaterial.SetVector("_MuxSet", new Vector3(HueMux, SatMux, LumaMux));
		WarpyMaterial.SetVector("K", new Vector4(1f, 2f / 3f, 1f / 3f, 3f));
		WarpyMaterial.SetTexture("_MainTex", renderTexture);
		WarpyMaterial.SetVector("_ScreenSize", vector);
		Graphics.Blit(source, destination, WarpyMaterial, 0);
		RenderTexture.ReleaseTemporary(renderTexture);
	}

	public virtual void Main()
	{
	}
}
