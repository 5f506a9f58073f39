/*
 * Checks a three-part numeric code against the static keys and, on success, stores a "Status"
 * value under HKCU\Software\CompanyName\ProductName, which CheckLicense later reads back.
 * CompanyName, ProductName and Key1 to Key3 must be set before either method is called, since they
 * supply the registry path and the divisors.
 */
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace License
{
    public class License
    {
        public static string CompanyName;
        public static string ProductName;
        public static int Trials = 0;
        public static bool Licensed = false;
        public static int Key1;
        public static int Key2;
        public static int Key3;


        public static bool CheckLicense()
        {
            RegistryKey key;
            key = Registry.CurrentUser.OpenSubKey("Software", true);
            key = key.CreateSubKey(CompanyName);
            key = key.CreateSubKey(ProductName);

            // A missing value reads as 0, so only the value that CheckCode writes marks the
            // product as licensed.
            int value = (int)key.GetValue("Status", 0);
            if (value == 57)
            {
                Licensed = true;
                Trials = 0;
                return true;
            }
            return false;

        }

        public static bool CheckCode(string str1, string str2, string str3)
        {
            // These patterns are unanchored, so any string with four digits in a row passes; the
            // parse below then requires each whole string to be an integer.
            if (!(Regex.IsMatch(str1, @"(\d{4})") && Regex.IsMatch(str2, @"(\d{4})") && Regex.IsMatch(str3, @"(\d{4})")))
            {
                return false;
            }
            int n1;
            int n2;
            int n3;
            if (!int.TryParse(str1, out n1) || !int.TryParse(str2, out n2) || !int.TryParse(str3, out n3))
            {
                return false;
            }
            // Each part must leave a remainder of 1 when divided by its key; for example, with
            // Key1 = 7, "0015" gives 15 % 7 = 1.
            if (n1 % Key1 == 1 && n2 % Key2 == 1 && n3 % Key3 == 1)
            {
                RegistryKey key;
                key = Registry.CurrentUser.OpenSubKey("Software", true);
                key = key.CreateSubKey(CompanyName);
                key = key.CreateSubKey(ProductName);
                // This stores the license for later CheckLicense calls, but does not set Licensed
                // or Trials itself.
                key.SetValue("Status", 57);
                return true;
            }
            return false;
        }
    }
}
