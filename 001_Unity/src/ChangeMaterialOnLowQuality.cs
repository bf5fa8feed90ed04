/*
 * On load, gives this object's renderer the low-quality material when the global low-quality
 * setting is on, otherwise the regular one.
 */
using System;
using UnityEngine;

[Serializable]
public class ChangeMaterialOnLowQuality : MonoBehaviour
{
	public Material regularMaterial;
	public Material lowQualityMaterial;
	private Renderer cachedRenderer;
	
	public void Awake() {
	 	cachedRenderer = GetComponent<Renderer>();
		cachedRenderer.sharedMaterial = (!GlobalVars.instance.lowQuality ? regularMaterial : lowQualityMaterial);
	}
}
