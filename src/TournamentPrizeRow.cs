/*
 * Fills one tournament prize row with a title built from the prize group's display text and one
 * text line per award. It reuses the child Text components, clones the first one for extra awards,
 * and hides any leftovers. DisplayCustomPrize uses the row's sibling index as the place index when
 * it asks the tournament for that place's prize description, then queues an alert that returns to
 * the poster's prize view.
 */
using UnityEngine;
using Rebar.Saving;
using UnityEngine.UI;
using Rebar.Util;

public class TournamentPrizeRow : MonoBehaviour
{
	public Text Title;
	public GameObject PrizeContainer;
    
    protected AldedexTournament Tournament;
    protected TournamentPrizesDialog PrizesDialog;
    protected TournamentPoster Poster;

    public void Initialize(TeamPlayPrizeGroup teamPlayPrizeGroup, AldedexTournament tournament, TournamentPrizesDialog prizesDialog, TournamentPoster poster)
    {
        string s = teamPlayPrizeGroup.Display;
        // Uppercases each word that does not start with a digit, so "1st place" becomes "1st
        // PLACE". Empty pieces from double spaces are kept, so the join restores the original
        // spacing.
        string[] split = s.Split(new char[] { ' ' });
        for(int i = 0; i < split.Length; ++i)
        {
            if(split[i].Length > 0 && !char.IsNumber(split[i][0]))
            {
                split[i] = split[i].ToUpper();
            }
        }

        s = string.Join(" ", split);
		Title.text = s;

		Text[] textRows = PrizeContainer.GetComponentsInChildren<Text>();
		int textIndex = 0;
        // textIndex is declared outside the loop so the hide loop below continues from the first
        // unused row.
        for(; textIndex < teamPlayPrizeGroup.Prizes.Count; textIndex++)
        {
            AwardEntry entry = System.Linq.Enumerable.ElementAt(teamPlayPrizeGroup.Prizes, textIndex);
            Text textRow;
			if(textIndex < textRows.Length)
			{
				textRow = textRows[textIndex];
            } 
			else
			{
                //Create a new text box, and initialize it.
				textRow = (Text)Instantiate(textRows[0]);
				// Passing false keeps the clone's local layout. Cloning needs at least one
				// existing Text child.
				textRow.transform.SetParent(textRows[0].transform.parent, false);
			}
            textRow.text = entry.GetDisplayString();
        }

        //Hide any unused rows
        for(; textIndex < textRows.Length; ++textIndex)
        {
            textRows[textIndex].gameObject.SetActive(false);
        }

        ConfigurableUIComponent[] configurables = GetComponentsInChildren<ConfigurableUIComponent>(true);
        foreach(ConfigurableUIComponent component in configurables)
        {
            component.ApplyConfiguration(teamPlayPrizeGroup.GetViewConfiguration(component.name));
        }

        Tournament = tournament;
        PrizesDialog = prizesDialog;
        Poster = poster;
    }

    public void DisplayCustomPrize()
    {
        if(Tournament != null && !string.IsNullOrEmpty(Tournament.PrizeDescription(transform.GetSiblingIndex())))
        {
            PrizesDialog.Yes();
            string title = Tournament.PlaceDisplay(transform.GetSiblingIndex());
            // Index 0 is always titled "Grand Prize". Place labels containing "%" get " Will
            // Earn", and all other labels get " Place Prize".
            if(transform.GetSiblingIndex() == 0)
            {
                title = "Grand Prize";
            }
            else if(title.Contains("%"))
            {
                title = title + " Will Earn";
            }
            else
            {
                title = title + " Place Prize";
            }
            MessageQueue.GameMessages.QueueAlert(Tournament.PrizeDescription(transform.GetSiblingIndex()), title, 
                (MessageQueue.MessageResult result) =>
            {
                Poster.ViewAllPrizes();
            }, "OK");
        }
    }
}
