/*
 * A UI Text that draws lowercase letters as smaller capitals. BaseText holds the plain string, and
 * ReplaceText wraps each lowercase run in a size tag of SmallCapsSize times the font size,
 * upper-cases it and stores the markup as the base Text content. The text getter returns the
 * markup only inside OnPopulateMesh, so mesh generation sees it while other callers see the plain
 * string. ModifyMesh shifts the small letters by SmallCapsBaselineOffset times the first line
 * height.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Text;
using System.Text.RegularExpressions;

[AddComponentMenu("UI/Text Small Caps")]
public class SmallCaps : Text, IMeshModifier
{
	/// <summary>
	/// Group 1 takes non-lowercase characters and group 2 the run after them up to the next capital
	/// or space. At font size 20, "Hello World" becomes H&lt;size=16&gt;ELLO&lt;/size&gt;
	/// W&lt;size=16&gt;ORLD&lt;/size&gt;.
	/// </summary>
	private const string RegexStr = "([^a-z]*)([^A-Z ]*)";
	private bool SizeDirty;
	public float SmallCapsSize = 0.8f;
	public float SmallCapsBaselineOffset;

	private int PreviousSmallCapsSize = -1;
	private float PreviousBaselineOffset;
	private string PreviousBaseText;

	public string BaseText;

	protected override void OnPopulateMesh(VertexHelper toFill)
	{
		try
		{
			returnFormattedText = true;
			base.OnPopulateMesh(toFill);
		}
		finally
		{
			returnFormattedText = false;
		}
	}

	public override string text
	{
		get
		{
			return returnFormattedText ? base.text : BaseText;
		}
		set
		{
			if (value != BaseText)
			{
				BaseText = value;
				ReplaceText();
			}
		}
	}

	private bool returnFormattedText;

	public void SetSizeDirty()
	{
		ReplaceText();
	}

	public override void SetLayoutDirty()
	{
		// A new font size changes the tag size, so the markup is recomputed before layout.
		SetSizeDirty();
		base.SetLayoutDirty();
	}

	private void ReplaceText()
	{
		int smallCapsSize = (int)(base.fontSize * SmallCapsSize);

		if (smallCapsSize == PreviousSmallCapsSize && BaseText == PreviousBaseText)
		{
			// With the same size and text, only the offset changed, so a vertex rebuild is enough;
			// ModifyMesh applies the offset.
			if (PreviousBaselineOffset != SmallCapsBaselineOffset)
			{
				PreviousBaselineOffset = SmallCapsBaselineOffset;
				SetVerticesDirty();
			}
			return;
		}

		// Always do offset changes, since we're going to do it now anyway, but we won't do a second text manip
		PreviousBaselineOffset = SmallCapsBaselineOffset;

		// Skip if values are unchanged
		PreviousSmallCapsSize = smallCapsSize;
		PreviousBaseText = BaseText;

		base.text = ParseText(ToUpperCase, smallCapsSize);
	}

	private string ParseText(Func<string, string> smallCharsOperator, int smallCapsSize)
	{
		MatchCollection matches = Regex.Matches(BaseText, RegexStr);

		StringBuilder builder = new StringBuilder("<size=");
		builder.Append(smallCapsSize);
		builder.Append(">");
		string startTag = builder.ToString();
		builder.Length = 0;

		int count = matches.Count;
		for (int i = 0; i < count; i++)
		{
			var match = matches[i];
			builder.Append(match.Groups[1].Value);
			string smallChars = match.Groups[2].Value;
			if (smallChars.Length > 0)
			{
				builder.Append(startTag);
				builder.Append(smallCharsOperator(smallChars));
				builder.Append("</size>");
			}
		}
		return builder.ToString();
	}

	public void ModifyMesh(VertexHelper verts)
	{
		if (SmallCapsBaselineOffset == 0f)
			return;

		var lines = cachedTextGenerator.GetLinesArray();
		// The markup without upper-casing marks the small characters. Each character is taken to
		// own four vertices starting at i * 4.
		var text = ParseText(e => e, PreviousSmallCapsSize);

		int lineHeight = lines[0].height;
		Vector3 offset = new Vector3(0, lineHeight * SmallCapsBaselineOffset, 0);

		var vertex = new UIVertex();

		// 0 1 2 3
		// 4 5 6 7
		for (int i = 0; i < text.Length; i++)
		{
			char c = text[i];
			if (char.IsLower(c))
			{
				for (int j = 0; j < 4; j++)
				{
					verts.PopulateUIVertex(ref vertex, i * 4 + j);
					vertex.position += offset;
					verts.SetUIVertex(vertex, i * 4 + j);
				}
			}
		}
	}

	[Obsolete]
	public void ModifyMesh(Mesh mesh)
	{		
	}

	// methods

	private static string ToUpperCase(string e)
	{
		return e.ToUpper();
	}
}
