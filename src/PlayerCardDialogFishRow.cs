/*
 * Fills one catch row: looks up the fish's config by ID, loads its icon and name, and adds a
 * legendary name through a configurable format string when the catch has one. It also shows weight
 * and length looked up in the config for this particular caught fish. A row whose fish ID has no
 * config hides itself.
 */
using UnityEngine;
using UnityEngine.UI;
using Rebar.Config;
using Rebar.Saving;

/// <summary>
/// One fish on the PlayerCardDialog's catches list.
/// </summary>
public class PlayerCardDialogFishRow : MonoBehaviour
{
    public Image FishIcon;
    public Text FishName;
    public Text LegendaryName;
    public Text Weight;
    public Text Length;

    public void SetFish( FishCaughtData.FishCaughtEntry fishData )
    {
        var fishConfig = TackleBox.Instance.Fish.Get( fishData.Fish.FishID );

        if( fishConfig == null )
        {
            gameObject.SetActive( false );
            return;
        }

        fishConfig.LoadIcon(FishIcon, false);
        FishName.text = fishConfig.Name;
        // The format comes from the string table, with a built-in default when the key is absent.
        string legendaryNameFormat = TackleBox.Instance.GetStringValue("PlayerCard.LegendaryNameFormat", defaultValue: "Legendary- {0}");

        if (LegendaryName != null && !string.IsNullOrEmpty(fishData.LegendaryName))
        {
            LegendaryName.text = string.Format(legendaryNameFormat, fishData.LegendaryName);
        }

        var fish = (FishEntry)fishData.Fish;

        // Weight and Length tables are indexed by the caught entry, so values reflect that
        // specific catch.
        Weight.text = Units.GetWeightString( fishConfig.Weight[ fish ], 2, kgDecimals: 2 );
        Length.text = Units.GetLengthString( fishConfig.Length[ fish ], 1 );
    }
}
