/*
 * Drives automatic opening of returned packs while a machine is current. On each player update it
 * opens the next held pack once the card screen is idle. It stops by clearing CurrentMachine when
 * the machine's queue is empty or no pack can be opened. Meanwhile the interact key reads as not
 * pressed, and its tooltip is removed when a pack is readied.
 */
using System.Collections;
using System.Linq;
using HarmonyLib;

namespace TCGShopBetterPackOpener.Patches;

[HarmonyPatch]
internal static class ForcePackOpenPatches
{
    [HarmonyPatch(typeof(InteractionPlayerController), nameof(InteractionPlayerController.Update))]
    [HarmonyPrefix]
    public static void InteractionPlayerController_Update(InteractionPlayerController __instance)
    {
        if (PackProcessing.CurrentMachine != null)
        {
            if (__instance.m_IsInUIMode || CSingleton<CardOpeningSequence>.Instance.m_IsReadyingToOpen) return;
            
            // Counts the queued packs across every pack type of the current machine.
            int count = StoredPackData.Instance.GetOrAddMachine(PackProcessing.CurrentMachine).Queue.QueuedPacks.Sum(p => p.Value.Count);
            if (count == 0)
            {
                PackProcessing.CurrentMachine = null;
                return;
            }
            if (!__instance.CanOpenPack())
            {
                PackProcessing.CurrentMachine = null;
                return;
            }
            // A new opening starts only while the card screen is closed, so packs are opened one
            // after another.
            if (!CSingleton<CardOpeningSequence>.Instance.m_IsScreenActive)
            {
                __instance.EvaluateOpenCardPack();
            }
        }
    }

    [HarmonyPatch(typeof(InputManager), nameof(InputManager.GetKeyDownAction))]
    [HarmonyPrefix]
    public static bool InputManager_GetKeyDownAction(EGameAction action, ref bool __result)
    {
        if ((action is EGameAction.EGAME_ACTION_INTERACT) && PackProcessing.CurrentMachine != null)
        {
            __result = false;
            // Returning false skips the original method, so the forced false result stands.
            return false;
        }
        return true;
    }

    [HarmonyPatch(typeof(CardOpeningSequence), nameof(CardOpeningSequence.ReadyingCardPack))]
    [HarmonyPostfix]
    public static void CardOpeningSequence_ReadyingCardPack()
    {
        if (PackProcessing.CurrentMachine != null)
        {
            InteractionPlayerController.RemoveToolTip(EGameAction.EGAME_ACTION_INTERACT);
        }
    }
}
