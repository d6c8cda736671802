/*
 * Builds a console screen that edits one lake in a save: a status grid for the lake, then for each
 * of its locations a status grid, a live hotspot date line, and buttons that set the hotspot's
 * discovery to now or clear it.
 */
using Rebar.Util;
using Rebar.Util.DesignConsole;

/// <summary>A lake's status in the save, and the status and hotspot of each of its locations.</summary>
public class DesignConsoleBrowseLakeScreen : DesignConsoleScreen
{
	public DesignConsoleBrowseLakeScreen(SaveGame saveGame, Lake lake) : base(lake.Name)
	{
		// Every control reads and writes this LakeData of the save directly.
		LakeData data = saveGame.GameData.Lakes;
		AddEnumSelectionGrid("<b>" + lake.Name + "</b>", data.GetStatus(lake.ID), status => data.SetStatus(lake.ID, status), 2);
		foreach(string id in lake.LocationIDs)
		{
			string locationID = id;
			AddEnumSelectionGrid("<b>" + locationID + "</b>", data.GetStatus(locationID), status => data.SetStatus(locationID, status), 2);
			AddText("Hotspot", () => "discovered " + data.GetHotSpotDiscoveryDate(locationID) + ", expires " + data.GetHotSpotExpirationDate(locationID));
			AddButton("Discover Hotspot At " + locationID, () => data.SetHotSpotDiscovery(locationID, GameTime.Now));
			AddButton("Forget Hotspot At " + locationID, () => data.UnsetHotSpotDiscovery(locationID));
		}
	}
}
