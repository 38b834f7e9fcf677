// The start: plays the loader's and the game's part around the plug-in and prints what a player
// would see.
using System;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

// The loader adds the plug-in to a GameObject of its own.
var loader = new GameObject("BepInEx_Manager");
loader.AddComponent<TrollVisualUpgrade.Plugin>();
var game = AssetBundle.LoadFromStream(typeof(Humanoid).Assembly.GetManifestResourceStream("game.xml"));

// The game spawns a creature from its prefab, then the engine calls Start.
GameObject Spawn(string prefab) {
    var creature = Object.Instantiate(game.LoadAsset<GameObject>(prefab));
    creature.SendMessage("Start");
    var body = creature.transform.Find("Visual/Body").GetComponent<SkinnedMeshRenderer>();
    Console.WriteLine($"{prefab}: mesh {body.sharedMesh.name}, avatar {creature.GetComponentInChildren<Animator>().avatar.name}, " +
        $"shaders [{string.Join(", ", body.materials.Select(material => material.shader?.name ?? "none"))}], " +
        $"hair {(creature.transform.Find("Visual/Hair").gameObject.activeSelf ? "shows" : "hidden")}");
    return creature;
}

var troll = Spawn("Troll");
Spawn("Goblin");
Spawn("Troll");

loader.SendMessage("OnDestroy");
Console.WriteLine("Plug-in unloaded");
Spawn("Troll");
