/*
 * Defines account providers whose AuthenticationState setter posts a notification only when the
 * state actually changes, plus a Facebook provider. The Facebook singleton checks a PlayerPrefs
 * flag on first access and, if the flag is set, runs the sign-in path silently. Login sets
 * SigningIn and runs the same path with a callback. SignIn logs in with "public_profile" and then
 * requests "me". Finish stores the flag (1 only on success), sets the final state and only then
 * calls the callback. Logout ends the SDK session and clears the profile and the flag in one
 * synchronous step.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using Rebar.Util;
using UnityEngine;

namespace Rebar.Saving
{
    public enum IdentityProviderError
    {
        UserCanceled,
        LoginFailed,
    }

    public static class IdentityProviderErrorExtensions
    {
        public static string GetErrorMessage(this IdentityProviderError error)
        {
            // Every error other than UserCanceled, LoginFailed included, gets the generic failure
            // text.
            return error == IdentityProviderError.UserCanceled ? "Sign in was canceled." : "Sign in failed. Try again later.";
        }
    }

    /// <summary>
    /// An account service the save can be linked to. Each change of AuthenticationState posts
    /// "IdentityProviderAuthenticationChangedNotification".
    /// </summary>
    public abstract class IdentityProvider
    {
        public const string AuthenticationChangedNotification = "IdentityProviderAuthenticationChangedNotification";

        /// <summary>NotAttempted: no sign-in or session restore has been tried yet.</summary>
        public enum State
        {
            NotAttempted,
            NotAuthenticated,
            Authenticated,
            PreviouslyAuthenticated,
            RestoringSession,
            SigningIn,
            SigningOut,
        }

        /// <summary>
        /// Starts as NotAttempted because that is the enum's first value.
        /// </summary>
        private State state;

        public State AuthenticationState
        {
            get { return state; }
            protected set
            {
                // Setting the same state again posts nothing. Listeners receive the provider as
                // the notification's object.
                if (state != value)
                {
                    state = value;
                    NotificationCenter.DefaultCenter.PostNotification(AuthenticationChangedNotification, this);
                }
            }
        }

        public bool Authenticated
        {
            // Only Authenticated counts, so during PreviouslyAuthenticated or RestoringSession
            // this is false and Identity is null.
            get { return state == State.Authenticated; }
        }

        /// <summary>
        /// The account's id with the provider; null when signed out.
        /// </summary>
        public abstract string Identity { get; }

        public abstract string ProviderKey { get; }

        public abstract void Login(Action<IdentityProvider, IdentityProviderError?> callback);

        public abstract void Logout(Action<IdentityProvider> callback);
    }

    /// <summary>
    /// Facebook sign-in. A session signed in at the last run is restored at start.
    /// </summary>
    public class IdentityProviderFacebook : IdentityProvider
    {
        private const string SignedInKey = "IdentityProviderFacebook.SignedIn";
        /// <summary>
        /// Created on the first Instance get, which also runs RestoreSession. That first access can
        /// therefore already move the state to RestoringSession and start an SDK login.
        /// </summary>
        private static IdentityProviderFacebook instance;
        /// <summary>
        /// Profile fields from the "me" request. Null before a successful sign-in and again after
        /// Logout; the profile properties below read it through Get.
        /// </summary>
        private Dictionary<string, object> user;

        public static IdentityProviderFacebook Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new IdentityProviderFacebook();
                    instance.RestoreSession();
                }
                return instance;
            }
        }

        public override string ProviderKey
        {
            get { return "facebook"; }
        }

        public override string Identity
        {
            get { return Authenticated && AccessToken.CurrentAccessToken != null ? AccessToken.CurrentAccessToken.UserId : null; }
        }

        public string HumanReadableIdentity
        {
            // Passes string.Empty as the fallback when "name" is missing.
            get { return user.Get("name", string.Empty); }
        }

        public string ShortHumanReadableIdentity
        {
            // The fallback is the first word of the full name ("First Last" gives "First"). It is
            // computed even when "first_name" is present.
            get { return user.Get("first_name", HumanReadableIdentity.Split(' ')[0]); }
        }

        /// <summary>
        /// This and ExplicitlyFemale are both false when "gender" is missing or holds any other
        /// value.
        /// </summary>
        public bool ExplicitlyMale
        {
            get { return user.Get("gender", string.Empty) == "male"; }
        }

        public bool ExplicitlyFemale
        {
            get { return user.Get("gender", string.Empty) == "female"; }
        }

        private void RestoreSession()
        {
            // With no flag, or a flag of 0, the state stays NotAttempted and the SDK is not
            // touched.
            if (PlayerPrefs.GetInt(SignedInKey, 0) == 0)
            {
                return;
            }
            // Passing through PreviouslyAuthenticated posts a notification for that state before
            // RestoringSession is posted.
            AuthenticationState = State.PreviouslyAuthenticated;
            AuthenticationState = State.RestoringSession;
            // No callback is given, so a restore reports only through state notifications.
            SignIn(null);
        }

        public override void Login(Action<IdentityProvider, IdentityProviderError?> callback)
        {
            AuthenticationState = State.SigningIn;
            SignIn(callback);
        }

        private void SignIn(Action<IdentityProvider, IdentityProviderError?> callback)
        {
            // The SDK is initialized on the first sign-in that needs it.
            if (!FB.IsInitialized)
            {
                FB.Init();
            }
            FB.LogInWithReadPermissions(new[] { "public_profile" }, login =>
            {
                // A cancel takes precedence, so it yields UserCanceled even when an error text is
                // also set.
                if (login.Cancelled || !string.IsNullOrEmpty(login.Error))
                {
                    Finish(State.NotAuthenticated, callback, login.Cancelled ? IdentityProviderError.UserCanceled : IdentityProviderError.LoginFailed);
                    return;
                }
                FB.API("me", HttpMethod.GET, me =>
                {
                    if (!string.IsNullOrEmpty(me.Error))
                    {
                        // If the profile request fails, the SDK session is logged out so it does
                        // not stay signed in while the state says NotAuthenticated.
                        FB.LogOut();
                        Finish(State.NotAuthenticated, callback, IdentityProviderError.LoginFailed);
                        return;
                    }
                    // Copies the result so later SDK changes don't alter the stored profile.
                    user = new Dictionary<string, object>(me.ResultDictionary);
                    Finish(State.Authenticated, callback, null);
                });
            });
        }

        private void Finish(State newState, Action<IdentityProvider, IdentityProviderError?> callback, IdentityProviderError? error)
        {
            // The flag is written before the state changes, so listeners already see the stored
            // value. Any failure clears it, so the next launch does not try a restore.
            PlayerPrefs.SetInt(SignedInKey, newState == State.Authenticated ? 1 : 0);
            AuthenticationState = newState;
            if (callback != null)
            {
                callback(this, error);
            }
        }

        public override void Logout(Action<IdentityProvider> callback)
        {
            // Posts SigningOut and then NotAuthenticated within this same call; the callback runs
            // after both.
            AuthenticationState = State.SigningOut;
            FB.LogOut();
            user = null;
            PlayerPrefs.SetInt(SignedInKey, 0);
            AuthenticationState = State.NotAuthenticated;
            if (callback != null)
            {
                callback(this);
            }
        }
    }
}
