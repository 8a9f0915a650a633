// =====================================================================
// LuckyShotCustomWorldAPI - CustomWorlds.cs  (world registry + lifecycle)
// =====================================================================
// A CustomWorld = one pure-visual "etape". It is added to ScenarioManager.scenarios
// and carries only a skybox, an optional directional light override and a radius.
//
// Minimal flexible declaration (only Id required, DisplayName falls back to Id):
//   CustomWorld.Create("ice", "Ice Storm")
//       .Described("...")
//       .WithSkybox(tex).WithSkyboxRotation(90)
//       .WithLight(new Color(0.8f, 0.85f, 1f), 1.2f).WithLightRotation(new Vector3(40, -30, 0))
//       .WithRadius(100)
//       .Register();

using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Logging;
using Shooterlatro.Worlds;
using UnityEngine;

namespace LuckyShot.CustomWorldAPI
{
    /// <summary>
    /// A declarative custom world ("etape"): Skybox + sun + radius only. Only Id is
    /// required; everything else falls back to the defaults below. Don't set
    /// skyboxTint/skyboxExposure/light values to 0/black.
    /// </summary>
    public sealed class CustomWorld
    {
        // Identity / display - the only required field is Id; DisplayName falls back to Id.
        public string Id { get; set; }                 // unique descriptor, e.g. "sun_spirit_trial"
        /// <summary>
        /// Blank values are replaced by Id in Register.
        /// </summary>
        public string DisplayName { get; set; }        // e.g. "Sun Spirit Trial"
        public string Description { get; set; }
        /// <summary>Category label, copied to the scenario asset's worldType.</summary>
        public WorldType Category { get; set; }
        public string OwnerModId { get; set; }  // optional, stamped on Register

        // Skybox (default neutral so the world renders correctly out-of-the-box).
        public Texture SkyboxTexture { get; set; }
        /// <summary>
        /// Tint and exposure default to white and 1 because zero or black values give a dark sky.
        /// </summary>
        public Color SkyboxTint { get; set; } = Color.white;      // not black
        public float SkyboxExposure { get; set; } = 1f;
        /// <summary>
        /// Rotation is in degrees about the vertical axis.
        /// </summary>
        public float SkyboxRotation { get; set; } = 0f;           // degrees about Y

        // Directional sun override.
        public bool OverrideLight { get; set; } = false;
        public Color LightColor { get; set; } = Color.white;
        public float LightIntensity { get; set; } = 1f;
        /// <summary>
        /// Used only when OverrideLight is true, which WithLight sets.
        /// </summary>
        public Vector3 LightRotation { get; set; } = new Vector3(50f, -30f, 0f);

        // Radius (= ScenarioAsset.radiusTarget).
        public float Radius { get; set; } = 100f;

        // Internal bookkeeping.
        internal ScenarioInstance Instance { get; set; }
        /// <summary>
        /// True only after a successful Inject. Unregister and Cleanup reset it.
        /// </summary>
        public bool IsRegistered { get; internal set; }

        /// <summary>Build a world; only Id is required (DisplayName defaults to Id).</summary>
        public static CustomWorld Create(string id, string displayName = null)
            => new CustomWorld
            {
                Id = id,
                DisplayName = displayName ?? id,
            };

        /// <summary>
        /// These setters return this, so a declaration can be chained into Register.
        /// </summary>
        public CustomWorld Described(string text)           { Description = text; return this; }
        /// <summary>Sets the WorldType category label.</summary>
        public CustomWorld WithCategory(WorldType c)        { Category    = c;    return this; }
        public CustomWorld WithOwner(string owner)          { OwnerModId  = owner; return this; }
        public CustomWorld WithSkybox(Texture tex)          { SkyboxTexture = tex; return this; }
        public CustomWorld WithSkyboxTint(Color c)          { SkyboxTint = c; return this; }
        public CustomWorld WithSkyboxExposure(float e)      { SkyboxExposure = e; return this; }
        public CustomWorld WithSkyboxRotation(float deg)    { SkyboxRotation = deg; return this; }
        /// <summary>
        /// WithLight is the only builder that turns OverrideLight on; setting only a rotation
        /// leaves the sun unchanged.
        /// </summary>
        public CustomWorld WithLight(Color color, float intensity)
        { OverrideLight = true; LightColor = color; LightIntensity = intensity; return this; }
        public CustomWorld WithLightRotation(Vector3 euler) { LightRotation = euler; return this; }
        public CustomWorld WithRadius(float r)               { Radius = r; return this; }

        /// <summary>Register this world into the singleton; injects now, else on next game start. Returns null on duplicate Id. Same as CustomWorlds.Register(world).</summary>
        public CustomWorld Register(string ownerModId = null)
            => CustomWorlds.Register(this, ownerModId);

        public override string ToString()
            => Id + " (" + DisplayName + ")";
    }

    /// <summary>
    /// Persistent singleton + lifecycle for CustomWorld. Subscribe to Registered
    /// (after injection), Unregistered, and Activating (right before activation).
    /// Cleanup() wipes all worlds and the pending queue.
    /// </summary>
    public static class CustomWorlds
    {
        /// <summary>
        /// Guarded only by Register's lock, so the GameStarted handler is attached at most once.
        /// </summary>
        private static bool _hooked = false;

        private static readonly object Sync = new object();
        private static readonly Dictionary<string, CustomWorld> Worlds
            = new Dictionary<string, CustomWorld>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Worlds that are registered before a ScenarioManager exists wait here until GameStarted.
        /// </summary>
        private static readonly List<CustomWorld> Pending = new List<CustomWorld>();

        /// <summary>World injected into the engine.</summary>
        public static event Action<CustomWorld> Registered;
        /// <summary>World unregistered.</summary>
        public static event Action<CustomWorld> Unregistered;
        /// <summary>World about to be activated.</summary>
        public static event Action<CustomWorld> Activating;

        /// <summary>Snapshot of all registered worlds injected into the engine.</summary>
        public static IReadOnlyCollection<CustomWorld> All
        {
            get { lock (Sync) return new List<CustomWorld>(Worlds.Values).AsReadOnly(); }
        }

        public static CustomWorld Get(string id)
        {
            if (string.IsNullOrWhiteSpace(id)) return null;
            lock (Sync) return Worlds.TryGetValue(id, out var w) ? w : null;
        }

        /// <summary>
        /// Register a new world. If the ScenarioManager already exists it is injected now,
        /// otherwise it is queued for the next GameStarted. Returns null on duplicate Id.
        /// </summary>
        public static CustomWorld Register(CustomWorld world, string ownerModId = null)
        {
            if (world == null) throw new ArgumentNullException(nameof(world));
            if (string.IsNullOrWhiteSpace(world.Id)) throw new ArgumentException("CustomWorld.Id must be set.", nameof(world));
            if (string.IsNullOrWhiteSpace(world.DisplayName)) world.DisplayName = world.Id;

            lock (Sync)
            {
                // Duplicates are checked in both the injected and the pending set, so a queued Id
                // cannot be registered twice.
                if (Worlds.ContainsKey(world.Id) ||
                    Pending.Exists(x => string.Equals(x.Id, world.Id, StringComparison.OrdinalIgnoreCase)))
                    return null; // duplicate Id

                world.OwnerModId = ownerModId ?? world.OwnerModId ?? InferOwner();
                EnsureHook();
                // InjectNow raises Registered inside the lock, unlike the events in CustomRuns.
                if (ScenarioInjector.ManagerAvailable()) InjectNow(world);
                else Pending.Add(world);
            }
            return world;
        }

        /// <summary>Unregister a world (registered or pending). Unregistered is raised only for injected worlds.</summary>
        public static bool Unregister(string id)
        {
            CustomWorld w;
            lock (Sync)
            {
                if (Worlds.TryGetValue(id, out w))
                {
                    // The instance is removed from the game pool first, so the engine no longer
                    // picks it.
                    ScenarioInjector.Remove(w.Instance);
                    w.IsRegistered = false;
                    Worlds.Remove(id);
                }
                else
                {
                    var pending = Pending.Find(x => string.Equals(x.Id, id, StringComparison.OrdinalIgnoreCase));
                    if (pending != null)
                    {
                        Pending.Remove(pending);
                        pending.IsRegistered = false;
                        // A pending world was never injected, so no Unregistered event is raised
                        // for it.
                        return true;
                    }
                    return false;
                }
            }
            try { Unregistered?.Invoke(w); } catch { }
            return true;
        }

        /// <summary>Activate a registered world visually. Does NOT start the run: CustomRuns owns the sequence.</summary>
        public static bool Activate(string id)
        {
            CustomWorld w;
            lock (Sync)
            {
                // Get takes the same lock again, which is allowed because Monitor is re-entrant.
                w = Get(id);
                if (w == null || w.Instance == null) return false;
            }
            try { Activating?.Invoke(w); } catch { }
            // The event fires before activation so handlers can adjust the world first.
            return ScenarioInjector.Activate(w.Instance);
        }

        /// <summary>Drop the pending queue.</summary>
        public static void ClearPending()
        {
            // Queued worlds are dropped without any event.
            lock (Sync) Pending.Clear();
        }

        /// <summary>
        /// Wipe all worlds and the pending queue.
        /// </summary>
        public static void Cleanup()
        {
            lock (Sync)
            {
                // The values are copied to an array because Worlds is changed inside the loop.
                foreach (var w in Worlds.Values.ToArray())
                {
                    ScenarioInjector.Remove(w.Instance);
                    w.IsRegistered = false;
                    Worlds.Remove(w.Id);
                    try { Unregistered?.Invoke(w); } catch { }
                }
                Pending.Clear();
            }
        }

        /// <summary>Display labels "Id - DisplayName" for UI lists.</summary>
        public static string[] Names()
        {
            var names = new List<string>();
            foreach (var w in All) names.Add(w.Id + " - " + w.DisplayName);
            return names.ToArray();
        }

        /// <summary>True if a world with this Id is registered (or pending injection).</summary>
        public static bool IsRegistered(string id)
        {
            // Pending worlds count as registered, so runs that list them pass IsActive.
            lock (Sync)
                return Worlds.ContainsKey(id) ||
                    Pending.Exists(p => string.Equals(p.Id, id, StringComparison.OrdinalIgnoreCase));
        }

        private static void EnsureHook()
        {
            if (_hooked) return;
            _hooked = true;
            Shooterlatro.Core.GameEvents.OnGameStarted += HandleGameStarted;
        }

        private static void HandleGameStarted(Shooterlatro.Core.OnGameStartedContext ctx)
        {
            List<CustomWorld> flush;
            lock (Sync)
            {
                // Later game starts find the queue empty and return at once.
                if (Pending.Count == 0) return;
                flush = new List<CustomWorld>(Pending);
                Pending.Clear();
            }
            foreach (var w in flush)
            {
                // The lock is taken per world, so other threads can run between injections.
                lock (Sync) { InjectNow(w); }
            }
        }

        private static void InjectNow(CustomWorld world)
        {
            world.Instance = ScenarioFactory.CreateInstance(world);
            world.IsRegistered = ScenarioInjector.Inject(world.Instance);
            // If Inject fails, the world is kept in neither map but Registered still fires, with
            // IsRegistered false.
            if (world.IsRegistered) Worlds[world.Id] = world;
            try { Registered?.Invoke(world); } catch { }
        }

        /// <summary>The owner of a world or run registered without one: the calling mod's assembly name.</summary>
        internal static string InferOwner()
        {
            try
            {
                // The first frame on the call stack outside this library is the mod that called
                // Register.
                var self = typeof(CustomWorlds).Assembly;
                foreach (var f in new System.Diagnostics.StackTrace().GetFrames())
                {
                    var a = f.GetMethod()?.DeclaringType?.Assembly;
                    if (a != null && a != self) return a.GetName().Name ?? "unknown";
                }
                return "unknown";
            }
            catch { return "unknown"; }
        }
    }
}
