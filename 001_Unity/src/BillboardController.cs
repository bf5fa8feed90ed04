/*
 * Finds every Billboard below this object, inactive ones included, once in Awake, and forwards
 * UpdateVideoScreen or ChangeVideoScreen to each of them.
 */
using System;

[Serializable]
public class BillboardController : UnityEngine.MonoBehaviour
{
    public virtual void Awake()
    {
        // Billboards added after Awake are not in this list.
        billboards = GetComponentsInChildren(typeof (Billboard), true);
    }

    public virtual void UpdateVideoScreens()
    {
        for (int i = 0; i < billboards.Length; i++)
        {
            (billboards[i] as Billboard).UpdateVideoScreen();
        }
    }

    public virtual void ChangeVideoScreens()
    {
        for (int i = 0; i < billboards.Length; i++)
        {
            (billboards[i] as Billboard).ChangeVideoScreen();
        }
    }

    public virtual void Main()
    {
    }

    private UnityEngine.Component[] billboards;
}
