/*
 * Builds the prize dialog rows from the tournament's winnings. The first group goes to the
 * FirstPlace row, and the rest use the OtherPlaces template, which is reused for the second group
 * and cloned under the same parent for each later group.
 */
using UnityEngine;
using UnityEngine.UI;
using Rebar.Saving;
using Rebar;
using Rebar.Util;

public class TournamentPrizesDialog : Dialog
{
	public TournamentPrizeRow FirstPlace;
	public TournamentPrizeRow OtherPlaces;

    public void Initialize(AldedexTournament tournament, TournamentPoster poster)
    {        
        TeamPlayPrizeGroup[] winnings = tournament.Winnings;
		// With no winnings both rows are hidden, and with only one group just the other-places row
		// is hidden.
		if(winnings.Length == 0)
		{
			FirstPlace.gameObject.SetActive(false);
			OtherPlaces.gameObject.SetActive(false);
		}
		else
		{
            FirstPlace.Initialize(winnings[0], tournament, this, poster);
            if(winnings.Length == 1)
            {
                OtherPlaces.gameObject.SetActive(false);
            }
            else
            {
                for(int i = 1; i < winnings.Length; ++i)
                {
                    TournamentPrizeRow curRow;
                    if(i == 1)
                    {
                        curRow = OtherPlaces;
                    }
                    else
                    {
                        curRow = (TournamentPrizeRow)Instantiate(OtherPlaces);
                        curRow.transform.SetParent(OtherPlaces.transform.parent, false);
                    }
                    curRow.Initialize(winnings[i], tournament, this, poster);
                }
            }
        }
	}
}
