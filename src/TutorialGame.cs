/*
 * A solo game on the tutorial lake, at the location picked by tutorialIndex, with a fixed
 * reference time. It cannot fail or pause, never asks to show the loadout, and gives the player a
 * fish finder. At index 0 it scales texture sizes by 30 and the lure wait time by 2; at other
 * indexes it uses 3 and 1. Index 0 also skips challenge finishing and drops its challenge record
 * when the outing ends.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Globalization;

public class TutorialGame : SoloGame
{
	public bool QuitAfterCasting = false;

	public TutorialGame( SaveGame saveGame, int tutorialIndex )
			: base( saveGame, TutorialLake, TutorialLake.GetLocations()[ tutorialIndex ], new DateTime( 2015, 1, 1, CultureInfo.InvariantCulture.Calendar ) )
	{
		Player.HasFishFinder = true;

		TutorialIndex = tutorialIndex;

		// Runs after the base constructor has already chosen a challenge and started its attempt.
		CurrentChallenge.Reset();
	}

	private const float FirstTutorialTextureSizeMultiplier = 30.0f;
	private const float SecondTutorialTextureSizeMultiplier = 3.0f;
	private const float FirstTutorialWaitAtLureTimeMultiplier = 2.0f;

	public int TutorialIndex { get; private set; }

	private static Lake TutorialLake
	{
		get
		{
			return TackleBox.Instance.Lakes.Get( "lakeTutorial" );
		}
	}

	public override void StartFishing( CastResult castResult )
	{
		// Adds the selected line's ID to the active lines before the base start-up runs.
		ActiveLines.Add( Player.SelectedLine.ID );

		base.StartFishing( castResult );
	}

	public override bool CanFail
	{
		get
		{
			return false;
		}
	}

	public override bool CanPause
	{
		get
		{
			return false;
		}
	}

	public override bool ShouldShowLoadout
	{
		get
		{
			return false;
		}
	}

	protected override void TryFinishChallenge()
	{
		if( TutorialIndex > 0 )
		{
			// first location does not use challenges
			base.TryFinishChallenge();
		}
	}

	public override void EndOuting()
	{
		// Stops this game from receiving notifications from the default center.
		Rebar.Util.NotificationCenter.DefaultCenter.RemoveObserver( this );
		if( TutorialIndex == 0 )
		{
			// Delete the challenge data when leaving so it starts the same each time
			SaveGame.GameData.Challenges.Remove( Location.ID );
		}
	}

	public override float TextureSizeAdjust( float baseValue )
	{
		// E.g. a base of 2 gives 60 at index 0 and 6 elsewhere.
		return baseValue * ( TutorialIndex != 0 ? SecondTutorialTextureSizeMultiplier : FirstTutorialTextureSizeMultiplier );
	}

	public override float WaitAtLureTimeModifier
	{
		get
		{
			return TutorialIndex != 0 ? 1.0f : FirstTutorialWaitAtLureTimeMultiplier;
		}
	}
}
