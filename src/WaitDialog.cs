/*
 * Shows or hides the wait dialog's second button and keeps Escape-closing in step with its
 * visibility.
 */
using UnityEngine;

public class WaitDialog : Dialog {
   public bool CancelButtonVisible {
      get { return Buttons[1].gameObject.activeSelf; }
      set {
         Buttons[1].gameObject.SetActive(value);
         CanCloseWithEscape = value;
      }
   }
}
