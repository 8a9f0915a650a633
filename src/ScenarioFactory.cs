// =====================================================================
// LuckyShotCustomWorldAPI - ScenarioFactory.cs  (live object builder)
// =====================================================================
// Builds a game-native ScenarioInstance from a declarative CustomWorld.
// The instance sits on a plain GameObject (HideFlags.HideAndDontSave).

#pragma warning disable SA1010

using Shooterlatro.Shaders.DynamicWorldChange;
using Shooterlatro.Worlds;
using UnityEngine;

namespace LuckyShot.CustomWorldAPI
{
    /// <summary>
    /// Factory that turns a declarative CustomWorld into a live
    /// ScenarioInstance.
    /// </summary>
    internal static class ScenarioFactory
    {
        /// <summary>
        /// Create a ScenarioInstance attached to a hidden GameObject, with a new
        /// ScenarioAsset filled from the world's settings.
        /// </summary>
        public static ScenarioInstance CreateInstance(CustomWorld w)
        {
            // A fresh ScriptableObject is made per world, so settings are never shared with stock
            // scenarios.
            var asset = ScriptableObject.CreateInstance<ScenarioAsset>();
            asset.displayName  = w.DisplayName;
            asset.worldType    = w.Category;

            // Skybox
            asset.skyboxTexture  = w.SkyboxTexture;
            // Tint, exposure and light values are copied as given, so zero or black values reach
            // the asset unchanged.
            asset.skyboxTint     = w.SkyboxTint;
            asset.skyboxExposure = w.SkyboxExposure;
            asset.skyboxRotation = w.SkyboxRotation;

            // Directional sun override
            asset.overrideDirectionalLight = w.OverrideLight;
            asset.directionalLightColor    = w.LightColor;
            asset.directionalLightIntensity = w.LightIntensity;
            asset.directionalLightRotation  = w.LightRotation;

            // Radius
            asset.radiusTarget = w.Radius;

            // Prefixing the Id makes the object easy to find when debugging.
            var go = new GameObject("CustomWorld_" + w.Id);
            // HideAndDontSave also keeps the object alive across scene loads, so it lives as long
            // as its pool entry.
            go.hideFlags = HideFlags.HideAndDontSave; // hide in Hierarchy, not saved
            // The instance holds only the asset. Removing it from the pool does not destroy this
            // GameObject.
            var inst = go.AddComponent<ScenarioInstance>();
            inst.asset = asset;
            return inst;
        }
    }
}
