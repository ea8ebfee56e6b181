// Stand-in for R2API, the game's modding library: language tokens, skin definitions and the
// reflection helper that the plug-in calls.
using System;
using System.Reflection;
using RoR2;
using UnityEngine;

namespace R2API
{
    public static class LanguageAPI
    {
        /// <summary>Adds the token's text for every language that has none of its own.</summary>
        public static void Add(string key, string value) => Language.SetString(key, value, "");

        public static void Add(string key, string value, string language) => Language.SetString(key, value, language);
    }

    public static class LoadoutAPI
    {
        public struct SkinDefInfo
        {
            public SkinDef[] BaseSkins;
            public Sprite Icon;
            public string NameToken;
            public string UnlockableName;
            public GameObject RootObject;
            public CharacterModel.RendererInfo[] RendererInfos;
            public SkinDef.MeshReplacement[] MeshReplacements;
            public SkinDef.GameObjectActivation[] GameObjectActivations;
            public SkinDef.ProjectileGhostReplacement[] ProjectileGhostReplacements;
            public SkinDef.MinionSkinReplacement[] MinionSkinReplacements;
            public string Name;
        }

        public static SkinDef CreateNewSkinDef(SkinDefInfo info)
        {
            return new SkinDef
            {
                baseSkins = info.BaseSkins,
                icon = info.Icon,
                nameToken = info.NameToken,
                unlockableName = info.UnlockableName,
                rootObject = info.RootObject,
                rendererInfos = info.RendererInfos,
                meshReplacements = info.MeshReplacements,
                gameObjectActivations = info.GameObjectActivations,
                projectileGhostReplacements = info.ProjectileGhostReplacements,
                minionSkinReplacements = info.MinionSkinReplacements,
                name = info.Name,
            };
        }
    }
}

namespace R2API.Utils
{
    public static class Reflection
    {
        /// <summary>Reads a static field, public or not.</summary>
        public static T GetFieldValue<T>(Type staticType, string fieldName)
        {
            return (T)staticType.GetField(fieldName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class R2APISubmoduleDependency : Attribute
    {
        /// <summary>
        /// Drops the submodule names, unlike R2API, which uses them to decide which of its
        /// submodules to load.
        /// </summary>
        public R2APISubmoduleDependency(params string[] submoduleName) { }
    }

    public enum CompatibilityLevel { NoNeedForSync }

    public enum VersionStrictness { EveryoneNeedSameModVersion }

    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibility : Attribute
    {
        /// <summary>
        /// Drops both arguments, unlike R2API, which uses them to check that players connecting
        /// together have compatible mods.
        /// </summary>
        public NetworkCompatibility(CompatibilityLevel compatibility, VersionStrictness versionStrictness) { }
    }
}
