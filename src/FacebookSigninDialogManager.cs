/*
 * Decides which Facebook sign-in flow or alert to show. The choice depends on the requested flow
 * type, the Facebook identity provider's authentication state and whether the save is already
 * linked to an identity. An authenticated user gets a sign-out flow, or an error flow when the
 * save belongs to another account. A user who is not signed in gets a sign-in flow, or an error
 * flow when the save is already linked. Every other state only queues an alert to try again later.
 */
using Rebar.Saving;

using Debug = UnityEngine.Debug;

public static class FacebookSigninDialogManager
{
  public static void DisplayFacebookDialog(SaveGame saveGame, FacebookSigninFlowType type, MessageQueue queue)
  {
    // default(FacebookSigninFlowType) is the enum's zero value; both it and OnStart go straight to
    // the sign-in flow without checking provider state.
    if (type == FacebookSigninFlowType.OnStart || type == default(FacebookSigninFlowType))
    {
      var flow = new FacebookSigninFlow(saveGame, type, queue);
      flow.StartFlow();
      return;
    }

    switch (IdentityProviderFacebook.Instance.AuthenticationState)
    {
      case IdentityProvider.State.Authenticated:
        if (SignedIntoWrongAccount(saveGame))
        {
          Debug.Log("Signed into the wrong account.");

          var errorFlow = new FacebookSigninErrorFlow(saveGame, type, true, queue);
          errorFlow.StartFlow();
        }
        else
        {
          var flow = new FacebookSignoutFlow(saveGame, type, queue);
          flow.StartFlow();
        }
        break;

      case IdentityProvider.State.NotAttempted:
      case IdentityProvider.State.NotAuthenticated:
        // A non-null ID means the save is linked to an account even though the provider is not
        // signed in.
        if (saveGame.Identity.ID != null)
        {
          Debug.Log("Not signed in, but game data is linked to Facebook");

          var errorFlow = new FacebookSigninErrorFlow(saveGame, type, true, queue);
          errorFlow.StartFlow();
        }
        else
        {
          var flow = new FacebookSigninFlow(saveGame, type, queue);
          flow.StartFlow();
        }
        break;

      // These states start no flow; they only queue a one-button alert.
      case IdentityProvider.State.PreviouslyAuthenticated:
        queue.QueueAlert("Unexpected error. Try again later.", "Error", null, "OK", null);
        break;

      case IdentityProvider.State.RestoringSession:
        queue.QueueAlert("Still trying to restore your last session. Try again later.", "Restoring session", null, "OK", null);
        break;

      case IdentityProvider.State.SigningIn:
        queue.QueueAlert("Still signing in. Try again later", "Signing in", null, "OK", null);
        break;

      case IdentityProvider.State.SigningOut:
        queue.QueueAlert("Still signing out. Try again later", "Signing out", null, "OK", null);
        break;
    }
  }

  static bool SignedIntoWrongAccount(SaveGame saveGame)
  {
    var idProviderId = IdentityProviderFacebook.Instance.Identity;
    var gameDataId = saveGame.Identity.ID;

    // An unlinked save with a null ID also counts as a mismatch while the provider reports an
    // identity.
    return gameDataId != idProviderId;
  }
}
