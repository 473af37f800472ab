/*
 * Keeps the mod's four settings on one shared instance: Init binds each from a config file, and
 * the pack filter and the example host read them through Instance.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace TCGShopBetterPackOpener.Config;

public class Settings
{
    public static Settings Instance { get; } = new();

    public ConfigEntry<bool> Enabled = null!;
    public ConfigEntry<bool> DisplayReturnedAmount = null!;
    public ConfigEntry<string> Filter = null!;
    public ConfigEntry<KeyboardShortcut> DebugKeybind = null!;

    /// <summary>
    /// Must run before any entry is read, as each field is null until then.
    /// </summary>
    public void Init(ConfigFile config)
    {
        Enabled = config.Bind("General", "Enabled", true, "Hold back the packs that match the filter, to be opened by hand.");
        DisplayReturnedAmount = config.Bind("General", "DisplayReturnedAmount", true, "Show the number of held back packs on the machine.");
        Filter = config.Bind("General", "Filter", "foil gold+, ghost",
            "Rules separated by commas, each of keywords separated by spaces that one card must all have (foil, ghost, destiny, gold, gold+ for gold or better, ...).");
        DebugKeybind = config.Bind("Debug", "DebugKeybind", new KeyboardShortcut(KeyCode.F9), "Toggles the debug overlay.");
    }
}
