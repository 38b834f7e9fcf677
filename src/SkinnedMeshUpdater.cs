/*
 * Binds a skinned mesh onto this object's own bone hierarchy by matching its bone names with the
 * bones of another renderer.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace TrollVisualUpgrade
{
    public class SkinnedMeshUpdater : MonoBehaviour
    {
        [SerializeField]
        public SkinnedMeshRenderer original;

        public void UpdateMeshRenderer(SkinnedMeshRenderer newMeshRenderer) {

            var skinnedMeshRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
            skinnedMeshRenderer.sharedMesh = newMeshRenderer.sharedMesh;
            var rootBone = transform;

            // Includes inactive children, so hidden bones still count as matches.
            var transforms = rootBone.GetComponentsInChildren<Transform>(true);
            var boneTransforms = new Transform[newMeshRenderer.bones.Length];
            // Keeps the new renderer's bone order, because the mesh's bone weights refer to bones
            // by index. A name with no match leaves a null slot, and when names repeat the first
            // match wins.
            for (var boneOrder = 0; boneOrder < newMeshRenderer.bones.Length; ++boneOrder) {
                boneTransforms[boneOrder] = Array.Find(transforms, c => c.name == newMeshRenderer.bones[boneOrder].name);
            }

            skinnedMeshRenderer.bones = boneTransforms;
        }
    }

}
