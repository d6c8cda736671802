/*
 * Swaps the face sprite on an Image and realigns its pivot and size to match the new sprite.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class GUSFace : MonoBehaviour {
	public int FaceIndex;
	public Sprite[] Faces;

	public void SetFace(int index) {
		// An out-of-range index falls back to the first face.
		if(index < 0 || index >= Faces.Length) {
			index = 0;
		}
		FaceIndex = index;

		var image = GetComponent<Image>();
		var newSprite = Faces[FaceIndex];
		image.sprite = newSprite;

		// The sprite pivot is in pixels; dividing by pixel size normalizes it, e.g. pivot (50, 20)
		// on a 100×40 sprite gives (0.5, 0.5).
		var pivot = newSprite.pivot;
		var pixelSize = (Vector2)(newSprite.bounds.size * newSprite.pixelsPerUnit);
		pivot.x = pivot.x / pixelSize.x;
		pivot.y = pivot.y / pixelSize.y;
		image.rectTransform.pivot = pivot;
		image.rectTransform.sizeDelta = new Vector2(image.preferredWidth, image.preferredHeight);
	}
}
