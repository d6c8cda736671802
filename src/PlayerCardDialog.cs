/*
 * Fills a player card from a TeamPlay player record: level circle, border color, experience,
 * avatar, highlight counts, a sorted list of caught fish, tournament stats and a grid of
 * sponsorship cells. LoadAndShowPlayer shows cards for players loaded on demand. It queues a wait
 * dialog and runs a caller-supplied loader. When the loader reports back, it swaps the wait dialog
 * for the PlayerCard prefab and calls Initialize with editable false. Avatars arrive
 * asynchronously, and SetPlayerFace records this in HasLoadedAvatar so SetCharacterInfo won't put
 * a generic face over a fetched one.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using Rebar;
using Rebar.Config;
using Rebar.Saving;
using Rebar.Sauron;
using Rebar.Sauron.TeamPlay;
using Rebar.Util;

/// <summary>
/// Used to display a player's level, global level leaderboard, fish caught, player stats, and tournament stats.
/// </summary>
public class PlayerCardDialog : Dialog
{
    /// <summary>
    /// One inspector row mapping a character type and skin color to a fallback face sprite;
    /// SetCharacterInfo takes the first matching row.
    /// </summary>
    [Serializable]
    public class CharacterSpriteEntry
    {
        public PlayerData.PlayerCharacterType Character;
        public PlayerData.PlayerSkinColor SkinColor;
        public Sprite Sprite;
    }

    public Image PlayerFace;
    public Text Name;
    public LevelCircle Level;
    public Text Experience;
    public GameObject EditButton;

    public GameObject PlayerHighlights;
    public Text TotalFish;
    public Text ChallengesCompleted;
    public Text AchievementsEarned;

    public GameObject NoFish;
    public GameObject FishList;
    public PlayerCardDialogFishRow LegendaryFishRow;
    public PlayerCardDialogFishRow MonsterFishRow;
    public PlayerCardDialogFishRow NormalFishRow;

    public GameObject TournamentInfo;
    public Text TournamentsEntered;
    public Text TournamentsPlaced;
    public Text TournamentsWon;
    public Text TournamentPoints;
    public Text CurrentSponsorBonus;
    public GameObject SponsorList;

    public Image Border;
    /// <summary>
    /// Indexed by (level - 1) mod 5, so at least five colors are needed; for example level 7 uses
    /// index 1.
    /// </summary>
    public Color[] BorderLevelColors;

    public CharacterSpriteEntry[] GenericCharacterSprites;

    private bool IsLocalPlayer;
    /// <summary>
    /// Set only by SetPlayerFace once a downloaded texture has been applied.
    /// </summary>
    private bool HasLoadedAvatar = false;

    /// <summary>
    /// loadPlayer receives a callback and must invoke it with the loaded player, or with null to
    /// report an unavailable profile; if it never calls back, the wait dialog stays until the
    /// player dismisses it.
    /// </summary>
    public static void LoadAndShowPlayer(Action<Action<Rebar.Sauron.TeamPlay.Player>> loadPlayer)
    {

        // We want the player card to except synchronously after we make
        // this call, so we're going to put up a wait message and handle
        // it in one of two ways when the load operation completes:
        // - remove the wait message and display the player card on success
        // - error or timeout: remove the wait dialog; return to calling scene

        var dialogChange = new PrefabDialogMessage("WaitDialog", (loadedObject) =>
        {
            var waitDialog = loadedObject.GetComponent<WaitDialog>();
            waitDialog.TitleText = null;
            waitDialog.Message = "Loading Player Profile...";
        });

        // Captured by both lambdas below; once the wait dialog's completion callback sets it, a
        // late load result is dropped instead of popping up a card.
        var canceled = false;

        MessageQueue.GameMessages.QueueMessage(dialogChange, (result) =>
        {
            // canceled by player... don't want to hide what could come back
            canceled = true;
        });

        // The loader may call back at once or later; the canceled check covers both cases.
        loadPlayer.Invoke((player) =>
        {
            if (!canceled)
            {
                // destroy the existing wait dialog
                MessageQueue.GameMessages.Remove(dialogChange);

                // display the dialog
                if (player != null)
                {
                    var playerCardDialogChange = new PrefabDialogMessage("PlayerCard", (dialog) =>
                    {
                        dialog.GetComponent<PlayerCardDialog>().Initialize(player, false);
                    });

                    MessageQueue.GameMessages.QueueMessage(playerCardDialogChange);
                }
                else
                {
                    // A null player is reported as a private profile, not as a connection problem.
                    MessageQueue.GameMessages.QueueAlert("Sorry, this player has not shared their profile.", "Player Not Found");
                }
            }
        });
    }

    public void Initialize(Rebar.Sauron.TeamPlay.Player player, bool editable = false)
    {
        int level = AldedexPlayer.GetLevel(player);
        int experience = AldedexPlayer.GetExperience(player);
        // A fraction of the current level, which also scales the level number through
        // LevelCircle.SetFill.
        float levelFill = RaputationCalculator.CurrentLevelProgressForExperience(experience);
        // Max maps level 0 or below to index 0; levels 1 to 5 use colors 0 to 4, then the cycle
        // repeats.
        Border.color = BorderLevelColors[Mathf.Max(0, (level - 1))%5];
        Level.LevelDisplay.text = level.ToString();
        Level.SetFill(levelFill);
        Title.text = AldedexPlayer.GetTitle(player);
        // Shows experience over the value TotalRaputationForLevel gives for the next level, with
        // thousands separators.
        Experience.text = String.Format("~ {0:N0}/{1:N0}", experience, RaputationCalculator.TotalRaputationForLevel(level + 1));

        SetCharacterInfo(AldedexPlayer.GetCharacter(player), AldedexPlayer.GetSkin(player), player.Name);

        IsLocalPlayer = player is Rebar.Sauron.TeamPlay.LocalPlayer;
        // LoadAndShowPlayer passes editable false, so the edit button only appears when a caller
        // initializes the local player's card with editable true.
        EditButton.gameObject.SetActive( IsLocalPlayer && editable );

        // The local player's face comes from Facebook if authenticated, else from game services;
        // remote players need a shared social image and a linked network, with Facebook preferred
        // over GooglePlus. Otherwise the generic sprite stays.
        if( IsLocalPlayer )
        {
            if( IdentityProviderFacebook.Instance.Authenticated )
            {
                AldedexPlayer.FetchFacebookAvatar( player, PlayerFace, null );
            }
            else if( GameServices.IsLoggedIn() )
            {
                GameServices.LoadPlayerAvatar( (tex) => { SetPlayerFace( tex ); } );
            }
        }
        else
        {
            if( player.DisplaySocialImage && player.SocialNetworkIDCount > 0 )
            {
                if( player.HasSocialNetwork( SocialNetwork.Facebook ) )
                {
                    AldedexPlayer.FetchFacebookAvatar( player, PlayerFace, null );
                }
                else if( player.HasSocialNetwork( SocialNetwork.GooglePlus ) )
                {
                    GameServices.LoadAvatar( player.GetSocialNetworkID( SocialNetwork.GooglePlus ), (tex) => { SetPlayerFace( tex ); } );
                }
            }
        }

        if( !AldedexPlayer.HasPlayerHighlights( player ) )
        {
            PlayerHighlights.SetActive( false );
        }
        else
        {
            TotalFish.text = AldedexPlayer.GetFishCount(player).ToString();
            ChallengesCompleted.text = AldedexPlayer.GetChallengesCompleted(player).ToString();
            AchievementsEarned.text = AldedexPlayer.GetAchievementsUnlocked(player).ToString();
        }

        var fish = AldedexPlayer.GetFish(player);

        if (fish.Count == 0)
        {
            NoFish.SetActive(true);
            FishList.SetActive(false);
        }
        else
        {
            NoFish.SetActive(false);
            FishList.SetActive(true);

            // We want legendary first, then monsters, then by size
            foreach(var entry in fish.OrderByDescending(e => e.Fish.Level).ThenByDescending(e => e.Fish.Scale) )
            {
                // Fish are sorted by level then scale, both descending; legendary name wins over
                // level when choosing the row template, and each row is cloned under its
                // template's parent.
                PlayerCardDialogFishRow row;
                if( !String.IsNullOrEmpty(entry.LegendaryName) )
                {
                    row = (PlayerCardDialogFishRow)Instantiate(LegendaryFishRow, LegendaryFishRow.transform.parent, false);
                }
                else if( entry.Fish.Level >= FishSize.Level.Monster )
                {
                    row = (PlayerCardDialogFishRow)Instantiate(MonsterFishRow, MonsterFishRow.transform.parent, false);
                }
                else
                {
                    row = (PlayerCardDialogFishRow)Instantiate(NormalFishRow, NormalFishRow.transform.parent, false);
                }
                row.SetFish(entry);
            }
            // Templates are hidden only after cloning, because Instantiate copies the active state
            // and clones of inactive templates would be hidden too.
            LegendaryFishRow.gameObject.SetActive(false);
            MonsterFishRow.gameObject.SetActive(false);
            NormalFishRow.gameObject.SetActive(false);
        }

        // Only the local player below the unlock level loses the tournament panel; remote players'
        // stats always show.
        if (IsLocalPlayer && AldedexPlayer.GetLevel(player) < TeamPlay.TournamentsUnlockLevel)
        {
            TournamentInfo.SetActive(false);
        }
        else
        {
            int tournamentsEntered = AldedexPlayer.GetTournamentsEntered(player);
            TournamentsEntered.text = tournamentsEntered.ToString();

            float ratio;

            // Avoids dividing by zero when no tournaments were entered.
            if (tournamentsEntered == 0)
            {
                ratio = 0f;
            }
            else
            {
                ratio = (float)AldedexPlayer.GetTournamentsPlaced(player) / (float)tournamentsEntered;
            }

            // For example 3 placements in 400 entries gives 0.0075, shown as "< 1%", while 1 in 4
            // gives 0.25, which P0 rounds to a whole percent.
            if (ratio <= 0f)
            {
                TournamentsPlaced.text = "0";
            }
            else if (ratio > 0f && ratio < 0.01)
            {
                TournamentsPlaced.text = "< 1%";
            }
            else
            {
                TournamentsPlaced.text = ratio.ToString("P0");
            }

            TournamentsWon.text = AldedexPlayer.GetTournamentsWon(player).ToString();
            TournamentPoints.text = AldedexPlayer.GetTournamentPoints(player).ToString();
        }

        var activeSponsors = AldedexPlayer.GetSponsors( player ).ToArray();
        var sponsorCells = SponsorList.GetComponentsInChildren<PlayerCardSponsorCell>();

        // Each active sponsor adds five percent; the integer product is divided as a float, so 3
        // sponsors give 0.15, shown as 15 percent.
        CurrentSponsorBonus.text = ( activeSponsors.Length * 5 / 100f ).ToString( "P0" );

        int i = 0;
        // Walks every configured Sponsorship by SortOrder, reusing existing cells in order and
        // cloning the first cell for extras, so at least one cell must exist under SponsorList.
        foreach(var sponsor in TackleBox.Instance.Inventory.GetItems<Sponsorship>().OrderBy(e => e.SortOrder) )
        {
            PlayerCardSponsorCell cell;
            if( i < sponsorCells.Length )
            {
                cell = sponsorCells[i];
            }
            else
            {
                cell = (PlayerCardSponsorCell)Instantiate( sponsorCells[0], sponsorCells[0].transform.parent, false );
            }

            // A sponsor counts as unlocked when Array.IndexOf finds it among the player's active
            // sponsors.
            cell.Initialize( sponsor, Array.IndexOf( activeSponsors, sponsor ) >= 0 );

            ++i;
        }

        // Cells beyond the number of configured sponsorships are hidden.
        for( ; i < sponsorCells.Length; ++i )
        {
            sponsorCells[ i ].gameObject.SetActive( false );
        }
    }

    private void SetCharacterInfo(PlayerData.PlayerCharacterType character, PlayerData.PlayerSkinColor skin, string name)
    {
        // Early alpha, defaulted to None, but now we assume people have created a character
        // This point is no longer a problem, but just in case...
        if (character == PlayerData.PlayerCharacterType.Undefined)
        {
            // Falling back to HumanMale keeps the sprite lookup able to find a face.
            character = PlayerData.PlayerCharacterType.HumanMale;
        }

        Name.text = name;

        // Don't overwrite the face if we've already started loading it
        if( !HasLoadedAvatar )
        {
            // With no matching entry, PlayerFace keeps whatever sprite it already has.
            var entry = GenericCharacterSprites.FirstOrDefault(e => e.Character == character && e.SkinColor == skin);

            if (entry != null)
            {
                PlayerFace.sprite = entry.Sprite;
            }
        }
    }

    private void SetPlayerFace(Texture2D tex)
    {
        // The this and PlayerFace checks cover the dialog being destroyed before an avatar load
        // returns; a null texture leaves the generic face.
        if( tex != null && this && PlayerFace )
        {
            var sprite = Sprite.Create( tex, new Rect( 0, 0, tex.width, tex.height ), new Vector2( 0.5f, 0.5f ) );

            PlayerFace.sprite = sprite;

            HasLoadedAvatar = true;
        }
    }

    public void DisplayNextLevelInfo()
    {
        // Only the local player's card opens next-level info; remote cards ignore the press.
        if( IsLocalPlayer )
        {
            RewardNotificationDialog.DisplayNextLevelInfo( AldedexSaveManager.Instance.CurrentSaveGame );
        }
    }

    public void EditPlayer()
    {
        // Reopens the player card after editing, via redisplayPlayerCard, and closes this one
        // meanwhile.
        CharacterAppearanceDialog.Show(AldedexSaveManager.Instance.CurrentSaveGame, redisplayPlayerCard: true);
        Dismiss();
    }
}
