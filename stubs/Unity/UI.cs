// Stand-in for Unity UI (UnityEngine.UI, UnityEngine.EventSystems), UnityEvent/UnityAction with
// real listener lists, TextMesh Pro, Rewired's RotateAroundAxis, and the Unity namespaces the
// plug-in only imports (UnityEngine.AI, UnityEngine.Playables, Rewired.HID).
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // Runtime listeners are not serialized, so a copied object starts with none, as in Unity.
    [System.Serializable]
    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() { foreach (var call in listeners.ToArray()) call(); }
    }

    [System.Serializable]
    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg0) { foreach (var call in listeners.ToArray()) call(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour { }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
        /// <summary>
        /// Here the newest enabled system becomes current, and disabling it leaves null. Unity
        /// instead keeps a list of enabled systems and falls back to the next one.
        /// </summary>
        protected virtual void OnEnable() => current = this;
        protected virtual void OnDisable() { if (current == this) current = null; }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        public enum Type { Simple }
        public Sprite sprite;
        public Type type;
    }

    public class RawImage : Graphic { }

    public class Selectable : UIBehaviour
    {
        public Graphic targetGraphic;
    }

    public class Button : Selectable { }
}

namespace TMPro
{
    public abstract class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text = "";
        public void SetText(StringBuilder sourceText) => text = sourceText.ToString();
    }

    public class TextMeshPro : TMP_Text { }
    public class TextMeshProUGUI : TMP_Text { }
}

namespace Rewired.ComponentControls.Effects
{
    /// <summary>
    /// This stub only holds settings and never rotates its object, unlike Rewired's component.
    /// </summary>
    public class RotateAroundAxis : MonoBehaviour
    {
        public enum Speed { Stopped, Slow, Fast }
        public enum RotationAxis { X, Y, Z }
        public Speed speed;
        public RotationAxis rotateAroundAxis;
        public Space relativeTo;
        public float slowRotationSpeed, fastRotationSpeed;
    }
}

namespace UnityEngine.AI
{
    internal static class NamespaceAnchor { }
}

namespace UnityEngine.Playables
{
    internal static class NamespaceAnchor { }
}

namespace Rewired.HID
{
    internal static class NamespaceAnchor { }
}
