// Stand-in for the Unity engine: RuntimeAnimatorController, a placeholder asset holding the animation events the project defines.
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        public List<AnimatorEventEntry> events = new List<AnimatorEventEntry>();
    }
}
