using UnityEngine;

/// <summary>
/// Fits the camera's view to the aspect ratio (9:16 by default) inside the part of the screen it
/// may use, with black bars where the screen is wider or taller. That part starts at
/// yOffsetControl (a share of the screen height) and is heightOffsetControl high; a negative
/// heightOffsetControl is taken off the full height instead (-0.1 leaves a tenth free for the
/// menu).
/// </summary>
[System.Serializable]
public class SetCameraToAspectRatio : MonoBehaviour {
	public float aspectWidth = 9f;
	public float aspectHeight = 16f;
	public float yOffsetControl;
	public float heightOffsetControl = 1f;

	public virtual void Start() {
		SetCameraAspectRatio();
	}

	public virtual void Update() {
		SetCameraAspectRatio();
	}

	public virtual void SetCameraAspectRatio() {
		Camera viewCamera = GetComponent<Camera>();
		if (viewCamera == null || Screen.width <= 0 || Screen.height <= 0) return;
		float height = (heightOffsetControl > 0) ? heightOffsetControl : 1f + heightOffsetControl;
		float areaAspect = Screen.width / (Screen.height * height);
		float targetAspect = aspectWidth / aspectHeight;
		Rect rect = new Rect(0, yOffsetControl, 1, height);
		if (areaAspect > targetAspect) {
			rect.width = targetAspect / areaAspect;
			rect.x = (1 - rect.width) / 2;
		} else {
			rect.height = height * areaAspect / targetAspect;
			rect.y = yOffsetControl + (height - rect.height) / 2;
		}
		viewCamera.rect = rect;
	}

	/// <summary>
	/// The width in pixels of the largest aspectW:aspectH area that fits on the screen.
	/// </summary>
	public static float GetScaledScreenWidth(float aspectW, float aspectH) {
		return Mathf.Min(Screen.width, Screen.height * aspectW / aspectH);
	}

	public static float GetScaledScreenHeight(float aspectW, float aspectH) {
		return Mathf.Min(Screen.height, Screen.width * aspectH / aspectW);
	}
}
