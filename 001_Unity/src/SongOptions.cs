/*
 * Holds song selection settings and last-result values, reached through a static instance set in
 * Awake; the most recently awakened instance replaces any earlier one.
 */
using UnityEngine;

[System.Serializable]
public class SongOptions : MonoBehaviour 
{
	[System.NonSerialized]
	public static SongOptions instance;
	public int difficulty = 3;
	public float speedNewMultiplier = 1f;
	public float speedLastMultiplier = 1f;
	public float speedCurrentMultiplier = 1f;
	public float defaultSpeedMultiplier = 0.5f;
	public string lastSelectedSongName;
	public bool playSampleOnSceneLoad;
	public string lastSong;
	public string lastName;
	public float lastScore;
	public float lastPercent;
	public bool lastPro;
	
	public virtual void Awake()
	{
		instance = this;
	}
}
