/*
 * Overlays a scrolling water texture that offsets the camera image. CheckResources builds or
 * reuses the material and binds the water texture. OnRenderImage accumulates scroll offsets from
 * WaterMotion times PreciseTime.deltaTime and wraps them. It then passes the offsets, shift
 * strength, band settings and frame size to the material and blits with pass 0; without shader
 * support the frame is copied unchanged.
 */
using System;
using Boo.Lang;
using UnityEngine;

[AddComponentMenu("Image Effects/Full Screen Waterfall")]
[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
[Serializable]
public class FullScreenWaterfall : PostEffectsBase
{
	[Range(0f, 0.5f)]
	public float ShiftAmount;

	[Range(0.02f, 10f)]
	public float WaterMultipler;

	public Vector2 WaterMotion;

	public Shader waterShader;

	public Texture waterTexture;

	private Material waterMaterial;

	public float waterTop;

	public float waterStriat;

	/// <summary>
	/// These are scroll offsets that accumulate over time; they are kept within 0 to 10000 by
	/// OnRenderImage.
	/// </summary>
	private float waterLoopX;

	private float waterLoopY;

	public FullScreenWaterfall()
	{
		ShiftAmount = 0.5f;
		WaterMultipler = 1f;
		// By default the water scrolls vertically by 0.05 per second.
		WaterMotion = new Vector2(0f, 0.05f);
	}

	public override bool CheckResources()
	{
		CheckSupport(false);
		waterMaterial = CheckShaderAndCreateMaterial(waterShader, waterMaterial);
		// Runs before the support check, so a null material is skipped here and left to that check.
		if (waterMaterial != null)
		{
			waterMaterial.SetTexture(1, waterTexture);
		}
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
		// Repeat wrapping lets offsets above 1 tile the texture instead of clamping at its edge.
		waterTexture.wrapMode = TextureWrapMode.Repeat;
		waterLoopX += WaterMotion.x * (float)PreciseTime.deltaTime;
		waterLoopY += WaterMotion.y * (float)PreciseTime.deltaTime;
		// Repeat keeps the offset in [0, 10000), so negative motion wraps high; for example, -0.01
		// becomes 9999.99.
		waterLoopX = Mathf.Repeat(waterLoopX, 10000f);
		waterLoopY = Mathf.Repeat(waterLoopY, 10000f);
		waterMaterial.SetFloat("_ShiftAmount", ShiftAmount);
		waterMaterial.SetFloat("_WaterMotionX", waterLoopX);
		waterMaterial.SetFloat("_WaterMotionY", waterLoopY);
		waterMaterial.SetFloat("_WaterMultipler", WaterMultipler);
		waterMaterial.SetTexture("_MainTex", renderTexture);
		waterMaterial.SetTexture("_ShiftTex", waterTexture);
		waterMaterial.SetVector("_ScreenSize", vector);
		waterMaterial.SetFloat("_WaterTop", waterTop);
		waterMaterial.SetFloat("_WaterStriat", waterStriat);
		Graphics.Blit(source, destination, waterMaterial, 0);
		RenderTexture.ReleaseTemporary(renderTexture);
	}

	public virtual void Main()
	{
	}
}
