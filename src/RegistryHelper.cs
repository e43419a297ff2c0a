/*
 * Keeps the add-in's settings under a current-user registry key, as single named values and as
 * UserInfo and ConfigInfo nodes. Each node has its own sub key with one string value per
 * attribute, written by SaveNode and read back by ReadNode. The Internet Explorer version is read
 * from the local machine hive.
 */
using Microsoft.Win32;

namespace EvnoVel
{
    /// <summary>
    /// Reads and writes the add-in's values under the current user's registry key. UserInfo and
    /// ConfigInfo are kept in sub keys of their own, one value per attribute.
    /// </summary>
    public class RegistryHelper
    {
        private const string RootKey = @"Software\Norroro\MS Outlook Extension";
        private const string IEKey = @"Software\Microsoft\Internet Explorer";

        public string Read(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RootKey))
            {
                // A missing key and a missing value both read as an empty string, so an unset
                // value and an empty one look the same.
                object value = key == null ? null : key.GetValue(name);
                return value == null ? string.Empty : value.ToString();
            }
        }

        public void Save(string name, string value)
        {
            // CreateSubKey opens the key or makes it, and a null value is stored as an empty
            // string.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RootKey))
            {
                key.SetValue(name, value ?? string.Empty);
            }
        }

        public UserInfo ReadUserInfo()
        {
            return ReadNode<UserInfo>("UserInfo");
        }

        public void SaveUserInfo(UserInfo userInfo)
        {
            SaveNode("UserInfo", userInfo);
        }

        public ConfigInfo ReadConfigInfo()
        {
            return ReadNode<ConfigInfo>("ConfigInfo");
        }

        public void SaveConfigInfo(ConfigInfo configInfo)
        {
            SaveNode("ConfigInfo", configInfo);
        }

        /// <summary>
        /// The major version of Internet Explorer, "0" when none is installed.
        /// </summary>
        public static string ReadIEVersion()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(IEKey))
            {
                // svcVersion is preferred; only the first dotted part is kept, so "9.11.19041"
                // gives "9".
                object value = key == null ? null : (key.GetValue("svcVersion") ?? key.GetValue("Version"));
                return value == null ? "0" : value.ToString().Split('.')[0];
            }
        }

        /// <summary>
        /// Null when nothing has been saved under the name.
        /// </summary>
        private T ReadNode<T>(string name) where T : BaseNode, new()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RootKey + @"\" + name))
            {
                if (key == null)
                {
                    return null;
                }

                T node = new T();
                foreach (string valueName in key.GetValueNames())
                {
                    // Every value in the sub key becomes an attribute of the same name, whatever
                    // its registry type, through ToString.
                    node.SetAttribute(valueName, key.GetValue(valueName).ToString());
                }
                return node;
            }
        }

        private void SaveNode(string name, BaseNode node)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RootKey + @"\" + name))
            {
                // Writes every attribute as a string, with null stored as empty. Values that were
                // saved earlier under names the node no longer has remain in the key, and ReadNode
                // reads them back.
                foreach (object attribute in node.GetAttributes())
                {
                    key.SetValue(attribute.ToString(), node.GetAttribute(attribute.ToString()) ?? string.Empty);
                }
            }
        }
    }
}
