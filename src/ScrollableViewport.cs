using UnityEngine.UI;
using UnityEngine;
using Rebar.Util;

[RequireComponent(typeof(ScrollRect))]
public class ScrollableViewport : MonoBehaviour
{
	ScrollRect ScrollRect;

	void Awake()
	{
		ScrollRect = GetComponent<ScrollRect>();
	}

	public void ScrollTo(Transform t)
	{
		// IsChildOf will detect nulls and return false
		// which means the sub-expression won't evaluate
		// or throw an exception.
		if (t.IsChildOf(ScrollRect.content))
		{
			Vector2 vec = ScrollRect.content.anchoredPosition;
			// This is the target's position inside content, negated, so moving content by it
			// brings the target to the content origin.
			Vector2 targetPos = -ScrollRect.content.transform.InverseTransformPoint(t.position);

			// An axis that cannot scroll keeps its current offset.
			if (!ScrollRect.horizontal)
			{
				targetPos.x = vec.x;
			}
			if (!ScrollRect.vertical)
			{
				targetPos.y = vec.y;
			}

			ScrollRect.content.anchoredPosition = targetPos;
			// Clamp to 0..1 so the content never stops past either end.
			ScrollRect.normalizedPosition = ScrollRect.normalizedPosition.Clamp01();
		}
	}
}
