// =====================================================================
// LuckyShotCustomWorldAPI - CustomRuns.cs  (run sequence config)
// =====================================================================
// A RUN SEQUENCE lists ETAPES (=heats). Each entry in "Worlds" uses BuiltIn OR
// Custom, so one sequence can MIX vanilla and custom worlds.
//  - Worlds in ARRAY ORDER are the heats, 1..N.
//  - SequencePolicy: 0 = ShuffledPlaylist; 1 = StableLoopOrder (default).

using System;
using System.Collections.Generic;
using BepInEx.Logging;
using Shooterlatro.Worlds;

namespace LuckyShot.CustomWorldAPI
{
    /// <summary>
    /// A world reference for a run sequence: exactly one of BuiltIn/Custom set.
    /// (Use the CustomRun.AddBuiltIn / AddCustom helpers in preference to constructing directly.)
    /// </summary>
    public sealed class RunWorldRef
    {
        /// <summary>Set for a game-native world (WorldType) - no CustomWorld needed.</summary>
        public WorldType? BuiltIn { get; set; }

        /// <summary>Set for a mod-registered CustomWorld (its Id string).</summary>
        public string     CustomId { get; set; }

        /// <summary>
        /// The trailing underscore keeps this factory name apart from the BuiltIn property; it sets
        /// only BuiltIn, leaving CustomId null.
        /// </summary>
        public static RunWorldRef BuiltIn_(WorldType t) => new RunWorldRef { BuiltIn = t };
        public static RunWorldRef Custom(string id)     => new RunWorldRef { CustomId = id };

        /// <summary>
        /// CustomId wins when both are set; "?" appears only when neither is set.
        /// </summary>
        public override string ToString() => CustomId ?? (BuiltIn?.ToString() ?? "?");
    }

    /// <summary>
    /// A run sequence: an ordered list of etapes (by Id or by builtin world) + display name.
    /// </summary>
    public sealed class CustomRun
    {
        /// <summary>Unique identifier (e.g. "mounts_run").</summary>
        public string Id { get; set; }

        /// <summary>Display label shown in UI/logs (e.g. "Mounts Run").</summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Description is stored for callers; nothing in this file reads it.
        /// </summary>
        public string Description { get; set; }
        public string OwnerModId { get; set; }
        /// <summary>
        /// Set true only by Register and false by Abort, Unregister and Cleanup, so a run held
        /// after removal still reports that it is no longer live.
        /// </summary>
        public bool IsRegistered { get; internal set; }

        /// <summary>
        /// Ordered etapes, in heat order.
        /// </summary>
        public List<RunWorldRef> Worlds { get; } = new List<RunWorldRef>();

        /// <summary>0 = ShuffledPlaylist, 1 = StableLoopOrder.</summary>
        public int SequencePolicy { get; set; } = 1;

        /// <summary>
        /// Id is not checked here; an empty or whitespace Id fails later in Register with
        /// ArgumentException.
        /// </summary>
        public static CustomRun Create(string id, string displayName = null)
            => new CustomRun
            {
                Id = id,
                DisplayName = displayName ?? id,
            };

        /// <summary>
        /// These setters return this so a declaration can be chained up to Register.
        /// </summary>
        public CustomRun Described(string text)        { Description = text; return this; }
        public CustomRun WithOwner(string owner)       { OwnerModId  = owner; return this; }
        /// <summary>Use the game's ordered ("Stable") heat rotation. The sequence plays in the order you added etapes. (Default.)</summary>
        public CustomRun Stable()                      { SequencePolicy = 1; return this; }  // 1 = StableLoopOrder
        /// <summary>Use shuffled heat order (ShuffledPlaylist, 0).</summary>
        public CustomRun Shuffled()                    { SequencePolicy = 0; return this; }  // 0 = ShuffledPlaylist

        /// <summary>Append a game-native world as an etape.</summary>
        public CustomRun AddBuiltIn(WorldType t)
        {
            Worlds.Add(RunWorldRef.BuiltIn_(t));
            return this;
        }

        /// <summary>Append a mod-registered CustomWorld as an etape.</summary>
        public CustomRun AddCustom(string id)
        {
            Worlds.Add(RunWorldRef.Custom(id));
            return this;
        }

        /// <summary>Register this sequence into the singleton. Returns null on duplicate.</summary>
        public CustomRun Register(string ownerModId = null)
            => CustomRuns.Register(this, ownerModId);

        public override string ToString()
            => Id + " (" + Worlds.Count + " worlds)";
    }

    /// <summary>
    /// Persistent singleton + lifecycle for CustomRun sequences.
    /// Subscribe to Registered/Started/Aborted. Cleanup() wipes all.
    /// Start(id) rebuilds the ScenarioManager pool (sequence order first, then the
    /// remaining scenarios) and applies the policy.
    /// </summary>
    public static class CustomRuns
    {
        /// <summary>
        /// Handlers run outside the lock, and any exception they throw is swallowed so one mod
        /// cannot break another's registration, start or abort.
        /// </summary>
        public static event Action<CustomRun> Registered;
        public static event Action<CustomRun> Started;
        public static event Action<CustomRun> Aborted;

        /// <summary>
        /// One lock guards Runs; every read and write of the dictionary goes through it.
        /// </summary>
        private static readonly object Sync = new object();
        /// <summary>
        /// Ids match case-insensitively, so "Mounts_Run" and "mounts_run" count as the same run.
        /// </summary>
        private static readonly Dictionary<string, CustomRun> Runs
            = new Dictionary<string, CustomRun>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Snapshot of all registered sequences.</summary>
        public static IReadOnlyCollection<CustomRun> All
        {
            // Returns a copy, so callers can enumerate while other code registers or aborts runs.
            get { lock (Sync) return new List<CustomRun>(Runs.Values).AsReadOnly(); }
        }

        public static CustomRun Get(string id)
        {
            if (string.IsNullOrWhiteSpace(id)) return null;
            // Whitespace or null ids return null above, before any lookup that would throw on a
            // null key.
            lock (Sync) return Runs.TryGetValue(id, out var r) ? r : null;
        }

        /// <summary>True if the sequence is registered, has worlds, and at least one of them is built-in or a registered custom world.</summary>
        public static bool IsActive(string id)
        {
            // A null id throws here, since unlike Get there is no null guard before TryGetValue.
            lock (Sync)
            {
                if (!Runs.TryGetValue(id, out var r)) return false;
                // A run counts as active when at least one entry can resolve: any entry without a
                // CustomId is treated as built-in, and a custom entry counts even if its world is
                // still pending injection.
                return r.Worlds.Count > 0 && r.IsRegistered &&
                    r.Worlds.Exists(w =>
                        string.IsNullOrEmpty(w.CustomId) || CustomWorlds.IsRegistered(w.CustomId));
            }
        }

        /// <summary>Unregister a sequence and raise Aborted.</summary>
        public static bool Abort(string id)
        {
            CustomRun removed;
            lock (Sync)
            {
                // Aborted fires only when a run was actually removed; an unknown id returns false
                // with no event.
                if (!Runs.TryGetValue(id, out removed)) return false;
                removed.IsRegistered = false;
                Runs.Remove(id);
            }
            // The event is raised after the lock is released, so handlers may call back into
            // CustomRuns without deadlocking.
            try { Aborted?.Invoke(removed); } catch { }
            return true;
        }

        /// <summary>Register a new sequence. Returns null on duplicate Id.</summary>
        public static CustomRun Register(CustomRun run, string ownerModId = null)
        {
            if (run == null) throw new ArgumentNullException(nameof(run));
            if (string.IsNullOrWhiteSpace(run.Id)) throw new ArgumentException("CustomRun.Id must be set.", nameof(run));
            // A blank DisplayName falls back to Id, so UI labels always have text.
            if (string.IsNullOrWhiteSpace(run.DisplayName)) run.DisplayName = run.Id;

            lock (Sync)
            {
                // On a duplicate Id the existing run is kept and the incoming object stays
                // unregistered with its owner unchanged.
                if (Runs.ContainsKey(run.Id)) return null; // duplicate
                // An explicit owner argument overrides any owner set earlier with WithOwner.
                run.OwnerModId = ownerModId ?? run.OwnerModId ?? CustomWorlds.InferOwner();
                Runs[run.Id] = run;
                run.IsRegistered = true;
            }

            // Registered fires outside the lock, after the run is already visible through Get and
            // All.
            try { Registered?.Invoke(run); } catch { }
            return run;
        }

        /// <summary>Unregister only (no event raised).</summary>
        public static bool Unregister(string id)
        {
            // Unlike Abort, this raises no Aborted event, for callers that want silent removal.
            lock (Sync)
            {
                if (!Runs.TryGetValue(id, out var r)) return false;
                Runs.Remove(id);
                r.IsRegistered = false;
                return true;
            }
        }

        /// <summary>Wipe all sequences, raising Aborted for each.</summary>
        public static void Cleanup()
        {
            // As in Abort, the runs are removed under the lock and Aborted is raised outside it.
            List<CustomRun> removed;
            lock (Sync)
            {
                removed = new List<CustomRun>(Runs.Values);
                foreach (var r in removed) r.IsRegistered = false;
                Runs.Clear();
            }
            foreach (var r in removed)
            {
                try { Aborted?.Invoke(r); } catch { }
            }
        }

        /// <summary>
        /// Rebuild the live scenario pool from the sequence and apply the policy.
        /// Pool order = sequence array order (heat 1..N), followed by the remaining scenarios.
        /// </summary>
        public static bool Start(string id)
        {
            // IsActive and Get each take the lock separately, so the run can be aborted between
            // the two checks; the null check covers that case.
            if (!IsActive(id)) return false;
            var run = Get(id);
            if (run == null) return false;

            var manager = ScenarioInjector.ManagerPublic();
            if (manager == null) return false;

            // Resolve every CustomWorld instance first.
            foreach (var r in run.Worlds)
                if (!string.IsNullOrEmpty(r.CustomId)) CustomWorlds.Get(r.CustomId); // resolve-only

            // Rebuild the pool in sequence array order: customs by Id, built-ins by
            // the first scenario whose asset has that WorldType.
            var newPool = new List<ScenarioInstance>();
            // The game list is copied before it is cleared, so built-in lookups and the leftover
            // pass read the original contents.
            var originalPool = new List<ScenarioInstance>(manager.scenarios);
            foreach (var r in run.Worlds)
            {
                ScenarioInstance s = null;
                if (!string.IsNullOrEmpty(r.CustomId))
                    s = CustomWorlds.Get(r.CustomId)?.Instance;
                else if (r.BuiltIn.HasValue)
                    s = originalPool.Find(x => x != null && x.asset != null && x.asset.worldType == r.BuiltIn.Value);
                // Entries that cannot be resolved, such as a still-pending custom world, are
                // skipped without failing the start.
                if (s != null) newPool.Add(s);
            }
            // Preserve the rest of the pool (belt-and-suspenders).
            foreach (var s in originalPool) if (s != null && !newPool.Contains(s)) newPool.Add(s);

            manager.scenarios.Clear();
            manager.scenarios.AddRange(newPool);
            manager.SequencePolicy = run.SequencePolicy;
            // ResetSequence runs after the pool and policy are set, so the sequence restarts from
            // the rebuilt order.
            manager.ResetSequence();

            try { Started?.Invoke(run); } catch { }
            return true;
        }

        /// <summary>Display labels "Id - DisplayName [N]" for UI lists.</summary>
        public static string[] Names()
        {
            var names = new List<string>();
            foreach (var r in All)
                names.Add(r.Id + " - " + r.DisplayName + " [" + r.Worlds.Count + "]");
            return names.ToArray();
        }
    }
}
