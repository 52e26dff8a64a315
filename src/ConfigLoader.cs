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
        private const string UserSettingsFile = "UserSettings.xml";

        /// <summary>
        /// Replaces Config.User with the saved settings, or the defaults when none are saved.
        /// </summary>
        public static void LoadUserSettings()
        {
            Config.user = ReadSaved<Config.UserSettings>(UserSettingsFile) ?? ReadResource<Config.UserSettings>("Config/UserSettings");
            Config.userPath = Application.persistentDataPath;
        }

        public static void SaveUserSettings()
        {
            Save(UserSettingsFile, Config.User);
        }

        internal static T ReadResource<T>(string path)
        {
            return Read<T>(Resources.Load<TextAsset>(path).text);
        }

        /// <summary>
        /// A file saved under persistentDataPath, or null when there is none.
        /// </summary>
        internal static T ReadSaved<T>(string file) where T : class
        {
            string path = Path.Combine(Application.persistentDataPath, file);
            return File.Exists(path) ? Read<T>(File.ReadAllText(path)) : null;
        }

        internal static void Save<T>(string file, T data)
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            using (var writer = new StreamWriter(Path.Combine(Application.persistentDataPath, file)))
            {
                new XmlSerializer(typeof(T)).Serialize(writer, data);
            }
        }

        internal static T Read<T>(string xml)
        {
            return (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(xml));
        }
    }
}
