/*
 * Turns card data into text: a readable list for logs and the debug overlay, a short code per
 * card, and a keyword list for foil, expansion and border rank. Border keywords come from
 * AddBorderAndLower. It walks BorderOrder downward, so a card with a higher border also carries
 * the "+" keyword of every lower rank.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace TCGShopBetterPackOpener.Utils;

public static class CardUtils
{
    /// <summary>
    /// Each card becomes its full type name followed by its monster's name, and the cards are
    /// joined with ", ".
    /// </summary>
    public static string CardsToString(List<CardData> cardDataList)
    {
        return string.Join(", ", cardDataList.Select(c => $"{CPlayerData.GetFullCardTypeName(c)} {InventoryBase.GetMonsterData(c.monsterType).GetName()}"));
    }
    
    public static string CardsToShortString(List<CardData> cardDataList)
    {
        return string.Join(" ", cardDataList.Select(GetCardAbbreviatedKeywords));
    }

    /// <summary>
    /// Keywords are added in a fixed order: "foil" for foil cards, one expansion word, "basic+" for
    /// every card, then the border keywords. A border type with no matching case adds nothing after
    /// "basic+".
    /// </summary>
    public static List<string> GetCardKeywords(CardData card)
    {
        List<string> keywords = [];
        if (card.isFoil) keywords.Add("foil");
        bool ignorePlus = false;
        switch (card.expansionType)
        {
            case ECardExpansionType.Tetramon: 
                keywords.Add("tetramon");
                break;
            case ECardExpansionType.Destiny: 
                keywords.Add("destiny");
                break;
            case ECardExpansionType.Ascension: 
                keywords.Add("ascension");
                ignorePlus = true;
                break;
            case ECardExpansionType.Ghost:
                keywords.Add("ghost");
                break;
            default:
                // Expansions without their own case use their enum name in lower case.
                keywords.Add(card.expansionType.ToString().ToLower());
                break;
        }
        
        
        keywords.Add("basic+");
        // For Ascension cards each border maps to a different keyword than its own name. Gold and
        // EX also gain "fullart" and "fullart+".
        if (ignorePlus)
        {
            switch (card.borderType)
            {
                case ECardBorderType.Basic: AddBorderAndLower(keywords, "basic");
                    break;
                case ECardBorderType.FirstEdition: AddBorderAndLower(keywords, "silver");
                    break;
                case ECardBorderType.Silver: AddBorderAndLower(keywords, "gold");
                    break;
                case ECardBorderType.Gold: AddBorderAndLower(keywords, "silver");
                    keywords.Add("fullart");
                    keywords.Add("fullart+");
                    break;
                case ECardBorderType.EX: AddBorderAndLower(keywords, "ex");
                    keywords.Add("fullart");
                    keywords.Add("fullart+");
                    break;
                case ECardBorderType.FullArt: AddBorderAndLower(keywords, "borderless");
                    break;
            }
        }
        else switch (card.borderType)
            {
                case ECardBorderType.Basic: AddBorderAndLower(keywords, "basic");
                    break;
                case ECardBorderType.FirstEdition: AddBorderAndLower(keywords, "firstedition");
                    break;
                case ECardBorderType.Silver: AddBorderAndLower(keywords, "silver");
                    break;
                case ECardBorderType.Gold: AddBorderAndLower(keywords, "gold");
                    break;
                case ECardBorderType.EX: AddBorderAndLower(keywords, "ex");
                    break;
                case ECardBorderType.FullArt: AddBorderAndLower(keywords, "fullart");
                    break;
            }

        return keywords;
    }
    
    /// <summary>
    /// Example: a new, foil, non-Ghost card whose borderType has the numeric value 3 gives "NF3". A
    /// Ghost card ends in "G" instead of a border number.
    /// </summary>
    public static string GetCardAbbreviatedKeywords(CardData card)
    {
        string keywords = "";
        if (card.isNew) keywords += "N";
        if (card.isFoil) keywords += "F";
        
        if (card.expansionType is ECardExpansionType.Ghost) return keywords + "G";
        
        
        return keywords + ((int)card.borderType);
    }
    
    /// <summary>
    /// Adds the border and its "+" form, then the "+" form of every rank below it in BorderOrder.
    /// For example, "silver" (index 2) gives "silver", "silver+", "firstedition+" and "basic+". A
    /// name that is not in BorderOrder makes IndexOf return -1, so the loop adds nothing more.
    /// </summary>
    private static void AddBorderAndLower(List<string> list, string border)
    {
        list.Add(border);
        list.Add(border + "+");
        for (int i = BorderOrder.IndexOf(border) - 1; i >= 0; i--)
        {
            list.Add(BorderOrder[i] + "+");
        }
    }

    /// <summary>
    /// Border ranks from lowest to highest. The downward walk in AddBorderAndLower depends on this
    /// order.
    /// </summary>
    private static List<string> BorderOrder = ["basic", "firstedition", "silver", "gold", "ex", "fullart", "borderless"];
}
