/*
 * At Start, picks the renderer's shared material from Assets based on game state and quality
 * settings.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
[Serializable]
public class WorldTexture : MonoBehaviour
{
    public bool isBillboard;
    public bool simpleTexture;

    public virtual void Start()
    {
        // Overwrites any inspector value: true in single or network games, or when the global
        // simple-texture flag is set.
        simpleTexture = 
			GlobalVars.playerstate == state.singlegame ||
			GlobalVars.playerstate == state.netgame ||
			GlobalVars.simpleWorldTexture;
		
		if (simpleTexture)
        {
            // Both branches pick the same slots: index 3 for low quality and index 0 otherwise,
            // whether billboard or not.
            if (isBillboard)
            {
				if (GlobalVars.instance.lowQuality)
					GetComponent<Renderer>().sharedMaterial = Assets.instance.worldMaterial[3];
                else
					GetComponent<Renderer>().sharedMaterial = Assets.instance.worldMaterial[0];
            }
            else
            {
				if (GlobalVars.instance.lowQuality)
					GetComponent<Renderer>().sharedMaterial = Assets.instance.worldMaterial[3];
				else
					GetComponent<Renderer>().sharedMaterial = Assets.instance.worldMaterial[0];
            }
        }
        else
        {
			// Full path: billboards use billboardMaterial[2] and other meshes use
			// worldMaterial[2].
			if (isBillboard)
				GetComponent<Renderer>().sharedMaterial = Assets.instance.billboardMaterial[2];
			else
				GetComponent<Renderer>().sharedMaterial = Assets.instance.worldMaterial[2];
        }
    }

    public void Main()
    {
    }
}
