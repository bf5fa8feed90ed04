using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Passes drags and scroll-wheel input that land on this item (a song pack with its own buttons)
/// on to the list's ScrollRect, so the list still scrolls.
/// </summary>
public class TransferScrollFocus : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
{
	private ScrollRect scrollRect;

	public void SetScrollRect(ScrollRect scrollRect)
	{
		this.scrollRect = scrollRect;
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		if (scrollRect != null)
			scrollRect.OnBeginDrag(eventData);
	}

	public void OnDrag(PointerEventData eventData)
	{
		if (scrollRect != null)
			scrollRect.OnDrag(eventData);
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		if (scrollRect != null)
			scrollRect.OnEndDrag(eventData);
	}

	public void OnScroll(PointerEventData eventData)
	{
		if (scrollRect != null)
			scrollRect.OnScroll(eventData);
	}
}
