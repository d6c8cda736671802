using UnityEngine;

/// <summary>
/// The pause panel of the fishing scene. PausedPhase shows and hides it; its buttons are wired in the
/// scene to PausedPhase.Unpause and LakeController.Leave.
/// </summary>
public class PauseController : MonoBehaviour
{
}
