// Stand-in for R2API's utility namespaces the plug-in imports: the reflection helpers and the
// artifact code asset.
using UnityEngine;

namespace R2API.Utils
{
    public static class Reflection
    {
        public static T GetFieldValue<T>(this object instance, string fieldName) =>
            (T)instance.GetType().GetField(fieldName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).GetValue(instance);
    }
}

namespace R2API.ScriptableObjects
{
    public class ArtifactCode : ScriptableObject { }
}
