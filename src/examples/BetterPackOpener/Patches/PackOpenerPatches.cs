/*
 * Hooks the auto pack opener at four points. Flags around OpenPack let a filtered pack's cards
 * land in PackToReturn; the postfix then files them in the machine's queue, undoes the opened
 * count and records the item type. Clicking the machine hands one physical pack per recorded item
 * back to the player and makes the machine current, which starts forced opening. On each frame the
 * machine's labels gain or lose a "[N returned]" suffix, depending on the setting.
 */
using System.Linq;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace TCGShopBetterPackOpener.Patches;

[HarmonyPatch]
internal static class PackOpenerPatches
{
    [HarmonyPatch(typeof(InteractableAutoPackOpener), nameof(InteractableAutoPackOpener.OpenPack))]
    [HarmonyPrefix]
    public static void InteractableAutoPackOpener_OpenPack(InteractableAutoPackOpener __instance)
    {
        PackProcessing.PackFromMachine = true;
        // A machine holding a single stored item and no compact card data is never eligible.
        if (__instance.m_StoredItemList.Count > 1 || __instance.m_CompactCardDataAmountList.Count > 0)
        {
            PackProcessing.ReturnEligible = true;
            PackProcessing.PackToReturn.Clear();
        }
    }

    [HarmonyPatch(typeof(InteractableAutoPackOpener), nameof(InteractableAutoPackOpener.OpenPack))]
    [HarmonyPostfix]
    public static void InteractableAutoPackOpener_OpenPackPost(InteractableAutoPackOpener __instance)
    {
        PackProcessing.PackFromMachine = false;
        PackProcessing.ReturnEligible = false;
        // A non-empty PackToReturn means the card-list postfix diverted this pack.
        if (PackProcessing.PackToReturn.Count > 0)
        {
            Logging.Logger.LogDebug($"Returning pack of value {PackProcessing.PackToReturn.Sum(CPlayerData.GetCardMarketPrice)} [Type: {InventoryBase.ItemTypeToCollectionPackType(__instance.GetStoredItemList().First().m_ItemType)}]");
            // The opened count is lowered because the pack's cards were withheld from the machine.
            __instance.m_PackOpenedCount--;
            MachineQueue machineQueue = StoredPackData.Instance.GetOrAddMachine(__instance).Queue;
            // The pack type is taken from the first stored item in the machine.
            EItemType itemType = __instance.GetStoredItemList().First().m_ItemType;
            ECollectionPackType packType = InventoryBase.ItemTypeToCollectionPackType(itemType);
            if (!machineQueue.QueuedPacks.ContainsKey(packType)) machineQueue.QueuedPacks[packType] = [];
            // ToList stores a separate list, so clearing PackToReturn below leaves the queued pack
            // intact.
            machineQueue.QueuedPacks[packType].Add(PackProcessing.PackToReturn.ToList());
            machineQueue.QueuedItems.Add(itemType);
            PackProcessing.PackToReturn.Clear();
        }
    }
    
    [HarmonyPatch(typeof(InteractableAutoPackOpener), nameof(InteractableAutoPackOpener.OnMouseButtonUp))]
    [HarmonyPrefix]
    public static void InteractableAutoPackOpener_OnMouseButtonUp(InteractableAutoPackOpener __instance)
    {
        // A click while any machine is already current is ignored.
        if (PackProcessing.CurrentMachine != null)
        {
            return;
        }
        PackProcessing.CurrentMachine = __instance;
        MachineQueue machineQueue = StoredPackData.Instance.GetOrAddMachine(__instance).Queue;
        if (machineQueue.QueuedItems.Count <= 0)
        {
            PackProcessing.CurrentMachine = null;
            return;
        }
        foreach (EItemType packType in machineQueue.QueuedItems)
        {
            // Each returned pack is placed 0.4 forward and 0.5 up from the machine.
            Vector3 offset = __instance.transform.forward * 0.4f + Vector3.up * 0.5f;
            Utils.ItemUtils.GiveItemToPlayer(packType, __instance.transform, offset);
        }
        // Only the item list is cleared. The card lists in QueuedPacks stay until GetPackContent
        // replays them.
        machineQueue.QueuedItems.Clear();
    }
    
    [HarmonyPatch(typeof(InteractableAutoPackOpener), nameof(InteractableAutoPackOpener.Update))]
    [HarmonyPostfix]
    public static void InteractableAutoPackOpener_Update(InteractableAutoPackOpener __instance)
    {
        if (Config.Settings.Instance.DisplayReturnedAmount.Value)
        {
            if (__instance.m_IsBoxedUp) return;
            MachineQueue machineQueue = StoredPackData.Instance.GetOrAddMachine(__instance).Queue;

            TMPro.TextMeshProUGUI doneLabel = __instance.m_AutoCardOpenerUI.m_DoneGrp.GetComponentInChildren<TMPro.TextMeshProUGUI>();
            TMPro.TextMeshProUGUI timeLeftLabel = __instance.m_AutoCardOpenerUI.m_ProcessingTimeLeft;
            // Example: "Done\n[2 returned]" with three items queued fails this check and ends with
            // "]". It is cut before the last "[" to "Done" and then becomes "Done\n[3 returned]".
            if (!doneLabel.text.EndsWith($"\n[{machineQueue.QueuedItems.Count} returned]"))
            {
                if (doneLabel.text.EndsWith("]"))
                {
                    // Subtracting 1 from the index of the last "[" also drops the newline before
                    // the bracket.
                    doneLabel.text = doneLabel.text.Substring(0, doneLabel.text.LastIndexOf('[') - 1).TrimEnd();
                }
                doneLabel.text += $"\n[{machineQueue.QueuedItems.Count} returned]";
            }
            
            if (!timeLeftLabel.text.EndsWith($"\n[{machineQueue.QueuedItems.Count} returned]"))
            {
                if (timeLeftLabel.text.EndsWith("]"))
                {
                    timeLeftLabel.text = timeLeftLabel.text.Substring(0, timeLeftLabel.text.LastIndexOf('[') - 1).TrimEnd();
                }
                timeLeftLabel.text += $"\n[{machineQueue.QueuedItems.Count} returned]";
            }
        }
        else
        {
            // With the setting off, any bracketed suffix is stripped, including on boxed machines.
            TMPro.TextMeshProUGUI doneLabel = __instance.m_AutoCardOpenerUI.m_DoneGrp.GetComponentInChildren<TMPro.TextMeshProUGUI>();
            TMPro.TextMeshProUGUI timeLeftLabel = __instance.m_AutoCardOpenerUI.m_ProcessingTimeLeft;
            if (doneLabel.text.EndsWith("]"))
            {
                doneLabel.text = doneLabel.text.Substring(0, doneLabel.text.LastIndexOf('[') - 1).TrimEnd();
            }
            if (timeLeftLabel.text.EndsWith("]"))
            {
                timeLeftLabel.text = timeLeftLabel.text.Substring(0, timeLeftLabel.text.LastIndexOf('[') - 1).TrimEnd();
            }
        }
    }
}
