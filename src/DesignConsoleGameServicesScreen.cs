/*
 * Game services debug screen for one save game. Its buttons either open the platform's native
 * achievement, leaderboard and quest views or build plain debug screens. The debug screens unlock
 * or reset achievements in the save, submit a typed score to a leaderboard, and work with quests
 * through QuestsManager. Achievement and leaderboard lists are built once when their screen is
 * pushed, while the quest screen redraws from the current quest data on every GUI pass.
 */
using System.Linq;
using Prime31;
using Rebar;
using Rebar.Util.DesignConsole;

public partial class DesignConsoleGameServicesScreen : DesignConsoleScreen
{

	private SaveGame SaveGame;
	
	public DesignConsoleGameServicesScreen( SaveGame saveGame ) : base( "Game Services" )
	{
		this.SaveGame = saveGame;
		AddButton( "Show Native Achievements", AchievementsManager.ShowAchievements );
		AddButton( "Show Native Leaderboards", LeaderboardsManager.ShowLeaderboards );
		AddButton( "Show Native Quests", QuestsManager.ShowQuests );
		AddButton( "View Achievements", GotoAchievements );
		AddButton( "View Leaderboards", GotoLeaderboards );
		AddButton( "View Quests", GotoQuests );
	}
	
	private void GotoAchievements( DesignConsoleButtonControl.ButtonClickParameters parameters )
	{
		// Each achievement gets an Unlock button. A Reset button is added only if the save already
		// marks it unlocked at its UniqueIndex. Because the list is built once, a Reset button
		// appears only after the screen is reopened.
		DesignConsoleScreen screen = new DesignConsoleScreen( "Achievements" );
		EvaluatedActionDatabase actions = TackleBox.Instance.AllActions;
		var allAchievements = actions.GetItems<EvaluatedAchievement>(); 
		foreach( var achievement in allAchievements )
		{
			var achInfo = AchievementsManager.GetMetadata( achievement.AchievementID );
			screen.AddButton( "Unlock " + achievement.AchievementID + " (" + achInfo.Name + ")", UnlockAchievement, achievement );
			if( this.SaveGame.GameData.Achievements[ achievement.UniqueIndex ] )
			{
				screen.AddButton( "Reset " + achievement.AchievementID, RelockAchievement, achievement );
			}
		}
		parameters.Displayer.PushScreen( screen );
	}

	private void GotoLeaderboards( DesignConsoleButtonControl.ButtonClickParameters parameters )
	{
		DesignConsoleScreen screen = new DesignConsoleScreen( "Leaderboards" );
		EvaluatedActionDatabase actions = TackleBox.Instance.AllActions;
		// Leaderboards are grouped and sorted by Type. A group's heading is shown even when none
		// of its leaderboards can submit scores and so none get a button.
		var groups = actions.OfType<EvaluatedLeaderboard>()
			.GroupBy( e => e.Type )
			.OrderBy( e => e.Key );
		foreach( var group in groups )
		{
			screen.AddText( group.Key.ToString() );
			foreach( var leaderboard in group )
			{
				if( leaderboard.CanSubmitScores )
				{
					screen.AddButton( leaderboard.Location + " " + leaderboard.Fish, ShowLeaderboardSubmit, leaderboard );
				}
			}
		}
		parameters.Displayer.PushScreen( screen );
	}
	
	private void GotoQuests( DesignConsoleButtonControl.ButtonClickParameters parameters )
	{
		parameters.Displayer.PushScreen( new DesignConsoleQuestsScreen() );
	}

	private void UnlockAchievement( DesignConsoleButtonControl.ButtonClickParameters parameters )
	{
		(parameters.Context as EvaluatedAchievement).ForceUnlockAchievement( this.SaveGame );
	}
	
	private void RelockAchievement( DesignConsoleButtonControl.ButtonClickParameters parameters )
	{
		// Only the saved flag is cleared; nothing is sent to the platform.
		this.SaveGame.GameData.Achievements[ (parameters.Context as EvaluatedAchievement).UniqueIndex ] = false;
	}

	private void ShowLeaderboardSubmit( DesignConsoleButtonControl.ButtonClickParameters parameters )
	{
		EvaluatedLeaderboard leaderboard = (EvaluatedLeaderboard)parameters.Context;
		DesignConsoleScreen screen = new DesignConsoleScreen( leaderboard.LeaderboardID );
		screen.AddText( string.Format( "Type: {0}, Location: {1}, Fish: {2}", leaderboard.Type, leaderboard.Location, leaderboard.Fish ), false );
		// score is captured by both text field delegates and by Submit, so they share one value. A
		// failed TryParse sets it to 0, so typing "abc" submits 0.
		int score = 0;
		screen.AddTextField(
			"Score", 
			() => { return score.ToString(); },
			( string newValue ) => { int.TryParse( newValue, out score ); }
		);
		screen.AddButton( "Submit", delegate( DesignConsoleButtonControl.ButtonClickParameters params2 )
		{
			LeaderboardsManager.SubmitScore( leaderboard.LeaderboardID, score );
			// After submitting, this screen is popped and the leaderboard list shows again.
			params2.Displayer.PopScreen();
		} );
		parameters.Displayer.PushScreen( screen );
	}

	private class DesignConsoleQuestsScreen : DesignConsoleScreen
	{

		public DesignConsoleQuestsScreen() : base( "Quests" )
		{
			AddButton( "Refresh Quests", QuestsManager.RefreshQuests );
			AddText( "<b>Quests</b>", false );
		}

		/// <summary>
		/// Controls are drawn in immediate mode with DisplayOnce, whose button call returns true on
		/// the pass where it is clicked. The list therefore always reflects QuestsManager.AllQuests
		/// as it is now.
		/// </summary>
		public override void OnGUI( DesignConsoleDisplayer displayer )
		{
			base.OnGUI( displayer );

			foreach( GPGQuest quest in QuestsManager.AllQuests.Values )
			{
				if( quest.stateEnum == GPGQuestState.Accepted )
				{
					if( quest.currentMilestone.stateEnum == GPGQuestMilestoneState.Accepted )
					{
						DesignConsoleTextControl.DisplayOnce( "Accepted Quest: " + quest.name + " (" + quest.currentMilestone.currentCount + "/" + quest.currentMilestone.targetCount + ")" );
						
						if( DesignConsoleButtonControl.DisplayOnce( "Increment by 1" ) )
						{
							QuestsManager.IncrementEvent( quest.currentMilestone.eventId, 1 );
						}
						// Adds enough to bring the milestone to one short of its target. With
						// target 10 and current 3 this is 6. The button only appears when more
						// than 1 would be added, because "Increment by 1" already covers the case
						// of 1.
						int incRest = (int)( quest.currentMilestone.targetCount - quest.currentMilestone.currentCount - 1 );
						if( incRest > 1 )
						{
							if( DesignConsoleButtonControl.DisplayOnce( "Increment by " + incRest ) )
							{
								QuestsManager.IncrementEvent( quest.currentMilestone.eventId, incRest );
							}
						}
					}
					else if( quest.currentMilestone.stateEnum == GPGQuestMilestoneState.Completed )
					{
						DesignConsoleTextControl.DisplayOnce( "Accepted Completed Quest: " + quest.name + " (" + quest.currentMilestone.currentCount + ")" );
						
						if( DesignConsoleButtonControl.DisplayOnce( "Claim Quest" ) )
						{
							QuestsManager.ClaimQuestReward( quest.questId );
						}
					}
					else
					{
						DesignConsoleTextControl.DisplayOnce( "Completed Accepted Quest: " + quest.name );
					}
				}
				else if( quest.stateEnum == GPGQuestState.Open )
				{
					DesignConsoleTextControl.DisplayOnce( "Open Quest: " + quest.name );

					if( DesignConsoleButtonControl.DisplayOnce( "Accept Quest" ) )
					{
						QuestsManager.AcceptQuest( quest.questId );
					}
				}
				else if( quest.stateEnum == GPGQuestState.Completed )
				{
					if( quest.currentMilestone.stateEnum == GPGQuestMilestoneState.Completed )
					{
						DesignConsoleTextControl.DisplayOnce( "Completed Quest: " + quest.name );
						
						if( DesignConsoleButtonControl.DisplayOnce( "Claim Quest" ) )
						{
							QuestsManager.ClaimQuestReward( quest.questId );
						}
					}
					else
					{
						DesignConsoleTextControl.DisplayOnce( "Completed Quest: " + quest.name );
					}
				}
				else
				{
					// Quests in any other state are listed by state and name, with no actions.
					DesignConsoleTextControl.DisplayOnce( quest.stateEnum + " Quest: " + quest.name );
				}
			}
		}
	}

}
