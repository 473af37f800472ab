using System;
using System.Collections.Generic;
using System.Linq;
using TCGShopBetterPackOpener.Utils;

namespace TCGShopBetterPackOpener.Cards;

public static class CardFilter
{
    // True when one card of the pack has every keyword of one rule: the pack is held back
    public static bool FilterPack(List<CardData> pack)
    {
        List<string[]> rules = Config.Settings.Instance.Filter.Value.ToLowerInvariant().Split(',')
            .Select(rule => rule.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            .Where(rule => rule.Length > 0).ToList();
        bool held = pack.Select(CardUtils.GetCardKeywords).Any(keywords => rules.Any(rule => rule.All(keywords.Contains)));
        Plugin.ProcessedLog.Add($"{(held ? "Held back" : "Opened")}: {CardUtils.CardsToShortString(pack)}");
        return held;
    }
}
