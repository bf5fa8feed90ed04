/*
 * Keeps the sprites of one selected sheet loaded from Resources and serves them by name through
 * static methods. These methods go through a single instance that is set in Awake. Selecting a
 * different sheet unloads every cached sprite and then loads all sprites of the new sheet.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpriteCache : MonoBehaviour
{
	private static SpriteCache instance;

	public int sheetSelection = -1;
	public List<string> sheetNames = new List<string>();

	private Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();

	public static int selection
	{
		get
		{
			// Returns -1 when no instance exists.
			return (instance != null) ? instance.sheetSelection : -1;
		}
	}

	private void Awake()
	{
		instance = this;
	}

	public static void SelectSheet(int newSelection)
	{
		if (instance != null)
		{
			instance.SelectSheetInternal(newSelection);
		}
	}

	private void SelectSheetInternal(int newSelection)
	{
		if (sheetSelection != newSelection)
		{
			// Clamps the index to the list's range; for example, 5 with three names becomes 2.
			newSelection = Mathf.Clamp(newSelection, 0, (sheetNames.Count - 1));

			ClearCache();
			sheetSelection = newSelection;

			if (sheetSelection != -1)
			{
				LoadSheet(sheetNames[sheetSelection]);
			}
		}
	}

	/* UNITY APP LIFECYCLE */

	private void Destroy()
	{
		instance = null;
		ClearCache();
	}

	/* SPRITE CACHE METHODS */

	private void ClearCache()
	{
		foreach (KeyValuePair<string, Sprite> kvp in sprites)
		{
			// Unloads each cached sprite individually, and the call after the loop then releases
			// any assets that are no longer referenced.
			Resources.UnloadAsset(kvp.Value);
		}

		sprites.Clear();
		Resources.UnloadUnusedAssets();
	}

	public static Sprite RequestSprite(string name)
	{
		// Returns null if there is no instance or the name is not in the loaded sheet.
		return (instance != null && instance.sprites.ContainsKey(name)) ? instance.sprites[name] : null;
	}

	private void LoadSheet(string sheetName)
	{
		Sprite[] loadedSprites = Resources.LoadAll<Sprite>(sheetName);
		for (int i = 0; i < loadedSprites.Length; i++)
		{
			// Dictionary.Add throws on a duplicate key, so sprite names within one sheet must be
			// unique.
			sprites.Add(loadedSprites[i].name, loadedSprites[i]);
		}
	}
}
