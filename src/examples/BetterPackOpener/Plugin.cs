/*
 * Serves as the BepInEx entry point. Awake stores the logger, plugin folder and instance and binds
 * the settings to the BepInEx config. OnEnable and OnDisable apply and remove the Harmony patches
 * in the assembly, and a keybind toggles a debug overlay. The overlay lists each live machine's
 * queued items and per-type packs, then the current machine's packs with card names and total
 * market value, then as much of the end of ProcessedLog as fits on screen.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Logging;
using UnityEngine;
using HarmonyLib;
using TCGShopBetterPackOpener.Config;

namespace TCGShopBetterPackOpener;

[BepInPlugin(PluginGuid, PluginName, PluginVer)]
[HarmonyPatch]
public class Plugin : BaseUnityPlugin
{
    public const string PluginGuid = "net.selrino.tcgcardshopsimulator.betterpackopener";
    public const string PluginName = "Better Pack Opener";
    public const string PluginVer = "1.0.0";

    /// <summary>
    /// Patches are registered under the plugin id, so UnpatchSelf removes only these.
    /// </summary>
    internal static readonly Harmony Harmony = new(PluginGuid);
    
    internal static ManualLogSource Log = null!;
    internal static string PluginPath = null!;
    
    public static Plugin Instance { get; private set; } = null!;

    public static readonly List<string> ProcessedLog = [];
    internal static bool Debug = false;
    
    private void Awake()
    {
        Log = Logger;
        PluginPath = Path.GetDirectoryName(Info.Location);
        Instance = this;
        
        Settings.Instance.Init(Config);
    }

    private void OnEnable()
    {
        Harmony.PatchAll();
        Logger.LogInfo("Loaded Better Pack Opener!");
    }

    private void OnDisable()
    {
        Harmony.UnpatchSelf();
        Logger.LogInfo("Unloaded Better Pack Opener!");
    }

    private void Update()
    {
        if (Settings.Instance.DebugKeybind.Value.IsDown())
        {
            Debug = !Debug;
            Log.LogInfo($"Debug mode {(Debug ? "enabled" : "disabled")}.");
        }
    }

    private void OnGUI()
    {
        if (!Debug) return;
        
        GUI.Label(new Rect(10, 10, 10000, 20), "Better Pack Opener Debug Info");
        GUI.Label(new Rect(10, 30, 10000, 20), $"Machines: {StoredPackData.Instance.Machines.Count}");
        // Each label is 20 pixels tall, so y moves down by 20 per line.
        int y = 50;
        foreach (KeyValuePair<MachineRef, MachineQueue> kvp in StoredPackData.Instance.Machines)
        {
            // Machines whose objects were destroyed are skipped.
            if (kvp.Key.Machine == null) continue;
            GUI.Label(new Rect(10, y, 10000, 20), $"Machine at {kvp.Key.PositionString}: {kvp.Value.QueuedItems.Count} queued packs");
            y += 20;
            foreach (var (packType, packs) in kvp.Value.QueuedPacks)
            {
                GUI.Label(new Rect(30, y, 10000, 20), $"> Pack type {packType}: {packs.Count} queued packs");
                y += 20;
            }
        }

        if (PackProcessing.CurrentMachine != null)
        {
            GUI.Label(new Rect(10, y, 10000, 20), $"Current packs:");
            y += 20;
            foreach (var (packType, packs) in StoredPackData.Instance.GetOrAddMachine(PackProcessing.CurrentMachine).Queue.QueuedPacks)
            {
                foreach (var pack in packs)
                {
                    GUI.Label(new Rect(30, y, 10000, 20), $"> Pack type {packType}, cards: {Utils.CardUtils.CardsToString(pack)} value: {pack.Sum(CPlayerData.GetCardMarketPrice)}");
                    y += 20;
                }
            }
        }

        // ProcessedLog is cut to its newest 100 entries on each draw.
        if (ProcessedLog.Count > 100)
        {
            ProcessedLog.RemoveRange(0, ProcessedLog.Count - 100);
        }
        // Shows as many lines as fit below y. For example, a 1080-pixel screen with y at 110 gives
        // (1080 - 110) / 20 - 1 = 47 lines.
        foreach (string line in ProcessedLog.TakeLast((Screen.height - y)/20 - 1))
        {
            GUI.Label(new Rect(10, y, 10000, 20), line);
            y += 20;
        }
    }
}
