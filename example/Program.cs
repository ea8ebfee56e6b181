// Does the host's part: the game's bodies, the mod loader loading the plug-in, and the catalog's start.
using System;
using System.Linq;
using System.Reflection;
using AAAHalloweenCostumes;
using BepInEx;
using RoR2;
using UnityEngine;

// Arguments, when given, replace the default four body names.
var bodyNames = args.Length > 0 ? args : new[] { "MageBody", "EngiTurretBody", "CommandoBody", "EngiBody" };
BodyCatalog.SetBodyPrefabs(bodyNames.Select(StandInBodies.Make));

// The name and version come from the plug-in class's BepInPlugin attribute.
var plugin = typeof(AAAHalloweenCostumesPlugin).GetCustomAttribute<BepInPlugin>();
Console.WriteLine($"Loading {plugin.Name} {plugin.Version}");
// AddComponent runs the plug-in's Awake; hooks on the catalog's Init take effect only if they are
// added before Init runs below.
new GameObject("BepInEx_Manager").AddComponent<AAAHalloweenCostumesPlugin>();

BodyCatalog.Init();

foreach (var bodyName in bodyNames)
{
    Console.WriteLine(bodyName);
    // An unknown name gives index -1, for which GetBodySkins returns an empty array, so that body
    // prints with no skins.
    foreach (var skin in BodyCatalog.GetBodySkins(BodyCatalog.FindBodyIndex(bodyName)))
    {
        Console.WriteLine($"  {skin.name}: \"{Language.GetString(skin.nameToken, "en")}\"");
        // Skin arrays may be null, so a null array is read as empty.
        foreach (var baseSkin in skin.baseSkins ?? new SkinDef[0])
            Console.WriteLine($"    base skin: {baseSkin.name}");
        foreach (var info in skin.rendererInfos ?? new CharacterModel.RendererInfo[0])
            Console.WriteLine($"    renderer {info.renderer.name}: material {info.defaultMaterial?.name}, shader {info.defaultMaterial?.shader?.name}");
        foreach (var replacement in skin.meshReplacements ?? new SkinDef.MeshReplacement[0])
            Console.WriteLine($"    renderer {replacement.renderer.name}: mesh {replacement.mesh?.name}");
        if (skin.icon != null)
            Console.WriteLine($"    icon: {skin.icon.name}");
        foreach (var minion in skin.minionSkinReplacements ?? new SkinDef.MinionSkinReplacement[0])
            Console.WriteLine($"    minion {minion.minionBodyPrefab?.name}: skin {minion.minionSkin?.name}");
    }
}
