using System;
using System.Collections.Generic;
using Prime31;
using UnityEngine;

namespace Rebar {
	/// <summary>
	/// Sign-in to the platform's game services (Google Play Games). Events are raised with a null sender.
	/// </summary>
	public static class GameServices {
		public static event EventHandler Authenticated;
		public static event EventHandler AuthenticationFailed;
		public static event EventHandler UserSignedOut;

		static readonly List<Action> whenLoggedIn = new List<Action>();

		static GameServices() {
			GPGManager.authenticationSucceededEvent += playerId => {
				AchievementsManager.Reload();
				List<Action> actions = new List<Action>(whenLoggedIn);
				whenLoggedIn.Clear();
				foreach (Action action in actions) {
					action();
				}
				Authenticated?.Invoke(null, EventArgs.Empty);
				QuestsManager.RefreshQuests();
			};
			GPGManager.authenticationFailedEvent += error => {
				Debug.Log("Game services sign-in failed: " + error);
				AuthenticationFailed?.Invoke(null, EventArgs.Empty);
			};
		}

		/// <summary>The signed-in player's ID, or null.</summary>
		public static string PlayerID {
			get {
				GPGPlayerInfo player = PlayGameServices.getLocalPlayerInfo();
				return player == null ? null : player.playerId;
			}
		}

		public static bool IsLoggedIn() {
			return PlayGameServices.isSignedIn();
		}

		public static void Authenticate() {
			PlayGameServices.authenticate();
		}

		public static void LogOut() {
			PlayGameServices.signOut();
			AchievementsManager.Reload();
			QuestsManager.RefreshQuests();
			UserSignedOut?.Invoke(null, EventArgs.Empty);
		}

		/// <summary>Runs the action now when signed in, else after the next successful sign-in.</summary>
		public static void RunWhenLoggedIn(Action action) {
			if (IsLoggedIn()) {
				action();
			} else {
				whenLoggedIn.Add(action);
			}
		}

		/// <summary>Signs in for the reason given; loggedIn runs only if this sign-in succeeds.</summary>
		public static void PromptLogin(string reason, Action loggedIn) {
			EventHandler succeeded = null, failed = null;
			succeeded = (sender, e) => {
				Authenticated -= succeeded;
				AuthenticationFailed -= failed;
				loggedIn();
			};
			failed = (sender, e) => {
				Authenticated -= succeeded;
				AuthenticationFailed -= failed;
			};
			Authenticated += succeeded;
			AuthenticationFailed += failed;
			Authenticate();
		}

		public static string GetGameServicesLoginPrompt(string reason) {
			return "Sign in with Google Play Games to " + reason + ".";
		}

		/// <summary>The Play Games plugin offers no player pictures, so the callback gets null (no avatar).</summary>
		public static void LoadPlayerAvatar(Action<Texture2D> callback) {
			LoadAvatar(PlayerID, callback);
		}

		public static void LoadAvatar(string playerId, Action<Texture2D> callback) {
			callback(null);
		}
	}
}
