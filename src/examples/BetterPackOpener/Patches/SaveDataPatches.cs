/*
 * Saves and restores each machine's queue in a JSON file per save slot. Saving drops empty pack
 * lists and writes only machines that still exist and are not boxed, keyed by their position
 * string. Loading resets the shared state, registers every unboxed spawned machine with an empty
 * queue, then matches saved entries back to machines by position. Both steps log failures instead
 * of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HarmonyLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using UnityEngine;
using TCGShopBetterPackOpener.Extensions;

namespace TCGShopBetterPackOpener.Patches;

[HarmonyPatch]
internal static class SaveDataPatches
{
    [HarmonyPatch(typeof(CGameManager), nameof(CGameManager.SaveGameData))]
    [HarmonyPostfix]
    public static void CGameManager_SaveGameData(int saveSlotIndex)
    {
        try
        {
            string path = $"{Application.persistentDataPath}/modSave_BetterPackOpener{saveSlotIndex}.json";
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            
            // Go through all machine queues and remove any pack types that have no queued packs
            foreach (var machineQueue in StoredPackData.Instance.Machines)
            {
                // The keys are copied with ToList so entries can be removed while iterating.
                foreach (var emptyKey in machineQueue.Value.QueuedPacks.Keys.ToList().Where(key => machineQueue.Value.QueuedPacks[key].Count <= 0))
                {
                    machineQueue.Value.QueuedPacks.Remove(emptyKey);
                }
            }
            
            // A destroyed machine compares equal to null through Unity, so it is left out along
            // with boxed ones.
            string jsonData = JsonConvert.SerializeObject(StoredPackData.Instance.Machines
                .Where(m => m.Key.Machine != null && !m.Key.Machine.m_IsBoxedUp)
                .ToDictionary(kvp => kvp.Key.PositionString, kvp => kvp.Value), Formatting.None);
            
            File.WriteAllText(path, jsonData);
        }
        catch (Exception ex)
        {
            Logging.Logger.LogError($"Failed to save machine queue data: {ex}");
        }
    }

    [HarmonyPatch(typeof(CGameManager), nameof(CGameManager.LoadData))]
    [HarmonyPostfix]
    public static void CGameManager_LoadData(CGameManager __instance)
    {
        try
        {
            int saveSlotIndex = __instance.m_CurrentSaveLoadSlotSelectedIndex;
            string path = $"{Application.persistentDataPath}/modSave_BetterPackOpener{saveSlotIndex}.json";
            
            // State is reset before the file check, so a slot without a file starts with no queues
            // and no pending pack.
            StoredPackData.Instance.Machines.Clear();
            PackProcessing.CurrentMachine = null;
            PackProcessing.PackToReturn.Clear();
            PackProcessing.ReturnEligible = false;
            
            if (!File.Exists(path)) return;
            
            // Load machines (otherwise machines with no stored packs won't save)
            for (int i = 0; i < CSingleton<ShelfManager>.Instance.m_SpawnedAutoPackOpenerList.Count; i++)
            {
                var machine = CSingleton<ShelfManager>.Instance.m_SpawnedAutoPackOpenerList[i];
                // The spawned machine list and its save data list are read at the same index.
                if (CSingleton<ShelfManager>.Instance.m_AutoPackOpenerSaveDataList[i].isBoxed) continue;
                StoredPackData.Instance.Machines[new MachineRef(machine)] = new MachineQueue();
            }
            
            var jsonData = JsonConvert.DeserializeObject<Dictionary<string, MachineQueue>>(File.ReadAllText(path));

            foreach (KeyValuePair<string, MachineQueue> kvp in jsonData)
            {
                Vector3 position = kvp.Key.StringToVector();
                // GetMachineAtPos accepts an exact position or the nearest machine within 0.1.
                MachineRef? machineRef = StoredPackData.Instance.GetMachineAtPos(position);
                
                if (machineRef != null)
                {
                    // The saved queue replaces the empty one registered above.
                    StoredPackData.Instance.Machines[machineRef] = kvp.Value;
                }
                else
                {
                    Logging.Logger.LogWarning($"Failed to load machine at position {position}: No matching machine found.");
                }
            }
        }
        catch (Exception ex)
        {
            Logging.Logger.LogError($"Failed to load machine queue data: {ex}");
        }
    }
}
