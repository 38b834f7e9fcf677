/*
 * Each xunit test starts by adding the plug-in to a fresh loader object and ends by sending it
 * OnDestroy. In between, the tests spawn prefabs from the embedded game.xml bundle and read
 * Harmony's patch records to check four things. Loading patches three game methods, and unloading
 * removes only the plug-in's own patches. Trolls get the replacement body while goblins keep
 * theirs. A troll's death swaps in a ragdoll posed like the dead body.
 */
using System;
using System.Linq;
using HarmonyLib;
using TrollVisualUpgrade;
using UnityEngine;
using Xunit;

// Harmony's patches are global, so these tests run one at a time, each with the plug-in loaded.
public class PluginTests : IDisposable
{
    /// <summary>
    /// Static, so the bundle is parsed once and every test instantiates from the same prefabs.
    /// </summary>
    static readonly AssetBundle game = AssetBundle.LoadFromStream(typeof(Humanoid).Assembly.GetManifestResourceStream("game.xml"));
    readonly GameObject loader = new GameObject("BepInEx_Manager");

    public PluginTests() => loader.AddComponent<Plugin>();

    public void Dispose() => loader.SendMessage("OnDestroy");

    /// <summary>
    /// True only when the method has patch info listing the plug-in's ModName as an owner. An
    /// unpatched method gives null info, which the ?. and == true turn into false.
    /// </summary>
    static bool Patched(Type type, string method) =>
        Harmony.GetPatchInfo(AccessTools.Method(type, method))?.Owners.Contains(Plugin.ModName) == true;

    static void OtherMod() { }

    [Fact]
    public void LoadPatchesAndUnloadRemoves() {
        Assert.True(Patched(typeof(Humanoid), "Start"));
        Assert.True(Patched(typeof(Humanoid), "OnRagdollCreated"));
        Assert.True(Patched(typeof(Ragdoll), "Start"));
        var start = AccessTools.Method(typeof(Ragdoll), "Start");
        // A patch on Ragdoll.Start from a second owner checks that unloading takes off only the
        // plug-in's patches, not everything on a shared method.
        new Harmony("OtherMod").Patch(start, new HarmonyMethod(typeof(PluginTests), nameof(OtherMod)));
        // Dispose sends OnDestroy again after this test, so this is not the only unload in this
        // test.
        loader.SendMessage("OnDestroy");
        Assert.False(Patched(typeof(Humanoid), "Start") || Patched(typeof(Humanoid), "OnRagdollCreated") || Patched(typeof(Ragdoll), "Start"));
        Assert.Contains("OtherMod", Harmony.GetPatchInfo(start).Owners);
        // Takes the other owner's patch off so it does not carry into later tests.
        new Harmony("OtherMod").UnpatchAll("OtherMod");
    }

    static GameObject Spawn(string prefab) {
        var creature = UnityEngine.Object.Instantiate(game.LoadAsset<GameObject>(prefab));
        creature.SendMessage("Start");
        return creature;
    }

    [Fact]
    public void TrollSpawnGetsTheNewBodyAndOthersKeepTheirs() {
        // The troll that is checked is the second one spawned, so the assertions hold beyond the
        // first spawn.
        Spawn("Troll");
        var troll = Spawn("Troll");
        var body = troll.transform.Find("Visual/Body").GetComponent<SkinnedMeshRenderer>();
        var hips = troll.transform.Find("Visual/Armature/Hips");
        Assert.Equal("TrollReplacementMesh", body.sharedMesh.name);
        Assert.Equal("TrollReplacementAvatar", troll.GetComponentInChildren<Animator>().avatar.name);
        Assert.Equal(new[] { "BumpedOpaque", "WindyHair" }, body.materials.Select(material => material.shader.name));
        // Bones are compared by reference with the spawned troll's own transforms, ending in a
        // null slot.
        Assert.Equal(new[] { hips, hips.Find("Spine"), hips.Find("Spine/Head"), null }, body.bones);
        Assert.Equal(new Bounds(new Vector3(0, -0.77f, 4.06f), new Vector3(2.18f, 2.83f, 3.98f)), body.localBounds);
        Assert.False(troll.transform.Find("Visual/Hair").gameObject.activeSelf);

        var goblin = Spawn("Goblin").transform.Find("Visual/Body").GetComponent<SkinnedMeshRenderer>();
        Assert.Equal(new[] { "GoblinMesh", "GoblinSkin" }, new[] { goblin.sharedMesh.name, goblin.materials[0].name });
    }

    class Probe : Singleton<Probe> { }

    [Fact]
    public void MissingResourceIsNullAndSingletonThrowsUntilRecorded() {
        Assert.Null(EmbeddedAsset.LoadEmbeddedAsset("Assets.Bundles.missing"));
        Assert.False(Probe.Exists());
        // Before any Probe component exists, reading instance throws rather than giving null.
        Assert.Throws<Exception>(() => Probe.instance);
        // AddComponent calls Awake at once in the stub, and from then on instance is this same
        // object.
        var probe = new GameObject().AddComponent<Probe>();
        Assert.Same(probe, Probe.instance);
    }

    [Fact]
    public void TrollDeathSwapsTheRagdollWithTheLastPose() {
        var troll = Spawn("Troll");
        var head = troll.transform.Find("Visual/Armature/Hips/Spine/Head");
        head.position = new Vector3(1, 2, 3);
        // A head pose that differs from the prefab's, so the ragdoll check can tell copied values
        // from defaults.
        head.rotation = new Quaternion(0, 1, 0, 0);
        var ragdoll = UnityEngine.Object.Instantiate(game.LoadAsset<GameObject>("Troll_ragdoll"));
        // Same order as the game: OnRagdollCreated on the dead troll first, then the ragdoll's
        // Start.
        troll.GetComponent<Humanoid>().OnRagdollCreated(ragdoll.GetComponent<Ragdoll>());
        ragdoll.SendMessage("Start");

        var child = ragdoll.transform.Find("TrollReplacementRagdoll(Clone)");
        Assert.Equal(child.GetComponentsInChildren<Rigidbody>(), AccessTools.Field(typeof(Ragdoll), "m_bodies").GetValue(ragdoll.GetComponent<Ragdoll>()));
        var newHead = child.Find("Armature/Hips/Spine/Head");
        Assert.Equal((head.position, head.rotation), (newHead.position, newHead.rotation));
        // The replacement's Jaw keeps the zero default, so no pose is expected on it.
        Assert.Equal(default, newHead.Find("Jaw").position);
        // The old ragdoll child is hidden, not removed, which is why Find still reaches it.
        Assert.False(ragdoll.transform.Find("Troll_ragdoll").gameObject.activeSelf);
    }
}
