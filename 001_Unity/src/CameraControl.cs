/*
 * Caches the GameObject's required Camera in Awake, which also runs in the editor because of
 * ExecuteInEditMode.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
[Serializable]
public class CameraControl : MonoBehaviour
{
    private Camera thisCamera;

    public virtual void Awake()
    {
        thisCamera = (Camera)GetComponent(typeof(Camera));
    }

    public virtual void CheckViewports()
    {
    }

    public void Main()
    {
    }
}
