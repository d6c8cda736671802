/*
 * Draws a live debug panel for one named ad point, polling AdManager for its status on every GUI
 * pass. When the ad point has no status yet, a toggle lets the user choose whether requests and
 * shows go down the incentivized path. Once status exists, that choice comes from the status
 * instead. Results of an incentivized show arrive through a callback and are kept in fields, so
 * they stay visible on later passes.
 */
using Rebar.Saving;
using Rebar.Sauron;
using System.Linq;
using UnityEngine;

namespace Rebar.Util.DesignConsole
{
	public class DesignConsoleAdPointScreen : DesignConsoleScreen
	{
		private string AdPointName;
		/// <summary>
		/// Set by the toggle only while the ad point has no status; otherwise it is overwritten
		/// from the status on every pass, so the toggle's value is lost once status appears.
		/// </summary>
		private bool Incentivized;
		/// <summary>
		/// Both result fields stay null until the incentivized callback runs, which hides their
		/// rows; after that they keep the last result for as long as this screen object lives.
		/// </summary>
		private string IncentivizedResult;
		private string IncentivizedExtraAwardResult;
		
		public DesignConsoleAdPointScreen (string adPointName) : base("Ad Point: " + adPointName)
		{
			AdPointName = adPointName;
		}
		
		public override void OnGUI (DesignConsoleDisplayer displayer)
		{
			InterstitialAdPointStatus status = AdManager.Instance.GetAdPointStatus(AdPointName);
			
			if(status == null)
			{
				Incentivized = DesignConsoleToggleControl.DisplayOnce("Treat As Incentivized", Incentivized);
				DesignConsoleTextControl.DisplayOnce("Status: ", "Not initialized");
			}
			else
			{
				Incentivized = status.Incentivized;
				DesignConsoleTextControl.DisplayOnce("Incentivized: " + status.Incentivized);
				
				// The order of checks matters: a loading adapter is reported before a current one.
				// The final branch covers a current adapter that no longer reports HasAd.
				if(status.CurrentAdAdapter == null && status.LoadingAdAdapter == null)
				{
					DesignConsoleTextControl.DisplayOnce("Status: ", "Idle (No ad loaded)");
				}
				else if(status.LoadingAdAdapter != null)
				{
					DesignConsoleTextControl.DisplayOnce("Status: ", "Loading Ad");
					DesignConsoleTextControl.DisplayOnce("Network: ", status.LoadingAdAdapter);
				}
				else if(status.HasAd)
				{
					DesignConsoleTextControl.DisplayOnce("Status: ", "Has Ad");
					DesignConsoleTextControl.DisplayOnce("Network: ", status.CurrentAdAdapter);
				}
				else
				{
					DesignConsoleTextControl.DisplayOnce("Status: ", "Displayed Ad");
					DesignConsoleTextControl.DisplayOnce("Network: ", status.CurrentAdAdapter);
				}
			}
			
			if(DesignConsoleButtonControl.DisplayOnce("Request Ad"))
			{
				if(!Incentivized)
				{
					AdManager.Instance.EnsureInterstitialLoading(AdPointName);
				}
				else
				{
					AdManager.Instance.EnsureIncentivizedInterstitialLoading(AdPointName);
				}
			}
			
			if(DesignConsoleButtonControl.DisplayOnce("Show Ad (Skip Timer)"))
			{
				if(!Incentivized)
				{
					AdManager.Instance.ShowInterstitial(AdPointName, null, true, true);
				}
				else
				{
					// Picks the first currency whose configuration flag is set; if none has it,
					// FirstOrDefault yields the enum's default value.
					CurrencyType tapjoyCurrency = EnumUtil.GetValues<CurrencyType>(true).FirstOrDefault(e => e.GetConfiguration().Tapjoy);

					AdManager.Instance.LoadAndShowIncentivizedInterstitial(tapjoyCurrency, AdPointName, (result, award) =>
					{
						IncentivizedResult = result.ToString();
						IncentivizedExtraAwardResult = award.ToString();
					});
				}
			}
			
			if(IncentivizedResult != null)
			{
				DesignConsoleTextControl.DisplayOnce("Result: ", IncentivizedResult);
			}
			
			if(IncentivizedExtraAwardResult != null)
			{
				DesignConsoleTextControl.DisplayOnce("Extra Award: ", IncentivizedExtraAwardResult);
			}
			
			if (status != null)
			{
				DesignConsoleTextControl.DisplayOnce("<b>Configurations</b>");
				
				// Prefixes each configuration with "+" if it appears in ValidConfigurations and
				// with "-" otherwise, so "foo" valid shows "+foo".
				foreach (string config in status.Configurations)
				{
					string c = config;
					
					if(status.ValidConfigurations.Contains(c))
					{
						c = "+" + c;
					}
					else
					{
						c = "-" + c;
					}
					
					DesignConsoleTextControl.DisplayOnce(c);
				}
			}
			
			// Called last so any controls the base screen holds are drawn below this screen's
			// custom rows.
			base.OnGUI (displayer);
		}
	}
}
