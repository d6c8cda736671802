/// <summary>
/// Mixer groups. The values must run 0..n-1 (SoundManager.MixerVolumes indexes by (int)), and each
/// name plus "Volume" is a mixer parameter.
/// </summary>
public enum SoundCategory
{
	Master = 0,
	Music,
	UI,
	Gameplay,
	Ambience,
}
