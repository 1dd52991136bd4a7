/*
 * Reads and writes string settings under the HKEY_CURRENT_USER subkey named by APPKEY. These
 * include saved login details, the service gateway, the welcome-page flag and a transfer
 * percentage that webUpload writes and progressForm polls.
 */
using Microsoft.Win32;

namespace CloudConnect.Win32
{
    public static class RegistryHandler
    {
        public static string APPKEY = "";

        public static string getString(string name, string defaultValue)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(APPKEY))
            {
                // A missing key and a missing value both give defaultValue; a value stored with a
                // non-string type fails the cast and throws.
                return key == null ? defaultValue : (string)key.GetValue(name, defaultValue);
            }
        }

        public static void setString(string name, string value)
        {
            // CreateSubKey opens the key or creates it along with any missing parents, and the
            // using block closes it after each write.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(APPKEY))
            {
                key.SetValue(name, value);
            }
        }

        public static string GetUid(string defaultValue) { return getString("UserID", defaultValue); }
        public static string GetPwd(string defaultValue) { return getString("Password", defaultValue); }
        public static string GetDomain() { return getString("ServiceGateway", CloudConnect.Res.Settings.DefaultServer); }

        /// <summary>
        /// The reserved argument is not stored.
        /// </summary>
        public static void PutUidPwd(string uid, string pwd, string reserved, string sgw)
        {
            setString("UserID", uid);
            setString("Password", pwd);
            setString("ServiceGateway", sgw);
        }

        public static void setPercentage(string percentage) { setString("Percentage", percentage); }
        public static string getPercentage() { return getString("Percentage", "0"); }
        public static string getShowWelcomePage() { return getString("ShowWelcomePage", "0"); }
        public static void setShowWelcomePage(string value) { setString("ShowWelcomePage", value); }
    }
}
