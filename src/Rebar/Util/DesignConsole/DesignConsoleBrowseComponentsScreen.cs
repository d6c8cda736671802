/*
 * Lists one GameObject's components as buttons; clicking one pushes a reflection editor screen for
 * that component onto the displayer that drew the button.
 */
using UnityEngine;

namespace Rebar.Util.DesignConsole
{
	/// <summary>The components of one game object; each opens the reflection editor.</summary>
	public class DesignConsoleBrowseComponentsScreen : DesignConsoleScreen
	{
		public DesignConsoleBrowseComponentsScreen(GameObject gameObject) : base(gameObject.name + " Components")
		{
			foreach(Component component in gameObject.GetComponents<Component>())
			{
				string name = component.GetType().Name;
				// The editor's title joins the object and type names, so a Transform on an object
				// named Hero gets "Hero Transform".
				AddButton(name, parameters => parameters.Displayer.PushScreen(new DesignConsoleEditUnityObjectScreen(component, gameObject.name + " " + name)));
			}
		}
	}
}
