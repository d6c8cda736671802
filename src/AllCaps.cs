/*
 * UI Text that stores any assigned string uppercased, null becoming empty.
 */
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("UI/Text All Caps")]
public class AllCaps : Text
{
	public override string text
	{
		get
		{
			return base.text;
		}
		set
		{
			base.text = (value ?? string.Empty).ToUpper();
		}
	}
}
