/*
 * Fills one UI row for a tiered achievement. It picks which tier to display: the claimable tier
 * first, then the in-progress tier, and otherwise the last tier. From that tier it sets the name,
 * description, stars, state objects, sponsor icon, progress bar and award text. When a tier is
 * claimable it records the matching unclaimed award, which ClaimAward claims before rebuilding the
 * row through Setup.
 */
using System.Linq;
using Rebar;
using Rebar.Saving;
using Rebar.Util;

using UnityEngine;
using UnityEngine.UI;

using Debug = UnityEngine.Debug;

public class TieredAchievementRow : GenericClaimDialogRow
{
  public RawImage[] Stars;
  public Sprite FullStar;
  public Sprite EmptyStar;

  public Text Name;
  public Text Description;

  public GameObject FinishedWithSponsorship;
  public GameObject FinishedWithoutSponsorship;
  public GameObject NotFinished;
  public GameObject InProgress;

  public Text ProgressPercent;
  public Image ProgressBar;

  public GameObject WithSponsorship;
  public GameObject WithoutSponsorship;
  public Text[] Awards;
  public Image[] Sponsorships;

  /// <summary>
  /// Kept so ClaimAward can rebuild the row. ToAward and UnclaimedAward are assigned only when a
  /// tier is claimable.
  /// </summary>
  TieredAchievement Achievement;
  UnclaimedAwardData UnclaimedAward;
  AwardData ToAward;

  public void Setup(SaveGame saveGame, TieredAchievement achievement)
  {
    Achievement = achievement;

    // A negative ClaimableIndex means nothing is claimable; InProgressIndex is consulted only in
    // that case.
    var claimable = achievement.ClaimableIndex;
    var nothingToClaim = claimable < 0;
    var inProgressIndex = nothingToClaim ? achievement.InProgressIndex : -1;
    var showInProgress = nothingToClaim && inProgressIndex >= 0;

    // With three tiers: claimable 1 shows tier 1; claimable -1 and in-progress 2 shows tier 2;
    // both -1 shows tier 2, the last one, as finished.
    int displayIndex;
    if (!nothingToClaim)
    {
      displayIndex = claimable;
    }
    else if (showInProgress)
    {
      displayIndex = inProgressIndex;
    }
    else
    {
      displayIndex = achievement.Achievements.Length - 1;
    }

    var data = achievement.Achievements[displayIndex];
    if (data != null)
    {
      Name.text = data.Name;
      // An in-progress tier shows its not-yet-achieved wording.
      Description.text = showInProgress ? data.UnachievedDescription : data.Description;
    }
    else
    {
      // Without tier metadata the row hides itself and leaves every other field unset.
      Debug.Log("Could not find metadata for achievement " + achievement.Actions[displayIndex].AchievementID);
      gameObject.SetActive(false);
      return;
    }

    // Full stars count the tiers below the displayed one, or every star when all tiers are
    // finished. For example, three stars with claimable index 1 gives one full and two empty
    // stars.
    var numFullStars = nothingToClaim && !showInProgress ? Stars.Length : Mathf.Min(displayIndex, Stars.Length);
    for (var n = 0; n < numFullStars; ++n)
    {
      Stars[n].texture = FullStar.texture;
    }
    for (var n = numFullStars; n < Stars.Length; ++n)
    {
      Stars[n].texture = EmptyStar.texture;
    }

    NotFinished.SetActive(!nothingToClaim || showInProgress);
    ClaimButton.SetActive(!nothingToClaim);
    InProgress.SetActive(showInProgress);

    var finished = achievement.Actions[displayIndex];
    var award = finished.Award;
    // Only the first inventory entry in the award is checked, and sponsorship is off when that
    // item is not found in the inventory.
    var inventoryAward = award.OfType<AwardEntryInventory>().FirstOrDefault();
    var sponsor = inventoryAward == null ? null : TackleBox.Instance.Inventory.Get(inventoryAward.ItemID);

    var sponsorship = sponsor != null;
    FinishedWithSponsorship.SetActive(sponsorship && nothingToClaim && !showInProgress);
    FinishedWithoutSponsorship.SetActive(!sponsorship && nothingToClaim && !showInProgress);
    WithSponsorship.SetActive(sponsorship);
    WithoutSponsorship.SetActive(!sponsorship);
    if (sponsorship)
    {
      // The loaded sprite is assigned to every sponsorship image inside the callback.
      sponsor.LoadIcon(sprite =>
      {
        foreach (var image in Sponsorships)
        {
          image.sprite = sprite;
        }
      });
    }

    if (showInProgress)
    {
      float progressPercent;
      // Tiers with a MaxSteps of 1 or less show 0%. Otherwise, progress 3 with MaxSteps 4 gives
      // 0.75, which fills three quarters of the bar and formats as "75%" with P0.
      if (finished.MaxSteps > 1)
      {
        var context = new EvaluatorVariables();
        saveGame.AddToContext(context);

        var ret = finished.TotalProgress.GetValue(context);
        var progress = NumberUtil.ZeroForNaN(ret);
        progressPercent = (float)(progress / finished.MaxSteps);
      }
      else
      {
        progressPercent = 0f;
      }

      ProgressBar.fillAmount = progressPercent;

      ProgressPercent.text = progressPercent.ToString("P0");
    }

    if (!nothingToClaim)
    {
      ToAward = award;
      // Matched by achievement type and the tier action's ID; this stays null when no such
      // unclaimed entry exists.
      UnclaimedAward = saveGame.GameData.UnclaimedAwards.FirstOrDefault(e =>
        e.AwardType == UnclaimedAwardData.UnclaimedAwardType.Achievement && e.ID == achievement.Actions[displayIndex].ID);
    }

    var awardName = award.GetList(" ", false);
    foreach (var text in Awards)
    {
      text.text = awardName;
    }

    Setup(saveGame);
  }

  public void ClaimAward()
  {
    if (SaveGame == null)
    {
      return;
    }

    // A missing or invalid award opens an explanation dialog and claims nothing.
    if (ToAward == null || !ToAward.IsValid(SaveGame))
    {
      StandardDialog.ExplainWhyAwardCantBeClaimed(SaveGame, ToAward);
      return;
    }

    var claimed = SaveGame.UnclaimedAwards.Claim(UnclaimedAward, null);
    AwardSoundManager.PlaySoundForClaimingAward(claimed);
    Claimed(SaveGame);

    // The row is rebuilt after claiming, so it moves on to the next claimable, in-progress or
    // finished state.
    Setup(SaveGame, Achievement);
  }
}
