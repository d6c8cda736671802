/*
 * Lure reads a lure's resource name, per-fish attraction values, buoyant depth and swipe pattern
 * from config, and throws if no resource name is given. Attraction comes from FishAttraction and,
 * at a lake, is adjusted by that week's WeeklyLakeBonus. The prefab is loaded and unloaded through
 * the base item's resource methods, and DefaultLure is a shared instance built lazily.
 */
using System;
using System.Collections.Generic;
using Rebar;
using Rebar.Config;
using Rebar.Util;
using UnityEngine;

#pragma warning disable 0649


public class Lure : InventoryItem {
    public readonly string ResourceName;
    public Dictionary<string,float> FishAttraction; //fish : [0.0-1.0]

	[Range(0.0f,8.5f)]
    public float BuoyantDepth;  //feet

    public LureSwipeDirection[] Pattern;

	/// <summary>
	/// IsPremium is computed once, on the first call that needs it, and CheckedPremium marks that
	/// it has been set.
	/// </summary>
	bool IsPremium;
	bool CheckedPremium;

	static Lure defaultLure;



    public Lure(Dictionary<string, object> dict, int index) : base(dict, index) {
        ResourceName = dict.Get("gameResources", (string)null);
        if (ResourceName == null) {
            throw new ArgumentException("Lure " + Name + " (" + ID + ") has no resources");
        }

        FishAttraction = new Dictionary<string, float>();
        var fishAttraction = dict.GetChildDictionary("fishAttraction");
        foreach (var fish in fishAttraction.Keys) {
          FishAttraction[fish] = fishAttraction.GetValueType(fish, defaultValue:0.0f);
        }

        BuoyantDepth = dict.GetValueType("buoyantDepth", defaultValue: 5.0f);

        // Without a pattern key, SortOrder picks one of StandardPatterns in turn, e.g. SortOrder 7
        // gives index 2, "udud".
        var patternString = dict.Get("pattern", StandardPatterns[SortOrder % StandardPatterns.Length].ToLower());
        Pattern = new LureSwipeDirection[patternString.Length];
        int arrayIndex = 0;
        // Only lowercase r, l, d and u are recognized; any other character still advances
        // arrayIndex and leaves its slot at the enum's zero value.
        foreach (var c in patternString) {
          switch (c) {
            case 'r': Pattern[arrayIndex] = LureSwipeDirection.Right; break;
            case 'l': Pattern[arrayIndex] = LureSwipeDirection.Left; break;
            case 'd': Pattern[arrayIndex] = LureSwipeDirection.Down; break;
            case 'u': Pattern[arrayIndex] = LureSwipeDirection.Up; break;
          }
          arrayIndex++;
        }
    }

  static readonly string[] StandardPatterns = new string[] {
    "lrlr", "lllrrr", "udud", "dduu", "uuddlrlr"
  };

  public float AttractionForFish(Fish fish) {
    return FishAttraction.Get(fish.FishType, 0f);
  }

    /// <summary>
    /// When this week's bonus at the lake targets the fish, the bonus lure is raised to at least
    /// IncreaseLureTo and every other lure is capped at DecreaseOthersTo unless it is premium.
    /// Premium status is read from the currency of the first store item.
    /// </summary>
    public float AttractionForFishAtLake(Fish fish, Lake lake, DateTime time) {
      var attraction = FishAttraction.Get(fish.FishType, 0f);
      var weeklyBonus = TackleBox.Instance.WeeklyLakeBonuses.GetFromLake(lake.ID, time);
      if (weeklyBonus != null && weeklyBonus.AffectedFish == fish.ID) {
        if (ID == weeklyBonus.LureID) {
          attraction = Mathf.Max(attraction, weeklyBonus.IncreaseLureTo);
        } else {
          if (!CheckedPremium) {
            var storeItemPair = GetStoreItemAtIndex(0);
            CheckedPremium = true;
            IsPremium = (storeItemPair != null && storeItemPair.VirtualCurrency == Rebar.Saving.CurrencyType.Premium);
          }
          if (!IsPremium) {
            attraction = Mathf.Min(attraction, weeklyBonus.DecreaseOthersTo);
          }
        }
      }
      return attraction;
    }

    public GameObject Prefab {
        get { return GetResource<GameObject>(this.ResourceName); }
    }

    public void LoadPrefab(Action<GameObject> callback = null) {
        LoadResource<GameObject>(this.ResourceName, callback: result => {
            if (callback != null) {
                callback(result);
            }
        }, cacheable: true);
    }

    public void UnloadPrefab() {
        UnloadResource(this.ResourceName);
    }

    internal static Lure DefaultLure {
        get {
            if (Lure.defaultLure == null) {
                Lure.defaultLure = new Lure(new Dictionary<string, object> {
                    { "id", "defaultLure" },
                    { "gameResources", "TestLure2" },
                    { "icon", "TestLure2Icon" },
                    { "name", "Super Shad Rap" }
                }, 0);
            }

            return Lure.defaultLure;
        }
    }
}
