/*
 * Gives one camera its own fog and ambient light without changing the scene for other cameras.
 * OnPreRender saves the global RenderSettings into the revert fields and applies this component's
 * values. OnPostRender then restores the saved values, so the two callbacks must run in pairs for
 * each render of this camera.
 */
using System;
using Boo.Lang;
using UnityEngine;

[RequireComponent(typeof(Camera))]
[Serializable]
public class CameraFog : MonoBehaviour
{
	private bool revertFogState;

	private float revertFogDensity;

	private FogMode revertFogMode;

	private Vector2 revertFogDistance;

	private Color revertAmbientLight;

	public bool fogEnabled;

	public FogMode fogMode;

	public float fogDensity;

	/// <summary>
	/// x is the fog start distance and y is the end distance.
	/// </summary>
	public Vector2 fogDistance;

	public Color ambientLight;

	public virtual void OnPreRender()
	{
		revertFogState = RenderSettings.fog;
		revertFogDensity = RenderSettings.fogDensity;
		revertFogMode = RenderSettings.fogMode;
		// Packs start and end into a single Vector2, in the same layout as fogDistance.
		revertFogDistance = new Vector2(RenderSettings.fogStartDistance, RenderSettings.fogEndDistance);
		revertAmbientLight = RenderSettings.ambientLight;
		RenderSettings.fog = fogEnabled;
		RenderSettings.fogMode = fogMode;
		RenderSettings.fogDensity = fogDensity;
		RenderSettings.fogStartDistance = fogDistance.x;
		RenderSettings.fogEndDistance = fogDistance.y;
		RenderSettings.ambientLight = ambientLight;
	}

	public virtual void OnPostRender()
	{
		RenderSettings.fog = revertFogState;
		RenderSettings.fogMode = revertFogMode;
		RenderSettings.fogDensity = revertFogDensity;
		RenderSettings.fogStartDistance = revertFogDistance.x;
		RenderSettings.fogEndDistance = revertFogDistance.y;
		RenderSettings.ambientLight = revertAmbientLight;
	}

	public virtual void Main()
	{
	}
}
