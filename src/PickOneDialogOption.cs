/*
 * Drives a single prize card. The daily pick dialog sets the card's fish icon, its Payout and the
 * Index it reports when chosen, and enables or disables its button. Chosen stores a callback and
 * fires the pick animations, and FinishedDisplay runs that callback at most once. ToggleResult
 * swaps the fish icon for the matching result view and back, while RevealMissedPrize and
 * HideMissedPrize animate the prizes of cards that were not picked.
 */
using System;
using System.Linq;
using Rebar.Config;
using Rebar.Saving;
using UnityEngine;
using UnityEngine.UI;

public class PickOneDialogOption : MonoBehaviour
{
    public Image Icon;

    public Text LargeResult;

    public Text SmallResult;

    public GameObject InventoryResult;

    public Image InventoryIcon;

    public Text InventoryAmount;

    public Text InventoryName;

    public Button Button;

    public Animator Animator;

    private Action Callback;

    /// <summary>
    /// Set by Chosen so that RevealMissedPrize leaves the picked card alone.
    /// </summary>
    private bool AlreadyChosen;

    private Fish fish;

    /// <summary>
    /// The value passed to DailySpinData.ChoseEntry when this card is picked; Reshuffle swaps it
    /// together with Payout.
    /// </summary>
    public int Index;

    void Start()
    {
        // All result views start hidden, so the card first shows only the fish icon.
        LargeResult.gameObject.SetActive(false);
        SmallResult.gameObject.SetActive(false);
        InventoryResult.SetActive(false);
    }

    public Fish Fish
    {
        set
        {
            // The icon is reloaded only when a different, non-null fish is assigned.
            if (value != null && value != fish)
            {
                value.LoadIcon(Icon, false);
                fish = value;
            }
        }
    }

    AwardData payout;
    public AwardData Payout
    {
        get { return payout; }
        set
        {
            payout = value;
            // Only the first inventory entry fills the inventory view. An unknown item ID leaves
            // the icon unchanged and the name empty.
            AwardEntryInventory inventoryEntry = payout.GetInventory().FirstOrDefault();
            if (inventoryEntry != null)
            {
                InventoryItem item = TackleBox.Instance.Inventory.Get(inventoryEntry.ItemID);
                if (item != null)
                {
                    item.LoadIcon(InventoryIcon, false);
                }
                InventoryAmount.text = ((int)inventoryEntry.Amount).ToString();
                InventoryName.text = item != null ? item.Name : string.Empty;
            }

            var quantity = payout.OfType<AwardEntryCurrency>().FirstOrDefault();
            // A lone currency entry is shown as its formatted amount; anything else is shown as
            // all entries joined by spaces.
            if (payout.Count == 1 && quantity != null)
            {
                var result = quantity.Type.ToString((int)quantity.Amount, true);
                SmallResult.text = result;
                LargeResult.text = result;
            }
            else
            {
                var result = payout.GetList(" ", true);
                SmallResult.text = result;
                LargeResult.text = result;
            }
        }
    }

    public void SetEnabled(bool enabled)
    {
        Button.enabled = enabled;
    }

    public void Chosen(Action callback)
    {
        AlreadyChosen = true;
        Callback = callback;
        Animator.SetTrigger("PickedOne");
        Animator.SetTrigger("Toss");
    }

    public void RevealMissedPrize()
    {
        if (AlreadyChosen)
        {
            return;
        }
        Animator.SetTrigger("Reveal");
    }

    public void HideMissedPrize()
    {
        Animator.SetTrigger("Hide");
    }

    public void ToggleResult()
    {
        if (Icon.gameObject.activeSelf)
        {
            Icon.gameObject.SetActive(false);
            // Inventory awards use the inventory view, several entries or an expirable use the
            // small text, and a single other entry uses the large text.
            if (Payout.GetInventory().Any())
            {
                InventoryResult.SetActive(true);
            }
            else if (Payout.Count > 1 || Payout.GetInventory().Any() || Payout.OfType<AwardEntryExpirable>().Any())
            {
                SmallResult.gameObject.SetActive(true);
            }
            else
            {
                LargeResult.gameObject.SetActive(true);
            }
        }
        else
        {
            Icon.gameObject.SetActive(true);
            InventoryResult.SetActive(false);
            SmallResult.gameObject.SetActive(false);
            LargeResult.gameObject.SetActive(false);
        }
    }

    public void FinishedDisplay()
    {
        // Clearing the callback after the call keeps a second FinishedDisplay from running it
        // again.
        if (Callback != null)
        {
            Callback();
            Callback = null;
        }
    }
}
