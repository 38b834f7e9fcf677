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

// The game kills the first troll: its last pose, then the ragdoll that takes its place.
var trollHead = troll.transform.Find("Visual/Armature/Hips/Spine/Head");
trollHead.position = new Vector3(1, 2, 3);
trollHead.rotation = new Quaternion(0, 0.6f, 0, 0.8f);
var ragdoll = Object.Instantiate(game.LoadAsset<GameObject>("Troll_ragdoll"), troll.transform.position, troll.transform.rotation);
troll.GetComponent<Humanoid>().OnRagdollCreated(ragdoll.GetComponent<Ragdoll>());
ragdoll.SendMessage("Start");
var bodies = (Rigidbody[])HarmonyLib.AccessTools.Field(typeof(Ragdoll), "m_bodies").GetValue(ragdoll.GetComponent<Ragdoll>());
var head = ragdoll.transform.Find("TrollReplacementRagdoll(Clone)/Armature/Hips/Spine/Head");
Console.WriteLine($"Troll ragdoll: old body {(ragdoll.transform.Find("Troll_ragdoll").gameObject.activeSelf ? "shows" : "hidden")}, " +
    $"{bodies.Length} bodies, head at {head.position} turned {head.rotation}");

loader.SendMessage("OnDestroy");
Console.WriteLine("Plug-in unloaded");
Spawn("Troll");
