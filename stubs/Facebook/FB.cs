// Stand-in for the Facebook SDK for Unity (Facebook.Unity.FB): a local sign-in and a local Graph API of the signed-in user; nothing calls the network.
using System;
using System.Collections.Generic;

namespace Facebook.Unity {
	public delegate void InitDelegate();

	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod {
		GET,
	}

	/// <summary>
	/// Logged out until a log-in is asked for; the log-in then signs in as the local user named by the
	/// environment variables GAME_TEST_USER_ID and GAME_TEST_USER_NAME, and is cancelled where those are
	/// unset. Dialogs (app requests, shares) have nobody to answer them, so they come back cancelled.
	/// Callbacks run at once on the caller's (main) thread.
	/// </summary>
	public static class FB {
		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn {
			get { return AccessToken.CurrentAccessToken != null; }
		}

		public static void Init(InitDelegate onInitComplete = null) {
			IsInitialized = true;
			onInitComplete?.Invoke();
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null) {
			string id = Environment.GetEnvironmentVariable("GAME_TEST_USER_ID");
			string name = Environment.GetEnvironmentVariable("GAME_TEST_USER_NAME");
			if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(name)) {
				AccessToken.CurrentAccessToken = null;
				callback?.Invoke(Result.Cancel());
				return;
			}
			AccessToken.CurrentAccessToken = new AccessToken("local:" + id, id, name);
			callback?.Invoke(new Result(new Dictionary<string, object> { { "user_id", id }, { "access_token", AccessToken.CurrentAccessToken.TokenString } }) { AccessToken = AccessToken.CurrentAccessToken });
		}

		public static void LogOut() {
			AccessToken.CurrentAccessToken = null;
		}

		/// <summary>
		/// Answers GET requests about the signed-in user ("me" or the user's id): the user itself (id, name) and
		/// its picture, which the local user does not have (is_silhouette). Anything else is an error.
		/// </summary>
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null) {
			Result result = Graph(query);
			callback?.Invoke(result);
		}

		static Result Graph(string query) {
			AccessToken token = AccessToken.CurrentAccessToken;
			if (token == null) {
				return Result.Fail("Not logged in");
			}
			string path = query.Split('?')[0].Trim('/');
			string parameters = query.Contains("?") ? query.Substring(query.IndexOf('?') + 1) : string.Empty;
			string[] segments = path.Split('/');
			if (segments[0] != "me" && segments[0] != token.UserId) {
				return Result.Fail("Unknown object: " + segments[0]);
			}
			if (segments.Length == 1) {
				return new Result(new Dictionary<string, object> { { "id", token.UserId }, { "name", token.UserName } });
			}
			if (segments.Length == 2 && segments[1] == "picture") {
				if (Array.IndexOf(parameters.Split('&'), "redirect=false") >= 0) {
					return new Result(new Dictionary<string, object> { { "data", new Dictionary<string, object> { { "is_silhouette", true } } } });
				}
				return Result.Fail("The user has no picture");
			}
			return Result.Fail("Unknown path: " + path);
		}

		/// <summary>No one picks recipients, so the request comes back cancelled.</summary>
		public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null) {
			callback?.Invoke(Result.Cancel());
		}

		/// <summary>No one confirms the share dialog, so the share comes back cancelled.</summary>
		public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null) {
			callback?.Invoke(Result.Cancel());
		}
	}
}
