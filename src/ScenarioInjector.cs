// =====================================================================
// LuckyShotCustomWorldAPI - ScenarioInjector.cs  (runtime hooks)
// =====================================================================
// Adds/removes live ScenarioInstances in the ScenarioManager pool, reached
// through GameManager.Instance.scenarioManager.

#pragma warning disable SA1010

using BepInEx.Logging;
using Shooterlatro.Core;
using UnityEngine;
using Shooterlatro.Shaders.DynamicWorldChange;
using Shooterlatro.Game;
using Shooterlatro.Worlds;

namespace LuckyShot.CustomWorldAPI
{
    /// <summary>
    /// Injection helpers that add a live ScenarioInstance into the manager
    /// pool and provide preview activation.
    /// </summary>
    internal static class ScenarioInjector
    {
        /// <summary>Resolve the live ScenarioManager from the game instance.</summary>
        private static ScenarioManager Manager() =>
            GameManager.Instance != null ? GameManager.Instance.scenarioManager : null;

        /// <summary>Public accessor for the live ScenarioManager (null if unavailable).</summary>
        public static ScenarioManager ManagerPublic() => Manager();

        /// <summary>True if the ScenarioManager is already available (no need to defer injection).</summary>
        public static bool ManagerAvailable() => Manager() != null;

        /// <summary>
        /// Add an instance to the manager's scenario pool (next to vanilla).
        /// </summary>
        /// <returns>True on success, false if the manager/instance is null.</returns>
        public static bool Inject(ScenarioInstance inst)
        {
            // The manager is looked up on every call, so a replaced GameManager is picked up.
            var mgr = Manager();
            if (mgr == null || inst == null) return false;
            // The Contains check makes repeat injects harmless and still returns true.
            if (!mgr.scenarios.Contains(inst)) mgr.scenarios.Add(inst);
            return true;
        }

        /// <summary>Remove an instance from the manager's scenario pool.</summary>
        public static void Remove(ScenarioInstance inst)
        {
            var mgr = Manager();
            if (mgr == null || inst == null) return;
            // Removing an instance that is absent does nothing.
            mgr.scenarios.Remove(inst);
        }

        /// <summary>Activate an instance visually through the scenario manager. Returns false if manager/instance null.</summary>
        public static bool Activate(ScenarioInstance inst)
        {
            var mgr = Manager();
            if (mgr == null || inst == null) return false;
            // This goes through the game's preview activation and leaves the run sequence
            // unchanged.
            mgr.PreviewActivateScenario(inst);
            return true;
        }
    }
}
