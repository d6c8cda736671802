using UnityEngine;
using Rebar;
using Rebar.Ui;
using Rebar.Util;
public class LineSpitPhase : GenericPhase {
	
	GameObject SinkingLineEnd;

	FishFightBehavior Fish;

	public LineSpitPhase() : base() {
	}

	public void SetFish(FishFightBehavior fish, SaveGame saveGame) {
		Fish = fish;
		ResolveLineSpat();
	}

	void ResolveLineSpat() {
		ResumeTime(); // in case the user is spamming the line button like a twit
		Time.timeScale = 1;
		ThreadingUtil.Instance.RunLater(
			CallFishSpatLine,
			1 // let a "beat" pass to criticize fish's not so fast enough getaway
		);
		if(SinkingLineEnd) {
			GameObject.Destroy(SinkingLineEnd);
		}
		// Any earlier sinking end is destroyed first, so a repeated call never leaves two sinking
		// objects behind.
		SinkingLineEnd = new GameObject("Sinking Line");
		SinkingLineEnd.transform.position = Lake.FishingLine.AttatchedTo.position;
		SinkingLineEnd.AddAction(
			new MoveAction(
				SinkingLineEnd.transform,
				1, //seconds
				SinkingLineEnd.transform.position + Vector3.down*1//meter
			)
		);
		// The line is re-attached to the sinking object, so its loose end follows the one-metre,
		// one-second drop.
		Lake.FishingLine.AttatchedTo = SinkingLineEnd.transform;
	}

	void CallFishSpatLine() {
		Lake.FishSpatLine(Fish.FishEntry);
	}

	protected override void OnEnable() {
		base.OnEnable();
		Lake.Findicator.gameObject.SetActive(false);
	}

	protected override void OnDisable() {
		base.OnDisable();
		// The sinking object is owned by this phase, so it is destroyed when the phase ends and
		// never outlives it.
		if(SinkingLineEnd) {
			GameObject.Destroy(SinkingLineEnd);
		}
	}

	/// <summary>
	/// Countdown is false, so this phase never runs a countdown.
	/// </summary>
	override protected bool Countdown { get { return false; } }

}
