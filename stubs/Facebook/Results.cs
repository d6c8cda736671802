// Stand-in for the Facebook SDK for Unity's result types (IResult, IGraphResult, IAppRequestResult, IShareResult, ILoginResult, AccessToken).
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace Facebook.Unity {
	public interface IResult {
		string Error { get; }
		IDictionary<string, object> ResultDictionary { get; }
		string RawResult { get; }
		bool Cancelled { get; }
	}

	public interface IGraphResult : IResult {
		Texture2D Texture { get; }
	}

	public interface IAppRequestResult : IResult {
		IEnumerable<string> To { get; }
	}

	public interface IShareResult : IResult {
	}

	public interface ILoginResult : IResult {
		AccessToken AccessToken { get; }
	}

	public class AccessToken {
		public static AccessToken CurrentAccessToken { get; internal set; }

		internal AccessToken(string tokenString, string userId, string userName) {
			TokenString = tokenString;
			UserId = userId;
			UserName = userName;
		}

		public string TokenString { get; private set; }
		public string UserId { get; private set; }
		// The name the Graph API answers for the user.
		internal string UserName { get; private set; }
	}

	/// <summary>One result type for every call: a dictionary answer, an error, or a cancellation.</summary>
	internal sealed class Result : IGraphResult, IAppRequestResult, IShareResult, ILoginResult {
		internal Result(IDictionary<string, object> result) {
			ResultDictionary = result;
			RawResult = JsonSerializer.Serialize(result);
		}

		internal static Result Fail(string error) {
			return new Result(new Dictionary<string, object> { { "error", error } }) { Error = error };
		}

		internal static Result Cancel() {
			return new Result(new Dictionary<string, object> { { "cancelled", true } }) { Cancelled = true };
		}

		public string Error { get; private set; }
		public IDictionary<string, object> ResultDictionary { get; private set; }
		public string RawResult { get; private set; }
		public bool Cancelled { get; private set; }
		/// <summary>
		/// Texture is always null and To always empty in this stub, whatever ResultDictionary
		/// holds; the Facebook SDK fills Texture from an image answer of a Graph call and To from
		/// the request's recipients.
		/// </summary>
		public Texture2D Texture { get { return null; } }
		public IEnumerable<string> To { get { return new string[0]; } }
		public AccessToken AccessToken { get; internal set; }

		public override string ToString() {
			return RawResult;
		}
	}
}
