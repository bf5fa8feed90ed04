/*
 * Every LateUpdate, rebuilds the camera's projection as an off-center frustum whose near-plane
 * window is shifted by offset, which moves the vanishing point away from the screen center.
 */
using System;
using UnityEngine;

[Serializable]
public class CameraOffsetPerspective : MonoBehaviour
{
    public Vector2 offset;

	[System.NonSerialized]
    Camera cachedCamera;

    public virtual void Start()
    {
        cachedCamera = (Camera)GetComponent(typeof(Camera));
    }

    public virtual void LateUpdate()
    {
        SetVanishingPoint(cachedCamera, offset);
    }

    public virtual void SetVanishingPoint(Camera cam, Vector2 perspectiveOffset)
	{
		var camMatrix = cam.projectionMatrix;
		// The diagonal terms stay 2n/size even for an off-center matrix, so reapplying each frame
		// never piles up the shift: near 0.3 and m00 1.5 give width 0.4, and offset.x 0.1 then
		// gives left -0.3 and right 0.1.
		var width = 2 * cam.nearClipPlane / camMatrix.m00;
		var height = 2 * cam.nearClipPlane / camMatrix.m11;
		var left = -width / 2 - perspectiveOffset.x;
		var right = left + width;
		var bottom = -height / 2 - perspectiveOffset.y;
		var top = bottom + height;

		cam.projectionMatrix = PerspectiveOffCenter(left, right, bottom, top, cam.nearClipPlane, cam.farClipPlane);
	}

	public static Matrix4x4 PerspectiveOffCenter(float left, float right, float bottom, float top, float near, float far)
	{
		float x = 2.0F * near / (right - left);
		float y = 2.0F * near / (top - bottom);
		// With left -0.3 and right 0.1, a is -0.2/0.4 = -0.5.
		float a = (right + left) / (right - left);
		float b = (top + bottom) / (top - bottom);
		float c = -(far + near) / (far - near);
		float d = -(2.0F * far * near) / (far - near);
		float e = -1.0F;
		Matrix4x4 m = new Matrix4x4();
		m[0, 0] = x;
		m[0, 1] = 0;
		m[0, 2] = a;
		m[0, 3] = 0;
		m[1, 0] = 0;
		m[1, 1] = y;
		m[1, 2] = b;
		m[1, 3] = 0;
		m[2, 0] = 0;
		m[2, 1] = 0;
		m[2, 2] = c;
		m[2, 3] = d;
		m[3, 0] = 0;
		m[3, 1] = 0;
		m[3, 2] = e;
		m[3, 3] = 0;
		return m;
	}

    public void Main()
    {
    }
}
