using System.IO;
using System.Xml.Serialization;
using UnityEngine;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// Reads settings from Resources and keeps the user's settings in UserSettings.xml under
    /// persistentDataPath; without that file the shipped defaults are used.
    /// </summary>
    public static class ConfigLoader
    {
        public static string UserSettingsPath
        {
            get { return Path.Combine(Application.persistentDataPath, "UserSettings.xml"); }
        }

        /// <summary>
        /// Replaces Config.User with the saved settings, or the defaults when none are saved.
        /// </summary>
        public static void LoadUserSettings()
        {
            string xml = File.Exists(UserSettingsPath) ? File.ReadAllText(UserSettingsPath) : Resources.Load<TextAsset>("Config/UserSettings").text;
            Config.user = Read<Config.UserSettings>(xml);
            Config.userPath = Application.persistentDataPath;
        }

        public static void SaveUserSettings()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            using (var writer = new StreamWriter(UserSettingsPath))
            {
                new XmlSerializer(typeof(Config.UserSettings)).Serialize(writer, Config.User);
            }
        }

        internal static T ReadResource<T>(string path)
        {
            return Read<T>(Resources.Load<TextAsset>(path).text);
        }

        private static T Read<T>(string xml)
        {
            return (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(xml));
        }
    }
}
