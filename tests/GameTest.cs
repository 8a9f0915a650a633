// =====================================================================
// LuckyShotCustomWorldAPI tests - GameTest.cs  (shared set-up)
// =====================================================================
// Each test starts with empty registries and a running stand-in game whose
// pool holds one stock scenario per WorldType, and records the API's events.

using System;
using System.Collections.Generic;
using LuckyShot.CustomWorldAPI;
using Shooterlatro.Game;
using Shooterlatro.Shaders.DynamicWorldChange;
using Shooterlatro.Worlds;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LuckyShot.CustomWorldAPI.Tests
{
    public abstract class GameTest : IDisposable
    {
        protected readonly ScenarioManager Manager = new ScenarioManager();
        /// <summary>Events raised during the test, as "Event id".</summary>
        protected readonly List<string> Events = new List<string>();

        private readonly Action<CustomWorld> _registered, _unregistered, _activating;
        private readonly Action<CustomRun> _runRegistered, _started, _aborted;

        protected GameTest()
        {
            CustomRuns.Cleanup();
            CustomWorlds.Cleanup();
            foreach (WorldType t in Enum.GetValues(typeof(WorldType))) Manager.scenarios.Add(Stock(t));
            GameManager.Instance = new GameManager { scenarioManager = Manager };

            CustomWorlds.Registered += _registered = w => Events.Add("Registered " + w.Id);
            CustomWorlds.Unregistered += _unregistered = w => Events.Add("Unregistered " + w.Id);
            CustomWorlds.Activating += _activating = w => Events.Add("Activating " + w.Id);
            CustomRuns.Registered += _runRegistered = r => Events.Add("Registered " + r.Id);
            CustomRuns.Started += _started = r => Events.Add("Started " + r.Id);
            CustomRuns.Aborted += _aborted = r => Events.Add("Aborted " + r.Id);
        }

        public void Dispose()
        {
            CustomWorlds.Registered -= _registered;
            CustomWorlds.Unregistered -= _unregistered;
            CustomWorlds.Activating -= _activating;
            CustomRuns.Registered -= _runRegistered;
            CustomRuns.Started -= _started;
            CustomRuns.Aborted -= _aborted;
        }

        /// <summary>The pool's instance of a custom world, or null.</summary>
        protected ScenarioInstance InPool(string id)
            => Manager.scenarios.Find(s => s.gameObject.name == "CustomWorld_" + id);

        /// <summary>The stock scenario of a WorldType, as the game holds it.</summary>
        protected static ScenarioInstance Stock(WorldType t)
        {
            var inst = new GameObject(t.ToString()).AddComponent<ScenarioInstance>();
            inst.asset = ScriptableObject.CreateInstance<ScenarioAsset>();
            inst.asset.worldType = t;
            return inst;
        }
    }
}
