/*
 * Draws a fading texture overlay. Flash restarts a countdown, Update lowers it each frame by
 * PreciseTime.deltaTime, and OnGUI scales the alpha by the fraction that remains.
 */
using UnityEngine; 

[System.Serializable]
public class CoinFader : MonoBehaviour
{
	float flashRem = 0;
	public float flashFor = 1;
	
	public float flashOpacity = 0;
	public Color flashColor;
	public Texture2D flashTexture;
	public Rect flashRect;
	
	public void  Start (){
	}
	
	public void  Update (){
		if (flashRem > 0)
			flashRem -= (float)PreciseTime.deltaTime;
	}
	
	public void  Flash (){
		flashRem = flashFor;
	}
	
	public void  OnGUI (){
		GUI.color = flashColor;
		// For example, flashRem 0.4 with flashFor 1 and flashOpacity 0.5 gives alpha 0.2.
		float f = (flashRem / flashFor) * flashOpacity;
		Color c= GUI.color; c.a =f;GUI.color = c;
		// The position is a fraction of the screen, but the width and height stay in pixels.
		GUI.DrawTexture(new Rect(Screen.width * flashRect.x , Screen.height * flashRect.y , flashRect.width ,flashRect.height),flashTexture);
		GUI.depth = 90;
	}
}
