/*
 * Holds a fixed snapshot of one interstitial ad point: its name, incentive flag, whether an ad is
 * ready, the current and loading adapter names, and two configuration sequences that are copied
 * into lists only when first read.
 */
using System.Collections.Generic;

public class InterstitialAdPointStatus
{
    public readonly string AdPointName;

    public readonly bool Incentivized;

    public readonly string CurrentAdAdapter;

    public readonly string LoadingAdAdapter;

    public readonly bool HasAd;

    private IEnumerable<string> ConfigurationsEnum;

    private List<string> ConfigurationsList;

    private IEnumerable<string> ValidConfigurationsEnum;

    private List<string> ValidConfigurationsList;

    public InterstitialAdPointStatus(string adPointName, bool incentivized, bool hasAd, string currentAdAdapter, string loadingAdAdapter, IEnumerable<string> configurations, IEnumerable<string> validConfigurations)
    {
        AdPointName = adPointName;
        Incentivized = incentivized;
        HasAd = hasAd;
        CurrentAdAdapter = currentAdAdapter;
        LoadingAdAdapter = loadingAdAdapter;
        ConfigurationsEnum = configurations;
        ValidConfigurationsEnum = validConfigurations;
    }

    public List<string> Configurations
    {
        get
        {
            // The list is built on first access and cached, so later reads return the same List
            // instance and later changes to the source sequence are not seen; a null sequence
            // makes this first read throw ArgumentNullException.
            if (ConfigurationsList == null)
            {
                ConfigurationsList = new List<string>(ConfigurationsEnum);
            }

            return ConfigurationsList;
        }
    }

    public List<string> ValidConfigurations
    {
        get
        {
            // Same lazy, cached copy as Configurations, applied to the valid-configuration
            // sequence.
            if (ValidConfigurationsList == null)
            {
                ValidConfigurationsList = new List<string>(ValidConfigurationsEnum);
            }

            return ValidConfigurationsList;
        }
    }
}
