/*
 * Shows one list row per configured fish, sorted by name, next to a 3D view of a chosen catch and
 * its details. Start builds the rows, clears the labels and shows the player's largest catch of
 * the species caught last. Clicking a row calls ShowRecord, which is held back while a fish is
 * still dollying in. ShowFish sends the current fish off through the SwimAway coroutine, loads the
 * new prefab through a callback, slides it in with a MoveAction and fills the labels. Update
 * resizes the main camera's viewport every frame to match the screen shape.
 */
using System.Collections;
using System.Collections.Generic;
using Rebar;
using Rebar.Config;
using Rebar.Ui;
using Rebar.Saving;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class LiveWellController : OverlaySceneController
{
	//CONSTS
	public const string LoadedNotification = "LiveWellSceneLoaded";

	//CONFIG DATA
	public float AspectRatio3DArea = 1.4824903f;

	//FIRST ROW IS USUALLY THE FIRST CATCH
	public LiveWellRecordDisplayer FirstRow;
	public Transform ScrollContainer;

	//SPAWN LOCATION
	public Transform FishSpawnLocation;
	/// <summary>
	/// Captured in Start; ShowFish restores the spawn point to it before each new fish arrives.
	/// </summary>
	private Quaternion FishSpawnInitialRotation;

	public Text FishNameText, LureNameText, FishWeightText, FishLengthText, DateCaughtText, LocationCaught;

	// Content3D
	public GameObject Content3D;
	public Image LureIconImage;

	//COMPOUND DATA
	private GameObject DisplayedFish;
	private FakeAnimateSwim SwimAnimation;
	/// <summary>
	/// Set false at the top of every ShowFish call and true again only when the new fish's dolly-in
	/// action finishes.
	/// </summary>
	private bool CanShowNextFish;
	/// <summary>
	/// Holds a single pending request, so a later click made while blocked replaces an earlier one.
	/// </summary>
	private LiveWellRecordDisplayer NextRecordToShow;

	//UI
	public Canvas Canvas;

	///------------------------------------------------------------------------
	/// Properties
	///------------------------------------------------------------------------

	protected override string NotificationName { get { return LoadedNotification; } }

	///------------------------------------------------------------------------
	/// Initialize
	///------------------------------------------------------------------------

	void Start()
	{
		Overlay.ActiveOverlay.SetupForOverlayCamera(Canvas);
		Overlay.ActiveOverlay.HUD.gameObject.SetActive(false);

		CreateDisplays();
		ClearTextLabels();

		FishSpawnInitialRotation = FishSpawnLocation.transform.rotation;

		// Null means nothing has been caught yet, and the 3D view stays empty.
		FishCaughtData.FishCaughtEntry lastCaught = SaveGame.GameData.Fish.LastFishCaught;
		CanShowNextFish = true;
		if (lastCaught != null)
		{
			//Display largest catch
			lastCaught = SaveGame.GameData.Fish.GetLargestFishAcrossAllLakes(lastCaught.Fish.FishID) ?? lastCaught;
			// If no largest record is found for that species, the last catch itself is shown.
			ShowFish(TackleBox.Instance.Fish.Get(lastCaught.Fish.FishID), lastCaught);
		}

		SaveGame.Tutorials.Step(TutorialStep.LiveWellViewed);
	}

	private void CreateDisplays()
	{
		bool instancedEntryExists = false;
		foreach (var fish in TackleBox.Instance.Fish.OrderBy(x => x.Name))
		{
			// The row already in the scene is used for the first fish, and each later fish gets a
			// clone of it, so rows appear in name order.
			LiveWellRecordDisplayer record = instancedEntryExists ? (LiveWellRecordDisplayer)GameObject.Instantiate(FirstRow) : FirstRow;
			instancedEntryExists = true;
			record.transform.SetParent(ScrollContainer, false);
			record.Initialize(SaveGame, fish);
		}
	}

	public void ShowRecord(LiveWellRecordDisplayer source)
	{
		if (CanShowNextFish) { ShowFish(source.Fish, source.Record); }
		else { NextRecordToShow = source;  }
	}

	private IEnumerator SwimAway(GameObject fish, Quaternion target)
	{
		float time = 1.5f;
		// Runs for about 1.5 seconds of frame time, turning at up to 180 degrees per second,
		// moving 1.5 units per second along local z and easing the field of view toward 45, then
		// destroys the fish.
		while (time >= 0)
		{
			fish.transform.rotation = Quaternion.RotateTowards(fish.transform.rotation, target, Time.deltaTime * 180);
			fish.transform.Translate(0f, 0f, Time.deltaTime * 1.5f);
			Camera.main.fieldOfView = Mathf.MoveTowards(Camera.main.fieldOfView, 45f, Time.deltaTime * 30f);
			yield return null;
			time -= Time.deltaTime;
		}

		GameObject.Destroy(fish);
	}
	private void ShowFish(Fish referenceFish, FishCaughtData.FishCaughtEntry data)
	{
		//The new fish comes in from the side the old fish swims away to
		bool comeFromLeft = true;

		CanShowNextFish = false;
		// A missing record counts as legendary here, so such a fish is drawn at double scale but
		// still keeps its plain name below.
		bool legend = data == null || !string.IsNullOrEmpty(data.LegendaryName);

		//Swim away
		if (DisplayedFish)
		{
			//Cancel current sequence
			DisplayedFish.GetActionRunner().RemoveAllActions();
			// Detached first so that resetting the spawn rotation does not turn the fish that is
			// leaving.
			DisplayedFish.transform.parent = FishSpawnLocation.parent;

			Quaternion left = Quaternion.Euler(0, 90, 0);
			Quaternion right = Quaternion.Euler(0, -90, 0);
			float leftDegrees = Quaternion.Angle(DisplayedFish.transform.rotation, right);
			float rightDegrees = Quaternion.Angle(DisplayedFish.transform.rotation, left);
			// The fish turns toward whichever sideways facing is nearer; a fish facing straight
			// ahead is 90 degrees from both, so comeFromLeft is false and it heads for the right
			// rotation.
			comeFromLeft = leftDegrees > rightDegrees;

			Quaternion rotationTarget = !comeFromLeft ? right : left;
			StartCoroutine(SwimAway(DisplayedFish, rotationTarget));

			FishSpawnLocation.rotation = FishSpawnInitialRotation;
			DisplayedFish = null;
			GameObject.Destroy(SwimAnimation);
		}

		//Load new fish
		referenceFish.LoadPrefab(loadedFish =>
		{
			//Controller was destroyed while loading
			if (!this) { return; }

			DisplayedFish = (GameObject)GameObject.Instantiate(loadedFish);
			SwimAnimation = DisplayedFish.AddComponent<FakeAnimateSwim>();
			DisplayedFish.GetComponent<FishSwimBehavior>().enabled = false;

			// Place object
			DisplayedFish.transform.SetParent(FishSpawnLocation);

			//Scale
			Vector3 displayScale = Vector3.one * referenceFish.ScaleFactor[new FishEntry(referenceFish, new FishSize(FishSize.Level.Medium, 0))];
			// The base scale comes from the species' Medium size entry, whatever the size of the
			// actual catch.
			if (legend) { displayScale *= 2; }

			//Settle
			DisplayedFish.transform.localScale = displayScale;
			// Starts one unit ahead of or behind the spawn point, with its facing picked from the
			// same side flag, and the MoveAction then brings it to the spawn position over 1
			// second.
			DisplayedFish.transform.localPosition = new Vector3(0, 0, !comeFromLeft ? 1 : -1);
			DisplayedFish.transform.localRotation = !comeFromLeft ? Quaternion.Euler(0, 180, 0) : Quaternion.identity;

			//Dolly In
			DisplayedFish.AddAction(new MoveAction(DisplayedFish.transform, 1, FishSpawnLocation.position, local: false).EaseOut()
			   + new RunnableAction(() =>
				   {
					   DisplayedFish.transform.parent = FishSpawnLocation;
					   CanShowNextFish = true;
					   if (NextRecordToShow != null)
					   {
						   // CanShowNextFish is already true here, so the queued row goes straight
						   // to ShowFish, and the queue is cleared afterwards.
						   ShowRecord(NextRecordToShow);
						   NextRecordToShow = null;
					   }
				   }));
			// Kept under the spawn point's parent during the move and put back under the spawn
			// point when the dolly ends.
			DisplayedFish.transform.parent = FishSpawnLocation.parent;
		}, true);



		FishNameText.text = (!legend || data == null) ? referenceFish.Name : data.LegendaryName;

		if (data != null)
		{
			Lure lure = TackleBox.Instance.Inventory.Get<Lure>(data.Lure);
			lure.LoadOverrideIcon(LureIconImage);
			LureNameText.text = lure.Name;

			// Weight and length are looked up for this exact catch rather than the Medium entry
			// used for scale.
			FishEntry entry = (FishEntry)data.Fish;
			FishWeightText.text = Units.GetWeightString(referenceFish.Weight[entry]);
			FishLengthText.text = Units.GetLengthString(referenceFish.Length[entry]);
			DateCaughtText.text = data.DateCaught.ToLongDateString();
			LocationCaught.text = TackleBox.Instance.LakeLocations.Get(data.Location).Lake.Name;
		}
		else
		{
			LureIconImage.overrideSprite = null;
			LureNameText.text = string.Empty;
			FishWeightText.text = string.Empty;
			FishLengthText.text = string.Empty;
			DateCaughtText.text = string.Empty;
			LocationCaught.text = string.Empty;
		}
	}

	///------------------------------------------------------------------------
	/// Update
	///------------------------------------------------------------------------

	protected override void Update()
	{
        Camera.main.aspect = AspectRatio3DArea;

        //Adapt to the screen shape
        float hScreenAR = (float)Screen.width / (float)Screen.height;
        // Example: a 4:3 screen gives 1.333 / 1.4825 ≈ 0.9, so the viewport covers the top 90% of
        // the screen and leaves the bottom 10% free.
        float hScenePercent = hScreenAR / AspectRatio3DArea;
        float vScenePercent = 1f - hScenePercent;
        Camera.main.rect = new Rect(0f, vScenePercent, 1f, hScenePercent);

        base.Update();
    }

    ///------------------------------------------------------------------------
    /// Overridden
    ///------------------------------------------------------------------------

    public override void SetSceneContentVisible(bool visible)
	{
		// The 3D content is a separate object, so it has to be hidden along with the overlay.
		Content3D.SetActive(visible);
		gameObject.SetActive(visible);
	}
	public override bool OverlayShouldClearContext { get { return false; } }

	///------------------------------------------------------------------------
	/// Helpers
	///------------------------------------------------------------------------

	private void ClearTextLabels()
	{
		FishNameText.text = string.Empty;
		LureNameText.text = string.Empty;
		FishWeightText.text = string.Empty;
		FishLengthText.text = string.Empty;
		DateCaughtText.text = string.Empty;
		LocationCaught.text = string.Empty;
		LureIconImage.overrideSprite = null;
	}

	///--------------------------------------------------------------------------
	/// SceneController
	///--------------------------------------------------------------------------

	public override MusicSituation MusicSituation { get { return MusicSituation.Previous; } }
}
