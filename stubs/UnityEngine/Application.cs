// Stands in for Unity's Application, PlayerPrefs, Debug, SystemInfo, Screen and the small value types
// that the launcher calls, reading what they report from this machine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.Json;

namespace UnityEngine
{
    public enum SystemLanguage
    {
        English,
        French,
        German,
        Japanese,
        Unknown
    }

    public enum OperatingSystemFamily
    {
        Other,
        MacOSX,
        Windows,
        Linux
    }

    public static class Application
    {
        public static string persistentDataPath = Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Launcher")).FullName;
        public static string dataPath = AppContext.BaseDirectory;

        public static SystemLanguage systemLanguage
        {
            get
            {
                switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
                {
                    case "en":
                        return SystemLanguage.English;
                    case "fr":
                        return SystemLanguage.French;
                    case "de":
                        return SystemLanguage.German;
                    case "ja":
                        return SystemLanguage.Japanese;
                    // Any other culture gives Unknown in this stub, where Unity reports the
                    // language itself, such as Spanish.
                    default:
                        return SystemLanguage.Unknown;
                }
            }
        }

        public static void Quit()
        {
            Engine.quit = true;
        }

        public static void OpenURL(string url)
        {
            // This stub only logs the address, while Unity opens it in the system's browser.
            Debug.Log("OpenURL: " + url);
        }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> values = new Dictionary<string, string>();

        static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
        }

        internal static void Load()
        {
            values = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return values.TryGetValue(key, out string value) ? value : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            values[key] = value;
        }

        public static void Save()
        {
            File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        /// <summary>
        /// Does nothing here, while in the Unity editor it pauses play.
        /// </summary>
        public static void Break()
        {
        }
    }

    public static class SystemInfo
    {
        public static string deviceModel = RuntimeInformation.OSArchitecture.ToString();
        public static string deviceName = Environment.MachineName;
        public static string operatingSystem = RuntimeInformation.OSDescription;
        public static OperatingSystemFamily operatingSystemFamily = OperatingSystem.IsMacOS() ? OperatingSystemFamily.MacOSX : OperatingSystem.IsWindows() ? OperatingSystemFamily.Windows : OperatingSystem.IsLinux() ? OperatingSystemFamily.Linux : OperatingSystemFamily.Other;
    }

    public struct Resolution
    {
        public int width;
        public int height;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 x 1080, where Unity reports the monitor's current mode; SetResolution
        /// below only logs and resizes nothing.
        /// </summary>
        public static Resolution currentResolution = new Resolution { width = 1920, height = 1080 };

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Debug.Log("Window: " + width + " x " + height);
        }
    }

    public static class Mathf
    {
        public static int RoundToInt(float f)
        {
            return (int)Math.Round(f);
        }
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public class TextAreaAttribute : Attribute
    {
        public TextAreaAttribute(int minLines, int maxLines)
        {
        }
    }
}
