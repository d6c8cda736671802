/*
 * Maps each SoundEffect to the resource name, category, volume, looping flag and pitch used to
 * play it. The table is a static dictionary filled once through two factory helpers, UI and
 * Gameplay. These helpers set the category and default to full volume and normal pitch. Callers
 * look effects up through GetSoundInfo, which returns the stored entry, or null with a warning
 * when an effect has no mapping.
 */
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Several effects share one resource and differ only in settings. The first three correct jigs
/// reuse one clip at 0.125 volume, and premium currency reuses the basic reward clip at pitch 0.7.
/// </summary>
public class SoundFileMapper {

	/// <summary>
	/// Entries are shared: GetSoundInfo returns the same stored instance on every lookup, so
	/// changing a field changes it for every later lookup of that effect.
	/// </summary>
	public class SoundEffectInfo
	{
		public string Name = null;
		public SoundCategory Category;
		public float Volume;
		/// <summary>
		/// Only the Gameplay factory can set this; every UI entry keeps false.
		/// </summary>
		public bool Loop = false;
		/// <summary>
		/// Volume and Pitch are 0 for an instance created directly, unlike the factories' default
		/// of 1.
		/// </summary>
		public float Pitch;
	}
	
	//========================================================================================
	static private Dictionary<SoundEffect, SoundEffectInfo> DefaultSoundEffectMappings  = new Dictionary<SoundEffect, SoundEffectInfo>()
	{
		{SoundEffect.UIButtonDown, 				UI(		"SFX_UI_Click_Forward")},
		{SoundEffect.UIButtonUp, 				UI(		string.Empty)},

		// results
		{SoundEffect.ChallengePortionComplete, 	UI(		"SFX_Results_Portion_Complete")},
		{SoundEffect.ChallengeComplete,			UI(		"SFX_Results_Challenge_Complete")},
		{SoundEffect.ChallengeFailed, 			UI(		"SFX_Results_Challenge_Fail")},
		{SoundEffect.ChallengeSkipped, 			UI(		"SFX_Menu_Challenge_Skip")},
		{SoundEffect.RewardsClaimBasicCurrency, UI(		"SFX_Menu_Rewards")},
		{SoundEffect.RewardsClaimPremiumCurrency, 
												UI(		"SFX_Menu_Rewards", 1, .7f)},
		{SoundEffect.SellCatch,					UI(		"SFX_Results_SellCatch")},
		{SoundEffect.LevelUp,					UI(		"SFX_LevelUp")},
		
		// tournaments
		{SoundEffect.TournamentStart,			UI(		"SFX_Menu_Tournament_Start")},
		{SoundEffect.PlacedInTournament,		UI(		"STING_Results_Tournament_Placed")},
		{SoundEffect.TournamentClockTickingDown,
												Gameplay("SFX_Gameplay_Tournament_Clock")},
		{SoundEffect.TournamentClockTickingDownFinal,
												Gameplay("SFX_Gameplay_Tournament_ClockFinal")},
		{SoundEffect.TournamentMulligan,		UI(		"SFX_Results_Mulligan")},

		// level up
		{SoundEffect.LevelUpItemReveal1,		UI(		"SFX_LevelUp_Unlock1")},
		{SoundEffect.LevelUpItemReveal2,		UI(		"SFX_LevelUp_Unlock2")},
		{SoundEffect.LevelUpItemReveal3,		UI(		"SFX_LevelUp_Unlock3")},
		{SoundEffect.LevelUpNext,				UI(		"SFX_LevelUp_Next")},
		{SoundEffect.LevelUpCoins,				UI(		"SFX_LevelUp_Coins")},

		// casting
		{SoundEffect.Casting,					Gameplay("SFX_Gameplay_Cast_01")},
		{SoundEffect.PerfectCast,				Gameplay("SFX_Gameplay_Cast_Perfect")},

		// lure splash
		{SoundEffect.LureSplash1,				Gameplay("SFX_Gameplay_Lure_01")},
		{SoundEffect.LureSplash2,				Gameplay("SFX_Gameplay_Lure_02")},
		{SoundEffect.LureSplash3,				Gameplay("SFX_Gameplay_Lure_03")},

		// correct jigs
		{SoundEffect.CorrectJig1,				Gameplay("SFX_Gameplay_LureSwipe_Good01", .125f)},
		{SoundEffect.CorrectJig2,				Gameplay("SFX_Gameplay_LureSwipe_Good01", .125f)},
		{SoundEffect.CorrectJig3,				Gameplay("SFX_Gameplay_LureSwipe_Good01", .125f)},
		{SoundEffect.CorrectJig4,				Gameplay("SFX_Gameplay_LureSwipe_Good02", .25f)},
		{SoundEffect.CorrectJig5,				Gameplay("SFX_Gameplay_LureSwipe_Good03", .5f)},
		{SoundEffect.CorrectJig6,				Gameplay("SFX_Gameplay_LureSwipe_Good04", .75f)},
		{SoundEffect.IncorrectJig,				Gameplay("SFX_Gameplay_LureSwipe_Bad")},
		
		// incoming fish
		{SoundEffect.LuckyFishNear,				Gameplay("SFX_Gameplay_Vicinity_Lucky")},
		{SoundEffect.LegendaryFishNear,			Gameplay("SFX_Gameplay_Vicinity_Legendary")},
		{SoundEffect.FishStrikeMedium,			Gameplay("SFX_Gameplay_FishStrike_Medium")},
		{SoundEffect.FishStrikeLarge,			Gameplay("SFX_Gameplay_FishStrike_Large")},
		{SoundEffect.FishStrikeMonster,			Gameplay("SFX_Gameplay_FishStrike_Monster")},
		{SoundEffect.FishStrikeLegendary,		Gameplay("SFX_Gameplay_FishStrike_Legendary")},
		{SoundEffect.FishCaughtRecord,			UI("STING_Results_RecordFish")},

		// Fish short circuit
		{SoundEffect.SecondaryFishStrike,		Gameplay("SFX_Gameplay_FishStrike_Secondary")},

		// QTE
		{SoundEffect.QTESuccess,				Gameplay("SFX_Gameplay_Swipe_Success")},
		{SoundEffect.QTEFailure,				Gameplay("SFX_Gameplay_Swipe_Wrong")},

		// reeling
		{SoundEffect.ReelingSlow,				Gameplay("SFX_Gameplay_Reel_Slow", 1, true)},
		{SoundEffect.ReelingSlow2Fast,			Gameplay("SFX_Gameplay_Accel2Fast")},
		{SoundEffect.ReelingFast2Slow,			Gameplay("SFX_Gameplay_Decel2Slow")},
		{SoundEffect.ReelingFast,				Gameplay("SFX_Gameplay_Reel_Fast", 1, true)},
		{SoundEffect.ReelingFishTakingOff,		Gameplay("SFX_Gameplay_FishRun")},

		// snap
		{SoundEffect.LineSnap,					Gameplay("SFX_Gameplay_LineSnap")},
		{SoundEffect.PlayerCutLine,				Gameplay("SFX_Gameplay_LineSnap_Choose")},

		// fish caught
		{SoundEffect.FishCaughtMedium,			Gameplay("SFX_Results_FishCaught_Medium")},
		{SoundEffect.FishCaughtLarge,			Gameplay("SFX_Results_FishCaught_Large")},
		{SoundEffect.FishCaughtMonster,			Gameplay("SFX_Results_FishCaught_Monster")},
		{SoundEffect.FishCaughtLegendary,		Gameplay("SFX_Results_FishCaught_Legendary")},
		{SoundEffect.FishCaughtLucky,			Gameplay("SFX_Gameplay_FishCaught_Lucky")},
		
		// menu
		{SoundEffect.OpenTackleBox,				Gameplay("SFX_Gameplay_Tackle_Open")},
		{SoundEffect.CloseTackleBox,			Gameplay("SFX_Gameplay_Tackle_Close")},
		
	};


	/// <summary>
	/// Builds a UI-category entry with no looping option, so UI sounds never loop; UI(name, 1, .7f)
	/// gives full volume at pitch 0.7.
	/// </summary>
	static private SoundEffectInfo UI(string name, float volume=1, float pitch=1)
	{
		SoundEffectInfo info = new SoundEffectInfo();
		info.Name = name;
		info.Category = SoundCategory.UI;
		info.Volume = volume;
		info.Pitch = pitch;
		return info;
	}
	
	/// <summary>
	/// Builds a Gameplay-category entry; the third argument sets looping, as for the slow and fast
	/// reel loops passed (name, 1, true).
	/// </summary>
	static private SoundEffectInfo Gameplay(string name, float volume=1, bool loop=false, float pitch=1)
	{
		SoundEffectInfo info = new SoundEffectInfo();
		info.Name = name;
		info.Category = SoundCategory.Gameplay;
		info.Volume = volume;
		info.Loop = loop;
		info.Pitch = pitch;
		return info;
	}
	
	/// <summary>
	/// A missing mapping is logged as a warning and still returned as null, so callers must handle
	/// null.
	/// </summary>
	static public SoundEffectInfo GetSoundInfo(SoundEffect effect) 
	{
		SoundEffectInfo info = GetOverrideOrDefaultSoundInfo(effect);
		
		if (info == null)
		{
			Debug.LogWarning("No sound info specified for " + effect);
		}
		return info;
	}
	
	/// <summary>
	/// Only the default table is consulted; an effect absent from it yields null rather than
	/// throwing.
	/// </summary>
	static private SoundEffectInfo GetOverrideOrDefaultSoundInfo(SoundEffect effect)
	{
		if (DefaultSoundEffectMappings.ContainsKey(effect))
		{
			return DefaultSoundEffectMappings[effect];
		}

		return null;
	}
}
