using UnityEngine;

/// <summary>
/// A state-machine behaviour on a tutorial's animator that needs the TutorialManager showing it;
/// TutorialManager calls Initialize on each one when the tutorial object is created.
/// </summary>
public abstract class CustomTutorialInterface : StateMachineBehaviour
{
	public abstract void Initialize(TutorialManager manager);
}
