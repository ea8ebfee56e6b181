using System.Linq;
using AAAHalloweenCostumes;
using RoR2;
using UnityEngine;
using Xunit;

// Awake registers the catalog hook for good, so the plug-in is loaded once and the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PluginTests
{
    /// <summary>
    /// The costume materials must end up with this shader; Shader.Find returns one shared instance
    /// per name, so the test can compare by reference.
    /// </summary>
    const string GameShader = "Hopoo Games/Deferred/Standard";
    static readonly string[] AllBodies = { "MageBody", "EngiTurretBody", "CommandoBody", "EngiBody" };

    /// <summary>
    /// A static constructor runs once for the class, so the plug-in's Awake and its hook
    /// registration happen a single time across all tests.
    /// </summary>
    static PluginTests() => new GameObject("BepInEx_Manager").AddComponent<AAAHalloweenCostumesPlugin>();

    static GameObject[] StartCatalog(params string[] bodyNames)
    {
        var bodies = bodyNames.Select(StandInBodies.Make).ToArray();
        BodyCatalog.SetBodyPrefabs(bodies);
        BodyCatalog.Init();
        return bodies;
    }

    /// <summary>
    /// Names missing from the current catalog give index -1 and therefore an empty array, not an
    /// exception.
    /// </summary>
    static SkinDef[] Skins(string bodyName) => BodyCatalog.GetBodySkins(BodyCatalog.FindBodyIndex(bodyName));

    [Fact]
    public void LoadingSwapsEachCostumeMaterialsShader()
    {
        StartCatalog(AllBodies);
        // Takes the material of the first renderer info in each body's last skin, in AllBodies
        // order.
        var materials = AllBodies.Select(body => Skins(body).Last().rendererInfos[0].defaultMaterial).ToArray();
        // Reads the plug-in's static bundle field, public or not; LoadAsset returns the same
        // instance per path, so the equality below shows that the skins hold the bundle's own
        // materials.
        var bundle = R2API.Utils.Reflection.GetFieldValue<AssetBundle>(typeof(AAAHalloweenCostumesPlugin), "assetBundle");
        var paths = new[] { "matBeeMage", "matJackoTurret", "matInvisibleCommando", "matSkeleton" }.Select(m => "Assets/Resources/" + m + ".mat");
        Assert.Equal(paths.Select(bundle.LoadAsset<Material>), materials);
        // Every costume material must have had its shader replaced by the game's shared shader
        // instance.
        Assert.All(materials, m => Assert.Same(Shader.Find(GameShader), m.shader));
    }

    [Fact]
    public void DisplayNamesResolveInEnglishAndThroughTheLanguageLessEntry()
    {
        var tokens = new[] { "BEEMAGESKIN", "JACKOTURRET", "INVISIBLECOMMANDOSKIN", "SKELEENGI" }.Select(t => "ELMEMEX_SKIN_" + t + "_NAME");
        var names = new[] { "beeMage", "jackoturret", "InvisibleCommando", "skeleNeer" };
        Assert.Equal(names, tokens.Select(token => Language.GetString(token, "en")));
        // The "de" lookup passes either through a German entry or through the language-less entry
        // that GetString falls back to.
        Assert.Equal(names, tokens.Select(token => Language.GetString(token, "de")));
    }

    [Theory]
    [InlineData("MageBody", "beeMageSkin", "ELMEMEX_SKIN_BEEMAGESKIN_NAME", 7, "RigModels_BeeBarry", "matBeeMage", "beeMageSkinIcon")]
    [InlineData("EngiTurretBody", "jackoturret", "ELMEMEX_SKIN_JACKOTURRET_NAME", 0, "RigModels_Jack-O-Lantern", "matJackoTurret", "jackoturretIcon")]
    [InlineData("CommandoBody", "InvisibleCommandoSkin", "ELMEMEX_SKIN_INVISIBLECOMMANDOSKIN_NAME", 2, "RigModels_JohnCenaSoldier", "matInvisibleCommando", "InvisibleCommandoSkinIcon")]
    [InlineData("EngiBody", "skeleEngi", "ELMEMEX_SKIN_SKELEENGI_NAME", 4, "RigModels_Skeleton", "matSkeleton", "skeleEngiIcon")]
    public void EachBodyGetsItsCostumeAsItsLastSkin(string bodyName, string skinName, string token, int rendererIndex, string mesh, string material, string icon)
    {
        // Builds all four bodies and picks the one under test by its position in AllBodies.
        var body = StartCatalog(AllBodies)[System.Array.IndexOf(AllBodies, bodyName)];
        var controller = body.GetComponentInChildren<ModelSkinController>();
        // Renderers come back depth first, so for MageBody index 7 is the part named mdlMageMesh7:
        // "mdl", then the body name without "Body", then "Mesh" and the index.
        var renderer = body.GetComponentsInChildren<Renderer>(true)[rendererIndex];
        var skin = controller.skins.Last();

        Assert.Equal(new[] { "skinDefault", skinName }, Skins(bodyName).Select(s => s.name));
        Assert.Same(skin, Skins(bodyName).Last());
        Assert.Equal(token, skin.nameToken);
        // The costume must list exactly one base skin, the default skin that StandInBodies put
        // first.
        Assert.Same(controller.skins[0], Assert.Single(skin.baseSkins));
        Assert.Same(controller.gameObject, skin.rootObject);
        var info = Assert.Single(skin.rendererInfos);
        Assert.Same(renderer, info.renderer);
        Assert.Equal(material, info.defaultMaterial.name);
        var replacement = Assert.Single(skin.meshReplacements);
        Assert.Same(renderer, replacement.renderer);
        Assert.Equal(mesh, replacement.mesh.name);
        Assert.Equal(icon, skin.icon.name);
        if (bodyName == "EngiBody")
        {
            var minion = Assert.Single(skin.minionSkinReplacements);
            Assert.Same(BodyCatalog.FindBodyPrefab("EngiTurretBody"), minion.minionBodyPrefab);
            // The engineer costume switches the turret minion to the turret's costume, which is
            // found by name among the turret's catalog skins.
            Assert.Same(Skins("EngiTurretBody").Single(s => s.name == "jackoturret"), minion.minionSkin);
        }
    }

    [Fact]
    public void AMissingBodyCostsOnlyItsOwnSkinButTheEngineerNeedsTheTurret()
    {
        // Console output is captured because the stub's Debug.LogWarning and LogError write to the
        // console.
        var console = System.Console.Out;
        var log = new System.IO.StringWriter();
        System.Console.SetOut(log);
        StartCatalog("MageBody", "EngiTurretBody", "EngiBody");
        System.Console.SetOut(console);
        // Without CommandoBody the plug-in logs a warning and the exception, and the other bodies
        // still get their costumes; carriage returns are dropped so the check passes with either
        // line ending.
        Assert.Contains("[Warning] Failed to add \"InvisibleCommandoSkin\" skin to \"CommandoBody\"\n[Error] System.NullReferenceException", log.ToString().Replace("\r", ""));
        Assert.Equal(new[] { "skinDefault", "beeMageSkin" }, Skins("MageBody").Select(s => s.name));
        Assert.Equal("skeleEngi", Skins("EngiBody").Last().name);

        // Without EngiTurretBody, the engineer keeps only its default skin, while Commando now
        // gets its costume.
        StartCatalog("MageBody", "CommandoBody", "EngiBody");
        Assert.Equal(new[] { "skinDefault", "InvisibleCommandoSkin" }, Skins("CommandoBody").Select(s => s.name));
        Assert.Equal(new[] { "skinDefault" }, Skins("EngiBody").Select(s => s.name));
    }
}
