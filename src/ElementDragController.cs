/*
 * Lets the user drag a RectTransform inside its parent. Each pointer delta is clamped so the
 * element stays within the parent's rect, shrunk by dragOffsets. The parent is cached at drag
 * start and cleared at drag end, so OnDrag depends on OnBeginDrag having run first.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ElementDragController : MonoBehaviour, IBeginDragHandler, IEventSystemHandler, IDragHandler, IEndDragHandler
{
	public RectTransform dragGO;

	public RectOffset dragOffsets;

	private RectTransform dragParent;

	/// <summary>
	/// Reused corner buffers. GetWorldCorners fills them bottom-left, top-left, top-right,
	/// bottom-right, so index 0 is the minimum corner and index 2 the maximum.
	/// </summary>
	private Vector3[] dragGOWorldCorners = new Vector3[4];

	private Vector3[] dragParentWorldCorners = new Vector3[4];

    public void OnDrag(PointerEventData eventData)
	{
		Vector2 delta = eventData.delta;
		dragGO.GetWorldCorners(dragGOWorldCorners);
		dragParent.GetWorldCorners(dragParentWorldCorners);
		// An element at least as wide as the inset area is pinned to the left inset. Otherwise it
		// is clamped: with the parent at x 0..500, offsets of 10, the element at 400..480 and
		// delta.x 50, the new right edge 530 passes 490, so delta.x becomes 10.
		if (dragGOWorldCorners[2].x - dragGOWorldCorners[0].x >= dragParentWorldCorners[2].x - dragParentWorldCorners[0].x - (float)dragOffsets.left - (float)dragOffsets.right)
		{
			delta.x = dragParentWorldCorners[0].x + (float)dragOffsets.left - dragGOWorldCorners[0].x;
		}
		else if (dragGOWorldCorners[0].x + delta.x < dragParentWorldCorners[0].x + (float)dragOffsets.left)
		{
			delta.x = dragParentWorldCorners[0].x + (float)dragOffsets.left - dragGOWorldCorners[0].x;
		}
		else if (dragGOWorldCorners[2].x + delta.x > dragParentWorldCorners[2].x - (float)dragOffsets.right)
		{
			delta.x = dragParentWorldCorners[2].x - (float)dragOffsets.right - dragGOWorldCorners[2].x;
		}
		// An element at least as tall as the inset area is pinned to the top inset instead.
		if (dragGOWorldCorners[2].y - dragGOWorldCorners[0].y >= dragParentWorldCorners[2].y - dragParentWorldCorners[0].y - (float)dragOffsets.top - (float)dragOffsets.bottom)
		{
			delta.y = dragParentWorldCorners[2].y - (float)dragOffsets.top - dragGOWorldCorners[2].y;
		}
		else if (dragGOWorldCorners[0].y + delta.y < dragParentWorldCorners[0].y + (float)dragOffsets.bottom)
		{
			delta.y = dragParentWorldCorners[0].y + (float)dragOffsets.bottom - dragGOWorldCorners[0].y;
		}
		else if (dragGOWorldCorners[2].y + delta.y > dragParentWorldCorners[2].y - (float)dragOffsets.top)
		{
			delta.y = dragParentWorldCorners[2].y - (float)dragOffsets.top - dragGOWorldCorners[2].y;
		}
		// The clamped delta is in world space, so it is turned into the element's local direction
		// before being added to anchoredPosition.
		delta = dragGO.InverseTransformDirection(delta);
		dragGO.anchoredPosition += delta;
	}

    public void OnBeginDrag(PointerEventData eventData)
	{
		dragParent = dragGO.parent as RectTransform;
	}

    public void OnEndDrag(PointerEventData eventData)
	{
		dragParent = null;
	}
}
