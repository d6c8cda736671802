/*
 * Shows one button per lake, ordered by ascending SortOrder; clicking one opens that lake's screen
 * for the same save.
 */
using System.Linq;
using UnityEngine;
using Rebar;
using Rebar.Util.DesignConsole;

public class DesignConsoleBrowseLakeDataScreen: DesignConsoleScreen
{
	private SaveGame	SaveGame;
	
	public DesignConsoleBrowseLakeDataScreen(SaveGame saveGame) : base("Lakes")
	{
		SaveGame = saveGame;
		
		foreach( var lake in TackleBox.Instance.Lakes.OrderBy( e => e.SortOrder ) )
		{
			AddButton( lake.Name, GotoLake, lake );
		}
	}

	private void GotoLake( DesignConsoleButtonControl.ButtonClickParameters parameters )
	{
		// The lake is passed as the button's context; the as-cast gives null for any other type.
		Lake lake = parameters.Context as Lake;
		parameters.Displayer.PushScreen( new DesignConsoleBrowseLakeScreen(SaveGame, lake ) );
	}
}
