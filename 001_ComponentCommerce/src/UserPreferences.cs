/*
 * Static cache of the login email, password and remember-login flag, backed by PlayerPrefs. Each
 * setter writes through to PlayerPrefs under its key, and Load fills the cache from the stored
 * values.
 */
using UnityEngine;

namespace Component_Commerce
{
    public static class UserPreferences
    {
        public static string Email
        {
            get => email;
            set
            {
                email = value;
                PlayerPrefs.SetString("Email", email);
            }
        }

        public static string Password
        {
            get => password; 
            set
            {
                password = value;
                PlayerPrefs.SetString("Password", password);
            }
        }

        public static bool RememberLogin
        {
            // Stored as the int 1 or 0, since PlayerPrefs has no bool type.
            get => rememberLogin > 0;
            set
            {
                rememberLogin = value ? 1 : 0;
                PlayerPrefs.SetInt("RememberLogin", rememberLogin);
            }
        }

        public static void Load()
        {
            Email = PlayerPrefs.HasKey("Email") ? PlayerPrefs.GetString("Email") : string.Empty;
            Password = PlayerPrefs.HasKey("Password") ? PlayerPrefs.GetString("Password") : string.Empty;
            // Missing keys give empty strings and a remember-login value of true. Load goes
            // through the setters, so it writes these values back to PlayerPrefs.
            RememberLogin = !PlayerPrefs.HasKey("RememberLogin") || PlayerPrefs.GetInt("RememberLogin") > 0;
        }

        private static string email;
        private static string password;
        private static int rememberLogin;
    }
}
