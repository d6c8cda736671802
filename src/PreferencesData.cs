/*
 * Holds the player's saved preferences: last gear and fish choices, units, vibration, three volume
 * levels, a tutorial bit set and the last scene visited. Validate replaces nulls with defaults
 * after loading. HasNontrivialData reports whether any field differs from its initial value.
 * CollectDifferences appends each field that changed against an earlier copy to a caller-supplied
 * list. The defaults tested in HasNontrivialData match the field initializers, so both must be
 * kept in step when a field is added.
 */
using System;
using System.Collections.Generic;

using Rebar.Util;
using Rebar.Saving;

[Serializable]
public class PreferencesData
{
    public string LastSelectedLure = string.Empty;
    public string LastSelectedRod = string.Empty;
    public string LastSelectedReel = string.Empty;
    public string LastSelectedLine = string.Empty;
    
    /// <summary>
    /// Both default to true, so HasNontrivialData treats false as a user choice.
    /// </summary>
    public bool ImperialUnits = true;
    public bool VibrationEnabled = true;
    
    [Optional]
    public float SoundVolume;
    
    /// <summary>
    /// The -10f initializer, the TrivialValue attribute and the -10f test in HasNontrivialData must
    /// stay equal, or a freshly created object would no longer count as trivial.
    /// </summary>
    [Optional, TrivialValue(-10f)]
    public float MusicVolume = -10f;
    
    [Optional]
    public float BackgroundVolume;
    
    [Optional]
    public bool JigPatternDisplayDisabled = false;

    /// <summary>
    /// A single ulong element, giving ShownTutorials 64 bits.
    /// </summary>
    private const int TutorialSetLength = 1;
    public ulong[] ShownTutorials = new ulong[TutorialSetLength];

    [Optional]
    public string LastSelectedFish = string.Empty;
    [Optional]
    public bool EveryplayEnabled;
    
    [Optional]
    public string LastLocation;
    /// <summary>
    /// Defaults to SceneType.None, the first enum member, which HasNontrivialData treats as unset.
    /// </summary>
    public SceneType LastLocationType;

    /// <summary>
    /// Validates the data structure, enforcing null -> default transformations.
    /// </summary>
    public bool Validate()
    {
        if (LastSelectedLure == null)
        {
            LastSelectedLure = string.Empty;
        }
        if (LastSelectedRod == null)
        {
            LastSelectedRod = string.Empty;
        }
        if (LastSelectedReel == null)
        {
            LastSelectedReel = string.Empty;
        }
        if (LastSelectedLine == null)
        {
            LastSelectedLine = string.Empty;
        }
        // A missing tutorial array is recreated with zero bits, and one of any other length is
        // resized to one element. Array.Resize keeps the leading element, so its bits survive
        // while extra elements are dropped.
        if (ShownTutorials == null)
        {
            ShownTutorials = new ulong[1];
        }
        else if (ShownTutorials.Length != TutorialSetLength)
        {
            Array.Resize(ref ShownTutorials, 1);
        }
        if (LastSelectedFish == null)
        {
            LastSelectedFish = string.Empty;
        }
        // Returns true whatever was repaired.
        return true;
    }

    public bool HasNontrivialData()
    {
        // Any single non-default value is enough. For example, a fresh object with only
        // VibrationEnabled set to false returns true, while one with every field at its
        // initializer returns false.
        return !string.IsNullOrEmpty(LastSelectedLure) || 
            !string.IsNullOrEmpty(LastSelectedRod) || 
            !string.IsNullOrEmpty(LastSelectedReel) || 
            !string.IsNullOrEmpty(LastSelectedLine) || 
            !string.IsNullOrEmpty(LastLocation) ||
            LastLocationType != SceneType.None ||
            !ImperialUnits || 
            !VibrationEnabled || 
            SoundVolume != 0f || 
            MusicVolume != -10f || 
            BackgroundVolume != 0f || 
            (((IList<ulong>)ShownTutorials).NumberOfBitsSet() > 0) ||
            !string.IsNullOrEmpty(LastSelectedFish) ||
            EveryplayEnabled ||
            JigPatternDisplayDisabled;
    }

    /// <summary>
    /// Compares field by field with the earlier copy and appends an entry, tagged with the prefix
    /// and field name, only where a value changed. originalPreferencesData must not be null, since
    /// its fields are read directly.
    /// </summary>
    public void CollectDifferences(PreferencesData originalPreferencesData, List<Difference> differences, string prefix)
    {
        Difference.AddNewIfDifferent(differences, prefix, "LastSelectedLure", 
            originalPreferencesData.LastSelectedLure, this.LastSelectedLure);
        Difference.AddNewIfDifferent(differences, prefix, "LastSelectedRod", 
            originalPreferencesData.LastSelectedRod, this.LastSelectedRod);
        Difference.AddNewIfDifferent(differences, prefix, "LastSelectedReel", 
            originalPreferencesData.LastSelectedReel, this.LastSelectedReel);
        Difference.AddNewIfDifferent(differences, prefix, "LastSelectedLine", 
            originalPreferencesData.LastSelectedLine, this.LastSelectedLine);
        Difference.AddNewIfDifferent(differences, prefix, "LastLocation", 
            originalPreferencesData.LastLocation, this.LastLocation);
        Difference.AddNewIfDifferent(differences, prefix, "LastLocationType",
            originalPreferencesData.LastLocationType, this.LastLocationType);
        Difference.AddNewIfDifferent(differences, prefix, "ImperialUnits", 
            originalPreferencesData.ImperialUnits, this.ImperialUnits);
        Difference.AddNewIfDifferent(differences, prefix, "VibrationEnabled", 
            originalPreferencesData.VibrationEnabled, this.VibrationEnabled);
        Difference.AddNewIfDifferent(differences, prefix, "SoundVolume", 
            originalPreferencesData.SoundVolume, this.SoundVolume);
        Difference.AddNewIfDifferent(differences, prefix, "MusicVolume", 
            originalPreferencesData.MusicVolume, this.MusicVolume);
        Difference.AddNewIfDifferent(differences, prefix, "BackgroundVolume", 
            originalPreferencesData.BackgroundVolume, this.BackgroundVolume);
        Difference.AddNewIfDifferent(
            differences, prefix, "LastSelectedFish",
            originalPreferencesData.LastSelectedFish, this.LastSelectedFish);
        Difference.AddNewIfDifferent(
            differences, prefix, "EveryplayEnabled",
            originalPreferencesData.EveryplayEnabled, this.EveryplayEnabled);
        Difference.AddNewIfDifferent(
            differences, prefix, "JigPatternDisplayDisabled",
            originalPreferencesData.JigPatternDisplayDisabled, this.JigPatternDisplayDisabled);
        // Tutorials are compared as bit sequences rather than as one field, under the prefix
        // extended with .ShownTutorials.
        Difference.CollectEnumerableDifferences(differences, prefix + ".ShownTutorials",
            originalPreferencesData.ShownTutorials.BitEnumerator(),
            this.ShownTutorials.BitEnumerator());
    }

    public enum SceneType
    {
        None,
        LakeMap,
        Location
    }
}
