using UnityEngine;

/// <summary>
/// Builds the fisherman's character texture from the shirt, the skin and the icons of the sponsors the
/// player owns, as a property block the character renderer takes. A missing shirt or skin keeps the
/// prefab's own; a sponsor icon that has not loaded is skipped.
/// </summary>
public class ShirtTextureCreator : MonoBehaviour
{
	public MaterialPropertyBlock RenderedTextureReference { get; private set; } = new MaterialPropertyBlock();

	public void CreateTexture(Texture shirt, Texture skin, Sprite[] sponsorIcons)
	{
		Reset();
		if (shirt)
		{
			RenderedTextureReference.SetTexture("_ShirtTex", shirt);
		}
		if (skin)
		{
			RenderedTextureReference.SetTexture("_SkinTex", skin);
		}
		for (int i = 0; i < sponsorIcons.Length; ++i)
		{
			if (sponsorIcons[i])
			{
				RenderedTextureReference.SetTexture("_SponsorTex" + i, sponsorIcons[i].texture);
			}
		}
	}

	public void Reset()
	{
		RenderedTextureReference.Clear();
	}
}
