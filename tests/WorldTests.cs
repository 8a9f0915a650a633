// =====================================================================
// LuckyShotCustomWorldAPI tests - WorldTests.cs  (plug-in and worlds)
// =====================================================================

using System;
using System.IO;
using System.Linq;
using Shooterlatro.Core;
using Shooterlatro.Game;
using Shooterlatro.Worlds;
using UnityEngine;
using Xunit;

namespace LuckyShot.CustomWorldAPI.Tests
{
    /// <summary>
    /// These tests cover the plug-in's start-up log and the registering, queuing, lookup, removal,
    /// clearing and activation of custom worlds.
    /// </summary>
    public class WorldTests : GameTest
    {
        [Fact]
        public void LoaderStartsPluginWhichLogsTwoLinesUnderItsName()
        {
            // Console output is captured while the plug-in starts and restored in finally, so
            // later tests write to the real console even if AddComponent throws.
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            // AddComponent calls Awake, which is how the loader starts the plug-in.
            try { new GameObject("BepInEx_Manager").AddComponent<Plugin>(); }
            finally { Console.SetOut(console); }

            // TrimEnd drops the trailing newline so the split yields exactly the logged lines, two
            // here.
            var lines = output.ToString().TrimEnd().Split(Environment.NewLine);
            Assert.Equal(2, lines.Length);
            // Each line carries the LogSource prefix built from the Name in the plug-in's
            // BepInPlugin attribute.
            Assert.All(lines, l => Assert.StartsWith("[Info: LuckyShot Custom World API] ", l));
        }

        [Fact]
        public void RegisterWhileGameRunsInjectsHiddenInstanceWithEverySetting()
        {
            var sky = new Texture();
            var w = CustomWorld.Create("ice", "Ice Storm")
                .Described("cold")
                .WithCategory(WorldType.Snow)
                .WithSkybox(sky).WithSkyboxTint(new Color(0.5f, 0.6f, 0.7f))
                .WithSkyboxExposure(1.5f).WithSkyboxRotation(90)
                .WithLight(new Color(0.8f, 0.85f, 1f), 1.2f).WithLightRotation(new Vector3(40, -30, 0))
                .WithRadius(120)
                .Register();

            Assert.True(w.IsRegistered);
            // An injected world is appended to the pool, after the four stock scenarios.
            var inst = Manager.scenarios[^1];
            Assert.Equal("CustomWorld_ice", inst.gameObject.name);
            Assert.Equal(HideFlags.HideAndDontSave, inst.gameObject.hideFlags);
            var a = inst.asset;
            Assert.Equal(("Ice Storm", WorldType.Snow, sky), (a.displayName, a.worldType, a.skyboxTexture));
            Assert.Equal((new Color(0.5f, 0.6f, 0.7f), 1.5f, 90f), (a.skyboxTint, a.skyboxExposure, a.skyboxRotation));
            // WithLight also turns on overrideDirectionalLight, which no builder call sets
            // directly.
            Assert.Equal((true, new Color(0.8f, 0.85f, 1f), 1.2f, new Vector3(40, -30, 0)),
                (a.overrideDirectionalLight, a.directionalLightColor, a.directionalLightIntensity, a.directionalLightRotation));
            Assert.Equal(120f, a.radiusTarget);
            Assert.Equal(new[] { "Registered ice" }, Events);
        }

        [Fact]
        public void RegisterRejectsDuplicateInAnyCaseAndBlankIdAndFillsBlankName()
        {
            CustomWorld.Create("ice").Register();
            // A duplicate id in another case returns null, a whitespace id throws
            // ArgumentException, and an empty display name falls back to the id.
            Assert.Null(CustomWorld.Create("ICE").Register());
            Assert.Throws<ArgumentException>(() => CustomWorld.Create(" ").Register());
            Assert.Equal("fire", CustomWorld.Create("fire", "").Register().DisplayName);
            Assert.Equal(2, CustomWorlds.All.Count);
        }

        [Fact]
        public void RegisterBeforeGameStartsQueuesUntilGameStarted()
        {
            // With no game manager the world cannot be injected and goes to the queue.
            GameManager.Instance = null;
            var w = CustomWorld.Create("ice").Register();

            // A queued world counts for IsRegistered but is absent from All and raises no
            // Registered event until it is injected.
            Assert.True(CustomWorlds.IsRegistered("ice"));
            Assert.Empty(CustomWorlds.All);
            Assert.Empty(Events);

            GameManager.Instance = new GameManager { scenarioManager = Manager };
            // The game-started event, with a manager present, injects the queued world and raises
            // Registered only then.
            GameEvents.RaiseGameStarted();

            Assert.True(w.IsRegistered);
            Assert.NotNull(InPool("ice"));
            // Get returns the very object Register handed back while the world was still queued.
            Assert.Same(w, CustomWorlds.Get("ice"));
            Assert.Equal(new[] { "Registered ice" }, Events);
        }

        [Fact]
        public void LookUpWorlds()
        {
            var ice = CustomWorld.Create("ice", "Ice Storm").Register();
            CustomWorld.Create("fire").Register();

            // Get ignores case and returns null for an unknown or null id.
            Assert.Same(ice, CustomWorlds.Get("Ice"));
            Assert.Null(CustomWorlds.Get("mud"));
            Assert.Null(CustomWorlds.Get(null));
            Assert.Equal(2, CustomWorlds.All.Count);
            // Each entry is "id - display name", so "fire", registered without a name, shows its
            // id twice; the test sorts because it does not rely on the order.
            Assert.Equal(new[] { "fire - fire", "ice - Ice Storm" }, CustomWorlds.Names().OrderBy(n => n));
            Assert.False(CustomWorlds.IsRegistered("mud"));
        }

        [Fact]
        public void UnregisterRemovesInjectedWithEventAndQueuedSilently()
        {
            var ice = CustomWorld.Create("ice").Register();
            // Unregister ignores case, marks the world unregistered and removes its instance from
            // the pool.
            Assert.True(CustomWorlds.Unregister("ICE"));
            Assert.False(ice.IsRegistered);
            Assert.Null(InPool("ice"));
            Assert.Null(CustomWorlds.Get("ice"));

            GameManager.Instance = null;
            CustomWorld.Create("fire").Register();
            // Removing a world that is only queued raises no Unregistered event, as the final
            // event list shows.
            Assert.True(CustomWorlds.Unregister("fire"));
            Assert.False(CustomWorlds.IsRegistered("fire"));
            Assert.False(CustomWorlds.Unregister("mud"));
            Assert.Equal(new[] { "Registered ice", "Unregistered ice" }, Events);
        }

        [Fact]
        public void ClearPendingDropsQueueAndCleanupWipesAll()
        {
            CustomWorld.Create("ice").Register();
            GameManager.Instance = null;
            CustomWorld.Create("fire").Register();
            // ClearPending drops only the queued "fire"; the injected "ice" stays.
            CustomWorlds.ClearPending();
            Assert.False(CustomWorlds.IsRegistered("fire"));

            // "mud" is queued while the manager is still null.
            CustomWorld.Create("mud").Register();
            GameManager.Instance = new GameManager { scenarioManager = Manager };
            // Cleanup removes the injected "ice", raising Unregistered, and empties the queue, so
            // the following game-started event injects nothing and the pool is back to four stock
            // scenarios.
            CustomWorlds.Cleanup();
            GameEvents.RaiseGameStarted();

            Assert.Empty(CustomWorlds.All);
            Assert.False(CustomWorlds.IsRegistered("mud"));
            Assert.Equal(4, Manager.scenarios.Count);
            Assert.Equal(new[] { "Registered ice", "Unregistered ice" }, Events);
        }

        [Fact]
        public void ActivateRaisesActivatingThenPreviewsInstance()
        {
            CustomWorld.Create("ice").Register();
            var shownWhenActivating = InPool("ice");
            // The handler records which scenario is shown at the moment Activating fires.
            Action<CustomWorld> seen = w => shownWhenActivating = Manager.ActiveScenario;
            CustomWorlds.Activating += seen;
            try { Assert.True(CustomWorlds.Activate("ice")); }
            finally { CustomWorlds.Activating -= seen; }

            // A null shows Activating is raised before the instance is previewed.
            Assert.Null(shownWhenActivating);
            Assert.Same(InPool("ice"), Manager.ActiveScenario);
            Assert.False(CustomWorlds.Activate("mud"));
            GameManager.Instance = null;
            // Without a manager Activate returns false, yet Activating has already fired, which is
            // why the event list holds it twice.
            Assert.False(CustomWorlds.Activate("ice"));
            Assert.Equal(new[] { "Registered ice", "Activating ice", "Activating ice" }, Events);
        }
    }
}
