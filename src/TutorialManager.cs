/*
 * Decides when each onboarding and "rescue" tutorial appears, and keeps which ones were seen as
 * bits in the save's preferences. Game code reports events through Step, sometimes with a context
 * object. Step either drives an animated prefab tutorial (BeginTutorial loads it, AdvanceTutorial
 * fires Animator triggers, FinishTutorial removes it and marks it seen) or plays a chain of dialog
 * steps through ShowTutorialMessageSequence, where each step's completion callback shows the next
 * one. Both paths share ActiveTutorial: CanStartTutorial refuses any new tutorial while it is set,
 * and IsActiveTutorial matches it by GameObject name. Tutorial start and end are announced through
 * NotificationCenter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using Rebar;
using Rebar.Config;
using Rebar.Util;

public class TutorialManager {
    /// <summary>
    /// Posted with this manager as sender and a dictionary whose TutorialKey entry holds the
    /// Tutorial value; see NotifyTutorialBegan and NotifyTutorialEnded.
    /// </summary>
    public const string TutorialBeganNotification = "TutorialBegan";
    public const string TutorialEndedNotification = "TutorialEnded";

    public const string TutorialKey = "tutorial";

    private SaveGame SaveGame;

    private Game CurrentGame;

    /// <summary>
    /// Saved EventSystem drag threshold while scrolling is disabled; -1 means nothing is saved, so
    /// DisableScrolling and EnableScrolling each act only once per pair.
    /// </summary>
    private int OldDragThreshold = -1;

    /// <summary>
    /// Set by DisplayShop and cleared at the end of every Step call, so it only affects the next
    /// Step call, where a ShopDisplayed step skips its rescue prompts.
    /// </summary>
    private bool JustDisplayedShopThroughTutorial = false;
    /// <summary>
    /// Animator of the prefab loaded by BeginTutorial; AdvanceTutorial fires triggers on it and
    /// FinishTutorial clears it.
    /// </summary>
    private Animator ActiveTutorialAnim;

    public TutorialManager(SaveGame saveGame) {
        SaveGame = saveGame;
    }

    public void StartGame(Game currentGame) {
        CurrentGame = currentGame;
    }

    /// <summary>
    /// Only clears when the ending game is the one currently held, so ending an older game after
    /// StartGame has set a newer one leaves the newer one in place.
    /// </summary>
    public void EndGame(Game game) {
        if (CurrentGame == game) {
            CurrentGame = null;
        }
    }

    public bool HasSeenTutorial(Tutorial tutorial) {
        // Each Tutorial enum value is used directly as a bit index into the saved ShownTutorials
        // bit set.
        return SaveGame.PreferencesData.ShownTutorials.IsBitSet(((int)tutorial));
    }

    /// <summary>
    /// Returns true only if the stored bit actually changed; passing seen = false clears the bit so
    /// the tutorial can run again.
    /// </summary>
    public bool SetHasSeenTutorial(Tutorial tutorial, bool seen = true) {
        if (HasSeenTutorial(tutorial) == seen) {
            return false;
        }
        SaveGame.PreferencesData.ShownTutorials.SetBit((int)tutorial, seen, -1);
        return true;
    }

    /// <summary>
    /// The tutorial lake counts as done once either of these two flags is set; SecondJigPattern and
    /// SecretHotSpot are only allowed after that.
    /// </summary>
    public bool TutorialLakeFinished() {
        return HasSeenTutorial(Tutorial.FishingPartTwo) || HasSeenTutorial(Tutorial.ClaimDialog);
    }

    /// <summary>
    /// Names used both as the prefab names that BeginTutorial loads and as the GameObject names
    /// IsActiveTutorial compares against, so a prefab and its tutorial must share the string.
    /// </summary>
    private static class Name {
        public const string Rods = "tutorial_rods";
        public const string Funds = "tutorial_funds";
        public const string ClaimDialog = "tutorial_claimdialog";
        public const string ChallengeCompleted = "tutorial_challengecompleted";
        public const string QuestLocation = "tutorial_questlocation";
        public const string TournamentList = "tutorial_tournamentlist";
        public const string TournamentPoster = "tutorial_tournamentposter";
        public const string UseLure = "tutorial_uselure";
        public const string NeedLure = "tutorial_needlure";
        public const string NeedLine = "tutorial_needline";
        public const string Hotspots = "tutorial_hotspots";
        public const string RescueShortRod = "tutorial_rescue_short_rod";
        public const string RescueHotspot = "tutorial_rescue_hotspot";
        public const string ShopLures = "tutorial_shoplures";
        public const string ShopLine = "tutorial_shopline";
        public const string ReeledIn = "tutorial_reeledin";
        public const string AboutToFlee = "tutorial_abouttoflee";
        public const string LiveWell = "tutorial_livewell";
        public const string RescueBuyLure = "tutorial_rescue_buy_lure";
        public const string RescueUpgrade = "tutorial_rescue_upgrade";
        public const string RescueJigging = "tutorial_rescue_jigging";
        public const string SecondJigging = "tutorial_second_jigging";
        public const string SecretHotspot = "tutorial_secret_hotspot";
        public const string RescueCanBuyLake = "tutorial_rescue_can_buy_lake";
        public const string RescueTournaments = "tutorial_rescue_tournaments";
        public const string CanBuyLake = "tutorial_can_buy_lake";
        public const string WatchForLicense = "tutorial_watch_for_license";
        public const string DailyCatchKeep = "tutorial_daily_catch_keep";
        public const string DailyCatchRelease = "tutorial_daily_catch_release";
        public const string OfferwallDelay = "tutorial_offerwalldelay";
        public const string LevelUp = "tutorial_levelup";
        public const string TipSheet = "tutorial_tipsheet";
        public const string NewLake = "tutorial_newlake";
        public const string Tournaments = "tutorial_tournaments";
        public const string ShopPurchase = "tutorial_shoppurchase";
        public const string Achievements = "tutorial_achievements";
        public const string ReplayReminder = "tutorial_replay_reminder";
        public const string UpgradingUser1_4 = "tutorial_upgradinguser1_4";
    }

    /// <summary>
    /// Central event entry point. Every case only starts a tutorial after CanStartTutorial passes,
    /// so repeated or overlapping events are mostly ignored. A break inside a case leaves the
    /// switch, but the flag reset after the switch still runs.
    /// </summary>
    public void Step(TutorialStep step, object context = null) {
        switch(step) {
        case TutorialStep.ChallengeCompleted: {
            // Marking FishingPartTwo here makes TutorialLakeFinished true from now on, which
            // unlocks the SecondJigPattern and SecretHotSpot tutorials.
            SetHasSeenTutorial(Tutorial.FishingPartTwo, true);
            // The first step is an invisible wait of 3.1 (the InvisibleActionTutorialStep delay),
            // which holds ActiveTutorial through a placeholder object before the message is shown.
            ShowTutorialMessageSequence(Tutorial.ChallengeCompleted, Name.ChallengeCompleted, false, () => {
                return new IDialogTutorialStep[] {
                    new InvisibleActionTutorialStep(null, 0, 3.1f),
                    new GUSDialogTutorialStep(TutorialScript.Instance["CHALLENGE_COMPLETED"])
                };
            });
        } break;
        case TutorialStep.ClaimDialogDisplayed: {
            // The claim walkthrough and the quest-location prefab are told apart by name, so only
            // whichever of them is active reacts here.
            AdvanceTutorial(Name.ClaimDialog, "Step1Complete");
            FinishTutorial(Tutorial.ActiveQuestLocation, Name.QuestLocation);
        } break;
        case TutorialStep.RewardClaimed: {
            AdvanceTutorial(Name.ClaimDialog, "Step2Complete");
        } break;
        case TutorialStep.ClaimDialogDismissed: {
            AdvanceTutorial(Name.ClaimDialog, "Step3Complete");
        } break;
        case TutorialStep.EndClaimTutorial: {
            FinishTutorial(Tutorial.ClaimDialog, Name.ClaimDialog);
        } break;
        case TutorialStep.TournamentListDisplayed: {
            ShowGUSTutorialMessage(Tutorial.TournamentList, Name.TournamentList, "TOURNAMENT_LIST");
        } break;
        case TutorialStep.TournamentPosterDisplayed: {
            ShowGUSTutorialMessage(Tutorial.TournamentPoster, Name.TournamentPoster, "TOURNAMENT_POSTER");
        } break;
        case TutorialStep.LoadoutDisplayed: {
            // Each Begin call checks CanStartTutorial on its own; UseLure always fails that check,
            // NeedLure and NeedLine start only when the selected lure or line count is zero, and
            // Hotspots only runs in a TournamentGame.
            BeginTutorial(Tutorial.UseLure, Name.UseLure);
            BeginTutorial(Tutorial.NeedLure, Name.NeedLure);
            BeginTutorial(Tutorial.NeedLine, Name.NeedLine);
            ShowGUSTutorialMessage(Tutorial.Hotspots, Name.Hotspots, "HOTSPOT");
            // Rescue prompts are only considered when nothing above has left an ActiveTutorial
            // set.
            if (ActiveTutorial == null) {
                // Since && binds tighter than ||, this reads: short-rod tutorial unseen, or (solo
                // game and hotspot rescue unseen).
                if (!HasSeenTutorial(Tutorial.ShortRod) || CurrentGame is SoloGame && !HasSeenTutorial(Tutorial.RescueHotspot)) {
                    LakeController lake = context as LakeController;
                    if (lake == null) {
                        break;
                    }
                    int index = lake.LakeCastArea.ActiveHotspot;
                    // Distance to the near edge of the active hotspot: for example, a cast area 40
                    // away with radius 5 gives 35, so a rod whose MaxDistance is 30 cannot reach
                    // it.
                    float distance = lake.LakeCastArea.CastAreas[index].Distance - lake.LakeCastArea.GetHotSpotRadius(index);
                    float lineLength = CurrentGame.Player.SelectedRod.MaxDistance;
                    bool isRodLineLongEnough = lineLength >= distance;
                    // Even when the rod is too short, the prompt only appears if the schedule says
                    // the player has probably forgotten; otherwise nothing is shown for the short
                    // rod.
                    if (!isRodLineLongEnough && SaveGame.Schedule.UserProbablyForgotTheyHaveAShortRod) {
                        // Repeatable, so the sequence end does not mark it seen; the HideForever
                        // step instead sets the seen bit to whether the player ticked hide
                        // forever. "OK" goes on to open the shop, "Later" ends the sequence.
                        ShowTutorialMessageSequence(Tutorial.ShortRod, Name.RescueShortRod, true, () => {
                            return new IDialogTutorialStep[] {
                                new GUSDialogTutorialStep(TutorialScript.Instance["RESCUE_SHORT_ROD"]),
                                new HideForeverDialogTutorialStep(new ConditionalDialogTutorialStep("Upgrade Your Rod?", string.Empty, "OK", "Later", 1, int.MaxValue), Tutorial.ShortRod, this),
                                new InvisibleActionTutorialStep(() => {
                                    DisplayShop(AldedexInventoryItems.GetDefaultRod(TackleBox.Instance.Inventory).GetStoreItem(SaveGame), "remindertutorial");
                                }, int.MaxValue)
                            };
                        });
                    } else if (isRodLineLongEnough && CurrentGame is SoloGame && SaveGame.Schedule.HotspotNotHitRecently) {
                        // Same layout as the short-rod rescue: "Yes" runs the lake's hotspot
                        // tutorial, "No" or hide forever ends the sequence.
                        ShowTutorialMessageSequence(Tutorial.RescueHotspot, Name.RescueHotspot, true, () => {
                            return new IDialogTutorialStep[] {
                                new GUSDialogTutorialStep(TutorialScript.Instance["RESCUE_HOTSPOT"]),
                                new HideForeverDialogTutorialStep(new ConditionalDialogTutorialStep("Do you want help with casting?", string.Empty, "Yes", "No", 1, int.MaxValue), Tutorial.RescueHotspot, this),
                                new InvisibleActionTutorialStep(lake.StartHotspotTutorial)
                            };
                        });
                    }
                }
            }
        } break;
        case TutorialStep.LuresDisplayed: {
            // Opening the lures list finishes NeedLure if it is the active prefab, which frees
            // ActiveTutorial so ShopLures can start next.
            FinishTutorial(Tutorial.NeedLure, Name.NeedLure);
            BeginTutorial(Tutorial.ShopLures, Name.ShopLures);
            // The UseLure prefab reacts only while it is still the active tutorial; the funnel
            // event is logged at the same moment.
            if (IsActiveTutorial(Name.UseLure)) {
                UserFunnel.ActivateFunnelEvent(UserFunnelEvent.OpenTacklebox);
                AdvanceTutorial(Name.UseLure, "Step1Complete");
            }
        } break;
        case TutorialStep.LinesDisplayed: {
            FinishTutorial(Tutorial.NeedLine, Name.NeedLine);
            ShowGUSTutorialMessage(Tutorial.ShopLine, Name.ShopLine, "SHOP_LINE");
        } break;
        case TutorialStep.OpenLureFilter: {
            AdvanceTutorial(Name.ShopLures, "Step2Complete");
        } break;
        case TutorialStep.ChooseLureFilter: {
            AdvanceTutorial(Name.ShopLures, "Step3Complete");
        } break;
        case TutorialStep.FinishLureTutorial: {
            FinishTutorial(Tutorial.ShopLures, Name.ShopLures);
        } break;
        case TutorialStep.ReeledIn: {
            ShowGUSTutorialMessage(Tutorial.ReeledIn, Name.ReeledIn, "REELED_IN");
        } break;
        case TutorialStep.AboutToFlee: {
            ShowGUSTutorialMessage(Tutorial.AboutToFlee, Name.AboutToFlee, "ABOUT_TO_FLEE");
        } break;
        case TutorialStep.LiveWellViewed: {
            ShowGUSTutorialMessage(Tutorial.LiveWell, Name.LiveWell, "LIVE_WELL");
        } break;
        case TutorialStep.ShopDisplayed: {
            // The shop was opened by DisplayShop from a tutorial step, so the rescue prompts below
            // are not shown again on top of it.
            if (JustDisplayedShopThroughTutorial) {
                // You just showed the tutorial yourself; no need to tell you about it!
                break;
            }
            // Context is the store item being shown, if any; items tagged "currency" skip both
            // rescue prompts.
            if (context is StoreItem) {
                StoreItem p = (StoreItem)context;
                if (p.HasTag("currency")) {
                    break; // Don't confuse the player with setting up a purchase while they're buying currency
                }
            }
            // Both rescues can be tried in one call, but the upgrade prompt is refused by
            // CanStartTutorial if the lure prompt has already set ActiveTutorial.
            if (SaveGame.Schedule.ShouldHavePurchasedLureByNowButHasNot) {
                ShowTutorialMessageSequence(Tutorial.RescueBuyLure, Name.RescueBuyLure, true, () => {
                    return new IDialogTutorialStep[] {
                        new GUSDialogTutorialStep(TutorialScript.Instance["RESCUE_BUY_LURE"]),
                        new HideForeverDialogTutorialStep(new ConditionalDialogTutorialStep("Try a new lure!", string.Empty, "OK", "Later", 1, int.MaxValue), Tutorial.RescueBuyLure, this),
                        new InvisibleActionTutorialStep(() => {
                            DisplayShop(AldedexInventoryItems.GetDefaultLure(TackleBox.Instance.Inventory).GetStoreItem(SaveGame), "remindertutorial");
                        })
                    };
                });
            }
            if (SaveGame.Schedule.ShouldHavePurchasedUpgradeByNowButHasNot) {
                ShowTutorialMessageSequence(Tutorial.RescueUpgradeRodReel, Name.RescueUpgrade, true, () => {
                    return new IDialogTutorialStep[] {
                        new GUSDialogTutorialStep(TutorialScript.Instance["RESCUE_UPGRADE_1"]),
                        new GUSDialogTutorialStep(TutorialScript.Instance["RESCUE_UPGRADE_2"]),
                        new HideForeverDialogTutorialStep(new ConditionalDialogTutorialStep("Upgrade your equipment!", string.Empty, "OK", "Later", 1, int.MaxValue), Tutorial.RescueUpgradeRodReel, this),
                        new InvisibleActionTutorialStep(() => {
                            DisplayShop(AldedexInventoryItems.GetDefaultRod(TackleBox.Instance.Inventory).GetStoreItem(SaveGame), "remindertutorial");
                        })
                    };
                });
            }
        } break;
        case TutorialStep.FundsDisplayed: {
            ShowGUSTutorialMessage(Tutorial.ExplainFunds, Name.Funds, "FUNDS");
        } break;
        case TutorialStep.RodsDisplayed: {
            ShowTutorialMessageSequence(Tutorial.ExplainRods, Name.Rods, false, () => {
                return new GUSDialogTutorialStep[] {
                    new GUSDialogTutorialStep(TutorialScript.Instance["RODS_1"]),
                    new GUSDialogTutorialStep(TutorialScript.Instance["RODS_2"]),
                    new GUSDialogTutorialStep(TutorialScript.Instance["RODS_3"])
                };
            });
        } break;
        case TutorialStep.PhaseChange: {
            // Phase tutorials only run in solo games; the context is the phase that was just
            // entered.
            SoloGame soloGame = CurrentGame as SoloGame;
            if (soloGame != null) {
                if (context is CastLinePhase) {
                    if (SaveGame.Schedule.JigNotCompletedRecently) {
                        ShowTutorialMessageSequence(Tutorial.RescueJigPattern, Name.RescueJigging, true, () => {
                            // The generator runs only after CanStartTutorial passes, so the lure
                            // pattern is read just before the sequence starts. A pattern of three
                            // swipes, for example, becomes "A...B...C" using each direction's enum
                            // name.
                            LureSwipeDirection[] pattern = CurrentGame.Player.SelectedLure.Pattern;
                            string[] patternStrings = new string[pattern.Length];
                            for(int i = 0; i < pattern.Length; ++i) {
                                patternStrings[i] = pattern[i].ToString();
                            }
                            return new IDialogTutorialStep[] {
                                new HideForeverDialogTutorialStep(new ConditionalDialogTutorialStep("Need help with fish attraction strategies?", string.Empty, "Yes", "No", 1, int.MaxValue), Tutorial.RescueJigPattern, this),
                                new GUSDialogTutorialStep(TutorialScript.Instance["RESCUE_JIGGING_1"]),
                                new GUSDialogTutorialStep(TutorialScript.Instance["RESCUE_JIGGING_2"].Format(string.Join("...", patternStrings))),
                                new GUSDialogTutorialStep(TutorialScript.Instance["RESCUE_JIGGING_3"]),
                                new GUSDialogTutorialStep(TutorialScript.Instance["RESCUE_JIGGING_4"]),
                                new GUSDialogTutorialStep(TutorialScript.Instance["RESCUE_JIGGING_5"]),
                                new GUSDialogTutorialStep(TutorialScript.Instance["RESCUE_JIGGING_6"]),
                                new GUSDialogTutorialStep(TutorialScript.Instance["RESCUE_JIGGING_7"]),
                                new GUSDialogTutorialStep(TutorialScript.Instance["RESCUE_JIGGING_8"]),
                            };
                        });
                    }
                } else if (context is JiggingPhase) {
                    // The generator unlocks the pattern and disables jigging input before the
                    // first message; the final invisible step turns input back on once both
                    // messages are done.
                    ShowTutorialMessageSequence(Tutorial.SecondJigPattern, Name.SecondJigging, false, () => {
                        JiggingPhase jigging = context as JiggingPhase;
                        jigging.UnlockCurrentLurePattern();
                        jigging.InputDisabled = true;
                        return new IDialogTutorialStep[] {
                            new GUSDialogTutorialStep(TutorialScript.Instance["SECOND_JIGGING_1"]),
                            new GUSDialogTutorialStep(TutorialScript.Instance["SECOND_JIGGING_2"]),
                            new InvisibleActionTutorialStep(() => {
                                jigging.InputDisabled = false;
                            })
                        };
                    });
                } else if (context is BeforeJiggingPhase && CurrentGame.LastCastResult.Hotspot == HotspotType.Secret) {
                    ShowGUSTutorialMessage(Tutorial.SecretHotSpot, Name.SecretHotspot, "SECRET_HOTSPOT");
                }
            }
        } break;
        case TutorialStep.GlobeMapDisplayed: {
            // Any locked lake whose first location unlocks at the next level counts. For example,
            // at level 4 a locked lake whose first location needs level 5 matches.
            if (!HasSeenTutorial(Tutorial.RescueCanBuyLake)) {
                int level = SaveGame.GameData.Player.Level;
                foreach(Lake lake in TackleBox.Instance.Lakes) {
                    if (SaveGame.Lakes.GetLakeStatus(lake) == LakeData.LocationStatus.Locked && lake.GetLocations()[0].UnlockLevel == level + 1) {
                        SetHasSeenTutorial(Tutorial.CanBuyLake, true);
                        // This overload takes the step array directly and does not consult
                        // CanStartTutorial, so the HasSeenTutorial check above is the only gate.
                        // CanBuyLake is marked seen first so the game-type selector will not
                        // repeat the buy-lake hint.
                        ShowTutorialMessageSequence(Tutorial.RescueCanBuyLake, Name.RescueCanBuyLake, new IDialogTutorialStep[] { new GUSDialogTutorialStep(
                            TutorialScript.Instance["RESCUE_BUY_LAKE"].Format(lake.Name)
                        ) });
                    }
                }
            }
            // Repeatable, so it can come back on later globe visits until the schedule stops
            // reporting a missed tournament.
            if (SaveGame.Schedule.HasNotEnteredTournamentRecently) {
                ShowGUSTutorialMessage(Tutorial.RescueEnterTournament, Name.RescueTournaments, "RESCUE_TOURNAMENTS", true);
            }
        } break;
        case TutorialStep.QuestAccepted: {
            BeginTutorial(Tutorial.ActiveQuestLocation, Name.QuestLocation);
        } break;
        case TutorialStep.GameTypeSelectorDisplayed: {
            Lake lake = context as Lake;
            // Context is assumed to be the Lake being chosen; it is dereferenced without a null
            // check below.
            if (SaveGame.Lakes.GetLakeStatus(lake) == LakeData.LocationStatus.Locked) {
                ShowGUSTutorialMessage(Tutorial.CanBuyLake, Name.CanBuyLake, "BUY_LAKE");
            }
            // The license hint needs a lake that has a short license, is not locked, and for which
            // the player holds no license.
            if (lake.ShortLicense != null && SaveGame.Lakes.GetLakeStatus(lake) != LakeData.LocationStatus.Locked && !SaveGame.Lakes.HasLicenseForLake(lake)) {
                ShowGUSTutorialMessage(Tutorial.WatchForLicense, Name.WatchForLicense, "WATCH_FOR_LICENSE");
            }
        } break;
        case TutorialStep.FishCaught: {
            // Fewer than 2 fish at lakeMinnetonka selects the new-user text: one fish gives
            // "DAILY_CATCH_NEW_USER", two or more gives the old-user text.
            bool newUser = SaveGame.GameData.Fish.GetFishCountAtLake("lakeMinnetonka") < 2;
            if (CanStartTutorial(Tutorial.KeepFish)) {
                ShowGUSTutorialMessage(Tutorial.KeepFish, Name.DailyCatchKeep, newUser ? "DAILY_CATCH_NEW_USER" : "DAILY_CATCH_OLD_USER");
                LakeController controller = context as LakeController;
                // Disabling Release leaves Keep as the only choice while the keep tutorial is
                // shown.
                controller.FishCaught.ReleaseButton.interactable = false;
            }
            // Only fish below the Large size level get the release tutorial, which disables Keep.
            // It cannot start while the keep tutorial is still active.
            if (CanStartTutorial(Tutorial.ReleaseFish) && CurrentGame.FishBucket.LastFish.Size.FishLevel < FishSize.Level.Large) {
                ShowGUSTutorialMessage(Tutorial.ReleaseFish, Name.DailyCatchRelease, "RELEASE_FISH");
                LakeController controller = context as LakeController;
                controller.FishCaught.KeepButton.interactable = false;
            }
        } break;
        case TutorialStep.FishKept:
        case TutorialStep.FishReleased: {
            FinishTutorial(Tutorial.KeepFish, Name.DailyCatchKeep);
            FinishTutorial(Tutorial.ReleaseFish, Name.DailyCatchRelease);
            // Either choice ends both daily-catch tutorials and turns both buttons back on,
            // undoing whichever one was disabled on catch.
            LakeController controller = context as LakeController;
            controller.FishCaught.KeepButton.interactable = true;
            controller.FishCaught.ReleaseButton.interactable = true;
        } break;
        case TutorialStep.DismissedOfferwall: {
            ShowGUSTutorialMessage(Tutorial.OfferwallDelay, Name.OfferwallDelay, "OFFERWALL");
        } break;
        case TutorialStep.LevelUp: {
            // The last step calls ContinueFTUETutorial, which moves the first-time flow on to the
            // shop purchase, the first game, or the claim walkthrough.
            ShowTutorialMessageSequence(Tutorial.LevelUp, Name.LevelUp, false, () => {
                return new IDialogTutorialStep[] {
                    new GUSDialogTutorialStep(TutorialScript.Instance["LEVEL_UP_1"]),
                    new InvisibleActionTutorialStep(() => {
                        UserFunnel.ActivateFunnelEvent(UserFunnelEvent.LevelUp);
                    }),
                    new GUSDialogTutorialStep(TutorialScript.Instance["LEVEL_UP_2"]),
                    new InvisibleActionTutorialStep(() => {
                        UserFunnel.ActivateFunnelEvent(UserFunnelEvent.GoGetLure);
                    }),
                    new InvisibleActionTutorialStep(ContinueFTUETutorial)
                };
            });
            // These three are gated by CanStartTutorial, so they are skipped while the level-up
            // sequence holds ActiveTutorial.
            ShowGUSTutorialMessage(Tutorial.TipSheet, Name.TipSheet, "TIP_SHEET");
            ShowGUSTutorialMessage(Tutorial.NewLake, Name.NewLake, "NEW_LAKE");
            ShowGUSTutorialMessage(Tutorial.Tournaments, Name.Tournaments, "TOURNAMENTS");
        } break;
        case TutorialStep.ChooseLure: {
            // Context is the Lure the player picked. Only the tutorial lure advances either
            // walkthrough, and each AdvanceTutorial call only acts on the prefab that is actually
            // active.
            if (IsActiveTutorial(Name.ShopPurchase) || IsActiveTutorial(Name.UseLure)) {
                AldedexStoreItemBundle tutorial = ShopTutorialPurchase;
                if (tutorial.PrimaryInventoryItem == ((Lure)context).ID) {
                    AdvanceTutorial(Name.ShopPurchase, "Step1Complete");
                    AdvanceTutorial(Name.UseLure, "Step2Complete");
                    if (IsActiveTutorial(Name.UseLure)) {
                        ((ShopController)Overlay.ActiveOverlay.Owner).Lures.BuyButton.gameObject.SetActive(false);
                        UserFunnel.ActivateFunnelEvent(UserFunnelEvent.SelectLureToUse);
                    } else {
                        UserFunnel.ActivateFunnelEvent(UserFunnelEvent.SelectLureToBuy);
                    }
                }
            }
        } break;
        case TutorialStep.LakeMapDisplayed: {
        } break;
        case TutorialStep.UseLure: {
            if (IsActiveTutorial(Name.UseLure)) {
                FinishTutorial(Tutorial.UseLure, Name.UseLure);
                UserFunnel.ActivateFunnelEvent(UserFunnelEvent.UseLure);
            }
        } break;
        case TutorialStep.AchievementsDisplayed: {
            ShowGUSTutorialMessage(Tutorial.Achievements, Name.Achievements, "ACHIEVEMENTS");
        } break;
        }
        // Cleared after every step, so a DisplayShop flag never outlives the next event.
        JustDisplayedShopThroughTutorial = false;
    }

    /// <summary>
    /// The first "lure" store item whose unlock variable equals 1. First throws if no such item
    /// exists, and the result is cast to a bundle.
    /// </summary>
    public AldedexStoreItemBundle ShopTutorialPurchase {
        get {
            return (AldedexStoreItemBundle)TackleBox.Instance.Store.GetItems("lure").First(item => TackleBox.Instance.GetIntValue(item.UnlockedVariable) == 1);
        }
    }

    /// <summary>
    /// Re-entered after each stage of the first-time flow, and each branch checks seen bits, so
    /// successive calls move from the shop purchase, to the first game, to the claim walkthrough.
    /// </summary>
    public void ContinueFTUETutorial() {
        // Needs a level above 0 and the tutorial lure to be purchasable; the shop opens on the
        // default lure and the purchase observer resumes this method.
        if (CanStartTutorial(Tutorial.HowToShop)) {
            // Start shop animation
            Overlay.ActiveOverlay.DismissOverlay();
            AldedexStoreItemBundle tutorial = ShopTutorialPurchase;
            DisplayShop(AldedexInventoryItems.GetDefaultLure(TackleBox.Instance.Inventory).GetStoreItem(SaveGame), "shoptutorial");
            NotificationCenter.DefaultCenter.AddObserver(ShopItemPurchased, ShopDisplayItem.ShopItemPurchasedNotification);
            // The label assignment that follows dereferences ActiveTutorial, so it relies on the
            // PrefabLoader callback in BeginTutorial having already run.
            BeginTutorial(Tutorial.HowToShop, Name.ShopPurchase);
            ((Text)ActiveTutorial.transform.Find("Message1/DialogBox/Speech/LureNameContainer/LureName").GetComponent<Text>()).text = TackleBox.Instance.Inventory.Get(tutorial.PrimaryInventoryItem).Name;
        } else if (CanStartTutorial(Tutorial.ToFirstGame)) {
            // Marked seen before starting the game so that the next call to this method goes to
            // the final branch.
            SetHasSeenTutorial(Tutorial.ToFirstGame);
            Lake lake = TackleBox.Instance.Lakes.Get("lakeMinnetonka");
            LakeLocation location = TackleBox.Instance.LakeLocations.Get("lakeMinnetonkaSpot0");
            DownloadingSceneController.StartGameAfterDownload(new SoloGame(SaveGame, lake, location, GameTime.Now), LevelDownloadAllowance.Always);
        } else {
            // Each call here passes through CanStartTutorial. ReplayReminder always fails that
            // check, and UpgradingUser1_4 is skipped for users who had ReturningUser1_4 marked in
            // BecomeCurrentGame.
            BeginTutorial(Tutorial.ClaimDialog, Name.ClaimDialog);
            ShowGUSTutorialMessage(Tutorial.ReplayReminder, Name.ReplayReminder, "REPLAY_TUTORIAL", false, GUSFlags.BottomRight);
            ShowTutorialMessageSequence(Tutorial.ReturningUser1_4, Name.UpgradingUser1_4, false, () => {
                return new MessageTutorialStep[] {
                    new MessageTutorialStep(new PrefabDialogMessage("UpgradingUser1_4Dialog"))
                };
            });
        }
    }

    private void ShopItemPurchased(Notification note) {
        // Only a lure purchase resumes the walkthrough and removes the observer; a non-lure
        // purchase leaves it waiting for the lure.
        AldedexStoreItemBundle item = note.UserInfo.Get("item", (AldedexStoreItemBundle)null);
        // The purchased item is looked up by its primary inventory item to tell lures from other
        // purchases.
        InventoryItem tutorial = TackleBox.Instance.Inventory.Get(item.PrimaryInventoryItem);
        if (tutorial is Lure) {
            NotificationCenter.DefaultCenter.RemoveObserver(this, ShopDisplayItem.ShopItemPurchasedNotification);
            Overlay.ActiveOverlay.DismissOverlay();
            if (IsActiveTutorial(Name.ShopPurchase)) {
                FinishTutorial(Tutorial.HowToShop, Name.ShopPurchase);
                UserFunnel.ActivateFunnelEvent(UserFunnelEvent.PurchaseLure);
            }
            // Called even if ShopPurchase is no longer active, so the flow still moves on after a
            // lure purchase.
            ContinueFTUETutorial();
        }
    }

    /// <summary>
    /// Sets the flag first so the ShopDisplayed step caused by this display does not show rescue
    /// prompts over the shop.
    /// </summary>
    void DisplayShop(StoreItem itemToDisplay, string source = "remindertutorial") {
        JustDisplayedShopThroughTutorial = true;
        Overlay.ActiveOverlay.DisplayShop(source, itemToDisplay);
    }

    /// <summary>
    /// The GameObject of the current tutorial, either a loaded prefab or the object returned by a
    /// dialog step; its name identifies which tutorial it is.
    /// </summary>
    public GameObject ActiveTutorial { get; private set; }

    private bool IsActiveTutorial(string name) {
        return ActiveTutorial != null && ActiveTutorial.name == name;
    }

    /// <summary>
    /// Raising the drag threshold to 10000 pixels stops drags from turning into scrolls. The
    /// original value is saved only if nothing is already stored.
    /// </summary>
    void DisableScrolling() {
        if (OldDragThreshold == -1 && EventSystem.current != null) {
            OldDragThreshold = EventSystem.current.pixelDragThreshold;
            EventSystem.current.pixelDragThreshold = 10000;
        }
    }

    /// <summary>
    /// Restores only when a value was saved, then resets the sentinel so a later DisableScrolling
    /// can save again.
    /// </summary>
    void EnableScrolling() {
        if (OldDragThreshold > -1 && EventSystem.current != null) {
            EventSystem.current.pixelDragThreshold = OldDragThreshold;
            OldDragThreshold = -1;
        }
    }

    /// <summary>
    /// Rejects seen tutorials and any start while another tutorial is active, then applies
    /// per-tutorial conditions. Cases that break fall through to the final return false, and
    /// unlisted tutorials are allowed.
    /// </summary>
    private bool CanStartTutorial(Tutorial tutorial) {
        if (HasSeenTutorial(tutorial)) {
            return false;
        }
        if (ActiveTutorial != null) {
            return false;
        }

        switch(tutorial) {
        case Tutorial.LevelUp:
            return SaveGame.GameData.Player.Level > 0;
        case Tutorial.TipSheet: {
            // If the player already owns a valid tip sheet, the tutorial is marked seen as a side
            // effect and refused; otherwise it is allowed once the tip sheet's store item is
            // unlocked.
            ExpirableItem item = TackleBox.Instance.Expirables.Get("tipSheet");
            if (AldedexExpirableItems.HasTipSheet(SaveGame.Expirables, GameTime.Now)) {
                SetHasSeenTutorial(Tutorial.TipSheet, true);
                return false;
            }
            StoreItem storeItem = item.GetStoreItem();
            return storeItem.GetUnlocked(SaveGame);
        }
        case Tutorial.NewLake: {
            int level = SaveGame.GameData.Player.Level;
            // Only at exactly the level where lakePowell's first location unlocks. It is also
            // refused if any location above that level is already permanently unlocked, which
            // means the player bought ahead.
            if (level != TackleBox.Instance.Lakes.Get("lakePowell").GetLocations()[0].UnlockLevel) {
                return false;
            }
            foreach(LakeLocation location in TackleBox.Instance.LakeLocations) {
                if(location.UnlockLevel > level && SaveGame.Lakes.GetPermanentLocationStatus(location) != LakeData.LocationStatus.Locked) {
                    return false;
                }
            }
            return true;
        }
        case Tutorial.HowToShop:
            // Requires the ShopTutorialPurchase lure to be purchasable with the player's current
            // save.
            return SaveGame.GameData.Player.Level > 0 && ShopTutorialPurchase.CanPurchase(SaveGame);
        case Tutorial.ToFirstGame:
            return SaveGame.GameData.Player.Level > 0;
        case Tutorial.UseLure:
            // No way to fulfill this tutorial
            break;
        case Tutorial.Tournaments:
            return SaveGame.TeamPlay.TournamentsAvailable;
        case Tutorial.Hotspots:
            // The hotspot hint is limited to tournament games.
            return CurrentGame is TournamentGame;
        case Tutorial.Achievements:
            break; // No way to fulfill this tutorial
        case Tutorial.WatchForLicense:
            return HasSeenTutorial(Tutorial.ToFirstGame);
        case Tutorial.NewUserBundle:
            break; // No way to fulfill this tutorial
        case Tutorial.ReplayReminder:
            break; // No way to fulfill this tutorial
        case Tutorial.NeedLine:
        case Tutorial.NeedLure: {
            // Checks the currently selected lure or line: a count of 0 in the save's inventory
            // allows the hint.
            String id = (tutorial == Tutorial.NeedLure) ? CurrentGame.Player.SelectedLure.ID : CurrentGame.Player.SelectedLine.ID;
            return SaveGame.Inventory[id] == 0;
        }
        case Tutorial.ExplainRods:
        case Tutorial.ExplainFunds:
            break; // No way to fulfill this tutorial
        case Tutorial.ClaimDialog:
            // Allowed only while at least one unclaimed challenge award exists.
            return SaveGame.GameData.UnclaimedAwards.Any(e => e.AwardType == UnclaimedAwardData.UnclaimedAwardType.Challenge);
        case Tutorial.RescueJigPattern:
            return CurrentGame is SoloGame && !(CurrentGame is TutorialGame);
        case Tutorial.RescueHotspot:
            return SaveGame.GameData.Player.Level >= 2;
        case Tutorial.SecondJigPattern:
        case Tutorial.SecretHotSpot:
            return TutorialLakeFinished();
        default:
            return true;
        }
        return false;
    }

    private void NotifyTutorialBegan(Tutorial tutorial) {
        NotificationCenter.DefaultCenter.PostNotification(TutorialBeganNotification, this, new Dictionary<string, object> {
            { TutorialKey, tutorial }
        });
    }

    private void NotifyTutorialEnded(Tutorial tutorial) {
        NotificationCenter.DefaultCenter.PostNotification(TutorialEndedNotification, this, new Dictionary<string, object> {
            { TutorialKey, tutorial }
        });
    }

    /// <summary>
    /// Builds a one-message sequence from the script entry messageID with optional GUS placement
    /// flags.
    /// </summary>
    private void ShowGUSTutorialMessage(Tutorial tutorial, String name, String messageID, bool repeatable = false, GUSFlags flags = GUSFlags.None) {
        if (!CanStartTutorial(tutorial)) {
            return;
        }
        IDialogTutorialStep step = new GUSDialogTutorialStep(TutorialScript.Instance[messageID], flags);
        ShowTutorialMessageSequence(tutorial, name, new IDialogTutorialStep[] { step }, repeatable: repeatable);
    }

    private void ShowTutorialMessage(Tutorial tutorial, String name, String message, String title, bool repeatable = false) {
        if (!CanStartTutorial(tutorial)) {
            return;
        }
        IDialogTutorialStep step = new SimpleDialogTutorialStep(message, title);
        // Repeatable messages are wrapped so the dialog offers hide forever, which sets the seen
        // bit when chosen.
        if (repeatable) {
            step = new HideForeverDialogTutorialStep(step, tutorial, this);
        }
        ShowTutorialMessageSequence(tutorial, name, new IDialogTutorialStep[] { step }, repeatable: repeatable);
    }

    /// <summary>
    /// Checks CanStartTutorial before calling the generator, so any side effects in the generator
    /// happen only when the tutorial really starts.
    /// </summary>
    private void ShowTutorialMessageSequence(Tutorial tutorial, String name, bool repeatable, Func<IDialogTutorialStep[]> messageGenerator) {
        if (!CanStartTutorial(tutorial)) {
            return;
        }
        IDialogTutorialStep[] messages = messageGenerator();
        ShowTutorialMessageSequence(tutorial, name, messages, repeatable: repeatable);
    }

    /// <param name="previousResult">The result from the previous step. Used only to provide the initial result, if any, for this step</param>
    private void ShowTutorialMessageSequence(Tutorial tutorial, String name, IDialogTutorialStep[] messages, int index = 0, object previousResult = null, bool repeatable = false) {
        // Indexes run past the end either normally or through a huge advance. For example, index 1
        // with advance int.MaxValue gives 1 + 1 + 2147483647, which wraps negative in the default
        // unchecked context, so the index < 0 check also ends the sequence. An empty array ends
        // immediately and never posts a began notification.
        if (index < 0 || index >= messages.Length) {
            // Repeatable sequences leave the seen bit alone; any HideForever step in them has
            // already set it.
            if (!repeatable) {
                SetHasSeenTutorial(tutorial, true);
            }
            NotifyTutorialEnded(tutorial);
            return;
        }
        if (index == 0) {
            NotifyTutorialBegan(tutorial);
        }
        // The callback clears ActiveTutorial only if it still belongs to this sequence, then shows
        // index + 1 + advance. An advance of 0 means the next step.
        Component step = messages[index].Show(previousResult, (object result, int advance) => {
            if (ActiveTutorial != null && ActiveTutorial.name == name) {
                ActiveTutorial = null;
            }
            ShowTutorialMessageSequence(tutorial, name, messages, index + 1 + advance, result, repeatable);
        });
        // Steps that finish synchronously and return null leave ActiveTutorial as the recursive
        // call set it, instead of overwriting it.
        if (step) {
            ActiveTutorial = step.gameObject;
            ActiveTutorial.name = name;
        }
    }

    /// <summary>
    /// Prefab tutorials stay up until FinishTutorial is called with the same name; scrolling stays
    /// disabled until then.
    /// </summary>
    private void BeginTutorial(Tutorial tutorial, string name) {
        if (!CanStartTutorial(tutorial)) {
            return;
        }
        DisableScrolling();
        NotifyTutorialBegan(tutorial);
        // EventSystem.current is cleared until the prefab callback runs, and the callback restores
        // the saved system before instantiating.
        EventSystem oldEventSystem = EventSystem.current;
        // We're only using the ActiveTutorialAnim on the tutorials we show here; no input is taken anyway
        if (oldEventSystem != null) {
            EventSystem.current = null;
        }
        PrefabLoader.Load(name, (GameObject loadedObject) => {
            EventSystem.current = oldEventSystem;
            GameObject instance = UnityEngine.Object.Instantiate(loadedObject);
            // Canvases in the prefab are set up for the overlay camera, and the instance is
            // renamed so IsActiveTutorial can match it.
            Overlay.ActiveOverlay.SetupForOverlayCamera(instance.GetComponentsInChildren<Canvas>());
            instance.name = name;
            ActiveTutorial = instance;
            ActiveTutorialAnim = instance.GetComponent<Animator>();
            if(ActiveTutorialAnim) {
                // Animator state behaviours implementing CustomTutorialInterface get this manager
                // so they can call back into it.
                foreach(CustomTutorialInterface i in ActiveTutorialAnim.GetBehaviours<CustomTutorialInterface>()) {
                    i.Initialize(this);
                }
            }
        });
    }

    /// <summary>
    /// Uses the Animator captured in BeginTutorial and does nothing unless the named tutorial is
    /// the active one.
    /// </summary>
    private void AdvanceTutorial(string name, string trigger) {
        if (IsActiveTutorial(name)) {
            ActiveTutorialAnim.SetTrigger(trigger);
        }
    }

    private void FinishTutorial(Tutorial tutorial, string name) {
        if (IsActiveTutorial(name)) {
            // Removes every observer registered by this manager, including ShopItemPurchased.
            NotificationCenter.DefaultCenter.RemoveObserver(this);
            EnableScrolling();
            SetHasSeenTutorial(tutorial, true);
            if(ActiveTutorial) {
                Dialog dialog = ActiveTutorial.GetComponent<Dialog>();
                // Dialog-based tutorials are dismissed through their Dialog; anything else is
                // destroyed outright.
                if(dialog) {
                    dialog.Dismiss();
                } else {
                    UnityEngine.Object.Destroy(ActiveTutorial);
                }
                ActiveTutorial = null;
            }
            ActiveTutorialAnim = null;
            // Ending the claim walkthrough lets the level-up screen show if the save calls for it.
            switch(tutorial) {
            case Tutorial.ClaimDialog:
                LevelUpController.DisplayIfNecessary(SaveGame);
                break;
            }
            NotifyTutorialEnded(tutorial);
        }
    }

    /// <summary>
    /// Tells the tutorial manager it's time to pretend the user has always been playing with the new UI.
    /// </summary>
    public void BecomeCurrentGame() {
        // Shenanigans for existing users:
        if (HasSeenTutorial(Tutorial.ClaimDialog) && !HasSeenTutorial(Tutorial.FishingPartTwo)) {
            // Existing users who finished the claim dialog but lack FishingPartTwo get every
            // first-time tutorial marked seen so the new flow does not replay for them.
            SetHasSeenTutorial(Tutorial.FishingPartTwo);
            SetHasSeenTutorial(Tutorial.LevelUp);
            SetHasSeenTutorial(Tutorial.HowToShop);
            SetHasSeenTutorial(Tutorial.ToFirstGame);
            SetHasSeenTutorial(Tutorial.UseLure);
            SetHasSeenTutorial(Tutorial.ReplayReminder);
            SetHasSeenTutorial(Tutorial.SecondJigPattern);
            // Passing a bool here sets Tournaments seen only when a team-play player ID exists; a
            // zero ID clears the bit.
            SetHasSeenTutorial(Tutorial.Tournaments, SaveGame.GameData.TeamPlay.PlayerID != 0);
            SetHasSeenTutorial(Tutorial.ChallengeCompleted);
            // CanStartTutorial marks TipSheet seen on its own when a tip sheet is owned; otherwise
            // it is marked here only if unlocked and no tutorial is active.
            if (CanStartTutorial(Tutorial.TipSheet)) {
                SetHasSeenTutorial(Tutorial.TipSheet);
            }
        } else {
            // Every other user has the UpgradingUser1_4 dialog suppressed.
            SetHasSeenTutorial(Tutorial.ReturningUser1_4);
        }
    }

    /// <summary>
    /// Tells the tutorial manager this current game is no longer the same instance it was when the tutorial was 
    /// active and needs to be cleaned up.
    /// </summary>
    public void ResignCurrentGame() {
        // Drops the purchase observer and destroys any tutorial object left from the previous game
        // instance.
        NotificationCenter.DefaultCenter.RemoveObserver(this);
        if(ActiveTutorial) {
            UnityEngine.Object.Destroy(ActiveTutorial);
        }
    }

    /// <summary>
    /// result is handed to the next step's Show; advance is the number of extra steps to skip
    /// beyond the next one.
    /// </summary>
    private delegate void TutorialStepCompletion(object result, int advance);

    /// <summary>
    /// Show displays the step and returns the component that represents it on screen, or null if it
    /// finished at once. It must call onComplete exactly when the step is done.
    /// </summary>
    private interface IDialogTutorialStep {
        Component Show(object previousResult, TutorialStepCompletion onComplete);
    }

    /// <summary>
    /// Lets a wrapper such as AutoDismissTutorialStep close the step from outside.
    /// </summary>
    private interface IDismissableDialogTutorialStep : IDialogTutorialStep {
        void Dismiss();
    }

    /// <summary>
    /// Plain alert with a single OK button; closing it always moves to the next step.
    /// </summary>
    private class SimpleDialogTutorialStep : IDialogTutorialStep, IDismissableDialogTutorialStep {
        readonly string Message;
        readonly string Title;
        Dialog ActiveDialog;

        public SimpleDialogTutorialStep(string message, string title) {
            Message = message;
            Title = title;
        }

        public Component Show(object previousResult, TutorialStepCompletion onComplete) {
            // The returned Dialog becomes ActiveTutorial and is kept so Dismiss can close it.
            return ActiveDialog = Dialog.ShowAlert(MessageQueue.DialogRoot, Message, Title, "OK", null, null, ((Dialog dialog, DialogResult result) => {
                onComplete(null, 0);
            }));
        }

        public void Dismiss() {
            if (ActiveDialog) {
                ActiveDialog.Dismiss();
                ActiveDialog = null;
            }
        }
    }

    /// <summary>
    /// Shows a GUS speech message; when it finishes, the sequence moves on by one step.
    /// </summary>
    private class GUSDialogTutorialStep : IDialogTutorialStep, IDismissableDialogTutorialStep {
        readonly GUSMessage Message;
        readonly GUSFlags Flags;

        public GUSDialogTutorialStep(GUSMessage message, GUSFlags flags = GUSFlags.None) {
            Message = message;
            Flags = flags;
        }

        public Component Show(object previousResult, TutorialStepCompletion onComplete) {
            return GUSDialog.MakeGUSSay(Message, 0, Flags, () => {
                onComplete(null, 0);
            });
        }

        public void Dismiss() {
            // Showing a null message is how this step removes the current GUS message.
            GUSDialog.MakeGUSSay(null);
        }
    }

    /// <summary>
    /// Wraps another step so its Dialog offers hide forever. When the step completes, the
    /// tutorial's seen bit is set to the hide-forever choice.
    /// </summary>
    private class HideForeverDialogTutorialStep : IDialogTutorialStep {
        IDialogTutorialStep WrappedStep;
        Tutorial ToMarkAsViewed;
        TutorialManager Owner;
        Dialog WrappedDialog;

        public HideForeverDialogTutorialStep(IDialogTutorialStep wrappedStep, Tutorial toMarkAsViewed, TutorialManager owner) {
            WrappedStep = wrappedStep;
            ToMarkAsViewed = toMarkAsViewed;
            Owner = owner;
        }

        public Component Show(object previousResult, TutorialStepCompletion onComplete) {
            Component ret = WrappedStep.Show(previousResult, (object result, int advance) => {
                // Reads the dialog captured after Show returned. A wrapped step without a Dialog
                // is treated as not hidden.
                bool hideForever = WrappedDialog != null && WrappedDialog.HideForever;
                // When hide forever is not ticked, this clears the bit, so a repeatable rescue can
                // appear again later.
                Owner.SetHasSeenTutorial(ToMarkAsViewed, hideForever);
                // Hide forever ends the whole sequence through the overflow path; otherwise the
                // wrapped step's advance passes through.
                onComplete(result, hideForever ? int.MaxValue : advance);
            });
            // Only a wrapped step that returns a Dialog gets the hide-forever option; other steps
            // just log a warning.
            WrappedDialog = ret.gameObject.GetComponent<Dialog>();
            if (WrappedDialog == null) {
                Debug.LogWarning("Invalid wrapped tutorial step for hiding " + ToMarkAsViewed + " forever");
            } else {
                WrappedDialog.HideForeverAvailable = true;
            }
            return ret;
        }
    }

    /// <summary>
    /// Runs code between dialog steps without showing anything, optionally after a delay, then
    /// advances by Advance.
    /// </summary>
    private class InvisibleActionTutorialStep : IDialogTutorialStep {
        readonly Action Action;
        readonly int Advance;
        float DismissDelay;

        GameObject placeholder;

        public InvisibleActionTutorialStep(Action action, int advance = 0, float delay = 0f) {
            Action = action;
            Advance = advance;
            DismissDelay = delay;
        }

        /// <summary>
        /// The action runs before the sequence continues. The placeholder is destroyed after
        /// onComplete, and by then the callback has already cleared it as ActiveTutorial.
        /// </summary>
        void Finish(TutorialStepCompletion onComplete) {
            if (Action != null) {
                Action();
            }
            onComplete(null, Advance);
            if (placeholder) {
                UnityEngine.Object.Destroy(placeholder);
            }
        }

        public Component Show(object previousResult, TutorialStepCompletion onComplete) {
            // A delayed step returns a placeholder so ActiveTutorial stays set during the wait and
            // blocks other tutorials. DontDestroyOnLoad keeps it alive through scene loads.
            if (DismissDelay > 0f) {
                ThreadingUtil.Instance.RunLater(() => Finish(onComplete), DismissDelay);
                // This is a little hacky/suboptimal. Tutorial manager expects each step to return some object
                // to attach to, but for this not-a-step there isn't really anything. So, just make some
                // random magic object and return that.
                placeholder = new GameObject();
                UnityEngine.Object.DontDestroyOnLoad(placeholder);
                return placeholder.transform;
            } else {
                // With no delay, the step finishes inside Show and returns null, so the sequence
                // has already moved on before Show returns.
                Finish(onComplete);
                return null;
            }
        }
    }

    /// <summary>
    /// Two-button alert that branches the sequence: option A and option B each jump by their own
    /// step count.
    /// </summary>
    private class ConditionalDialogTutorialStep : IDialogTutorialStep {
        readonly String Message;
        readonly String Title;
        readonly string OptionA;
        readonly string OptionB;
        readonly int AdvanceA;
        readonly int AdvanceB;

        /// <summary>
        /// The advance values count steps from this one, so 1 means the next step and int.MaxValue
        /// ends the sequence.
        /// </summary>
        public ConditionalDialogTutorialStep(String message, String title, string optionA, string optionB, int advanceA = 1, int advanceB = int.MaxValue) {
            Message = message;
            Title = title;
            OptionA = optionA;
            OptionB = optionB;
            // One is subtracted because the sequence adds its own +1. For example, advanceA = 2 is
            // stored as 1, which skips one step; advanceB = int.MaxValue becomes int.MaxValue - 1,
            // which still pushes the index past the end.
            AdvanceA = advanceA - 1;
            AdvanceB = advanceB - 1;
        }

        /// <summary>
        /// Any result other than A, including a dismissal, takes the B branch.
        /// </summary>
        public Component Show(object previousResult, TutorialStepCompletion onComplete) {
            return Dialog.ShowAlert(MessageQueue.DialogRoot, Message, Title, OptionA, OptionB, null, (Dialog ignored, DialogResult result) => {
                if (result == DialogResult.A) {
                    onComplete.Invoke(null, AdvanceA);
                } else {
                    onComplete.Invoke(null, AdvanceB);
                }
            });
        }
    }

    /// <summary>
    /// Shows a queueable message with this step as its queue, so the message's dismissal callback
    /// completes the step.
    /// </summary>
    private class MessageTutorialStep : IDialogTutorialStep, IDismissableDialogTutorialStep, IQueueableMessageDisplayer {
        readonly IQueueableMessage Message;
        TutorialStepCompletion OnComplete;

        public MessageTutorialStep(IQueueableMessage message) {
            Message = message;
        }

        public Component Show(object previousResult, TutorialStepCompletion onComplete) {
            OnComplete = onComplete;
            // Setting Queue before Show routes MessageDismissed back to this step.
            Message.Queue = this;
            Message.Show();
            Transform root = MessageQueue.DialogRoot.transform;
            // Assumes the message just shown is the last child under the dialog root, and returns
            // it as the step's object.
            return root.GetChild(root.childCount - 1);
        }

        public void MessageDismissed(IQueueableMessage closedMessage, DialogResult result, Dictionary<string, object> userInfo = null) {
            // The message's userInfo becomes the result handed to the next step.
            OnComplete(userInfo, 0);
        }

        /// <summary>
        /// Hiding by hand also completes the step, so the sequence still moves on.
        /// </summary>
        public void Dismiss() {
            if (Message != null) {
                Message.Hide();
                OnComplete(null, 0);
            }
        }
    }

    /// <summary>
    /// Closes a dismissable step after DismissDelay via its Dismiss method, whether or not the
    /// player acted.
    /// </summary>
    private class AutoDismissTutorialStep : IDialogTutorialStep {
        readonly IDismissableDialogTutorialStep WrappedStep;
        readonly float DismissDelay;

        public AutoDismissTutorialStep(IDismissableDialogTutorialStep wrappedStep, float dismissDelay) {
            WrappedStep = wrappedStep;
            DismissDelay = dismissDelay;
        }

        /// <summary>
        /// The dismissal is scheduled before the wrapped step is shown, and its delay is counted
        /// from this call.
        /// </summary>
        public Component Show(object previousResult, TutorialStepCompletion onComplete) {
            ThreadingUtil.Instance.RunLater(() => {
                WrappedStep.Dismiss();
            }, DismissDelay);
            return WrappedStep.Show(previousResult, onComplete);
        }
    }
}
