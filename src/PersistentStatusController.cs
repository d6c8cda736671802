/*
 * Manages the lake screen's persistent overlay: the entry crossfade, the welcome bar, timer, pause
 * and cut-line toggles, the recast button, the current fish indicator and the panel dimmed during
 * a fight. Awake hides every optional piece, and other code shows them through the methods and
 * properties here. The recast and pause buttons forward to components on Lake.Input.
 */
using Rebar.Ui;
using UnityEngine;
using UnityEngine.UI;

public class PersistentStatusController : MonoBehaviour
{
	public LakeController Lake;

	public Graphic Crossfade;

	public GameTimeDisplayer Timer;

	public GameObject CutLineButton;

	public Button RecastButton;
	public Text RecastText;

	public GameObject PauseButton;

	public Text FishWeight;
	public Text FishName;
	public Image FishImage;

	public GameObject CurrentFishIndicator;

	public GameObject WelcomeBar;
	public Text LakeName;
	public Text Weather;
    public Image LakeIcon;

	public Text RecastTimeSubtraction;

	public CanvasGroup DisableDuringFight;

	void Awake()
	{
		WelcomeBar.SetActive( false );
		Timer.gameObject.SetActive( false );
		RecastButton.gameObject.SetActive( false );
		PauseButton.gameObject.SetActive( false );
		CutLineButton.SetActive( false );
		RecastTimeSubtraction.gameObject.SetActive(false);
	}

	public void CrossfadeToScene()
	{
		Crossfade.CrossFadeAlpha( 0, 0.25f, false );
		// Disables the crossfade by name once the 0.25 s fade ends, so it no longer covers the
		// scene.
		Invoke( "DisableCrossfade", 0.25f );
	}

	void DisableCrossfade()
	{
		Crossfade.gameObject.SetActive( false );
	}

	public void ShowWelcome()
	{
		WelcomeBar.SetActive( true );
		// Update(0) applies the animator's state at once, on the frame the bar appears.
		WelcomeBar.GetComponent<Animator>().Update(0);

		LakeIcon.gameObject.SetActive( false );
		Lake.Game.Lake.LoadIcon( LakeIcon, true );

		Lake.DisableHUD();
		LakeName.text = Lake.Game.Location.Name;
		Weather.text = Lake.Game.Weather.Description( Random.Range( 0, int.MaxValue ), true );
	}

	public void HideWelcome()
	{
		WelcomeBar.GetComponent<Animator>().SetTrigger("HideWelcome");
		// The bar is deactivated after 1 s, once the hide animation has had time to play.
		WelcomeBar.AddAction( new RunnableAction(
			() =>
			{
				WelcomeBar.SetActive( false );
			}, 1f ),
		false );
	}

	public void SetResetButtonToRecast()
	{
		SetResetButtonTitle("Recast");
		if( Lake.Game is TournamentGame )
		{
			TournamentGame game = (TournamentGame)Lake.Game;
			int duration = game.RecastDuration();
			int minutes = duration/60;
			int seconds = duration%60;
			// A 95 second recast shows "(-1:35)": D1 and D2 pad minutes to one digit and seconds
			// to two.
			RecastTimeSubtraction.text = string.Format("(-{0:D1}:{1:D2})", minutes, seconds); 
			RecastTimeSubtraction.gameObject.SetActive(true);
		}
	}

    public void SetResetButtonToGear()
    {
	    SetResetButtonTitle( "Gear" );
    }

    public void SetResetButtonToNothing()
    {
	    SetResetButtonTitle( null );
    }

	public void SetResetButtonTitle( string title )
	{
		// The time subtraction is hidden on every title change, so only the Recast path can show
		// it.
		RecastTimeSubtraction.gameObject.SetActive(false);
		if( string.IsNullOrEmpty( title ) || Lake.Game is TutorialGame )
		{
			RecastButton.gameObject.SetActive( false );
		}
		else
		{
			RecastButton.gameObject.SetActive( true );
			RecastText.text = title;
		}
	}

    public bool CutLineVisible
    {
        get
        {
            return CutLineButton.activeSelf;
        }
        set
        {
            CutLineButton.SetActive( value );
        }
    }

	FishSwimBehavior currentFish;

	public FishSwimBehavior CurrentFish
	{
		get 
		{ 
			return currentFish; 
		}
		set 
		{ 
			currentFish = value;
			// The indicator also stays hidden on the first tutorial step.
			if( currentFish == null || ( Lake.Game is TutorialGame && ((TutorialGame)Lake.Game).TutorialIndex == 0 ) )
			{
				CurrentFishIndicator.SetActive( false );
			}
			else
			{
				CurrentFishIndicator.SetActive( true );
				FishName.text = currentFish.FishEntry.ReferenceFish.Name;
				FishWeight.text = Units.GetWeightString(currentFish.FishEntry.ReferenceFish.Weight[currentFish.FishEntry]);
				// Weight text shows only on test devices, and only when the config does not hide
				// it.
				FishWeight.gameObject.SetActive( !GameplayConfigurationConstants.Instance.HideFishWeight && Rebar.Sauron.TestDevice.IsTestDevice() );
				currentFish.FishEntry.ReferenceFish.LoadIcon( FishImage );
			}
		}
	}

	public bool TimerVisible
	{
		get
		{
			return Timer.gameObject.activeSelf;
		}
		set
		{
			Timer.gameObject.SetActive( value );
		}
	}

	public bool PauseButtonVisible
	{
		get
		{
			return PauseButton.activeSelf;
		}
		set 
		{
			PauseButton.SetActive( value );
		}
	}

	bool fighting;

	public bool Fighting
	{
		get 
		{
			return fighting;
		}
		set 
		{
			if( value != fighting )
			{
				// Clearing queued actions first stops a pending re-enable from an earlier exit
				// from firing during a new fight.
				DisableDuringFight.GetActionRunner().RemoveAllActions();
				fighting = value;
				DurationAction action;
				if( value )
				{
					// Input is blocked at once on entry but restored only by the last action of
					// the exit sequence, after the 0.25 delay and the fade.
					DisableDuringFight.interactable = false;
					action = new FadeAction( DisableDuringFight, 0.125f, 0.25f );
				}
				else
				{
					action = 0.25f + (DurationAction)new FadeAction( DisableDuringFight, 0.125f, 1 ) + 
				        new RunnableAction(
				            () =>
				            {
				                DisableDuringFight.interactable = true;
				            },
				            0 );
				}
				DisableDuringFight.AddAction( action );
			}
		}
	}

	public void Recast()
	{
		Lake.Input.SendMessage( "Reset" );
	}

	public void Pause()
	{
		Lake.Input.GetComponent<PausedPhase>().Pause();
	}
}
