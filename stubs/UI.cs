// Stand-in for UnityEngine.Events, UnityEngine.EventSystems and UnityEngine.UI: events, the event
// system and its input modules, graphics rebuilt through OnPopulateMesh at the end of the frame,
// and the controls, whose value setters fire their events only when the value changes.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
    }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> _calls = new List<UnityAction>();

        public void AddListener(UnityAction call) { _calls.Add(call); }

        public void Invoke()
        {
            foreach (UnityAction call in _calls.ToArray())
                call();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> _calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { _calls.Add(call); }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in _calls.ToArray())
                call(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseInputModule : MonoBehaviour
    {
    }

    public class EventSystem : MonoBehaviour
    {
        private BaseInputModule[] _modules = new BaseInputModule[0];

        public static EventSystem current { get; set; }

        private void Awake() { current = this; }

        /// <summary>
        /// Takes up the input modules on this object that are not being destroyed.
        /// </summary>
        public void UpdateModules()
        {
            _modules = GetComponents<BaseInputModule>().Where(m => !Engine.PendingDestroy.Contains(m)).ToArray();
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public struct UIVertex
    {
        public Vector3 position;
        public Color color;

        public static UIVertex simpleVert { get { return new UIVertex { color = Color.white }; } }
    }

    public class VertexHelper
    {
        private readonly List<UIVertex> _vertices = new List<UIVertex>();
        private readonly List<int> _indices = new List<int>();

        public int currentVertCount { get { return _vertices.Count; } }

        public int currentIndexCount { get { return _indices.Count; } }

        public void Clear()
        {
            _vertices.Clear();
            _indices.Clear();
        }

        public void PopulateUIVertex(ref UIVertex vertex, int i) { vertex = _vertices[i]; }

        /// <summary>
        /// Adds four corners in order and the two triangles between them.
        /// </summary>
        public void AddUIVertexQuad(UIVertex[] verts)
        {
            int start = _vertices.Count;
            _vertices.AddRange(verts.Take(4));
            _indices.AddRange(new[] { start, start + 1, start + 2, start + 2, start + 3, start });
        }
    }

    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;

        /// <summary>
        /// The VertexHelper of the last rebuild, for reading.
        /// </summary>
        public VertexHelper LastVertexHelper { get; private set; }

        public virtual void SetVerticesDirty()
        {
            if (!Engine.DirtyGraphics.Contains(this))
                Engine.DirtyGraphics.Add(this);
        }

        /// <summary>
        /// Only clears the mesh here; Unity's Graphic fills it with one quad over its rectangle in
        /// its color.
        /// </summary>
        protected virtual void OnPopulateMesh(VertexHelper vh) { vh.Clear(); }

        internal void Rebuild()
        {
            VertexHelper vh = new VertexHelper();
            OnPopulateMesh(vh);
            LastVertexHelper = vh;
        }
    }

    public class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        /// <summary>
        /// Text keeps the base OnPopulateMesh, so a rebuild leaves it with no vertices, whereas
        /// Unity's Text builds a quad for each character.
        /// </summary>
        public string text { get; set; } = "";
    }

    public class Button : MonoBehaviour
    {
        public UnityEvent onClick = new UnityEvent();
    }

    public class Toggle : MonoBehaviour
    {
        private bool _isOn;

        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

        public bool isOn { get { return _isOn; } set { Set(value, true); } }

        public void SetIsOnWithoutNotify(bool value) { Set(value, false); }

        private void Set(bool value, bool notify)
        {
            if (_isOn == value)
                return;
            _isOn = value;
            if (notify)
                onValueChanged.Invoke(value);
        }
    }

    public class Slider : MonoBehaviour
    {
        private float _value;

        public UnityEvent<float> onValueChanged = new UnityEvent<float>();

        public float minValue { get; set; } = 0f;

        public float maxValue { get; set; } = 1f;

        public float value { get { return _value; } set { Set(value, true); } }

        public void SetValueWithoutNotify(float input) { Set(input, false); }

        private void Set(float input, bool notify)
        {
            float clamped = Mathf.Clamp(input, minValue, maxValue);
            if (_value == clamped)
                return;
            _value = clamped;
            if (notify)
                onValueChanged.Invoke(clamped);
        }
    }

    public class Dropdown : MonoBehaviour
    {
        public class OptionData
        {
            public OptionData(string text) { this.text = text; }

            public string text { get; set; }
        }

        private int _value;

        public UnityEvent<int> onValueChanged = new UnityEvent<int>();

        public List<OptionData> options = new List<OptionData>();

        public int value { get { return _value; } set { Set(value, true); } }

        public void SetValueWithoutNotify(int input) { Set(input, false); }

        public void ClearOptions()
        {
            options.Clear();
            _value = 0;
        }

        public void AddOptions(List<string> optionNames) { options.AddRange(optionNames.Select(n => new OptionData(n))); }

        private void Set(int input, bool notify)
        {
            if (input == _value || options.Count == 0)
                return;
            _value = System.Math.Max(0, System.Math.Min(input, options.Count - 1));
            if (notify)
                onValueChanged.Invoke(_value);
        }
    }
}
