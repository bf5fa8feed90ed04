// Replacement for PostEffectsBase of Unity's Standard Assets image effects (the UnityScript version, in the global namespace): the support checks of a full-screen effect; drawing stays with the engine.
using System;
using UnityEngine;

[Serializable]
public class PostEffectsBase : MonoBehaviour
{
	protected bool isSupported = true;

	// Every platform here draws image effects, so the check passes.
	public virtual bool CheckSupport(bool needDepth)
	{
		isSupported = true;
		return isSupported;
	}

	// The material to draw with: the one given if it already uses this shader, else a new one.
	// Without a shader the effect cannot be drawn, so it counts as unsupported.
	public virtual Material CheckShaderAndCreateMaterial(Shader s, Material m2Create)
	{
		if (s == null)
		{
			Debug.Log("Missing shader in " + ToString());
			isSupported = false;
			return m2Create;
		}
		if (m2Create != null && m2Create.shader == s)
		{
			return m2Create;
		}
		return new Material(s);
	}

	public virtual void ReportAutoDisable()
	{
		Debug.LogWarning("The image effect " + ToString() + " has been disabled as it's not supported on the current platform.");
		enabled = false;
	}

	public virtual bool CheckResources()
	{
		Debug.LogWarning("CheckResources () for " + ToString() + " should be overwritten.");
		return isSupported;
	}

	public virtual void Start()
	{
		CheckResources();
	}

	// Without an effect of its own the picture is passed on as it is.
	public virtual void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
		Graphics.Blit(source, destination);
	}

	public virtual void Main()
	{
	}
}
