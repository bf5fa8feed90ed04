using UnityEngine;

/// <summary>
/// A lane's note receptor; its ring shows the lane's note colour.
/// </summary>
[System.Serializable]
public class ReceptorDisplay : MonoBehaviour {
	public Renderer ring;

	/// <summary>
	/// Colours the ring with the note colour of the lane, from the palette Assets has selected.
	/// </summary>
	public virtual void SetColorRing(int lane) {
		if (ring != null && lane < Assets.instance.noteColors.Length)
			ring.material.color = Assets.instance.noteColors[lane];
	}
}
