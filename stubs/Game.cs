// Stand-in for the game's classes that the plug-in patches; the game's prefabs are in game.xml.
using System.Runtime.CompilerServices;
using UnityEngine;

public class Humanoid : MonoBehaviour
{
    public string m_name;

    public string GetHoverName() => m_name;

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Start() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnRagdollCreated(Ragdoll ragdoll) { }
}

public class Ragdoll : MonoBehaviour
{
    Rigidbody[] m_bodies;

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Start() { }
}
