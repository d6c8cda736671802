/*
 * Runs the daily pick-one prize screen. Show either builds the dialog or, when no spin is
 * available, queues a countdown message. Start draws one award for each still-available cell from
 * weighted payouts, shuffles the awards across the option cards and lays the cards out on a
 * three-column grid. Picking a card applies its award and saves; UpdateAfterChosen then reveals
 * the missed prizes and, while tries remain, offers a retry. A retry is paid for with a video or
 * premium currency and ends in an animated reshuffle. A once-per-second check closes the dialog
 * when the daily spin's random key changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rebar.Config;
using Rebar.Saving;
using Rebar.Sauron;
using Rebar.Ui;
using Rebar.Util;
using UnityEngine;
using UnityEngine.UI;

public class PickOneDialog : StaticDialog
{
    /// <summary>
    /// Ad placement name handed to IncentivizedVideoLoader for the retry video.
    /// </summary>
    private const string RetryAdPointName = "dailySpinner";

    /// <summary>
    /// Premium currency spent for each bought retry. It is also used to work out the shortfall when
    /// the balance is too low.
    /// </summary>
    private const int RetryCost = 1;

    public GameObject FishContainer;

    /// <summary>
    /// Every label gets the same "N out of 4" try text in EnableRetry.
    /// </summary>
    public Text[] RetryCountLabels;

    /// <summary>
    /// These three panels are switched by UpdateAfterChosen, EnableRetry, WatchVideo and
    /// PurchaseRetry to offer the next way to continue.
    /// </summary>
    public GameObject RetryWithVideoOptions;

    public GameObject RetryWithPaymentOptions;

    public GameObject NoRetryOptions;

    private SaveGame SaveGame;

    /// <summary>
    /// Null when Initialize never ran; Start then substitutes a fresh DailySpinData.
    /// </summary>
    private DailySpinData DailySpin;

    private EvaluatorVariables Context;

    /// <summary>
    /// May name no known fish, in which case Start shows a random one.
    /// </summary>
    private string FishID;

    /// <summary>
    /// Static, so it is shared by every instance. Initialize records the key current when the
    /// dialog opens, and CheckDismiss compares against it.
    /// </summary>
    private static int RandomKey;

    /// <summary>
    /// Cards are looked up on each call, so cards destroyed after a pick drop out once Unity
    /// finishes destroying them.
    /// </summary>
    private PickOneDialogOption[] AllOptions()
    {
        return FishContainer.GetComponentsInChildren<PickOneDialogOption>();
    }

    public static void Show(SaveGame saveGame, string fishID)
    {
        // UpdateDailySpinAvailable both refreshes the schedule and reports whether a spin can be
        // taken now.
        if (saveGame.Schedule.UpdateDailySpinAvailable())
        {
            PrefabLoader.Load("PickOneDialog", delegate(GameObject loadedObject)
            {
                GameObject moby = UnityEngine.Object.Instantiate(loadedObject);
                var pickDialog = moby.GetComponent<PickOneDialog>();
                pickDialog.Initialize(saveGame, fishID);
                // Passing false for worldPositionStays keeps the prefab's local layout when it is
                // moved under the dialog root.
                moby.transform.SetParent(MessageQueue.DialogRoot.transform, false);
            }, false);
        }
        else
        {
            DisplayNextAvailable(saveGame);
        }
    }

    public void Initialize(SaveGame saveGame, string fishID)
    {
        // Either notification destroys the dialog, and OnDestroy then removes both observers.
        NotificationCenter.DefaultCenter.AddObserver(DestroyMe, "SaveManagerDataWillReload", null, false);
        NotificationCenter.DefaultCenter.AddObserver(DestroyMe, "SaveManagerConflictSceneWillDisplay", null, false);
        SaveGame = saveGame;
        DailySpin = this.SaveGame.GameData.DailySpin;
        FishID = fishID;
        RandomKey = saveGame.GameData.DailySpin.GetRandomKey();
        // Polls every second, starting after one second, to close the dialog once a new daily spin
        // replaces the one shown.
        InvokeRepeating("CheckDismiss", 1f, 1f);
    }

    private void DestroyMe(Notification note)
    {
        Destroy(gameObject);
    }

    protected override void OnDestroy()
    {
        NotificationCenter.DefaultCenter.RemoveObserver(this);
        base.OnDestroy();
    }

    private void CheckDismiss()
    {
        // The schedule is refreshed first so that GetRandomKey reflects a rollover that happened
        // while the dialog was open.
        SaveGame.Schedule.UpdateDailySpinAvailable();
        if (RandomKey != SaveGame.GameData.DailySpin.GetRandomKey())
        {
            Dismiss();
        }
    }

    protected override void Start()
    {
        base.Start();

        Context = new EvaluatorVariables();
        if (SaveGame != null)
        {
            SaveGame.AddToContext(Context);
        }

        // Without a save game the level defaults to 4.
        int level = SaveGame != null ? SaveGame.GameData.Player.Level : 4;
        if (DailySpin == null)
        {
            DailySpin = new DailySpinData();
        }
        // repFactor = round((level + 10) / 10): level 4 gives round(1.4) = 1, and level 20 gives
        // 3.
        Context["repFactor"] = Mathf.Round((level + 10f) / 10f);

        var options = AllOptions();

        float[] luckInfo = DailySpin.GetDailyLuck();
        // luckInfo is indexed in step with availableIndices, one luck value per remaining cell.
        int[] availableIndices = DailySpin.GetAvailableIndices();

        Fish fish = TackleBox.Instance.Fish.Get(FishID);
        if (fish == null)
        {
            var allFish = TackleBox.Instance.Fish.ToList();
            fish = allFish.RandomElement();
        }

        var grid = FishContainer.GetComponent<GridLayoutGroup>();
        // The grid layout is switched off so that the cards can be placed by hand with PosInGrid
        // and later animated by Reshuffle without the layout moving them back.
        grid.enabled = false;

        var cellSize = grid.cellSize;
        var spacing = grid.spacing;
        // pos0 is the centre of the first cell; each further row or column adds one cell size plus
        // spacing.
        Vector2 pos0 = cellSize / 2;
        Vector2 offset = cellSize + spacing;

        // Picking is allowed on a fresh day, when every cell is still available, or when a retry
        // has been bought. Otherwise the dialog opens in its after-pick state.
        bool canPick = availableIndices.Length == DailySpinData.NumberOfOptions || DailySpin.HasRetry;

        AwardData[] awards = new AwardData[availableIndices.Length];
        for (int i = 0; i < availableIndices.Length; ++i)
        {
            // Cell 0 draws from payouts whose size parameter is 1; every other cell draws from
            // size 0.
            awards[i] = GetAward(Context, luckInfo[i], availableIndices[i] != 0 ? 0 : 1);

            options[i].Fish = fish;
            options[i].Index = availableIndices[i];
            options[i].SetEnabled(canPick);
            ((RectTransform)options[i].transform).anchoredPosition = PosInGrid(availableIndices[i], pos0, offset);
        }

        // Shuffling after drawing detaches the size-1 award from cell 0, so it can land on any
        // card.
        awards.Shuffle();

        // Cards beyond the number of available cells are destroyed; the rest get their shuffled
        // award.
        for (int i = 0; i < options.Length; ++i)
        {
            if (i < availableIndices.Length)
            {
                options[i].Payout = awards[i];
            }
            else
            {
                UnityEngine.Object.Destroy(options[i].gameObject);
            }
        }

        // Already picked and no retry bought: the dialog goes straight to the reveal and the retry
        // offers.
        if (!canPick)
        {
            UpdateAfterChosen();
        }
    }

    public void PickedOne(PickOneDialogOption option)
    {
        // All cards are disabled and escape is blocked until the pick has been resolved.
        foreach (var eachOption in AllOptions())
        {
            eachOption.SetEnabled(false);
        }
        CanCloseWithEscape = false;

        // Moving the card to the last sibling draws it above the others while it animates.
        option.transform.SetAsLastSibling();
        // The callback runs once the card calls FinishedDisplay.
        option.Chosen(delegate
        {
            // The entry is recorded even without a save game; awards, analytics and saving need
            // one.
            DailySpin.ChoseEntry(option.Index);

            if (SaveGame != null)
            {
                SaveGame.Schedule.DailySpinActivated();
                AnalyticsEvents.PickedLuckyStrike(DailySpin.TryCount);

                bool awarded = option.Payout.ApplyAwards(SaveGame, "dailySpin");
                AldedexSaveManager.Instance.SaveData(false);
                CanCloseWithEscape = true;

                // If nothing was granted and basic currency is at its cap, the cap notice replaces
                // the win alert. The card is cleared once the invisible queued message completes.
                if (!awarded &&
                    option.Payout.GetBasicCurrency() != null &&
                    SaveGame.Currency.Basic.MaxedOut)
                {
                    StandardDialog.ShowCurrencyMaxedOut(CurrencyType.Basic);
                    MessageQueue.GameMessages.QueueMessage(new InvisibleActionMessage(), result =>
                    {
                        Destroy(option.gameObject);
                        UpdateAfterChosen();
                    });
                    return;
                }
            }

            MessageQueue.GameMessages.QueueAlert(
                "You won: " + option.Payout.GetDisplayString(),
                string.Empty,
                acceptResult =>
                {
                    // A level-up display closes this dialog through AnimateOutAndDestroy, which
                    // also queues the countdown; the card cleanup still runs.
                    if (LevelUpController.DisplayIfNecessary(SaveGame))
                    {
                        AnimateOutAndDestroy();
                    }
                    Destroy(option.gameObject);
                    UpdateAfterChosen();
                });
        });
    }

    private void UpdateAfterChosen()
    {
        int tryCount = DailySpin.TryCount;
        // While tries remain, the missed prizes are revealed for two seconds, hidden, and a retry
        // is offered after one more second. At the limit the prizes stay revealed and only the
        // no-retry panel shows.
        if (tryCount < DailySpinData.MaxTryCount)
        {
            UnityObjectActionRunnerAdditions.AddAction(gameObject, Reveal);
            UnityObjectActionRunnerAdditions.AddWait(gameObject, 2.0f);
            UnityObjectActionRunnerAdditions.AddAction(gameObject, Hide);
            UnityObjectActionRunnerAdditions.AddWait(gameObject, 1.0f);
            UnityObjectActionRunnerAdditions.AddAction(gameObject, EnableRetry);
        }
        else
        {
            Reveal();
            RetryWithPaymentOptions.SetActive(false);
            RetryWithVideoOptions.SetActive(false);
            NoRetryOptions.SetActive(true);
        }
    }

    private void Reveal()
    {
        foreach (var option in AllOptions())
        {
            option.RevealMissedPrize();
        }
    }

    private void Hide()
    {
        foreach (var option in AllOptions())
        {
            option.HideMissedPrize();
        }
    }

    private void EnableRetry()
    {
        // A retry that was already bought goes straight to the reshuffle; otherwise the try count
        // is shown and the video offer opens.
        if (DailySpin.HasRetry)
        {
            Reshuffle();    
        }
        else
        {
            int catchNumber = DailySpin.TryCount;
            // The denominator is the literal 4, not MaxTryCount.
            string countString = catchNumber + " out of " + 4;
            foreach (var countLabel in RetryCountLabels)
            {
                countLabel.text = countString;
            }
            RetryWithVideoOptions.SetActive(true);
        }
    }

    /// <summary>
    /// Each card first moves to the point at half the container's size and pauses. It then hops
    /// through random cells 0 to 7 before settling in the cell given by a shuffled permutation of 0
    /// to NumberOfOptions - 1. Payout and Index are swapped between pairs of cards along the way,
    /// so a card's prize is not tied to its starting place.
    /// </summary>
    private void Reshuffle()
    {
        var grid = FishContainer.GetComponent<GridLayoutGroup>();

        var cellSize = grid.cellSize;
        var spacing = grid.spacing;

        Vector2 pos0 = cellSize / 2;
        Vector2 offset = cellSize + spacing;

        Vector2 size = grid.GetComponent<RectTransform>().rect.size;
        Vector2 move = size / 2;

        List<int> indicies = Enumerable.Range(0, DailySpinData.NumberOfOptions).ToShuffledList();

        int i = 0;
        float maxDuration = 0.0f;
        foreach (RectTransform option in FishContainer.transform)
        {
            var optionObj = option.GetComponent<PickOneDialogOption>();
            // Random.Range with int arguments excludes the upper bound, so the partner is picked
            // from index i up to childCount - 2.
            int swapTransform = UnityEngine.Random.Range(i, FishContainer.transform.childCount - 1);
            if (swapTransform != i)
            {
                var other = FishContainer.transform.GetChild(swapTransform).GetComponent<PickOneDialogOption>();
                var otherPayout = other.Payout;
                var otherIndex = other.Index;

                other.Payout = optionObj.Payout;
                other.Index = optionObj.Index;

                optionObj.Payout = otherPayout;
                optionObj.Index = otherIndex;
            }

            // The last path point is the card's final cell from the shuffled permutation.
            int position = indicies[i];
            var path = new Vector2[]
            {
                PosInGrid(UnityEngine.Random.Range(0, 8), pos0, offset),
                PosInGrid(UnityEngine.Random.Range(0, 8), pos0, offset),
                PosInGrid(UnityEngine.Random.Range(0, 8), pos0, offset),
                PosInGrid(UnityEngine.Random.Range(0, 8), pos0, offset),
                PosInGrid(UnityEngine.Random.Range(0, 8), pos0, offset),
                PosInGrid(UnityEngine.Random.Range(0, 8), pos0, offset),
                PosInGrid(UnityEngine.Random.Range(0, 8), pos0, offset),
                PosInGrid(position, pos0, offset)
            };

            option.AddAction(new Move2DAction(option, 0.25f, move), false);
            option.AddWait(0.5f);

            // total starts at 0.75 for the 0.25 s move and the 0.5 s wait, then adds each hop's
            // 0.15 to 0.25 s. The longest card's total decides when DoneShuffling re-enables the
            // cards.
            var total = 0.75f;
            for (int k = 1; k < path.Length; k++)
            {
                float rand = UnityEngine.Random.Range(0.15f, 0.25f);
                option.AddAction(new Move2DAction(option, rand, path[k]), false);
                total += rand;
            }

            maxDuration = Mathf.Max(total, maxDuration);
            ++i;
        }

        UnityObjectActionRunnerAdditions.AddWait(gameObject, maxDuration);
        UnityObjectActionRunnerAdditions.AddAction(gameObject, DoneShuffling);
    }

    private void DoneShuffling()
    {
        foreach (var option in AllOptions())
        {
            option.SetEnabled(true);
        }
    }

    static private Vector2 PosInGrid(int cell, Vector2 pos0, Vector2 offset)
    {
        // Cells run left to right in rows of three. Cell 5 gives row 1, column 2, that is pos0
        // plus two horizontal offsets and one vertical offset.
        int row = cell / 3;
        int col = cell % 3;
        Vector2 pos = pos0;
        pos.x += offset.x * col;
        pos.y += offset.y * row;

        return pos;
    }

    static private void GetParameters(PayoutMatrix.Payout payout, EvaluatorVariables context, out double weight, out int size)
    {
        // Both outputs are reset to 0 first, so a condition that sets neither leaves weight and
        // size at 0 instead of a previous payout's values.
        context["weight"] = 0.0;
        context["size"] = 0.0;
        payout.Condition(context);
        weight = context["weight"];
        size = (int)context["size"];
    }
    
    /// <summary>
    /// Weighted pick: luck is scaled to the total weight of the payouts of the requested size, then
    /// the list is walked down. With weights 2, 3 and 5 and luck 0.45, luckyValue 4.5 passes the
    /// first payout (4.5 - 2 = 2.5) and lands in the second. That payout's award is built with
    /// context luck 2.5 / 3 ≈ 0.83.
    /// </summary>
    public AwardData GetAward(EvaluatorVariables context, double luck, int size)
    {
        var awards = TackleBox.Instance.DailySpin.GetAllPayouts()
            .Select(
                (e) =>
                {
                    double weight;
                    int s;
                    GetParameters(e, context, out weight, out s);
                    return new { Payout = e, Weight = weight, Size = s };
                })
            .Where((e) => e.Size == size).ToList();

        double totalWeight = awards.Sum((e) => e.Weight);
        AwardData award = null;
        var luckyValue = luck*totalWeight;
        foreach (var payout in awards)
        {
            if (luckyValue <= payout.Weight)
            {
                context["luck"] = Mathd.InverseLerp(0.0, payout.Weight, luckyValue);
                award = payout.Payout.GetAward(context);
                break;
            }
            luckyValue -= payout.Weight;
        }
        // No matching payout, for example an empty list, gives an empty award.
        if (award == null)
        {
            award = new AwardData();
        }

        // The seed comes from what is left of luckyValue, so the same luck picks the same lure and
        // lake from the same candidate lists.
        double seed = luckyValue * 1e6;
        var random = new System.Random((int)((long)seed));

        if (SaveGame != null)
        {
            // A "lure_originalfloater" entry is redirected to a random lure whose first store item
            // the player can purchase. If no lure qualifies, the entry stays as it is.
            var floaterSwap = award.GetInventory("lure_originalfloater");
            if (floaterSwap != null)
            {
                Lure newLure = TackleBox.Instance.Inventory.GetItems<Lure>().Where(
                    (e) => e.GetStoreItemAtIndex(0) != null &&
                           e.GetStoreItemAtIndex(0).CanPurchase(SaveGame, context))
                                .ToList()
                                .RandomElement(random);
                if (newLure != null)
                {
                    floaterSwap.ItemID = newLure.ID;
                }
            }

            // A lake license entry is pointed at a random lake that is neither locked nor already
            // licensed, and then becomes the award's only entry. With no such lake, the license
            // entry is dropped.
            var lakePass = award.GetExpirable("minnetonkaLicense");
            if (lakePass != null)
            {
                Lake newLake = TackleBox.Instance.Lakes.Where(e => SaveGame.Lakes.GetPermanentLakeStatus(e) != LakeData.LocationStatus.Locked && !SaveGame.Lakes.HasLicenseForLake(e)).ToList().RandomElement(random);
                if (newLake != null)
                {
                    lakePass.ExpirableItemID = newLake.LicenseID;
                    // Iterating a copy lets entries be removed from award during the loop.
                    var clone = new List<AwardEntry>(award);
                    foreach (var item in clone)
                    {
                        if (item != lakePass)
                        {
                            award.Remove(item);
                        }
                    }
                }
                else
                {
                    award.Remove(lakePass);
                }
            }
        }

        foreach (var type in EnumUtil.GetValues<CurrencyType>(true))
        {
            var currency = award.GetCurrency(type);
            // Amounts under 10 are left as they are.
            if (currency == null || (int)currency.Amount < 10)
            {
                continue;
            }

            int curAmt = (int)currency.Amount;
            // Under 100 the amount is rounded with step 5. From 100 on, both step 10 and step 25
            // are tried and the one closer to the original wins; a tie goes to the step-25 value
            // because the comparison is strict.
            if (curAmt < 100)
            {
                curAmt = (int)MathUtilities.RoundMultiple(curAmt, 5.0);
            }
            else
            {
                var tens = (int)MathUtilities.RoundMultiple(curAmt, 10.0);
                var quarters = (int)MathUtilities.RoundMultiple(curAmt, 25.0);

                if (Mathf.Abs(tens - curAmt) < Mathf.Abs(quarters - curAmt))
                {
                    curAmt = tens;
                }
                else
                {
                    curAmt = quarters;
                }
            }
            // The old entry is removed and a new one added with the rounded amount.
            award.Remove(currency);
            award.Add(new AwardEntryCurrency(type, curAmt));
        }

        return award;
    }

    private void DoRetry()
    {
        // The retry is recorded and saved before the animation starts. When no save manager
        // exists, only the in-memory data changes.
        DailySpin.PurchasedRetry();
        if (AldedexSaveManager.Instance != null)
        {
            AldedexSaveManager.Instance.SaveData(false);
        }
        Reshuffle();
    }

    public void WatchVideo()
    {
        // Hiding the video panel first stops a second tap from loading another video while this
        // one runs.
        RetryWithVideoOptions.SetActive(false);

        var loader = new IncentivizedVideoLoader(RetryAdPointName, delegate(IncentivizedAdResult result)
        {
            if (!this)
            {
                // We have been destroyed, so do nothing
                return;
            }
            switch (result)
            {
                case IncentivizedAdResult.Completed:
                    DoRetry();
                    break;
                // Without a video, the payment panel is offered once the alert is closed.
                case IncentivizedAdResult.ContentUnavailable:
                    MessageQueue.GameMessages.QueueAlert(
                        "Sorry, no videos could be found to play.",
                        "Content Unavailable",
                        result2 => RetryWithPaymentOptions.SetActive(true));
                    break;
                // A skipped video or any other result brings the video offer back.
                case IncentivizedAdResult.NotCompleted:
                default:
                    RetryWithVideoOptions.SetActive(true);
                    break;
            }
        });
        loader.LoadVideo();
    }

    public void PurchaseRetry()
    {
        // Without a save game the retry is free; otherwise one premium unit must be spent
        // successfully.
        if (SaveGame == null || SaveGame.Currency.Premium.Spend(RetryCost, "dailySpin"))
        {
            DoRetry();
            RetryWithPaymentOptions.SetActive(false);
        }
        else
        {
            Dismiss();
            // The shortfall is RetryCost minus the balance, for example 1 with an empty balance.
            var result = new AldedexPurchaseResultInsufficientCurrency(CurrencyType.Premium, RetryCost - SaveGame.Currency.Premium.Balance, "dailySpin");
            result.HandlePurchaseResult(SaveGame, null, null, null, null);
        }
    }

    protected override void AnimateOutAndDestroy()
    {
        base.AnimateOutAndDestroy();
        // Every animated close also queues the next-spin countdown.
        DisplayNextAvailable(SaveGame);
    }

    protected override bool CanClose
    {
        get
        {
            // Escape close stays blocked while CanCloseWithEscape is false, which lasts from the
            // pick until its award has been applied.
            return CanCloseWithEscape && base.CanClose;
        }
    }

    private static void DisplayNextAvailable(SaveGame saveGame)
    {
        DateTime next = saveGame.Schedule.NextDailySpinAvailable;
        DateTime now = GameTime.Now;
        // Nothing is shown once the next spin time has passed.
        if (now < next)
        {
            string messageString;
            // The first line reports catches still left; 1 gets the singular wording, and 0 leaves
            // the line out.
            int spinsRemaining = saveGame.GameData.DailySpin.TriesRemaining();
            if (spinsRemaining > 0)
            {
                if (spinsRemaining == 1)
                {
                    messageString = "You have 1 more Lucky Strike catch!\n\n" +
                    "The next All New Lucky Strike available in\n{0}:{1:D2}:{2:D2}";
                }
                else
                {
                    messageString = "You have " + spinsRemaining + " more Lucky Strike catches!\n\n" +
                    "The next All New Lucky Strike available in\n{0}:{1:D2}:{2:D2}";
                }
            }
            else
            {
                messageString = "The next All New Lucky Strike available in\n{0}:{1:D2}:{2:D2}";
            }

            var countdown = new DialogMessage(string.Empty, "Lucky Strike", "OK", null, null, null);
            // The format with its three placeholders and the target time go to a CountdownTimer
            // added to the created dialog, with the message box as its Timer.
            countdown.OnCreate += delegate(Dialog obj)
            {
                var timer = obj.gameObject.AddComponent<CountdownTimer>();
                timer.ToDate = next;
                timer.Format = messageString;
                timer.Timer = obj.MessageBox;
            };
            MessageQueue.GameMessages.QueueMessage(countdown, null);
        }
    }
}
