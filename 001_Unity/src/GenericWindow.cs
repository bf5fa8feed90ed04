using UnityEngine;

/// <summary>
/// A panel that is shown and hidden as a whole.
/// </summary>
[System.Serializable]
public class GenericWindow : MonoBehaviour {

	public virtual void Show() {
		gameObject.SetActive(true);
	}

	public virtual void Hide() {
		gameObject.SetActive(false);
	}
}
