// Stand-in for the Immersion TouchSense haptics plugin (global TouchSense, TouchSenseEffect): there is no vibration motor, so effects play silently.
public enum TouchSenseEffect {
	TickStrongest,
}

public class TouchSense {
	public static readonly TouchSense instance = new TouchSense();

	public bool hapticsEnabled = true;

	public void playBuiltinEffect(int effectId) {
	}

	public void playBuiltinEffect(TouchSenseEffect effect) {
		playBuiltinEffect((int)effect);
	}

	public void stopPlayingBuiltinEffect() {
	}
}
