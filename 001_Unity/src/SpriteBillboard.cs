/*
 * Turns the object each LateUpdate so its forward axis points opposite the chosen camera's
 * forward, keeping a sprite facing the view.
 */
using UnityEngine;

[System.Serializable]
public class SpriteBillboard : MonoBehaviour
{
	public Camera targetCamera;
	Transform thisTransform;
	Transform cameraTransform;

	// Keep track of the camera's last frame orientation.
	Vector3 lastCameraForward;

	public void Awake()
	{
		// Without an assigned camera, gameplay uses the render options' main camera and other
		// screens use Camera.main.
		if(targetCamera == null)
		{
			if (GlobalVars.playerscreen == screen.gameplay)
				cameraTransform = RenderOptions.instance.mainCameraTransform;
			else
				cameraTransform = Camera.main.transform;
		}
		else cameraTransform = targetCamera.transform;
		thisTransform = transform;
		lastCameraForward = cameraTransform.forward;
	}

	public void LateUpdate()
	{
		lastCameraForward = cameraTransform.forward;
		thisTransform.forward = -lastCameraForward;
	}
}
