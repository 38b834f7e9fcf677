/*
 * Registers Harmony patches that run the troll swaps. A postfix on Humanoid.Start swaps living
 * trolls, which it identifies by hover name. When a troll's ragdoll is created, a prefix records
 * the armature's world bone poses on that ragdoll, and a prefix on Ragdoll.Start then builds the
 * replacement ragdoll from them. Both swap hooks create the ModLoader if none exists yet.
 */
using BepInEx;
using HarmonyLib;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering;
using BepInEx.Logging;

namespace TrollVisualUpgrade
{
    [BepInPlugin("Ixlanix.TrollVisualUpgrade", ModName, Version)]
    public class Plugin : BaseUnityPlugin {
        public const string Version = "1.2.0";
        public const string ModName = "Troll Visual Upgrade";
        private Harmony _Harmony;
        public static ManualLogSource Log;

        private void Awake()
        {
            Log = new ManualLogSource(null);

            // Applies every Harmony patch class declared in this assembly.
            _Harmony = new Harmony(ModName);
            _Harmony.PatchAll(Assembly.GetExecutingAssembly());
        }
        
        /// <summary>
        /// Removes only the patches registered under this Harmony id.
        /// </summary>
        private void OnDestroy()
        {
            if (_Harmony != null)
            {
                _Harmony.UnpatchAll(_Harmony.Id);
            }
        }
    }
    
    [HarmonyPatch(typeof(Humanoid))]
    [HarmonyPatch("Start")]
    internal class TrollVisualAlivePatch {
        private static void Postfix(Humanoid __instance) {
            // Only humanoids whose hover name is exactly "Troll" are changed.
            if (__instance.GetHoverName() == "Troll") {

                if (!ModLoader.Exists()) {
                    // AddComponent runs the singleton's Awake at once, so the instance is set
                    // before LoadPrefab and the swap below.
                    new GameObject().AddComponent<ModLoader>().LoadPrefab();
                }

                ModLoader.instance.SwapVisuals(__instance.gameObject);
            }
        }
    }
    
    [HarmonyPatch(typeof(Humanoid))]
    [HarmonyPatch("OnRagdollCreated")]
    internal class RagdollInfoRelayPatch {
        /// <summary>
        /// Runs before the original method and records the living troll's armature poses onto the
        /// ragdoll's new BoneTransformInfo.
        /// </summary>
        private static void Prefix(Humanoid __instance, ref Ragdoll ragdoll) {
            if (__instance.GetHoverName() == "Troll") {

                var transformInfo = ragdoll.gameObject.AddComponent<BoneTransformInfo>();
                var bones = __instance.transform.Find("Visual/Armature").GetComponentsInChildren<Transform>();
                Dictionary<string, BoneSetupObject> info = new Dictionary<string, BoneSetupObject>();

                for (int i = 0; i < bones.Length; i++) {
                    BoneSetupObject boneInfo = new BoneSetupObject();

                    boneInfo.position = bones[i].position;
                    boneInfo.rotation = bones[i].rotation;
                    // Add throws on a repeated key, so the armature's bone names must be unique.
                    info.Add(bones[i].name, boneInfo);
                }       
                                
                transformInfo.bones = info;
            }
        }
    }
    
    [HarmonyPatch(typeof(Ragdoll))]
    [HarmonyPatch("Start")]
    internal class TrollVisualRagdollPatch {
        /// <summary>
        /// Harmony passes the private m_bodies field by ref, so the new rigidbodies replace it
        /// before Ragdoll.Start itself runs.
        /// </summary>
        private static void Prefix(Ragdoll __instance, ref Rigidbody[] ___m_bodies) {
            // Matches the troll ragdoll by its instantiated clone name rather than by hover name.
            if (__instance.gameObject.name == "Troll_ragdoll(Clone)") {
                
                if (!ModLoader.Exists()) {
                    new GameObject().AddComponent<ModLoader>().LoadPrefab();
                }
                ModLoader.instance.SwapRagdollVisuals(__instance.gameObject, ref ___m_bodies);
            }
        }
    }
}
