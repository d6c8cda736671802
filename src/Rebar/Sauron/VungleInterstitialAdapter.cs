using System;
using System.Collections.Generic;
using UnityEngine;
using Rebar.Sauron;
using Rebar.Util;

#if UNITY_ANDROID || (!FORCE_ADCOLONY && UNITY_IOS)

	namespace Rebar.Sauron
	{
		public class VungleInterstitialAdapter : InterstitialAdAdapter
		{
			public VungleInterstitialAdapter( Dictionary<string,object> config ) : base( config )
			{
				ConfigureVungle( config );
			}
			
			void ConfigureVungle( Dictionary<string,object> config )
			{
				string appID = GetConfigValue( config, "appID", null);
				
				if ( AdManager.Instance.ShouldLoadSampleAds() )
				{
					appID = "VUNGLE_SAMPLE_APP_ID";
				}
				
				if ( appID == null || appID.Length == 0)
				{
					return;
				}
				
				Vungle.adPlayableEvent += HandleAdPlayable;
				Vungle.onAdStartedEvent += HandleAdStart;
                Vungle.onAdFinishedEvent += HandleAdFinished;
                
                ThreadingUtil.Instance.RunOnUnityMainThread( () => 
                {
					Vungle.init(appID, appID, string.Empty);
				}, 0f);
			}
			
			internal override void LoadAd ()
			{
				bool loaded = false;
								
				ThreadingUtil.Instance.RunOnUnityMainThread( () => 
				{
					loaded = Vungle.isAdvertAvailable();
		            if(loaded)
		            {
		            	LoadedAd();
		            }
		            // Will get a HandleAdPlayable call if one becomes available
				}, 0f);
			}
			
			public override string Type
			{
				get
				{ 
					return "Vungle";
				}
			}
		
			protected override float DefaultTimeout { get { return 10f; } }
			
			protected override void ShowInterstitial()
			{			
				// Show Video Ad
				WillShowModalView();
				
				Dictionary<string, object> options = new Dictionary<string, object>();
                Vungle.playAdWithOptions(options);
			}
			
			void HandleAdPlayable(bool playable)
			{
				if ( playable )
				{
	            	LoadedAd();
				}
			}
			
			void HandleAdStart()
			{
				DidShowModalView();
			}
	
			void HandleAdFinished (AdFinishedEventArgs args)
			{
				if ( args.IsCompletedView )
				{
					IncentivizedActionCompleted();
				}
				
				WillHideModalView();
				DidHideModalView();
			}
		}
	}
	
#else
  
	
	namespace Rebar.Sauron
	{
		public class VungleInterstitialAdapter : InterstitialAdAdapter
		{
			public VungleInterstitialAdapter( Dictionary<string,object> config ) : base( config )
			{
					
			}
		}
	}
	
#endif
