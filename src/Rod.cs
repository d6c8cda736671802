/*
 * Rod reads casting parameters from config, falling back to fixed constants, and throws
 * ArgumentException when no resource name is given. Its prefab is loaded and unloaded through the
 * base item's resource methods, and DefaultRod is a shared instance built lazily.
 */
using System;
using System.Collections.Generic;
using Rebar;
using Rebar.Config;
using Rebar.Util;
using UnityEngine;

#pragma warning disable 0649

public class Rod : InventoryItem, IUpgradableInventoryItem {
    const float  DefaultAccuracyModifier   = 0.1f;
    const float  DefaultMaxDistance        = 35f;
    const float  DefaultAngleRange         = 15f;
    const float  DefaultTargetRadius       = 2f;
    const float  MaxDefaultHotspotRadiusMultiplier = 10f;

    public readonly string ResourceName;
    [Range(0f, 1f)]
    public float AccuracyModifier;
    public float TargetRadius;
    [Range(0f, 10f)]
    public float HotspotRadiusMultiplier;
    [Range(0f, 50f)]
    public float AngleRange;
    [Range(12f, 45f)]
    public float MaxDistance;

    static Rod defaultRod;

    public Rod(Dictionary<string, object> dict, int index) : base(dict, index) {
        ResourceName = dict.Get("gameResources", (string)null);
        if (ResourceName == null) {
            throw new ArgumentException("Rod " + Name + " (" + ID + ") has no resources");
        }

        AccuracyModifier = dict.GetValueType("accuracyModifier", DefaultAccuracyModifier); // percent
        AngleRange = dict.GetValueType("angleRange", DefaultAngleRange); // degrees
        MaxDistance = dict.GetValueType("maxDistance", DefaultMaxDistance);
        TargetRadius = dict.GetValueType("targetRadius", DefaultTargetRadius);
        // Must come after AccuracyModifier, because the default interpolates from 1 to 10 by it;
        // the default modifier 0.1 gives 1.9.
        HotspotRadiusMultiplier = dict.GetValueType("hotspotMultiplier", Mathf.Lerp(1f, MaxDefaultHotspotRadiusMultiplier, AccuracyModifier));
        // Read from the capitalized key "Level"; when the key is absent the value is an empty
        // string.
        Level = dict.Get("Level", string.Empty);
    }

    public string Level {
        get; private set;
    }

    /// <summary>
    /// Always true for rods, whatever the config says.
    /// </summary>
    public override bool UnlimitedUse {
        get { return true; }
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

    internal static Rod DefaultRod {
        get {
            if (Rod.defaultRod == null) {
                Rod.defaultRod = new Rod(new Dictionary<string, object> {
                    { "id", "defaultRod" },
                    { "gameResources", "TestRod1" },
                    { "icon", "loadout_imagerod_placeholder" },
                    { "name", "Concept Medium" }
                }, 0);
            }

            return Rod.defaultRod;
        }
    }
}
