/*
 * Flashes a UI image between two colors while the object is enabled, if flashing is turned on.
 * Each enable starts the flash through a helper that gets the image and both colors, and disable
 * stops it and clears the stored handle.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Runtime.CompilerServices;
using UnityEngine.EventSystems;

[System.Serializable]
public class ImageFormat : MonoBehaviour
{
    // Flash Settings
    public bool imageFlashes;
    public Color imageBaseColor = Color.white;
    public Color imageFlashColor = Color.white;

    // Component References
    public Image targetImage;

    // Control Variables
    public Coroutine flashCoro;

    // Internal Methods
    public void Reset()
    {
        // Reset runs when the component is added or reset in the editor, so the image is filled in
        // from the same object.
        targetImage = GetComponent<Image>();
    }

    public void OnEnable()
    {
        if(imageFlashes)
        {                
            // A stored flash is stopped first so that two flash coroutines never drive the same
            // image at once.
            if(flashCoro != null)
            {
                StopCoroutine(flashCoro);
                flashCoro = null;
            }
                
            flashCoro = StartCoroutine(Helpers.FlashImage(
                targetImage, 
                imageBaseColor, 
                imageFlashColor
            ));
        }
    }

    public void OnDisable()
    {
        StopAllCoroutines();
        flashCoro = null;
    }
}
