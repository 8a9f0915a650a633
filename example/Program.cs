// =====================================================================
// LuckyShotCustomWorldAPI example - Program.cs  (the host's part)
// =====================================================================
// Plays the game and the loader with the stand-ins in stubs/, and one mod
// that uses the API: a world registered before the game starts, then a run
// mixing it with a built-in world.

using System;
using LuckyShot.CustomWorldAPI;
using Shooterlatro.Core;
using Shooterlatro.Game;
using Shooterlatro.Shaders.DynamicWorldChange;
using Shooterlatro.Worlds;
using UnityEngine;

// The game: a scenario manager whose pool holds one stock scenario per WorldType.
var manager = new GameObject("ScenarioManager").AddComponent<ScenarioManager>();
foreach (WorldType t in Enum.GetValues(typeof(WorldType)))
{
    var stock = new GameObject(t.ToString()).AddComponent<ScenarioInstance>();
    stock.asset = ScriptableObject.CreateInstance<ScenarioAsset>();
    stock.asset.displayName = t.ToString();
    stock.asset.worldType = t;
    manager.scenarios.Add(stock);
}

// The loader: adds the plug-in to a GameObject, which calls its Awake.
new GameObject("BepInEx_Manager").AddComponent<Plugin>();

// A mod, before the game starts: the world waits in the queue.
CustomWorld.Create("ice", "Ice Storm")
    .WithCategory(WorldType.Snow)
    .WithSkyboxTint(new Color(0.7f, 0.8f, 1f))
    .WithLight(new Color(0.8f, 0.85f, 1f), 1.2f)
    .WithRadius(120)
    .Register();
Console.WriteLine("Before the game starts, ice is queued: " + CustomWorlds.IsRegistered("ice"));

// The game starts: its manager is live and OnGameStarted injects the queued world.
GameManager.Instance = new GameObject("GameManager").AddComponent<GameManager>();
GameManager.Instance.scenarioManager = manager;
GameEvents.RaiseGameStarted();

// The mod again: a run of its world then a built-in one, started, and its world shown.
CustomRun.Create("ice_run", "Ice Run")
    .AddCustom("ice")
    .AddBuiltIn(WorldType.Desert)
    .Register();
CustomRuns.Start("ice_run");
CustomWorlds.Activate("ice");

Console.WriteLine("Pool: " + string.Join(", ", manager.scenarios.ConvertAll(s => s.asset.displayName)));
Console.WriteLine("Sequence policy: " + manager.SequencePolicy);
Console.WriteLine("Shown: " + manager.ActiveScenario.asset.displayName);
