using Rebar.Ui;

/// <summary>
/// Plays a sound effect when the action starts and lasts as long as its clip.
/// </summary>
public class PlaySoundEffectAction : DurationAction
{
	readonly SoundEffect Effect;

	public PlaySoundEffectAction(SoundEffect effect) : base(SoundManager.GetSoundDuration(effect))
	{
		Effect = effect;
	}

	protected override void PrepareForFirstUpdate()
	{
		SoundManager.PlaySound(Effect);
	}
}
