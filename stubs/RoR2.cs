// Stand-in for the game: skins, the body catalog, the language table and a maker of plain body
// prefabs. No game runs.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    public class SkinDef : ScriptableObject
    {
        public SkinDef[] baseSkins;
        public Sprite icon;
        public string nameToken;
        public string unlockableName;
        public GameObject rootObject;
        public CharacterModel.RendererInfo[] rendererInfos;
        public MeshReplacement[] meshReplacements;
        public GameObjectActivation[] gameObjectActivations;
        public ProjectileGhostReplacement[] projectileGhostReplacements;
        public MinionSkinReplacement[] minionSkinReplacements;

        public struct GameObjectActivation { }

        public struct MeshReplacement
        {
            public Renderer renderer;
            public Mesh mesh;
        }

        public struct MinionSkinReplacement
        {
            public GameObject minionBodyPrefab;
            public SkinDef minionSkin;
        }

        public struct ProjectileGhostReplacement { }
    }

    public class CharacterModel : MonoBehaviour
    {
        public struct RendererInfo
        {
            public Material defaultMaterial;
            public UnityEngine.Rendering.ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
            public Renderer renderer;
        }
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins;
    }

    public static class Language
    {
        static readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        internal static void SetString(string token, string value, string language) => strings[language + "\n" + token] = value;

        /// <summary>The token's text in that language, else its language-less text, else the token.</summary>
        public static string GetString(string token, string language)
        {
            if (strings.TryGetValue(language + "\n" + token, out var value) || strings.TryGetValue("\n" + token, out value))
                return value;
            return token;
        }
    }

    public static class BodyCatalog
    {
        static GameObject[] bodyPrefabs = new GameObject[0];
        static SkinDef[][] skins = new SkinDef[0][];

        /// <summary>The host hands over the game's bodies; Init builds the catalog from them.</summary>
        public static void SetBodyPrefabs(IEnumerable<GameObject> prefabs) => bodyPrefabs = prefabs.ToArray();

        /// <summary>Runs the hooks on On.RoR2.BodyCatalog.Init down to the original.</summary>
        public static void Init() => On.RoR2.BodyCatalog.Run(OriginalInit);

        /// <summary>
        /// Builds only the per-body skin table, in prefab order; the game's own Init also assigns
        /// body indices and fills the rest of the catalog.
        /// </summary>
        static void OriginalInit()
        {
            skins = bodyPrefabs.Select(prefab => prefab.GetComponentInChildren<ModelSkinController>()?.skins ?? new SkinDef[0]).ToArray();
        }

        public static GameObject FindBodyPrefab(string bodyName) => bodyPrefabs.FirstOrDefault(prefab => prefab.name == bodyName);

        public static int FindBodyIndex(GameObject bodyPrefab) => System.Array.IndexOf(bodyPrefabs, bodyPrefab);

        public static int FindBodyIndex(string bodyName) => FindBodyIndex(FindBodyPrefab(bodyName));

        public static SkinDef[] GetBodySkins(int bodyIndex) => bodyIndex >= 0 && bodyIndex < skins.Length ? skins[bodyIndex] : new SkinDef[0];
    }

    /// <summary>Makes a plain body prefab: a model holding the skin controller and eight renderers.</summary>
    public static class StandInBodies
    {
        public static GameObject Make(string bodyName)
        {
            var body = new GameObject(bodyName);
            var model = new GameObject("mdl" + bodyName.Replace("Body", ""));
            body.children.Add(model);
            model.AddComponent<ModelSkinController>().skins = new[] { new SkinDef { name = "skinDefault", nameToken = "DEFAULT_SKIN" } };
            for (var i = 0; i < 8; i++)
            {
                var part = new GameObject(model.name + "Mesh" + i);
                part.AddComponent<Renderer>();
                model.children.Add(part);
            }
            return body;
        }
    }
}
