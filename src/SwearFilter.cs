/*
 * Rejects text that contains any listed word as a substring after lowercasing it, using a word
 * list loaded once from a Resources text file and split on newlines.
 */
using UnityEngine;

public class SwearFilter : MonoBehaviour
{
	static string[] BadWords
	{
		get
		{
			if(badWords == null)
			{
                TextAsset file = Resources.Load<TextAsset>("swearfilter");
                badWords = file.text.Split(new char[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
			}
			return badWords;
		}
	}
	static string[] badWords;

    public static bool CheckIfAllowed(string str)
    {
		str = str.ToLower ();
        foreach(string s in BadWords)
        {
			if(str.IndexOf(s) > -1)
            {
                return false;
            }
        }

        return true;
    }
}
