/*
 * Registers named variables and functions on the shared EvaluatorVariables instance so that
 * evaluator expressions can read player, currency, schedule and lake data. FishBucket and
 * GameAchievements add their own functions first. Most entries are getters that find the SaveGame
 * from the evaluation context each time they are read, so they reflect the current save rather
 * than a value taken at setup. The location status entries are plain integers stored once. The
 * four string functions are added only when "@Player.TournamentPoints" is not yet registered, so
 * calling this again does not add them twice.
 */
using UnityEngine;
using Rebar;
using Rebar.Util;

public class EvaluatorVariablesInitialization : MonoBehaviour
{
	#region Unity

	/// <summary>
	/// Delegates to the static routine so the same registration can also run without a component
	/// instance.
	/// </summary>
	void DoInitialization()
	{
		StaticInitialization();
	}

	#endregion

	#region Static methods

	public static void StaticInitialization()
	{
		FishBucket.InitializeEvaluatorFunctions();
		GameAchievements.InitializeEvaluatorFunctions();

		// The context is passed by ref and only used to find the SaveGame, so one registration
		// serves whichever save the evaluator is run against.
		EvaluatorVariables.Instance.SetVariable("Player.Level", new ContextVariableGetter((ref EvaluatorVariables context) => {
			return SaveGame.SaveGameFromContext(context).GameData.Player.Level;
		}));

		// One getter instance is shared by four names, so "Player.Rap", "Player.Rep", "Player.Exp"
		// and "Player.XP" always return the same value.
		var simpleReputationGetter = new ContextVariableGetter((ref EvaluatorVariables context) => {
			return (int)(SaveGame.SaveGameFromContext(context).GameData.Player.Raputation);
		});
		EvaluatorVariables.Instance.SetVariable("Player.Rap", simpleReputationGetter);
		EvaluatorVariables.Instance.SetVariable("Player.Rep", simpleReputationGetter);
		EvaluatorVariables.Instance.SetVariable("Player.Exp", simpleReputationGetter);
		EvaluatorVariables.Instance.SetVariable("Player.XP", simpleReputationGetter);

		EvaluatorVariables.Instance.SetVariable("Currency.Basic", new ContextVariableGetter((ref EvaluatorVariables context) => {
			return SaveGame.SaveGameFromContext(context).Currency.Basic.Balance;
		}));

		EvaluatorVariables.Instance.SetVariable("Currency.Premium", new ContextVariableGetter((ref EvaluatorVariables context) => {
			return SaveGame.SaveGameFromContext(context).Currency.Premium.Balance;
		}));

		EvaluatorVariables.Instance.SetVariable("Time.DaysSinceFirstLaunch", new ContextVariableGetter((ref EvaluatorVariables context) => {
			return SaveGame.SaveGameFromContext(context).Schedule.DaysSinceFirstLaunch;
		}));

		EvaluatorVariables.Instance.SetVariable("Time.ConsecutiveDays", new ContextVariableGetter((ref EvaluatorVariables context) => {
			return SaveGame.SaveGameFromContext(context).GameData.Schedule.ConsecutiveDays;
		}));

		// These copy the enum values as integers so that expressions can compare them with the
		// doubles returned by @Lake.Status and @Location.Status.
		EvaluatorVariables.Instance["Status.New"] = (int)LakeData.LocationStatus.New;
		EvaluatorVariables.Instance["Status.Available"] = (int)LakeData.LocationStatus.Available;
		EvaluatorVariables.Instance["Status.Locked"] = (int)LakeData.LocationStatus.Locked;
		EvaluatorVariables.Instance["Status.TemporarilyAvailable"] = (int)LakeData.LocationStatus.TemporarilyAvailable;
		
		EvaluatorVariables.Instance.SetVariable("TipSheet.DiscountAvailable", new ContextVariableGetter((ref EvaluatorVariables context) => {
			// The flag is turned into 1 or 0 because evaluator variables hold numbers, not
			// booleans.
			return SaveGame.SaveGameFromContext(context).GameData.Schedule.TipSheetDiscountAvailable ? 1 : 0;
		}));

		// Only the first name is checked, but all four functions are added together inside this
		// block, so they are either all skipped or all added.
		if (!EvaluatorFunctions.HasFunction("@Player.TournamentPoints"))
		{
			EvaluatorFunctions.AddFunction("@Player.TournamentPoints", (EvaluatorVariables context, string id) => {
				return SaveGame.SaveGameFromContext(context).GameData.Player.GetLakeTournamentPoints(id);
			});

			EvaluatorFunctions.AddFunction("@Fish.CaughtAtLake", (EvaluatorVariables context, string id) => {
				return SaveGame.SaveGameFromContext(context).GameData.Fish.GetFishCountAtLake(id);
			});

			EvaluatorFunctions.AddFunction("@Lake.Status", (EvaluatorVariables context, string id) => {
				// The id is looked up as a Lake in TackleBox before its status is read from the
				// save, and the enum status is widened to double for the evaluator.
				return (double)SaveGame.SaveGameFromContext(context)
					.Lakes.GetLakeStatus(TackleBox.Instance.Lakes.Get<Lake>(id));
			});

			EvaluatorFunctions.AddFunction("@Location.Status", (EvaluatorVariables context, string id) => {
				return (double)SaveGame.SaveGameFromContext(context)
					.Lakes.GetLocationStatus(TackleBox.Instance.LakeLocations.Get<LakeLocation>(id));
			});
		}
	}

	#endregion
}
