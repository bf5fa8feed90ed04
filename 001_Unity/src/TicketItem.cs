using UnityEngine;
using TMPro;

/// <summary>
/// One slot of the redemption ticket wheel: the tickets it pays, shown as a number, and the
/// prize category (1 to 6, 6 the jackpot), shown by colour.
/// </summary>
[System.Serializable]
public class TicketItem : MonoBehaviour {
	public int ID;
	public int ticketValue;
	public int ticketCategory;
	public bool selected;
	public TextMeshPro valueText;
	public Renderer background;
	public Color[] categoryColors;

	/// <summary>
	/// Shows the slot's value and category; SongSelect calls it again each time it refills the
	/// slot.
	/// </summary>
	public virtual void Start() {
		if (valueText != null)
			valueText.text = ticketValue.ToString();
		if (background != null && ticketCategory >= 1 && ticketCategory <= categoryColors.Length)
			background.material.color = categoryColors[ticketCategory - 1];
	}
}
