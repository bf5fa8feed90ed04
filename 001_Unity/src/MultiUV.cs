using UnityEngine;

/// <summary>
/// Shows one tile of a texture laid out as columns × rows tiles: tile selectionnum, counted from
/// 0 left to right and top to bottom.
/// </summary>
[System.Serializable]
public class MultiUV : MonoBehaviour {
	public int columns = 1;
	public int rows = 1;
	public int selectionnum;

	public virtual void Start() {
		Renderer tileRenderer = GetComponent<Renderer>();
		if (tileRenderer == null) return;
		int column = selectionnum % columns;
		int row = selectionnum / columns;
		Vector2 size = new Vector2(1f / columns, 1f / rows);
		tileRenderer.material.mainTextureScale = size;
		// Texture coordinates start at the bottom, tiles at the top.
		tileRenderer.material.mainTextureOffset = new Vector2(column * size.x, 1f - (row + 1) * size.y);
	}
}
