using UnityEngine;

/// <summary>
/// A state of a tutorial's animator that moves the tutorial on: entering it sends its step to the
/// TutorialManager showing the tutorial (the claim tutorial's and the shop's lure tutorial's last
/// states end them).
/// </summary>
public class TutorialStepBehaviour : CustomTutorialInterface
{
	public TutorialStep Step;

	TutorialManager Manager;

	public override void Initialize(TutorialManager manager)
	{
		Manager = manager;
	}

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		Manager.Step(Step);
	}
}
