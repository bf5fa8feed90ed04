using UnityEngine;

/// <summary>
/// Copies lightmap settings stored with the object onto its Renderer when the object starts at
/// runtime.
/// </summary>
public class ApplyLightmapInfo : MonoBehaviour {
	private Renderer cachedRenderer;

	//serialized data (actual data shipped to devices)
	public int lightmapIndex;
	/// <summary>
	/// The four values are scale x, scale y, offset x and offset y within the atlas.
	/// </summary>
	public Vector4 lightmapScaleOffset = Vector4.zero;

	//apply cached data to an object at runtime
	void Start () 
	{
		// Expects a Renderer on the same GameObject; GetComponent returns null otherwise.
		cachedRenderer = GetComponent<Renderer>();
		cachedRenderer.lightmapIndex = lightmapIndex;
		cachedRenderer.lightmapScaleOffset = lightmapScaleOffset;
	}

}
