/*
 * Turns a pointer click on this graphic into a touch button press by setting its numbered slot in
 * the shared input options.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[System.Serializable]
public class InputClick : MonoBehaviour, IPointerClickHandler
{
	public int inputButton;
	
	private UIEmptyGraphic imageCom;
	
	public void Awake()
	{
		imageCom = GetComponent<UIEmptyGraphic>() as UIEmptyGraphic;
     
		var tempColor = imageCom.color;
		// Keeps the click area faintly visible, at a quarter of full opacity.
		tempColor.a = 0.25f;
		imageCom.color = tempColor;
	}
	
	public virtual void OnPointerClick(PointerEventData data)
	{
		// The value 1 marks the button as pressed.
		InputOptions.instance.neonTouchButtons[inputButton] = 1;
		UnityEngine.Debug.Log("Pressed #" + inputButton);
	}
}
