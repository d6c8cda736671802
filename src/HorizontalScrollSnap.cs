/*
 * Snaps a ScrollRect to whole pages after a drag, horizontally or vertically per direction. Ending
 * a drag starts a coroutine that picks the nearest page from the normalized position, shifts it
 * one page on a fast release, and eases there along curve. Starting a new drag stops that
 * coroutine, so the drag and the snap never move the position together.
 */
using System.Collections;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(ScrollRect))]
public class HorizontalScrollSnap : UIBehaviour, IEventSystemHandler, IEndDragHandler, IBeginDragHandler
{
	public ScrollRect scrollRect;
	public SnapDirection direction;
	public AnimationCurve curve = AnimationCurve.Linear(0, 0, 1, 1);
	public float speed = 1;
	public float MinSwipeToNextPageSpeed = 200;
	private Coroutine snapper;

	public void OnBeginDrag (PointerEventData eventData)
	{
		if(snapper != null){
			StopCoroutine (snapper);
		}
	}
	
	public void OnEndDrag (PointerEventData eventData)
	{
		snapper = StartCoroutine (SnapRect ());
	}
	
	IEnumerator SnapRect ()
	{
		if (scrollRect == null) {
			throw new Exception ("Scroll Rect can not be null");
		}
		// Pages are taken as one viewport long along the snap direction, e.g. content 3000 wide in a
		// 1000 viewport gives 3 pages.
		var pageCount = direction == SnapDirection.Horizontal
			? Mathf.RoundToInt (scrollRect.content.rect.width / ((RectTransform)scrollRect.transform).rect.width)
			: Mathf.RoundToInt (scrollRect.content.rect.height / ((RectTransform)scrollRect.transform).rect.height);
		if (pageCount < 2) {
			yield break;
		}
		float startNormal = direction == SnapDirection.Horizontal ? scrollRect.horizontalNormalizedPosition : scrollRect.verticalNormalizedPosition;
		// Normalized distance between pages; with 3 pages delta is 0.5 and pages sit at 0, 0.5 and
		// 1.
		float delta = 1f / (pageCount - 1);
		var target = Mathf.RoundToInt(startNormal / delta);
		float releaseSpeed = direction == SnapDirection.Horizontal ? scrollRect.velocity.x : scrollRect.velocity.y;
		// A release faster than the threshold moves the target one page, with positive velocity
		// going toward lower page indexes.
		if(releaseSpeed > MinSwipeToNextPageSpeed)
		{
			target -= 1;
		}
		else if(releaseSpeed < -MinSwipeToNextPageSpeed)
		{
			target += 1;
		}
		
		// A swipe past either end snaps nowhere and leaves the position where inertia takes it.
		if(target < 0 || target >= pageCount)
		{
			yield break;
		}
		
		float endNormal = delta * target;
		// speed is in normalized units per second, so moving 0.5 at speed 1 takes half a second.
		float duration = Mathf.Abs ((endNormal - startNormal) / speed);
		float timer = 0;
		while (timer < 1) {
			timer = Mathf.Min (1, timer + Time.deltaTime / duration);
			float value = startNormal + ((endNormal - startNormal) * curve.Evaluate (timer));
			if (direction == SnapDirection.Horizontal) {
				scrollRect.horizontalNormalizedPosition = value;
			} else {
				scrollRect.verticalNormalizedPosition = value;
			}
			yield return new WaitForEndOfFrame ();
		}
	}
}

public enum SnapDirection
{
	Horizontal,
	Vertical
}
