using UnityEngine;
using TMPro;

/// <summary>
/// One confirmation dialog of the store: a question, and for a product its name and cost. The
/// accept button calls Accept and the decline button Hide(true); each closes the dialog and runs
/// its delegate given to Set.
/// </summary>
public class UIConfirmPopup : MonoBehaviour
{
	public enum ConfirmType
	{
		AreYouSure,
		BuyProduct,
		BuyProductForCost,
		MultiBuy,
		UnlockSelectionNetlobby
	}

	public delegate void ButtonDelegate();

	public TextMeshProUGUI confirmText;
	public TextMeshProUGUI productText;
	public TextMeshProUGUI costText;

	private ButtonDelegate accept;
	private ButtonDelegate decline;

	public void Set(string productName, string costName, ButtonDelegate accept, ButtonDelegate decline)
	{
		if (productText != null)
			productText.text = productName;
		if (costText != null)
			costText.text = costName;
		this.accept = accept;
		this.decline = decline;
	}

	public void Localize(string text)
	{
		if (confirmText != null)
			confirmText.text = text;
	}

	public void Show()
	{
		gameObject.SetActive(true);
	}

	/// <summary>
	/// With autoDecline the decline delegate runs, as when the player declines.
	/// </summary>
	public void Hide(bool autoDecline)
	{
		gameObject.SetActive(false);
		if (autoDecline && decline != null)
			decline();
	}

	public void Accept()
	{
		gameObject.SetActive(false);
		if (accept != null)
			accept();
	}
}
