/*
 * LakeMapInfoPanel shows details for the selected lake location. Initialize stores the owning
 * controller and fills in the name, the fish list and either the tournament or the active
 * challenge. It then chooses which of three buttons is visible (go fish, unlock, or unlock on
 * sale) from the lock status and the store item. GoFish and Purchase forward to the owner's
 * GoToLocation and PurchaseLocation, so Initialize must have run first to set Owner.
 */
using System.Linq;
using Rebar.Config;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class LakeMapInfoPanel : MonoBehaviour
{
    private LakeMapController Owner;

    public Button GoFishButton;
    public Button UnlockButton;
    public Button UnlockButtonSale;
    /// <summary>
    /// The controller sets this before the first Initialize. It only changes the go button's title.
    /// </summary>
    public bool DownloadRequired { get; set; }
    public Text LocationName;
    public Text[] FishNames;
    public Image[] FishIcons;
    public ChallengeDisplayer ChallengeDisplayer;

    public Text GoButtonTitle;

    public Text UnlockCost;
    public Text UnlockCostSale;
    public Text UnlockCostSaleRegular;

    public SaleBanner SaleBanner;

    public void Initialize(LakeMapController owner, LakeLocation location)
    {
        Owner = owner;
        var save = owner.SaveGame;

        LocationName.text = location.Name;
        var fish =
            location.GetFishInLocation().Select(TackleBox.Instance.Fish.Get).ToArray();

        // Rows are filled up to the number of name slots, and FishIcons uses the same index. With
        // 6 slots and 4 fish, rows 0–3 are shown and rows 4–5 are hidden.
        int fishCount = Mathf.Min(FishNames.Length, fish.Length);
        int i = 0;
        for (; i < fishCount; i++)
        {
            FishNames[i].gameObject.SetActive(true);
            FishIcons[i].gameObject.SetActive(true);
            FishNames[i].text = fish[i].Name;
            // The previous location's icon is cleared before the new one loads.
            FishIcons[i].overrideSprite = null;
            fish[i].LoadOverrideIcon(FishIcons[i]);
        }
        for (; i < FishNames.Length; i++)
        {
            FishNames[i].gameObject.SetActive(false);
            FishIcons[i].gameObject.SetActive(false);
        }

        // An active tournament replaces the per-location challenge display.
        if (owner.ActiveTournament != null)
        {
            ChallengeDisplayer.SetActiveTournament(owner.ActiveTournament);
        }
        else
        {
            ChallengeDisplayer.SetChallengeLocation(location,
                save.Challenges.SelectActiveChallenge(location, false),
                save);
        }

        var lockStatus = save.Lakes.GetLocationStatus(location);
        // For any unlocked status the go button is enabled, the unlock buttons are hidden and the
        // sale banner is cleared.
        if (lockStatus != LakeData.LocationStatus.Locked)
        {
            GoButtonTitle.text = DownloadRequired ? "Download" : "Go Fish";
            GoFishButton.gameObject.SetActive(true);
            UnlockButton.gameObject.SetActive(false);
            UnlockButtonSale.gameObject.SetActive(false);
            GoFishButton.interactable = true;
            SaleBanner.Initialize(null);
        }
        else
        {
            StoreItem unlock = TackleBox.Instance.Store.Get(location.PermanentUnlockID);

            // Only display the unlockbutton if visible and unlockable
            if (unlock != null && unlock.GetUnlocked(Owner.SaveGame) && !unlock.GetHidden(Owner.SaveGame))
            {
                GoFishButton.gameObject.SetActive(false);
                UnlockButton.gameObject.SetActive(true);
                UnlockButtonSale.gameObject.SetActive(false);
                UnlockCost.text = unlock.DisplayPrice;

                //If it's a bundle, then we have sale display items
                if (unlock is AldedexStoreItemBundle)
                {
                    AldedexStoreItemBundle bundle = (AldedexStoreItemBundle)unlock;
                    UnlockCost.text = bundle.DisplayPrice;
                    UnlockCostSaleRegular.text = bundle.DisplayPrice;
                    // An empty sale price leaves whatever text the sale label already had.
                    if (!string.IsNullOrEmpty(bundle.DisplaySalePrice))
                    {
                        UnlockCostSale.text = bundle.DisplaySalePrice;
                    }
                    // The bundle's ShowBanner flag picks the sale button over the regular one.
                    GameObject unlockButton = SetUnlockButton(bundle.ShowBanner);

                    // Only activate if it's available
                    unlockButton.SetActive(unlock != null);
                }
                SaleBanner.Initialize(unlock);
            }
            else
            {
                GoButtonTitle.text = "Locked";
                GoFishButton.gameObject.SetActive(true);
                UnlockButton.gameObject.SetActive(false);
                UnlockButtonSale.gameObject.SetActive(false);
                GoFishButton.interactable = false;
                SaleBanner.Initialize(null);
            }
        }
    }
    /// <summary>
    /// Exactly one of the two unlock buttons is left active, and that button's GameObject is
    /// returned.
    /// </summary>
    protected GameObject SetUnlockButton(bool isOnSale)
    {
        if (isOnSale)
        {
            UnlockButton.gameObject.SetActive(false);
            UnlockButtonSale.gameObject.SetActive(true);
            return UnlockButtonSale.gameObject;
        }
        UnlockButton.gameObject.SetActive(true);
        UnlockButtonSale.gameObject.SetActive(false);
        return UnlockButton.gameObject;
    }
    public void GoFish()
    {
        Owner.GoToLocation();
    }

    public void Purchase()
    {
        Owner.PurchaseLocation();
    }
}
