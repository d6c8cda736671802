/*
 * Drives a row of JigArrow slots through one jig attempt. index counts the swipes entered, and
 * each swipe reveals arrows up to index and dots beyond it. Success, timeout or cancel resets
 * index to 0 for the next attempt.
 */
using UnityEngine;

public class JigDisplayer : MonoBehaviour
{
    public JigArrow[] Arrows;

    bool Known;

    int index;

    public void SetKnown(int knownStepCount, LureSwipeDirection[] directions)
    {
        // The row counts as known only when every step is known, so 3 known of 4 gives false. A
        // known row is forced visible and never hidden by Disable.
        Known = knownStepCount >= directions.Length;
        if( Known )
        {
            gameObject.SetActive( true );
        }

		for( int i = 0; i < Arrows.Length; ++i )
		{
			Arrows[i].SetKnown(Known, directions[i]);
		}
    }

    public void DisplayDirection(LureSwipeDirection direction)
    {
        // Cancels a pending Disable, so a swipe within 0.5 s of a failure keeps the row shown.
        CancelInvoke();

        if( index >= Arrows.Length )
        {
            return;
        }

        Arrows[index].SetDirection( direction );
        ++index;

        for( int i = 0; i < index; ++i )
        {
            Arrows[i].Display();
        }

	    for( int i = index; i < Arrows.Length; ++i )
	    {
		    Arrows[i].DisplayDot();
	    }
    }

    public void SuccessJig()
    {
        for( int i = 0; i < index; ++i )
        {
            Arrows[i].Success();
        }

        index = 0;
    }

    public void TimeoutJig()
    {
        for( int i = 0; i < Arrows.Length; ++i )
        {
            Arrows[i].Timeout();
        }
        index = 0;

        if ( !Known )
        {
            Invoke("Disable", 0.5f);
        }
    }

    public void CancelJig()
    {
        for( int i = 0; i < Arrows.Length; ++i )
        {
            Arrows[i].Fail(i);
        }
        index = 0;

        if ( !Known )
        {
            Invoke("Disable", 0.5f);
        }
    }

    void Disable()
    {
        gameObject.SetActive( false );
    }
}
