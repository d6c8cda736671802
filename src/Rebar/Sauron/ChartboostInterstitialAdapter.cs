/*
 * A Chartboost interstitial adapter whose configure and show steps are empty. Every LoadAd call
 * immediately reports a failure of type AdditionalFail with the message "Chartboost is not
 * included".
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Rebar;
using Rebar.Sauron;
using Rebar.Util;

	namespace Rebar.Sauron
	{
		public class ChartboostInterstitialAdapter : InterstitialAdAdapter
		{	
			string appID;
			string appSignature;
			private bool nativeFailure;
			
			internal ChartboostInterstitialAdapter( Dictionary<string,object> config ) : base( config )
			{
				ConfigureChartboost( config );
			}
			
			void ConfigureChartboost( Dictionary<string,object> config )
			{
				
			}
			
			internal override void LoadAd()
			{
				FailedToLoadAd("Chartboost is not included", true, AdLoadFailureType.AdditionalFail);
			}
			
			public override string Type {
				get {
					return "Chartboost";
				}
			}
			
			protected override void ShowInterstitial()
			{
				
			}
		}
	}
