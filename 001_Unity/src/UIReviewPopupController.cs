using UnityEngine;

/// <summary>
/// The prompt to review the app; RenderOptions tells it how many games were played since start.
/// </summary>
[System.Serializable]
public class UIReviewPopupController : MonoBehaviour {
	public static int gamesSinceStartup;
}
