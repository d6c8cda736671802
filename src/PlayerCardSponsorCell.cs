/*
 * Shows one sponsorship as locked or unlocked, and a locked cell names the first evaluated
 * achievement whose award grants that sponsorship. Each Initialize first reactivates the cell so
 * reused cells hidden earlier reappear.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using Rebar.Saving;

public class PlayerCardSponsorCell : MonoBehaviour
{
    /// <summary>
    /// Unity UI rich text; {0} receives the achievement name.
    /// </summary>
    private const string AchievementRequiredFormat =
        "Complete\n" +
        "<color=white><size=32>{0}</size></color>\n" +
        "To Unlock";

    public GameObject Locked;
    public GameObject Unlocked;
    public Image SponsorIcon;
    public Text AchievementRequired;

    public void Initialize( Sponsorship sponsorship, bool unlocked )
    {
        gameObject.SetActive( true );

        sponsorship.LoadIcon( SponsorIcon );
        Locked.SetActive( !unlocked );
        Unlocked.SetActive( unlocked );

        if( !unlocked )
        {
            var unlockAwardAction = TackleBox.Instance.AllActions.GetItems<EvaluatedAchievement>()
                .FirstOrDefault( e => e.Award.GetInventory( sponsorship.ID ) != null );

            // A locked sponsorship that no achievement awards has its cell hidden.
            if( unlockAwardAction == null )
            {
                // we don't have an action to unlock this
                gameObject.SetActive( false );
            }
            else
            {
                string achievementName = unlockAwardAction.Name;

                AchievementRequired.text = string.Format( AchievementRequiredFormat, achievementName );
            }
        }
    }
}
