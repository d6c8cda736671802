/*
 * Holds one shared message collection, built once by the static constructor under its name.
 */
using Rebar.Config;
using Rebar;

public class TutorialScript : GUSMessageCollection
{
	public static TutorialScript Instance { get; private set; }
	
	static TutorialScript()
	{
		Instance = new TutorialScript();
	}

	private TutorialScript() : base("TutorialScript")
	{
		
	}
	
}
