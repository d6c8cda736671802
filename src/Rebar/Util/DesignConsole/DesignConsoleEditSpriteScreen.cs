/*
 * A console screen for one sprite member. It shows the current sprite's name and takes a Resources
 * path; Load assigns the sprite and closes the screen, while a failed load only logs a warning.
 */
using UnityEngine;

namespace Rebar.Util.DesignConsole
{
	/// <summary>Sets a sprite member to a sprite loaded from Resources by path, or to null.</summary>
	public class DesignConsoleEditSpriteScreen : DesignConsoleScreen
	{
		public DesignConsoleEditSpriteScreen(DesignConsoleEditUnityObjectScreen.FieldOrProperty member) : base("Edit " + member.Name)
		{
			// The text field's setter and the Load button share this variable.
			string path = string.Empty;
			AddText(() => "Current: " + ((Sprite)member.Value ? ((Sprite)member.Value).name : "(null)"));
			AddTextField("Resource Path", path, value => path = value);
			AddButton("Load", parameters =>
			{
				Sprite sprite = Resources.Load<Sprite>(path);
				if(sprite)
				{
					member.Value = sprite;
					parameters.Displayer.PopScreen();
				}
				else
				{
					Debug.LogWarning("No sprite at Resources path " + path);
				}
			});
			AddButton("Set To Null", parameters =>
			{
				member.Value = null;
				parameters.Displayer.PopScreen();
			});
		}
	}
}
