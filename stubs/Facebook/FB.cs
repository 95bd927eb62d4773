// Stand-in for the Facebook SDK for Unity (Facebook.Unity): a plain sign-in stand-in, Facebook is not reached.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result);

    public class AccessToken
    {
        public string TokenString { get; }
        internal AccessToken(string tokenString) { TokenString = tokenString; }
    }

    public interface ILoginResult
    {
        string Error { get; }
        AccessToken AccessToken { get; }
    }

    public static class FB
    {
        /// <summary>Host-only: the token that the next log-ins answer with; null answers "cancelled".</summary>
        public static string StandInToken;

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get; private set; }

        public static void Init(Action onInit, Action<bool> onHideUnity)
        {
            IsInitialized = true;
            onInit?.Invoke();
        }

        public static void ActivateApp() { }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            var result = StandInToken == null ? new LoginResult("cancelled", null) : new LoginResult(null, new AccessToken(StandInToken));
            IsLoggedIn = result.AccessToken != null;
            callback?.Invoke(result);
        }

        public static void LogOut() { IsLoggedIn = false; }

        /// <summary>Host-only: back to not initialised, logged out, no token.</summary>
        public static void StandInReset()
        {
            IsInitialized = IsLoggedIn = false;
            StandInToken = null;
        }

        private class LoginResult : ILoginResult
        {
            public string Error { get; }
            public AccessToken AccessToken { get; }
            public LoginResult(string error, AccessToken token) { Error = error; AccessToken = token; }
        }
    }
}
