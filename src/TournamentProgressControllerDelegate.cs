using UnityEngine;

/// <summary>
/// What the tournament progress screen asks of the scene that shows it.
/// </summary>
public abstract class TournamentProgressControllerDelegate : MonoBehaviour
{
	public abstract void ProgressControllerEnabled();
	public abstract void TimeAdded();
	public abstract void FinishedTournament();
	public abstract void KeepFishing();
	public abstract TournamentGame Game { get; }
}
