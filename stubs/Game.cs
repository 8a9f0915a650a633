// =====================================================================
// Stand-in for the game's own assembly (not the real game)
// =====================================================================
// Only what src/, the tests and the example call: the world categories, the
// scenario asset and instance, the scenario manager with its pool, the game
// manager singleton and the game-started event.

using System;
using System.Collections.Generic;
using Shooterlatro.Shaders.DynamicWorldChange;
using Shooterlatro.Worlds;
using UnityEngine;

namespace Shooterlatro.Worlds
{
    /// <summary>Category of a world.</summary>
    public enum WorldType
    {
        Plains,
        Desert,
        Snow,
        Volcano,
    }

    /// <summary>A live scenario in the pool: a MonoBehaviour holding its asset.</summary>
    public class ScenarioInstance : MonoBehaviour
    {
        public ScenarioAsset asset;
    }
}

namespace Shooterlatro.Shaders.DynamicWorldChange
{
    /// <summary>The settings of one scenario: skybox, sun and radius.</summary>
    public class ScenarioAsset : ScriptableObject
    {
        public string displayName;
        public WorldType worldType;
        public Texture skyboxTexture;
        public Color skyboxTint;
        public float skyboxExposure;
        public float skyboxRotation;
        public bool overrideDirectionalLight;
        public Color directionalLightColor;
        public float directionalLightIntensity;
        public Vector3 directionalLightRotation;
        public float radiusTarget;
    }

    /// <summary>Holds the scenario pool and plays it as a sequence of heats.</summary>
    public class ScenarioManager : MonoBehaviour
    {
        private static readonly Random Shuffler = new Random();

        public List<ScenarioInstance> scenarios = new List<ScenarioInstance>();

        /// <summary>0 = ShuffledPlaylist, 1 = StableLoopOrder.</summary>
        public int SequencePolicy = 1;

        /// <summary>The heat order that the last ResetSequence made.</summary>
        public List<ScenarioInstance> Sequence { get; } = new List<ScenarioInstance>();

        /// <summary>The scenario shown now.</summary>
        public ScenarioInstance ActiveScenario { get; private set; }

        /// <summary>Restart the heat order from the pool: pool order for policy 1, shuffled for 0.</summary>
        public void ResetSequence()
        {
            Sequence.Clear();
            Sequence.AddRange(scenarios);
            if (SequencePolicy != 0) return;
            for (var i = Sequence.Count - 1; i > 0; i--)
            {
                var j = Shuffler.Next(i + 1);
                var s = Sequence[i];
                Sequence[i] = Sequence[j];
                Sequence[j] = s;
            }
        }

        /// <summary>Show a scenario without touching the sequence.</summary>
        public void PreviewActivateScenario(ScenarioInstance instance) => ActiveScenario = instance;
    }
}

namespace Shooterlatro.Game
{
    /// <summary>The game's singleton.</summary>
    public class GameManager : MonoBehaviour
    {
        public static GameManager Instance { get; set; }

        public ScenarioManager scenarioManager;
    }
}

namespace Shooterlatro.Core
{
    /// <summary>What the game passes when a game starts.</summary>
    public class OnGameStartedContext
    {
    }

    /// <summary>The game's events.</summary>
    public static class GameEvents
    {
        public static event Action<OnGameStartedContext> OnGameStarted;

        /// <summary>Start a game: raises OnGameStarted, as the game does.</summary>
        public static void RaiseGameStarted() => OnGameStarted?.Invoke(new OnGameStartedContext());
    }
}
