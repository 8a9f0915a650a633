/*
 * Holds the GUID, name and version that Plugin's BepInPlugin attribute registers with BepInEx.
 */
using BepInEx;

namespace LuckyShot.CustomWorldAPI
{
    internal static class PluginInfo
    {
        /// <summary>
        /// BepInEx identifies plugins by this GUID, so it must stay unique.
        /// </summary>
        public const string GUID    = "com.luckyshot.wiki.customworldapi";
        public const string NAME    = "LuckyShot Custom World API";
        public const string VERSION = "1.0.0";
    }
}
