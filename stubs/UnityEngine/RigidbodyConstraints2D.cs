// Stand-in for the Unity engine: RigidbodyConstraints2D, the axes a Rigidbody2D may not move along.
using System;

namespace UnityEngine
{
    [Flags]
    public enum RigidbodyConstraints2D
    {
        None = 0,
        FreezePositionX = 1,
        FreezePositionY = 2,
        FreezeRotation = 4
    }
}
