/*
 * Debug actions that edit the catch data of one save game. They can shift the caught times of
 * recent catches, set each catch to a fixed time before its redemption, fill a catch slot with a
 * random fish, or store a legendary record at a lake. Actions that add fish pop this screen and
 * push a new one on the same save game, so the list is rebuilt from the edited data.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Rebar.Util;

public partial class DesignConsoleFishCaughtDataScreen : Rebar.Util.DesignConsole.DesignConsoleScreen
{

	private SaveGame SaveGame;
	
	
	private GameplayConfigurationConstants Consts 
	{ 
		get 
		{ 
			return GameplayConfigurationConstants.Instance; 
		} 
	}

	/// <summary>
	/// Null slots in RecentCatches are empty and are skipped here and in SetFishTimeRemaining.
	/// </summary>
	private void AdvanceFish( TimeSpan amount )
	{
		foreach( FishCaughtData.FishCaughtEntry entry in this.SaveGame.GameData.Fish.RecentCatches )
		{
			if( entry != null )
			{
				entry.DateCaught += amount;
			}
		}
	}

	private void SetFishAlmostFinishable()
	{
		TimeSpan tenthirty = TimeSpan.FromMinutes( 10.5 );
		SetFishTimeRemaining( tenthirty );
	}
	
	private void SetFishAlmostCollectable()
	{
		TimeSpan fifteen = TimeSpan.FromSeconds( 15 );
		SetFishTimeRemaining( fifteen );
	}
	
	/// <summary>
	/// Moves each catch's DateCaught by how far its redemption time is from the target. If
	/// redemption is 40 minutes away and time is 15 seconds, delta is 39m45s and DateCaught moves
	/// that much earlier.
	/// </summary>
	private void SetFishTimeRemaining( TimeSpan time )
	{
		DateTime now = Rebar.Util.GameTime.Now;
		foreach( FishCaughtData.FishCaughtEntry entry in this.SaveGame.GameData.Fish.RecentCatches )
		{
			if( entry == null )
			{
				continue;
			}

			DateTime endTime = this.SaveGame.DailyCatch.GetRedemptionTime( entry );
			TimeSpan delta = endTime - now;
			delta -= time;
			entry.DateCaught -= delta;
		}
	}

	private void AddRandomFish( Rebar.Util.DesignConsole.DesignConsoleButtonControl.ButtonClickParameters p, FishSize.Level level )
	{
		int index = this.SaveGame.DailyCatch.FirstSlotAvailable;
		// -1 means no slot is free, and then slot 0 is overwritten.
		if( index == -1 )
		{
			index = 0;
		}

		// The location, the fish drawn from its population, the lure from the inventory and the
		// scale are all random.
		LakeLocation location = TackleBox.Instance.LakeLocations.ToList().RandomElement();
		string fishID = location.Population.RandomElement().FishID;
		this.SaveGame.GameData.Fish.RecentCatches[index] = new FishCaughtData.FishCaughtEntry
		{
			Fish = new SavableFishEntry
			{
				FishID = fishID,
				Level = level,
				Scale = UnityEngine.Random.value
			},
			Location = location.ID,
			Lure = TackleBox.Instance.Inventory.GetItems<Lure>().RandomElement().ID,
			DateCaught = Rebar.Util.GameTime.Now.NearestPListDateTime()
		};

		p.Displayer.PopScreen();
		p.Displayer.PushScreen( new DesignConsoleFishCaughtDataScreen( SaveGame ) );
	}

	private void SetLegendaryRecordAtLake( Rebar.Util.DesignConsole.DesignConsoleButtonControl.ButtonClickParameters p )
	{
		// Context is the Lake attached to the button that was clicked.
		Lake lake = (Lake)p.Context;
		List< FishCaughtData.FishCaughtEntry > interestingFish = this.SaveGame.GameData.Fish.InterestingFish;

		string id = lake.LocationIDs.RandomElement();
		FishEntry fishInfo = new FishEntry( 
			TackleBox.Instance.Fish.Get( TackleBox.Instance.LakeLocations.Get( id ).Population.RandomElement().FishID ),
			new FishSize( FishSize.Level.Legendary, 0.5f ) );

		FishCaughtData.FishCaughtEntry rec = new FishCaughtData.FishCaughtEntry( 
			fishInfo, 
			null, 
			Rebar.Util.GameTime.Now, 
			Fish.RandomLegendaryName( Enumerable.Empty<string>() ) );
		rec.Location = id;

		// An existing record for the same fish at the same lake is replaced; otherwise the new
		// record is appended.
		int fishCaughtIndex = interestingFish.FindIndex( e => {
			return e.Fish.FishID == fishInfo.ReferenceFish.ID && e.GetLake() == lake;
		} );

		if( fishCaughtIndex >= 0 )
		{
			interestingFish[ fishCaughtIndex ] = rec;
		}
		else
		{
			interestingFish.Add( rec );
		}

		p.Displayer.PopScreen();
		p.Displayer.PushScreen( new DesignConsoleFishCaughtDataScreen( SaveGame ) );
	}

}
