using System;
using System.Linq;
using HarmonyLib;
using TrollVisualUpgrade;
using UnityEngine;
using Xunit;

// Harmony's patches are global, so these tests run one at a time, each with the plug-in loaded.
public class PluginTests : IDisposable
{
    readonly GameObject loader = new GameObject("BepInEx_Manager");

    public PluginTests() => loader.AddComponent<Plugin>();

    public void Dispose() => loader.SendMessage("OnDestroy");

    static bool Patched(Type type, string method) =>
        Harmony.GetPatchInfo(AccessTools.Method(type, method))?.Owners.Contains(Plugin.ModName) == true;

    [Fact]
    public void LoadPatchesAndUnloadRemoves() {
        Assert.True(Patched(typeof(Humanoid), "Start"));
        Assert.True(Patched(typeof(Humanoid), "OnRagdollCreated"));
        Assert.True(Patched(typeof(Ragdoll), "Start"));
        loader.SendMessage("OnDestroy");
        Assert.False(Patched(typeof(Humanoid), "Start") || Patched(typeof(Humanoid), "OnRagdollCreated") || Patched(typeof(Ragdoll), "Start"));
    }
}
