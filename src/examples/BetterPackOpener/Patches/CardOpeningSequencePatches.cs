/*
 * Diverts filtered packs away from the auto opener and replays them when the player later opens
 * the returned packs by hand. During a machine opening, the postfix copies an accepted pack into
 * PackToReturn and empties the result, so the machine keeps none of its cards. While a current
 * machine is set, the prefix serves the oldest queued pack of the matching type instead of rolling
 * a new one.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;

namespace TCGShopBetterPackOpener.Patches;

[HarmonyPatch]
internal static class CardOpeningSequencePatches
{
    [HarmonyPatch(typeof(CardOpeningSequence), nameof(CardOpeningSequence.GetPackContentCardDataList))]
    [HarmonyPostfix]
    public static void CardOpeningSequence_GetPackContentCardDataList(ref List<CardData> __result)
    {
        if (!Config.Settings.Instance.Enabled.Value) return;
        // ReturnEligible is only set inside a machine's OpenPack. The cards are copied into new
        // CardData objects before Clear, so the saved pack is kept after the result is emptied.
        if (PackProcessing.ReturnEligible && Cards.CardFilter.FilterPack(__result))
        {
            PackProcessing.PackToReturn = [];
            foreach (var card in __result)
            {
                CardData newCard = new CardData();
                newCard.CopyData(card);
                PackProcessing.PackToReturn.Add(newCard);
            }
            __result.Clear();
        }
    }

    [HarmonyPatch(typeof(CardOpeningSequence), nameof(CardOpeningSequence.GetPackContent))]
    [HarmonyPrefix]
    public static bool CardOpeningSequence_GetPackContent(ref CardOpeningSequence __instance, bool clearList,  bool isSecondaryRolledData, ECollectionPackType overrideCollectionPackType)
    {
        // An override of None means the sequence's own pack type is used.
        var finalPack = overrideCollectionPackType == ECollectionPackType.None ? __instance.m_CollectionPackType : overrideCollectionPackType;
        if (PackProcessing.PackFromMachine)
        {
            Logging.Logger.LogDebug($"Pack opening sequence initiated by machine, type {finalPack}");
            return true;
        }
        
        if (PackProcessing.CurrentMachine == null)
        {
            return true;
        }
        // While a machine is current, secondary rolls never run the original method.
        if (isSecondaryRolledData)
        {
            return false;
        }
        
        MachineQueue machineQueue = StoredPackData.Instance.GetOrAddMachine(PackProcessing.CurrentMachine).Queue;
        
        Logging.Logger.LogDebug($"Opening pack of type {finalPack}");
        
        // Packs are served first in, first out: index 0 is used and then removed. If no pack of
        // this type is queued, the game rolls a fresh one.
        if (machineQueue.QueuedPacks.ContainsKey(finalPack) && machineQueue.QueuedPacks[finalPack].Count > 0)
        {
            Logging.Logger.LogDebug($"Returning queued pack of type {finalPack} with cards {Utils.CardUtils.CardsToString(machineQueue.QueuedPacks[finalPack][0])}, value {machineQueue.QueuedPacks[finalPack][0].Sum(CPlayerData.GetCardMarketPrice)} (Remaining: {machineQueue.QueuedPacks[finalPack].Count - 1})");
            if (clearList) __instance.m_RolledCardDataList.Clear();
            __instance.m_RolledCardDataList.AddRange(machineQueue.QueuedPacks[finalPack][0]);
            __instance.m_HasFoilCard = machineQueue.QueuedPacks[finalPack][0].Any(card => card.isFoil);
            machineQueue.QueuedPacks[finalPack].RemoveAt(0);
            return false;
        }
        return true;
    }
}
