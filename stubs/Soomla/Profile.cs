// Stand-in for Soomla's profile (Soomla.Profile): social sign-in with Facebook or Twitter. There is
// no social network here: Login signs in one local profile per provider, whose id is the environment
// variable SOOMLA_PROFILE_ID (default "local-facebook-user" / "local-twitter-user");
// SOOMLA_LOGIN_FAIL=1 makes the login fail instead. Logins and stored profiles are kept in memory.
// Events are raised on the caller's thread before the call returns.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Soomla.Profile
{
    public enum Provider
    {
        FACEBOOK,
        TWITTER,
    }

    public class UserProfile
    {
        public Provider Provider;
        public string ProfileId;

        public UserProfile(Provider provider, string profileId)
        {
            Provider = provider;
            ProfileId = profileId;
        }
    }

    public static class ProfileEvents
    {
        public static Action OnSoomlaProfileInitialized = delegate { };
        // profile, autoLogin, payload
        public static Action<UserProfile, bool, string> OnLoginFinished = delegate { };
        // provider, errorMessage, autoLogin, payload
        public static Action<Provider, string, bool, string> OnLoginFailed = delegate { };
        // provider, autoLogin, payload
        public static Action<Provider, bool, string> OnLoginCancelled = delegate { };
    }

    public static class SoomlaProfile
    {
        static HashSet<Provider> loggedIn = new HashSet<Provider>();
        static Dictionary<Provider, UserProfile> storedProfiles = new Dictionary<Provider, UserProfile>();

        public static void Initialize()
        {
            ProfileEvents.OnSoomlaProfileInitialized();
        }

        public static void Login(Provider provider, string payload)
        {
            if (Environment.GetEnvironmentVariable("SOOMLA_LOGIN_FAIL") == "1")
            {
                Debug.Log("[Profile] login to " + provider + " failed");
                ProfileEvents.OnLoginFailed(provider, "login failed (SOOMLA_LOGIN_FAIL=1)", false, payload);
                return;
            }
            string id = Environment.GetEnvironmentVariable("SOOMLA_PROFILE_ID");
            if (string.IsNullOrEmpty(id))
            {
                id = provider == Provider.FACEBOOK ? "local-facebook-user" : "local-twitter-user";
            }
            var profile = new UserProfile(provider, id);
            loggedIn.Add(provider);
            StoreUserProfile(profile);
            Debug.Log("[Profile] logged in to " + provider + " as " + id);
            ProfileEvents.OnLoginFinished(profile, false, payload);
        }

        public static void Logout(Provider provider)
        {
            loggedIn.Remove(provider);
        }

        public static bool IsLoggedIn(Provider provider)
        {
            return loggedIn.Contains(provider);
        }

        public static UserProfile GetStoredUserProfile(Provider provider)
        {
            UserProfile profile;
            storedProfiles.TryGetValue(provider, out profile);
            return profile;
        }

        public static void StoreUserProfile(UserProfile profile)
        {
            storedProfiles[profile.Provider] = profile;
        }

        public static void RemoveUserProfile(UserProfile profile)
        {
            storedProfiles.Remove(profile.Provider);
        }
    }
}
