// =====================================================================
// LuckyShotCustomWorldAPI - Plugin.cs
// =====================================================================
// A LIBRARY-ONLY BepInEx plugin: it defines NO worlds and ships NO demos and
// registers NO hotkeys. Its only job is to expose a public API
// (CustomWorld + CustomWorlds + CustomRun + CustomRuns) so ANY other mod can
// declare "etape"-style worlds (and run sequences of etapes) from its own code.
//
//   - Modders call CustomWorld.Create(...).Register(); the API turns it into a
//     ScenarioInstance and adds it to ScenarioManager.scenarios (now, or on
//     GameEvents.OnGameStarted if the manager does not exist yet).
//   - A modder can switch worlds by calling CustomWorlds.Activate(id).
//   - A modder can start a run sequence by calling CustomRuns.Start(id).

using BepInEx;

namespace LuckyShot.CustomWorldAPI
{
    /// <summary>
    /// GUID, NAME and VERSION come from PluginInfo, so the BepInEx identity is kept in one place.
    /// </summary>
    [BepInPlugin(PluginInfo.GUID, PluginInfo.NAME, PluginInfo.VERSION)]
    // Library only: no Update()/IMGUI.
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Awake only logs. The registries are static and start on first use from other mods, not
        /// from here.
        /// </summary>
        void Awake()
        {
            Logger.LogInfo("LuckyShot Custom World API loaded (library only, no demos, no in-game keys).");
            // Heads-up for mod authors: you can register worlds ("etapes") and run
            // sequences ("runs") via CustomWorlds.Register / CustomRuns.Register, then
            // start a sequence with CustomRuns.Start(id).
            Logger.LogInfo("Mods: use CustomWorld.Create(...).Register() and CustomRun.Create(...).Register(); then CustomRuns.Start(id).");
        }
    }
}
