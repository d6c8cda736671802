/*
 * Sets up one lake icon on the globe. Beta lakes hide unless configuration shows them, and a
 * locked lake is shown by the lock, desaturation, glow and sale banner.
 */
using UnityEngine;
using UnityEngine.UI;
using Rebar.Config;

public class LakeIconIdentifier : MonoBehaviour
{
    public string tackleBoxID;
	public GameObject Lock;
	public Text UnlockLevelNumber;
    public bool BetaLake;
    public GameObject Glow;
    public SaleBanner SaleBanner;

    /// <summary>
    /// Glow is optional. The level text changes only when the lake is locked, so an unlocked icon
    /// keeps its earlier text.
    /// </summary>
    public void SetAvailability(LakeData.LocationStatus status, int level, StoreItem storeItem)
    {
        bool locked = status == LakeData.LocationStatus.Locked;
        Lock.gameObject.SetActive(locked);
        GetComponentInChildren<SaturationBrightnessContrast>().enabled = locked;
        if (Glow)
        {
            Glow.SetActive(!locked);
        }
        if (locked)
        {
			UnlockLevelNumber.text = "LVL " + level;
        }
        SaleBanner.Initialize(storeItem);
    }

    void Start()
    {
		bool ForceShowAll = false;
        // The configuration flag overrides hiding for icons marked BetaLake.
        ForceShowAll |= GameplayConfigurationConstants.Instance.ShowBetaLakesInNonBeta;
        if(BetaLake && !ForceShowAll)
        {
            gameObject.SetActive(false);
        }
    }
}
