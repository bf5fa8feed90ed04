/*
 * With the deferred lighting path, copies each rendered image into the render texture that was
 * active before this camera rendered, then passes the image on to the destination; with other
 * paths it only passes it on.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
[Serializable]
public class CameraImageFXFix : MonoBehaviour
{
    [NonSerialized]
    RenderTexture activeRT;

    public virtual void OnPreRender()
    {
        if (this.GetComponent<Camera>().actualRenderingPath == RenderingPath.DeferredLighting)
        {
            activeRT = RenderTexture.active;
        }
        else
        {
            // Clearing the field here keeps a texture captured on an earlier deferred frame from
            // being reused.
            activeRT = null;
        }
    }

    public virtual void OnRenderImage(RenderTexture src, RenderTexture dest)
    {
        if (this.GetComponent<Camera>().actualRenderingPath == RenderingPath.DeferredLighting && activeRT)
        {
            if (src.format == activeRT.format)
            {
                Graphics.Blit(src, activeRT);
            }
            else
            {
                Debug.LogWarning("CameraImageFXFix | OnRenderImage(): Can't resolve texture, because of different formats!");
            } // if formats match
        } // if deferred

        Graphics.Blit(src, dest);
    }

    public void Main()
    {
    }
}
