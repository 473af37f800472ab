/*
 * Static flags and data shared by the patches while a machine opens packs and while its returned
 * packs are replayed.
 */
using System.Collections.Generic;

namespace TCGShopBetterPackOpener;

internal class PackProcessing
{
    public static bool ReturnEligible = false;
    public static bool PackFromMachine = false;
    
    public static List<CardData> PackToReturn = [];

    public static InteractableAutoPackOpener? CurrentMachine = null;
}
