using UnityEngine;
using TMPro;

/// <summary>
/// Tells the player that his gold credits do not cover a product: its cost and his balance.
/// </summary>
public class UIInsufficientPopup : MonoBehaviour
{
	public TextMeshProUGUI messageText;
	public TextMeshProUGUI costText;
	public TextMeshProUGUI creditsText;

	public void Set(int productCost, int goldCredits)
	{
		if (costText != null)
			costText.text = productCost.ToString();
		if (creditsText != null)
			creditsText.text = goldCredits.ToString();
	}

	public void Localize(string text)
	{
		if (messageText != null)
			messageText.text = text;
	}

	public void Show()
	{
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}
}
