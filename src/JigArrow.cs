/*
 * Runs one slot in a jig sequence display. While the swipe direction is unknown, the slot shows a
 * placeholder dot. Once given a direction, Display spawns an arrow rotated for that swipe. Success
 * or Fail hands the arrow to its exit animation and forgets it, so the next Display spawns a fresh
 * one. When the sequence is known, a fixed arrow shows the expected direction instead of dots.
 * OnEnable destroys whatever is left from the previous sequence.
 */
using System.Collections;
using Rebar.Ui;
using UnityEngine;

public class JigArrow : MonoBehaviour
{
    public GameObject KnownArrow;
    public Animator KnownArrowShaker;

    public Animator ArrowPrefab;
    public Animator DotPrefab;

    bool Known;

    Animator CurrentDot;
    GameObject DisappearingDot;

    LureSwipeDirection CurrentDirection;

    Animator CurrentArrow;
    GameObject DisappearingArrow;

    /// <summary>
    /// Rotations are degrees about Z, with unrotated art meaning Left: Down is 90, Right 180 and Up
    /// 270, and any unlisted value falls back to 0.
    /// </summary>
    private static float GetRotation( LureSwipeDirection direction )
    {
        switch( direction )
        {
            case LureSwipeDirection.Up:
                return 270;
            case LureSwipeDirection.Left:
                return 0;
            case LureSwipeDirection.Right:
                return 180;
            case LureSwipeDirection.Down:
                return 90;
        }
        return 0;
    }

	void ShowDot()
	{
		if( !CurrentDot )
		{
			CurrentDot = Instantiate( DotPrefab, transform );
			CurrentDot.gameObject.SetActive( true );
		}
	}

	void HideDot()
	{
		if( CurrentDot )
		{
			Destroy( CurrentDot.gameObject );
			CurrentDot = null;
		}
	}

    void OnEnable()
    {
        if( CurrentArrow )
        {
            Destroy( CurrentArrow.gameObject );
        }

        if( DisappearingArrow )
        {
            Destroy( DisappearingArrow );
        }

	    if( DisappearingDot )
	    {
		    Destroy( DisappearingDot );
	    }

		if( Known )
        {
	        HideDot();
        }
        else
        {
	        ShowDot();
        }
    }

	void Clear()
    {
        gameObject.GetActionRunner().RemoveAllActions();
    }

    public void SetKnown( bool known, LureSwipeDirection knownDirection )
    {
        Known = known;

        if( known )
        {
	        HideDot();
        }
        else
        {
	        ShowDot();
        }

        KnownArrow.SetActive( known );
        KnownArrow.transform.eulerAngles = new Vector3( 0, 0, GetRotation( knownDirection ) );
    }

    public void SetDirection( LureSwipeDirection direction )
    {
        CurrentDirection = direction;
    }

    public void Display()
    {
        if( CurrentArrow == null )
        {
            CurrentArrow = Instantiate( ArrowPrefab, transform, false );
            CurrentArrow.transform.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            CurrentArrow.transform.GetChild( 0 ).rotation = Quaternion.Euler( 0, 0, GetRotation( CurrentDirection ) );
            CurrentArrow.gameObject.SetActive( true );
            // HideDot is called by name after 0.1 s so the dot stays briefly under the new arrow;
            // renaming the method breaks this without a compile error.
            Invoke("HideDot", 0.1f);
        }
        else
        {
            CurrentArrow.SetTrigger( "Appear" );
        }
    }

	public void DisplayDot()
	{
		if( !Known )
		{
			ShowDot();
		}
	}

    public void Success()
    {
        if( CurrentArrow )
        {
            CurrentArrow.SetTrigger( "Success" );
            DisappearingArrow = CurrentArrow.gameObject;
            CurrentArrow = null;

            HideDot();
        }
    }

    public void Fail( int idx )
    {
        if( isActiveAndEnabled )
        {
            StartCoroutine( DoFail( idx ) );
        }
    }

	public void Timeout()
	{
		HideDot();

		if( CurrentArrow )
		{
			Destroy( CurrentArrow.gameObject );
		}
	}

    IEnumerator DoFail( int idx )
    {
        if( Known )
        {
            KnownArrowShaker.SetTrigger( "Shake" );
            KnownArrowShaker.SetInteger( "Index", idx );
        }

        if( CurrentArrow )
        {
            // The arrow is captured and CurrentArrow is cleared before the wait, so a Display
            // during the delay spawns a new arrow instead of reusing the failing one. The later
            // check skips an arrow destroyed in the meantime, for example by OnEnable.
            Animator arrow = CurrentArrow;
            DisappearingArrow = CurrentArrow.gameObject;
            CurrentArrow = null;
            // Slots fail in a ripple: idx 3 waits 0.15 s before its animation.
            yield return new WaitForSeconds( idx * 0.05f );
            if( arrow )
            {
                arrow.SetTrigger( "Fail" );
            }

            HideDot();
        }
	    else if( CurrentDot )
	    {
		    Animator dot = CurrentDot;
		    DisappearingDot = CurrentDot.gameObject;
		    CurrentDot = null;
		    yield return new WaitForSeconds( idx * 0.05f );
		    if( dot )
		    {
			    dot.SetTrigger( "Fail" );
		    }
	    }
    }
}
