/*
 * Builds the root ads screen from the "adPoints" section of the Sauron config. It adds one button
 * per ad point, and each button pushes a new ad point screen onto the displayer. The list is read
 * once in the constructor, so ad points added to the config later appear only on a newly built
 * screen.
 */
using Rebar.Saving;
using Rebar.Sauron;
using UnityEngine;

namespace Rebar.Util.DesignConsole
{
	public class DesignConsoleAdsScreen : DesignConsoleScreen
	{
		public DesignConsoleAdsScreen() : base("Ads")
		{
			var config = Sauron.Sauron.Instance.GetConfig(false);
			var adPoints = config.GetChildDictionary("adPoints");
			
			AddText("Ad Points");
			
			foreach(string adPointName in adPoints.Keys)
			{
				string lambdaSafeAdPointName = adPointName;
				
				//We can't simply use adPointName here since it is passed by reference (and will change on the next loop iteration)
				AddButton(adPointName, (parameters) => PushAdPointScreen(parameters, lambdaSafeAdPointName));
			}
			
			AddButton("Show Ratings Prompt", ShowRatingsPrompt);
		}
		
		private void PushAdPointScreen(DesignConsoleButtonControl.ButtonClickParameters parameters, string adPointName)
		{
			// Creates a new detail screen on every click, so its stored results start empty each
			// time.
			parameters.Displayer.PushScreen(new DesignConsoleAdPointScreen(adPointName));
		}

		void ShowRatingsPrompt(DesignConsoleButtonControl.ButtonClickParameters parameters) {
			RatingsPromptManager.Instance.ShowRatingsPromptMessage(true);
			// Closes the whole console rather than popping the screen, which also runs the
			// close-time save.
			parameters.Displayer.CloseConsole();
		}
	}
}
