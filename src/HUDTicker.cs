using UnityEngine;

/// <summary>
/// The HUD's ticker: shows the current scene's ticker messages in turn on the TickerMessageDisplayer beside it, which passes
/// a click on to the message shown. A new scene starts its own messages at once.
/// </summary>
public class HUDTicker : MonoBehaviour
{
	public float SecondsPerMessage = 5f;

	private SceneController Scene;
	private MainTickerMessageSource Messages;
	private float NextMessageTime;

	void Update()
	{
		SceneController scene = Overlay.ActiveOverlay.Owner;
		if (Messages == null || scene != Scene)
		{
			Scene = scene;
			Messages = new MainTickerMessageSource(scene);
			NextMessageTime = 0;
		}
		if (Time.time >= NextMessageTime)
		{
			GetComponent<TickerMessageDisplayer>().Message = Messages.NextMessage();
			NextMessageTime = Time.time + SecondsPerMessage;
		}
	}
}
