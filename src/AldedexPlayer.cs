using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Rebar.Sauron.TeamPlay;
using Rebar.Util;
using Facebook.Unity;
using UnityEngine.UI;

/// <summary>
/// Contains extension methods and constants that make it easier to work with the data from a TeamPlay Player.
/// </summary>
public static class AldedexPlayer
{
	/// <summary>
	/// Returns the number of experience points the player has earned.
	/// </summary>
	/// <returns>The experience.</returns>
	/// <param name="player">Player.</param>
	public static int GetExperience(this Rebar.Sauron.TeamPlay.Player player)
	{
		// Every profile getter returns 0 when its key is absent. A new or partial profile reads as
		// all zero rather than failing.
		return player.ProfileData.Get("xp", 0);
	}
	
	/// <summary>
	/// Returns the numeric level determined by the player's experience
	/// </summary>
	/// <returns>The level.</returns>
	/// <param name="player">Player.</param>
	public static int GetLevel(this Rebar.Sauron.TeamPlay.Player player)
	{
		return RaputationCalculator.LevelForRaputation(player.GetExperience());
	}
	
	/// <summary>
	/// Gets a player-facing string describing the player's level and title.
	/// </summary>
	/// <returns>The title.</returns>
	/// <param name="player">Player.</param>
	public static string GetTitle(this Rebar.Sauron.TeamPlay.Player player)
	{
		int level = player.GetLevel();
		// Level 0 shows the title alone. Higher levels append the rank, as in "Title - Rank".
		if (level == 0)
		{
			return RaputationCalculator.TitleForLevel(level);
		}
		else
		{
			return string.Format("{0} - {1}", RaputationCalculator.TitleForLevel(level), RaputationCalculator.RankForLevel(level));
		}
	}

	/// <summary>
	/// Returns the number of tournaments the player has entered.
	/// </summary>
	/// <returns>The tournaments entered.</returns>
	/// <param name="player">Player.</param>
	public static int GetTournamentsEntered(this Rebar.Sauron.TeamPlay.Player player)
	{
		return player.ProfileData.Get("entered", 0);
	}
	
	/// <summary>
	/// Returns the number of tournaments the player has placed in.
	/// </summary>
	/// <returns>The tournaments placed.</returns>
	/// <param name="player">Player.</param>
	public static int GetTournamentsPlaced(this Rebar.Sauron.TeamPlay.Player player)
	{
		return player.ProfileData.Get("placed", 0);
	}
	
	/// <summary>
	/// Returns the number of tournaments the player has won.
	/// </summary>
	/// <returns>The tournaments won.</returns>
	/// <param name="player">Player.</param>
	public static int GetTournamentsWon(this Rebar.Sauron.TeamPlay.Player player)
	{
		return player.ProfileData.Get("won", 0);
	}
	
	/// <summary>
	/// Returns the player's tournament points.
	/// </summary>
	/// <returns>The tournament points.</returns>
	/// <param name="player">Player.</param>
	public static int GetTournamentPoints(this Rebar.Sauron.TeamPlay.Player player)
	{
		return player.ProfileData.Get("points", 0);
	}
	
	/// <summary>
	/// Returns a list of fish caught by the player for the player's highlights.
	/// </summary>
	/// <returns>The fish.</returns>
	/// <param name="player">Player.</param>
	public static List<FishCaughtData.FishCaughtEntry> GetFish(this Rebar.Sauron.TeamPlay.Player player)
	{
		var list = new List<FishCaughtData.FishCaughtEntry>();
		// Returns an empty list when ProfileData is null.
		if (player.ProfileData != null)
		{
			var fish = player.ProfileData.GetList("fish");
			foreach (var obj in fish)
			{
				// Entries that are not dictionaries are skipped. So are entries whose id is not
				// found in the tackle box.
				var dict = obj as Dictionary<string, object>;
				if (dict != null)
				{
					var fishId = dict.Get<string, string, object>("id", null);
					var tackleBox = TackleBox.Instance;
					var fishData = tackleBox.Fish.Get(fishId);
					if (fishData != null)
					{
						var level = (FishSize.Level)dict.Get<int, string, object>("level", 0);
						var scale = dict.Get<float, string, object>("scale", 0);
						var name = dict.Get("name", string.Empty);
						var fishEntry = new FishEntry(fishData, new FishSize(level, scale));
						// The stored highlight has no catch time, so the entry gets a default
						// DateTime and a null second argument.
						list.Add(new FishCaughtData.FishCaughtEntry(fishEntry, null, default(System.DateTime), name));
					}
				}
			}
		}
		
		return list;
	}
	
	
	/// <summary>
	/// Enumerates the sponsors held by the player
	/// </summary>
	/// <returns>The sponsors.</returns>
	/// <param name="player">Player.</param>
	public static IEnumerable<Sponsorship> GetSponsors(this Rebar.Sauron.TeamPlay.Player player)
	{
		ulong sponsors = player.ProfileData.Get("sponsors", 0ul);
		// A sponsorship's position after sorting by SortOrder is the bit index tested in the
		// stored mask; index 2 tests the third sponsorship. Changing SortOrder values changes
		// which sponsors an existing mask selects.
		return TackleBox.Instance.Inventory.GetItems<Sponsorship>().OrderBy(e => e.SortOrder).Where((sponsor,index) => BitSetUtil.IsBitSet(sponsors, index));
	}
	
	/// <summary>
	/// Returns the character type for the player profile.
	/// </summary>
	/// <returns>The character.</returns>
	/// <param name="player">Player.</param>
	public static PlayerData.PlayerCharacterType GetCharacter(this Rebar.Sauron.TeamPlay.Player player)
	{
		return (PlayerData.PlayerCharacterType)player.ProfileData.Get("character", 0);
	}
	
	/// <summary>
	/// Returns the skin color for the player profile.
	/// </summary>
	/// <returns>The skin.</returns>
	/// <param name="player">Player.</param>
	public static PlayerData.PlayerSkinColor GetSkin(this Rebar.Sauron.TeamPlay.Player player)
	{
		return (PlayerData.PlayerSkinColor)player.ProfileData.Get("skin", 0);
	}

	public static bool HasPlayerHighlights(this Rebar.Sauron.TeamPlay.Player player)
	{
		// Tests only that the key exists. A stored fish count of 0 still counts as having
		// highlights.
		return player.ProfileData.ContainsKey("fishcount");
	}

	/// <summary>
	/// Returns the number of fish the player has caught.
	/// </summary>
	/// <returns>The fish count.</returns>
	/// <param name="player">Player.</param>
	public static int GetFishCount(this Rebar.Sauron.TeamPlay.Player player)
	{
		return player.ProfileData.Get("fishcount", 0);
	}
	
	/// <summary>
	/// Returns the number of challenges the player has completed.
	/// </summary>
	/// <returns>The challenges completed.</returns>
	/// <param name="player">Player.</param>
	public static int GetChallengesCompleted(this Rebar.Sauron.TeamPlay.Player player)
	{
		return player.ProfileData.Get("challenges", 0);
	}
	
	/// <summary>
	/// Returns the number of achievements unlocked of the player.
	/// </summary>
	/// <returns>The achievements unlocked.</returns>
	/// <param name="player">Player.</param>
	public static int GetAchievementsUnlocked(this Rebar.Sauron.TeamPlay.Player player)
	{
		return player.ProfileData.Get("achievements", 0);
	}

	/// <summary>
	/// Fetches the Facebook avatar for the specified player. If needed
	/// </summary>
	/// <param name="player">Player.</param>
	/// <param name="rect">Requested size for the image.</param>
	/// <param name="callback">Callback to invoke upon success or failure.</param>
	public static void FetchFacebookAvatar(this Rebar.Sauron.TeamPlay.Player player, Rect rect, System.Action<Texture2D> callback)
	{
		// The callback is invoked once on every path, either directly or by being handed to
		// LoadPlayerAvatar. Here it gets null without any request.
		if (!player.DisplaySocialImage || !player.HasSocialNetwork(SocialNetwork.Facebook))
		{
			callback(null);
		}
		else
		{
			// Check if the local player
			string id;
			if (player is LocalPlayer)
			{
				// "me" resolves against the logged-in Facebook token, so no stored ID is needed
				// for the local player.
				id  = "me";
			}
			else
			{
				id = player.GetSocialNetworkID(SocialNetwork.Facebook);
			}
			// Load the picture
			FB.API("/" + id + "/picture?redirect=false&fields=is_silhouette", HttpMethod.GET, statusResponse =>
			{
				if (!string.IsNullOrEmpty(statusResponse.Error))
				{
					Debug.LogWarning("Unable to request profile picture state: " + statusResponse.Error);
					callback(null);
				}
				else
				{
					var fbResult = statusResponse.ResultDictionary;
					if (fbResult == null)
					{
						Debug.Log("Facebook returned unreadable text: " + statusResponse.RawResult);
						callback(null);
					}
					else
					{
						// A missing "data" object is treated as empty. is_silhouette then reads
						// false and the picture is requested.
						var fbData = fbResult.Get<IDictionary<string, object>, string, object>("data", null) ?? new Dictionary<string, object>();
						bool isSilhouette = fbData.Get("is_silhouette", false);
						if (!isSilhouette)
						{
							// The size is truncated to whole pixels; a 64.7 by 48.2 rect asks for
							// width=64&height=48.
							FB.API("/" + id + "/picture?width=" + (int)rect.width + "&height=" + (int)rect.height, HttpMethod.GET, imageResponse =>
							               {
								if (!string.IsNullOrEmpty(imageResponse.Error))
								{
									Debug.LogWarning("Unable to request profile picture: " + imageResponse.Error);
								}
								else if (imageResponse.Texture == null)
								{
									Debug.Log("Facebook returned invalid picture: " + imageResponse.RawResult);
								}
								else
								{
									callback(imageResponse.Texture);
									return;
								}

								// If we're here, fall back to the player's stored avatar.
								if (player is LocalPlayer)
								{
									Rebar.GameServices.LoadPlayerAvatar(callback);
								}
								else
								{
									callback(null);
								}
							});
						}
						else
						{
							callback(null);
						}
					}
				}
			});
		}
	}

	/// <summary>
	/// Fetches a Facebook avatar to the given image. Invokes resultCallback if non-null with true or false
	/// depending on whether the player has a Facebook avatar to display and loads it successfully.
	/// </summary>
	/// <param name="player">Player to load.</param>
	/// <param name="image">Image to load picture into.</param>
	/// <param name="resultCallback">Result callback, invoked with true if load succeeded or false if it failed.</param>
	public static void FetchFacebookAvatar(this Rebar.Sauron.TeamPlay.Player player, Image image, System.Action<bool> resultCallback)
	{
		player.FetchFacebookAvatar(image.GetPixelAdjustedRect(), tex => 
		{
			// The Unity object test skips an Image destroyed while the request was pending. The
			// result callback still reports whether a texture arrived.
			if (tex != null && image)
			{
				// The sprite covers the whole texture with a centred pivot.
				image.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
			}
			if (resultCallback != null)
			{
				resultCallback(tex != null);
			}
		});
	}
}
