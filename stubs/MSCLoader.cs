// Stand-in for the game's mod loader, which cannot run outside the game: only the members that
// the mod calls, plus what the host (example/) needs to load mods, save and click a button.
// The mods folder is a setting that the host gives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace MSCLoader
{
    public abstract class Mod
    {
        public abstract string ID { get; }

        public abstract string Name { get; }

        public abstract string Author { get; }

        public abstract string Version { get; }

        public virtual bool UseAssetsFolder => false;

        public virtual void ModSettings()
        {
        }

        public virtual void OnLoad()
        {
        }

        public virtual void OnSave()
        {
        }

        public virtual void Update()
        {
        }
    }

    public static class ModLoader
    {
        public static string ModsFolder = ".";
        public static HashSet<string> InstalledMods = new HashSet<string>();
        public static List<Mod> LoadedMods = new List<Mod>();

        public static bool IsModPresent(string ID) => InstalledMods.Contains(ID);

        /// <summary>
        /// Loads a mod: its settings, then OnLoad; from then on its Update runs every frame.
        /// </summary>
        public static void LoadMod(Mod mod)
        {
            LoadedMods.Add(mod);
            Engine.Updating = () => LoadedMods.ForEach(m => Guard(m, m.Update));
            Guard(mod, mod.ModSettings);
            Guard(mod, mod.OnLoad);
        }

        /// <summary>
        /// The game saves: each loaded mod's OnSave.
        /// </summary>
        public static void Save() => LoadedMods.ForEach(m => Guard(m, m.OnSave));

        /// <summary>
        /// The game quits: no mod stays loaded.
        /// </summary>
        public static void Unload()
        {
            LoadedMods.Clear();
            Settings.Buttons.Clear();
        }

        static void Guard(Mod mod, Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                ModConsole.Error($"Mod {mod.ID} failed: {e.Message}");
            }
        }
    }

    public static class ModConsole
    {
        public static void Error(string str) => Console.WriteLine("Error: " + str);
    }

    public static class LoadAssets
    {
        /// <summary>
        /// Opens &lt;mods folder&gt;/Assets/&lt;mod ID&gt;/&lt;bundleName&gt;.
        /// </summary>
        public static AssetBundle LoadBundle(Mod mod, string bundleName)
        {
            string path = Path.Combine(ModLoader.ModsFolder, "Assets", mod.ID, bundleName);
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("Asset bundle not found: " + path);
            }
            return AssetBundle.LoadFromFile(path);
        }
    }

    public class Settings
    {
        /// <summary>
        /// The buttons that mods added, for the host to click.
        /// </summary>
        public static List<Settings> Buttons = new List<Settings>();
        public string ID, Name;
        public Action DoAction;

        public Settings(string id, string name, Action doAction)
        {
            ID = id;
            Name = name;
            DoAction = doAction;
        }

        public static void AddButton(Mod mod, Settings setting) => Buttons.Add(setting);
    }

    /// <summary>
    /// Saves as JSON at &lt;mods folder&gt;/Config/&lt;mod ID&gt;/&lt;fileName&gt;.
    /// </summary>
    public static class SaveLoad
    {
        static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };

        static string PathOf(Mod mod, string fileName) => Path.Combine(ModLoader.ModsFolder, "Config", mod.ID, fileName);

        public static void SerializeSaveFile<T>(Mod mod, T saveDataClass, string fileName)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(PathOf(mod, fileName)));
            File.WriteAllText(PathOf(mod, fileName), JsonSerializer.Serialize(saveDataClass, Options));
        }

        public static T DeserializeSaveFile<T>(Mod mod, string fileName) where T : class, new() =>
            File.Exists(PathOf(mod, fileName)) ? JsonSerializer.Deserialize<T>(File.ReadAllText(PathOf(mod, fileName)), Options) : null;
    }
}
