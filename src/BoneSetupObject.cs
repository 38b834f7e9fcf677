/*
 * Holds one bone's world position and rotation for copying a pose between armatures.
 */
using UnityEngine;

namespace TrollVisualUpgrade
{
    
    public struct BoneSetupObject {
        public Vector3 position;
        public Quaternion rotation;
    }
}
