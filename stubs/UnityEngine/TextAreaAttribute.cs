// Stand-in for the Unity engine: TextAreaAttribute, a multi-line inspector text box.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class TextAreaAttribute : PropertyAttribute
    {
    }
}
