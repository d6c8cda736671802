/*
 * Shows sign-in error details: the profile name and the second button's caption read and write
 * their labels directly, while the last-sync time is stored and shown formatted.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SignInErrorDialog : Dialog {
   public Text CurrentProfileNameTextBox;
   public Text LastSyncedTextBox;

   private DateTime lastSynced;

   public string ProfileName {
      get { return CurrentProfileNameTextBox.text; }
      set { CurrentProfileNameTextBox.text = value; }
   }

   public DateTime LastSynced {
      get { return lastSynced; }
      set {
         lastSynced = value;
         // default(DateTime) has year 1, so an unset time shows as never instead of a year-one
         // date.
         if (lastSynced.Year < 2) {
            LastSyncedTextBox.text = "Last synced: never";
         } else {
            LastSyncedTextBox.text = "Last synced: " + lastSynced.ToString("g");
         }
      }
   }

   public string DontLoginOptionTitle {
      get { return Buttons[1].GetComponentInChildren<Text>().text; }
      set { Buttons[1].GetComponentInChildren<Text>().text = value; }
   }
}
