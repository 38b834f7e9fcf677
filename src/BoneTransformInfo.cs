/*
 * Carries a name-to-pose map of bones on a ragdoll object so that a later step can read it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TrollVisualUpgrade
{
    public class BoneTransformInfo : MonoBehaviour
    {
        public Dictionary<string, BoneSetupObject> bones;
    }
}
