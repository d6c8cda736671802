using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a timed game's remaining time as m:ss. When it runs out the outing is finished as timed out,
/// once; TimeAdded (more time was bought) makes it watch again.
/// </summary>
public class GameTimeDisplayer : MonoBehaviour
{
	public LakeController Lake;
	public Text Label;

	private bool RanOut;

	public void TimeAdded()
	{
		RanOut = false;
		Animator animator = GetComponent<Animator>();
		if (animator)
		{
			animator.SetTrigger("TimeAdded");
		}
	}

	void Update()
	{
		if (!Lake || Lake.Game == null || !Lake.Game.TimedGame)
		{
			return;
		}

		float remaining = Mathf.Max(0f, Lake.Game.TimeRemaining);
		int seconds = Mathf.CeilToInt(remaining);
		Label.text = string.Format("{0}:{1:D2}", seconds / 60, seconds % 60);

		if (remaining <= 0f && !RanOut)
		{
			RanOut = true;
			Lake.FinishFishing(true);
		}
	}
}
