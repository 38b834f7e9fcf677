/*
 * Swaps a troll's look for assets from an embedded asset bundle. LoadPrefab must run first,
 * because both swap methods use the prefabs it loads. SwapVisuals binds the new mesh onto a living
 * troll's own bones. SwapRagdollVisuals spawns a replacement ragdoll posed from bone data left on
 * a BoneTransformInfo.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace TrollVisualUpgrade
{
    public class ModLoader : Singleton<ModLoader>
    {
        AssetBundle assetBundle;
        GameObject prefab;
        GameObject prefabRagdoll;
        GameObject instantiatedInstance;
        Texture2D trollNormalCrunched;
        Texture2D trollDiffuseCrunched;
        Shader trollBodyShader;
        Shader trollHairShader;

        public void LoadPrefab() {

            // The bundle is loaded only once, and later calls reuse it, but every asset below is
            // fetched again on each call.
            if (assetBundle == null) {
                assetBundle = AssetBundle.LoadFromStream(EmbeddedAsset.LoadEmbeddedAsset("Assets.Bundles.trollreplacement"));
            }

            prefab = assetBundle.LoadAsset<GameObject>("TrollReplacement");
            prefabRagdoll = assetBundle.LoadAsset<GameObject>("TrollReplacementRagdoll");
            trollNormalCrunched = assetBundle.LoadAsset<Texture2D>("Troll_Normal_Crunched");
            trollDiffuseCrunched = assetBundle.LoadAsset<Texture2D>("Troll_Diffuse_Crunched");
            trollBodyShader = assetBundle.LoadAsset<Shader>("BumpedOpaque");
            trollHairShader = assetBundle.LoadAsset<Shader>("WindyHair");

            // These are the prefabs' shared materials, so every later instance inherits the
            // shaders set here; slot 0 takes the body shader and slot 1 the hair shader.
            var mats = prefab.GetComponentInChildren<SkinnedMeshRenderer>().sharedMaterials;
            var ragdollMats = prefabRagdoll.GetComponentInChildren<SkinnedMeshRenderer>().sharedMaterials;

            mats[0].shader = trollBodyShader;
            mats[1].shader = trollHairShader;

            ragdollMats[0].shader = trollBodyShader;
            ragdollMats[1].shader = trollHairShader;
        }

        public void SwapVisuals(GameObject troll) {
            // One template instance serves every troll: it is made on the first call, at that
            // troll's position and rotation, and stays hidden afterwards.
            if (instantiatedInstance == null) {
                instantiatedInstance = Instantiate(prefab, troll.transform.position, troll.transform.rotation);
            }

            var renderer = troll.transform.Find("Visual/Body").GetComponent<SkinnedMeshRenderer>();
            var newRenderer = instantiatedInstance.transform.Find("BodyLow").GetComponent<SkinnedMeshRenderer>();
            // Resets the armature to unit scale on each axis before the new mesh is bound to its
            // bones.
            troll.transform.Find("Visual/Armature").localScale = new Vector3(1.0f, 1.0f, 1.0f);
            renderer.sharedMesh = newRenderer.sharedMesh;
            // The true flag includes inactive objects, which is needed because the template is
            // deactivated at the end of the first call.
            troll.GetComponentInChildren<Animator>().avatar = instantiatedInstance.GetComponentInChildren<Animator>(true).avatar;

            // Binds the new mesh to this troll's own bones by matching names; see
            // SkinnedMeshUpdater.
            var updater = troll.AddComponent<SkinnedMeshUpdater>();
            updater.UpdateMeshRenderer(newRenderer);
            
            // Fixed bounds in the renderer's local space replace those of the old mesh, which no
            // longer match the new geometry.
            renderer.localBounds = new Bounds(new Vector3(0, -0.77f, 4.06f), new Vector3(2.18f, 2.83f, 3.98f));

            // Reading materials from the template returns copies, so each troll gets its own
            // material instances.
            renderer.materials = newRenderer.materials;

            // Hides the original hair, and the template is hidden again so it never shows in the
            // world.
            troll.transform.Find("Visual/Hair").gameObject.SetActive(false);
            instantiatedInstance.SetActive(false);
        }

        /// <summary>
        /// The ref array is replaced with the new ragdoll's rigidbodies, so the caller's ragdoll
        /// drives the new model instead of the old one.
        /// </summary>
        public void SwapRagdollVisuals(GameObject trollRagdoll, ref Rigidbody[] bodies) {
            var newRagdoll = Instantiate(prefabRagdoll, trollRagdoll.transform.position, trollRagdoll.transform.rotation, trollRagdoll.transform);
            bodies = newRagdoll.GetComponentsInChildren<Rigidbody>();

            // World-space poses that RagdollInfoRelayPatch recorded on this ragdoll.
            Dictionary<string, BoneSetupObject> oldRagdollDict = trollRagdoll.GetComponent<BoneTransformInfo>().bones;

            Transform[] newRagdollBones = newRagdoll.transform.Find("Armature").GetComponentsInChildren<Transform>();

            // Each stored name moves the first new bone with that name, and names with no match
            // are skipped.
            foreach (KeyValuePair<string, BoneSetupObject> entry in oldRagdollDict) {
                foreach (Transform bone in newRagdollBones) {
                    if (bone.name == entry.Key) {
                        bone.position = entry.Value.position;
                        bone.rotation = entry.Value.rotation;
                        break;   
                    }
                }
            }


            // Clears motion on the bodies under Armature so the ragdoll starts at rest from the
            // copied pose.
            foreach (Rigidbody newRbody in newRagdoll.transform.Find("Armature").GetComponentsInChildren<Rigidbody>()) {

                newRbody.velocity = Vector3.zero;
                newRbody.angularVelocity = Vector3.zero;
            }

            // Hides the game's own ragdoll model; the new ragdoll is a sibling of it under the
            // same parent and stays visible.
            trollRagdoll.transform.Find("Troll_ragdoll").gameObject.SetActive(false);        
        }
    }
}
