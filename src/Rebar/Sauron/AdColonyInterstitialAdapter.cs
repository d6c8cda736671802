using UnityEngine;
using System;
using System.Collections.Generic;
using Rebar;
using Rebar.Sauron;
using Rebar.Util;

#if !UNITY_IOS || FORCE_ADCOLONY

	namespace Rebar.Sauron
	{
		public class AdColonyInterstitialAdapter : InterstitialAdAdapter
		{	
			static bool adColonyConfigured = false;
			
			internal AdColonyInterstitialAdapter( Dictionary<string,object> config ) : base( config )
			{
				ConfigureAdColony( config );
			}
			
			void ConfigureAdColony( Dictionary<string,object> config )
			{
				if ( adColonyConfigured )
				{
					return;
				}
				
				// Set this before return so that it's not configured more than once
				adColonyConfigured = true;
				
				AppID = GetConfigValue( config, "appID", null );
				
				if ( string.IsNullOrEmpty(AppID) )
				{
					return;
				}
				
				ZoneID = GetConfigValue( config, "zoneID", null );
				
				if ( string.IsNullOrEmpty(ZoneID) )
				{
					return;
				}
				
				// Register for notifications
				AdColony.OnAdAvailabilityChange += OnAdAvailabilityChange;
				
				AdColony.OnVideoStarted += OnVideoStarted;
				
				AdColony.OnVideoFinished += OnVideoFinished;
				
				if ( AdManager.Instance.ShouldLoadSampleAds() )
				{
					AppID = "ADCOLONY_SAMPLE_APP_ID";
					ZoneID = "ADCOLONY_SAMPLE_ZONE_ID";
				}

				// Configure AdColony
				var storeExtra = string.Empty;
				#if UNITY_ANDROID
					storeExtra = ",store:google";
				#endif

				ThreadingUtil.Instance.RunOnUnityMainThread( () => 
				{
					AdColony.Configure( "version:1.2.3" + storeExtra, AppID, new string[] { ZoneID } );
				}, 0f);
			}
			
			string AppID;
			string ZoneID;
			
			internal override void LoadAd ()
			{
				ThreadingUtil.Instance.RunOnUnityMainThread( () => 
				{
		            if(AdColony.IsVideoAvailable(this.ZoneID))
		            {
		                LoadedAd();
		            }	
				}, 0f);
			}
			
			public override string Type
			{
				get
				{ 
					return "adcolony";
				}
			}
			
			protected override void ShowInterstitial()
			{			
				// Show Video Ad
				WillShowModalView();
				
                AdColony.ShowVideoAd(ZoneID);
			}
			
			void OnAdAvailabilityChange(bool available, string zoneId) 
			{
                if (available)
                {
                    LoadedAd();
		        }
		        else
		        {
                    var status = AdColony.StatusForZone(zoneId);
                    if (!status.Equals("loading") && !status.Equals("active"))
                    {
                    	if ( status.ToLower().IndexOf("fill") > -1 ) 
                    	{
							FailedToLoadAd( status, false, AdLoadFailureType.NotFilled );
                    	}
                    	else
                    	{
							FailedToLoadAd( status, false, AdLoadFailureType.MiscFail );
                    	}
                    	
                    }
		        }
			}
			
			void OnVideoStarted() 
			{
				DidShowModalView();
				
				// Pause sounds
				AudioListener.pause = true;
			}
			
			void OnVideoFinished(bool adShown) 
			{
				if ( adShown )
				{
					IncentivizedActionCompleted();
				}
				
				// Resume sounds
				AudioListener.pause = false;
				
				WillHideModalView();
				DidHideModalView();
			}
		}
	}
	
#else
  
	namespace Rebar.Sauron
	{
		public class AdColonyInterstitialAdapter : InterstitialAdAdapter
		{	
			internal AdColonyInterstitialAdapter( Dictionary<string,object> config ) : base( config )
			{
				// Empty stub class
			}
		}
	}

#endif
