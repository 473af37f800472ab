/*
 * Passes debug, warning and error messages on to the plug-in's shared log, unchanged.
 */
namespace TCGShopBetterPackOpener.Logging;

internal static class Logger
{
    public static void LogDebug(object data) => Plugin.Log.LogDebug(data);
    public static void LogWarning(object data) => Plugin.Log.LogWarning(data);
    public static void LogError(object data) => Plugin.Log.LogError(data);
}
