// =====================================================================
// LuckyShotCustomWorldAPI tests - RunTests.cs  (runs and owners)
// =====================================================================

using System;
using System.Linq;
using Shooterlatro.Game;
using Shooterlatro.Worlds;
using Xunit;

namespace LuckyShot.CustomWorldAPI.Tests
{
    /// <summary>
    /// Each test inherits GameTest's empty registries, the four-scenario stock pool and the event
    /// log, so assertions on Events see only what the test itself raised.
    /// </summary>
    public class RunTests : GameTest
    {
        [Fact]
        public void DeclareRunAndLookItUp()
        {
            // The run gets a description, an owner, one built-in stage and one custom stage, then
            // shuffled order; "ice" is never registered in this test, so the custom stage names a
            // world that does not exist.
            var run = CustomRun.Create("mix", "Mix").Described("snow then ice").WithOwner("mymod")
                .AddBuiltIn(WorldType.Snow).AddCustom("ice").Shuffled()
                .Register();

            Assert.True(run.IsRegistered);
            // Shuffled shows up as SequencePolicy 0, the value ScenarioManager treats as a
            // shuffled playlist.
            Assert.Equal(0, run.SequencePolicy);
            // Run ids clash regardless of case, so "MIX" collides with "mix" and Register returns
            // null instead of adding a second run.
            Assert.Null(CustomRun.Create("MIX").Register());
            // Get("Mix") finds the run registered as "mix", returning the same object.
            Assert.Same(run, CustomRuns.Get("Mix"));
            Assert.Single(CustomRuns.All);
            // Names formats each run as "id - name [stage count]", here two stages.
            Assert.Equal(new[] { "mix - Mix [2]" }, CustomRuns.Names());
            // The built-in Snow stage is enough to make the run active even though its custom
            // stage cannot resolve.
            Assert.True(CustomRuns.IsActive("mix"));
            // The rejected duplicate raises no Registered event.
            Assert.Equal(new[] { "Registered mix" }, Events);
        }

        [Fact]
        public void IsActiveNeedsABuiltInOrRegisteredCustomWorld()
        {
            // Three runs: one with no stages, one naming a world never registered, and one naming
            // "ice", which is then registered with no game manager and so only waits in the queue.
            CustomRun.Create("empty").Register();
            CustomRun.Create("unknown").AddCustom("mud").Register();
            CustomRun.Create("queued").AddCustom("ice").Register();
            GameManager.Instance = null;
            CustomWorld.Create("ice").Register();

            Assert.False(CustomRuns.IsActive("empty"));
            Assert.False(CustomRuns.IsActive("unknown"));
            // A world that is only queued still makes its run active.
            Assert.True(CustomRuns.IsActive("queued"));
            // An unknown run id gives false rather than an exception.
            Assert.False(CustomRuns.IsActive("nope"));
        }

        [Fact]
        public void StartRebuildsPoolInRunOrderThenResetsSequence()
        {
            CustomWorld.Create("ice").Register();
            var ice = InPool("ice");
            CustomRun.Create("mix").AddCustom("ice").AddBuiltIn(WorldType.Desert).Stable().Register();
            // Policy is set to shuffled so the test can see Start replace it with the run's Stable
            // policy.
            Manager.SequencePolicy = 0;

            Assert.True(CustomRuns.Start("mix"));

            // Start moves the run's stages to the front in run order and keeps the remaining stock
            // scenarios after them in their earlier pool order.
            Assert.Equal(new[] { "CustomWorld_ice", "Desert", "Plains", "Snow", "Volcano" },
                Manager.scenarios.ConvertAll(s => s.gameObject.name));
            Assert.Equal(1, Manager.SequencePolicy);
            // With policy 1 ResetSequence does not shuffle, so a sequence equal to the rebuilt
            // pool shows Start reset it after rebuilding.
            Assert.Equal(Manager.scenarios, Manager.Sequence);
            Assert.Equal(new[] { "Registered ice", "Registered mix", "Started mix" }, Events);
        }

        [Fact]
        public void StartSkipsEtapesThatCannotBeResolved()
        {
            // Without a Volcano scenario in the pool, the Volcano stage has nothing to resolve to.
            Manager.scenarios.RemoveAll(s => s.asset.worldType == WorldType.Volcano);
            // With no manager "ice" stays queued, and since the game-started event is never raised
            // it is never injected; the manager is restored so Start can run.
            GameManager.Instance = null;
            CustomWorld.Create("ice").Register();
            GameManager.Instance = new GameManager { scenarioManager = Manager };
            CustomRun.Create("mix").AddCustom("ice").AddBuiltIn(WorldType.Volcano).AddBuiltIn(WorldType.Snow).Register();

            Assert.True(CustomRuns.Start("mix"));
            // Both unresolvable stages are skipped: only Snow moves to the front, followed by
            // Plains and Desert in pool order.
            Assert.Equal(new[] { "Snow", "Plains", "Desert" }, Manager.scenarios.ConvertAll(s => s.gameObject.name));
        }

        [Fact]
        public void StartFailsForUnknownOrInactiveRunOrWithoutManager()
        {
            CustomRun.Create("empty").Register();
            CustomRun.Create("snow").AddBuiltIn(WorldType.Snow).Register();

            // Start fails for an unknown id, for a run with no stages, and for an active run when
            // there is no game manager.
            Assert.False(CustomRuns.Start("nope"));
            Assert.False(CustomRuns.Start("empty"));
            GameManager.Instance = null;
            Assert.False(CustomRuns.Start("snow"));
            Assert.DoesNotContain("Started snow", Events);
        }

        [Fact]
        public void AbortUnregisterAndCleanupEndRuns()
        {
            var a = CustomRun.Create("a").Register();
            CustomRun.Create("b").Register();
            CustomRun.Create("c").Register();
            CustomRun.Create("d").Register();

            Assert.True(CustomRuns.Abort("A"));
            Assert.False(a.IsRegistered);
            Assert.False(CustomRuns.Abort("a"));
            Assert.True(CustomRuns.Unregister("b"));
            Assert.False(CustomRuns.Unregister("b"));
            CustomRuns.Cleanup();

            Assert.Empty(CustomRuns.All);
            // Unregister("b") raises no Aborted, while Abort and Cleanup do; sorting keeps the
            // check independent of the order Cleanup visits runs.
            Assert.Equal(new[] { "Aborted a", "Aborted c", "Aborted d" }, Events.Where(e => e.StartsWith("Aborted")).OrderBy(e => e));
        }

        [Fact]
        public void CleanupRaisesAbortedOutsideTheWalk()
        {
            CustomRun.Create("a").Register();
            CustomRun.Create("b").Register();
            // While Cleanup is raising Aborted for "a", this handler registers a new run.
            Action<CustomRun> again = r => { if (r.Id == "a") CustomRun.Create("a2").Register(); };
            CustomRuns.Aborted += again;
            try { CustomRuns.Cleanup(); }
            finally { CustomRuns.Aborted -= again; }

            // Cleanup completes without error and "a2" survives it, so a run registered from an
            // Aborted handler is not wiped by the same Cleanup.
            Assert.Equal(new[] { "a2" }, Array.ConvertAll(CustomRuns.Names(), n => n.Split(' ')[0]));
        }

        [Fact]
        public void OwnerIsTheArgumentElseWithOwnerElseTheCallingMod()
        {
            // The owner comes from the Register argument first, then WithOwner, then the calling
            // mod's id, which comes out as "Tests" here; CustomRuns.Register follows the same
            // fallback.
            Assert.Equal("arg", CustomWorld.Create("ice").WithOwner("mymod").Register("arg").OwnerModId);
            Assert.Equal("mymod", CustomWorld.Create("fire").WithOwner("mymod").Register().OwnerModId);
            Assert.Equal("Tests", CustomWorld.Create("mud").Register().OwnerModId);
            Assert.Equal("arg", CustomRun.Create("a").WithOwner("mymod").Register("arg").OwnerModId);
            Assert.Equal("mymod", CustomRun.Create("b").WithOwner("mymod").Register().OwnerModId);
            Assert.Equal("Tests", CustomRuns.Register(CustomRun.Create("c")).OwnerModId);
        }
    }
}
