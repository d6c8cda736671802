/*
 * Builds a design-console page for editing the save game's player record: name, rename count,
 * character, skin color, tournament counts and level. Most controls read and write PlayerData
 * through getter and setter delegates, so each field shows the current save value. Level changes
 * go through saveGame.Raputation, and the two action buttons then run PlayAwards.CheckAwards and
 * LevelUpController.DisplayIfNecessary in that order. OnGUI adds a per-frame slider for progress
 * within the current level. Picking a skin color also schedules a coroutine that rebuilds the
 * shirt texture of the fisherman in the scene.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using Rebar.Util;
using Rebar.Util.DesignConsole;

public class DesignConsoleBrowsePlayerDataScreen : DesignConsoleScreen
{
	/// <summary>
	/// Cached from saveGame.GameData.Player at construction; the name field, the selection grids
	/// and the private setters all write into this object.
	/// </summary>
	private PlayerData player;
	private SaveGame SaveGame;

	public DesignConsoleBrowsePlayerDataScreen(SaveGame saveGame) : base("Player Data")
	{
		SaveGame = saveGame;
		player = saveGame.GameData.Player;

		AddText("<b>Character</b>");
		AddTextField("Player Name", player.PlayerName, delegate(string value)
		{
			player.PlayerName = value;
		});
		AddIntTextField("Name Change Count",
			               delegate() { return saveGame.GameData.Player.RenameCount; },
			               delegate( int value ) { saveGame.GameData.Player.RenameCount = value; } );
		AddEnumSelectionGrid("Character", player.Character, SetCharacter, 3);
		AddEnumSelectionGrid("Skin Color", player.SkinColor, SetSkinColor, 3);

		AddText("<b>Tournaments</b>");
		AddIntTextField("Entered",
		               delegate() { return saveGame.GameData.Player.TournamentsEntered; },
		               delegate( int value ) { saveGame.GameData.Player.TournamentsEntered = value; } );
		AddIntTextField("Won",
		               delegate() { return saveGame.GameData.Player.TournamentsWon; },
		               delegate( int value ) { saveGame.GameData.Player.TournamentsWon = value; } );
		AddIntTextField("Placed",
		               delegate() { return saveGame.GameData.Player.TournamentsPlaced; },
		               delegate( int value ) { saveGame.GameData.Player.TournamentsPlaced = value; } );

		AddText("<b>Level</b>");
		// Sets both LastLevelUpAwarded and LastLevelUpDisplayed to the current level in one
		// chained assignment.
		AddButton("Reset currency awards to current level",
            () => saveGame.GameData.Player.LastLevelUpAwarded = saveGame.GameData.Player.LastLevelUpDisplayed = saveGame.GameData.Player.Level);
		AddIntTextField("Level", delegate { return player.Level; }, delegate(int value) 
		{
			saveGame.Raputation.SetLevel( value );
			saveGame.GameData.Player.LastLevelUpDisplayed = value; // so the level up screen doesn't try to show us all the awards that we skipped
		}, 0, 100 );
		AddButton("Level Up", (DesignConsoleButtonControl.ButtonClickParameters p) =>
		{
			// The console is closed first; then the level is raised by one, awards are checked and
			// the level-up screen is shown if one is due.
			p.Displayer.CloseConsole();

			saveGame.Raputation.SetLevel( saveGame.GameData.Player.Level + 1 );
			saveGame.PlayAwards.CheckAwards();
			LevelUpController.DisplayIfNecessary(SaveGame);
		});
		AddButton("Award Random Raputation", (DesignConsoleButtonControl.ButtonClickParameters p) =>
		{
			int level = saveGame.GameData.Player.Level;
			// Random.Range with ints excludes its upper bound, so the award runs from 2*level+2 to
			// 5*level; at level 2 Range(5, 10) yields 5..9, plus 1 gives 6..10.
			saveGame.Raputation.AwardRaputation( UnityEngine.Random.Range( 2*level + 1, 5*level ) + 1 );
			saveGame.PlayAwards.CheckAwards();
			LevelUpController.DisplayIfNecessary(SaveGame);
		});
	}

	private void SetSkinColor(PlayerData.PlayerSkinColor color)
	{
		player.SkinColor = color;
		// UpdateSkinColor yields while loading, so it is flattened and handed to ThreadingUtil
		// with zero delay instead of being run inline from this setter.
		ThreadingUtil.Instance.RunLater(ThreadingUtil.FlattenCoroutine(UpdateSkinColor()), 0f);
	}

	private void SetCharacter(PlayerData.PlayerCharacterType character)
	{
		player.Character = character;
	}

	private IEnumerator UpdateSkinColor()
	{
		ShirtTextureCreator creator = UnityEngine.Object.FindObjectOfType<ShirtTextureCreator>();
		// With no ShirtTextureCreator in the scene there is nothing to repaint and the coroutine
		// ends.
		if (creator == null) yield break;

		creator.Reset();

		string characterName;
		if (player.Character == PlayerData.PlayerCharacterType.HumanFemale) { characterName = "FishingGal"; }
		else { characterName = "FishingGuy"; }

		Texture skinTexture = null;
		PlayerData.PlayerSkinColor color = player.SkinColor;
		// The default color loads no skin texture, so skinTexture stays null when it is passed to
		// CreateTexture.
		if (color != default(PlayerData.PlayerSkinColor))
		{
			// For a female character whose color casts to 2 this builds "FishingGalSkin2".
			string skinTextureName = characterName + "Skin" + ((int)color).ToString();
			yield return PrefabLoader.LoadCoroutine<Texture2D>(skinTextureName, (Texture2D result) => skinTexture = result, true);
		}

		Texture shirtTexture = null;

		// Keeps only the sponsorships the save's inventory owns; their icons are drawn onto the
		// shirt.
		Sponsorship[] sponsorships = (from e in TackleBox.Instance.Inventory.GetItems<Sponsorship>() where SaveGame.Inventory.OwnAny(e.ID) select e).ToArray();

		creator.CreateTexture(shirtTexture, skinTexture, sponsorships.Select(e => e.Icon).ToArray());
	}

	private IEnumerator UpdateCharacter()
	{
		// Replaces the lake's fisherman with a fresh instance of the prefab for the current
		// character, repaints it, then moves the old rod, position, rotation, parent and sibling
		// index onto it before destroying the old one.
		LakeController lake = UnityEngine.Object.FindObjectOfType<LakeController>();
		if (lake == null) yield break;

		string characterName;
		if (player.Character == PlayerData.PlayerCharacterType.HumanFemale) { characterName = "FishingGal"; }
		else { characterName = "FishingGuy"; }

		// Held so its rod and transform can still be copied after lake.Fisherman points at the new
		// instance.
		Fisherman oldFisherman = lake.Fisherman;
		yield return PrefabLoader.LoadCoroutine<Fisherman>(characterName, delegate(Fisherman result) { lake.Fisherman = UnityEngine.Object.Instantiate( result ); }, true);
		yield return UpdateSkinColor();
		lake.Fisherman.Character.SetPropertyBlock(UnityEngine.Object.FindObjectOfType<ShirtTextureCreator>().RenderedTextureReference);

		lake.Fisherman.Rod = oldFisherman.Rod;
		lake.FishingLine.Rod = lake.Fisherman.Rod.Nub;

		lake.Fisherman.transform.position = oldFisherman.transform.position;
		lake.Fisherman.transform.rotation = oldFisherman.transform.rotation;
		lake.Fisherman.transform.SetParent( oldFisherman.transform.parent );
		lake.Fisherman.transform.SetSiblingIndex( oldFisherman.transform.GetSiblingIndex() );

		UnityEngine.Object.Destroy(oldFisherman.gameObject);
	}

	public override void OnGUI(DesignConsoleDisplayer displayer)
	{
		base.OnGUI(displayer);

		// The slider runs from 0 to one below the raputation gap between this level and the next;
		// if those totals were 100 and 150, it spans 0..49, and moving it to 20 sets raputation to
		// 120.
		int level = player.Level;
		int minRapForLevel = RaputationCalculator.TotalRaputationForLevel(level);
		int minRapForNextLevel = RaputationCalculator.TotalRaputationForLevel(level + 1);
		float tmpRap = player.Raputation - minRapForLevel;
		if (DesignConsoleSliderControl.DisplayOnce 
		    ("Level Progress", 0, minRapForNextLevel-minRapForLevel-1, ref tmpRap, DesignConsoleSliderControl.IntDisplayer))
		{
			// Only written when the slider reports a change, adding the offset back onto the
			// level's base total.
			SaveGame.Raputation.SetRaputation(minRapForLevel + (int)tmpRap);
		}
	}
}
