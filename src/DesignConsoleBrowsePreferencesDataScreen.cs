/*
 * Builds a design-console page for editing saved preferences: the last selected lure, rod, reel
 * and line, a seen flag for each tutorial, and the last location. Location is picked in two steps:
 * a scene-type grid, then a lake grid or a location grid that is only shown while its type is
 * selected. Both grids store the chosen entry's ID in preferences.LastLocation.
 */
using UnityEngine;
using UnityEngine.Advertisements;

using System;
using System.Linq;

using Rebar;
using Rebar.Util;
using Rebar.Util.DesignConsole;

public class DesignConsoleBrowsePreferencesDataScreen : DesignConsoleScreen
{
	public DesignConsoleBrowsePreferencesDataScreen(SaveGame saveGame) : base("Preferences Data")
	{
		PreferencesData preferences = saveGame.PreferencesData;
		
		AddTextField("Last Lure", preferences.LastSelectedLure, delegate(string value) { preferences.LastSelectedLure = value; } );
		AddTextField("Last Rod", preferences.LastSelectedRod, delegate(string value) { preferences.LastSelectedRod = value; } );
		AddTextField("Last Reel", preferences.LastSelectedReel, delegate(string value) { preferences.LastSelectedReel = value; } );
		AddTextField("Last Line", preferences.LastSelectedLine, delegate(string value) { preferences.LastSelectedLine = value; } );

		AddText("<b>Tutorials</b>");
		// One toggle per Tutorial enum value, read and written live through saveGame.Tutorials.
		foreach (Enum e in Enum.GetValues(typeof(Tutorial)))
		{
			// Copied into a local so each toggle's lambdas hold their own tutorial value.
			Tutorial tutorialValue = (Tutorial) e;
			AddToggle(e.ToString(), () => saveGame.Tutorials.HasSeenTutorial(tutorialValue), (bool value) => saveGame.Tutorials.SetHasSeenTutorial(tutorialValue, value) );
		}

		AddEnumSelectionGrid("Last Location Type", preferences.LastLocationType, (PreferencesData.SceneType value) =>
        {
			preferences.LastLocationType = value;
			// Cleared because a stored ID belongs to the previous type's list and would not match
			// the new one.
			preferences.LastLocation = null;
		});
		{
		    DesignConsoleSelectionGridControl.GetValue currentLakeGetter = () =>
		    {
                // Finds the position of the lake whose ID equals LastLocation; -1 when none
                // matches, such as after the reset to null.
                var result = TackleBox.Instance.Lakes.Select((lake, i) => new { lake, i }).FirstOrDefault(e => e.lake.ID == preferences.LastLocation);
                return result != null ? result.i : -1;
		    };
		    // The grid shows lake IDs in TackleBox order, so the selected index maps back to the
		    // same lake through ElementAt.
		    AddGroup(() => preferences.LastLocationType == PreferencesData.SceneType.LakeMap, new DesignConsoleSelectionGridControl("Lake", currentLakeGetter, TackleBox.Instance.Lakes.Select(e => e.ID).ToArray(), (int newIdx) => { preferences.LastLocation = TackleBox.Instance.Lakes.ElementAt(newIdx).ID; }, 2));
		}
		{
		    DesignConsoleSelectionGridControl.GetValue currentLocationGetter = () =>
		    {
                var result = TackleBox.Instance.LakeLocations.Select((lake, i) => new { location = lake, i }).FirstOrDefault(e => e.location.ID == preferences.LastLocation);
                return result != null ? result.i : -1;

		    };
		    // Same scheme as the lake grid, over LakeLocations, shown only for the Location scene
		    // type.
		    AddGroup(() => preferences.LastLocationType == PreferencesData.SceneType.Location, new DesignConsoleSelectionGridControl("Location", currentLocationGetter, TackleBox.Instance.LakeLocations.Select(e => e.ID).ToArray(), (int newIdx) => { preferences.LastLocation = TackleBox.Instance.LakeLocations.ElementAt(newIdx).ID; }, 2));
		}
    }
}
