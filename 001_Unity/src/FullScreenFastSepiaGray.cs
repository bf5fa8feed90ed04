/*
 * Applies sepia, grayscale and invert controls to the camera image. CheckResources builds or
 * reuses the material, and if unsupported the frame is copied unchanged. Otherwise the three
 * amounts and the frame size are passed to the material every frame before a pass-0 blit.
 */
using System;
using Boo.Lang;
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
[AddComponentMenu("Image Effects/Full Screen Fast Sepia Gray")]
[Serializable]
public class FullScreenFastSepiaGray : PostEffectsBase
{
	public float SepiaAmount;

	public float GrayAmount;

	public float Invert;

	public Shader SepieShader;

	private Material SepieMaterial;

	public override bool CheckResources()
	{
		CheckSupport(false);
		SepieMaterial = CheckShaderAndCreateMaterial(SepieShader, SepieMaterial);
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
		// Matches the source size, so _ScreenSize gives the frame's dimensions; the texture is
		// released after the blit.
		RenderTexture renderTexture = RenderTexture.GetTemporary(source.width, source.height);
		Vector3 vector = new Vector3(renderTexture.width, renderTexture.height);
		SepieMaterial.SetFloat("_SepiaAmount", SepiaAmount);
		SepieMaterial.SetFloat("_GrayAmount", GrayAmount);
		SepieMaterial.SetFloat("_Invert", Invert);
		SepieMaterial.SetTexture("_MainTex", renderTexture);
		SepieMaterial.SetVector("_ScreenSize", vector);
		Graphics.Blit(source, destination, SepieMaterial, 0);
		RenderTexture.ReleaseTemporary(renderTexture);
	}

	public virtual void Main()
	{
	}
}
