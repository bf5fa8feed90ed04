/*
 * Holds one difficulty entry's selection state, numeric settings, beginner and pro flags, and the
 * renderers that show its banner, image, name and number.
 */
using System;
using UnityEngine;
using TMPro;

[Serializable]
public class DifficultyItem : MonoBehaviour
{
	public int ID;
	public bool selected;
	public int difficultySetting;
	public int difficultyDisplay;
	public int difficultyCategory;
	public bool beginnerMode;
	public bool proMode;
	
	public Renderer bannerImage;
	
	public SpriteRenderer difficultyImage;
	public TextMeshPro difficultyName;
	public TextMeshPro difficultyNumber;
}
