// Stand-in for Unity's UI components (UnityEngine.UI): they keep what the scripts set; nothing
// is drawn.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public bool preserveAspect;

        public void SetNativeSize()
        {
            RectTransform rt = GetComponent<RectTransform>();
            if (sprite != null && rt != null) rt.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
        }
    }

    public class RawImage : Graphic { }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class InputField : Selectable
    {
        /// <summary>
        /// A plain field: setting it raises no onValueChanged event, unlike Unity's InputField.
        /// </summary>
        public string text = "";
    }

    /// <summary>value is kept inside minValue..maxValue.</summary>
    public class Slider : Selectable
    {
        [SerializeField] float m_MinValue, m_MaxValue = 1f, m_Value;
        public float minValue { get { return m_MinValue; } set { m_MinValue = value; this.value = m_Value; } }
        public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; this.value = m_Value; } }
        /// <summary>
        /// Clamps without notice; Unity's Slider, like its Dropdown, also raises onValueChanged
        /// when the value changes.
        /// </summary>
        public float value { get { return m_Value; } set { m_Value = Mathf.Clamp(value, m_MinValue, m_MaxValue); } }
    }

    /// <summary>value is kept inside the options' indexes.</summary>
    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }

        public List<OptionData> options = new List<OptionData>();
        [SerializeField] int m_Value;
        public int value { get { return m_Value; } set { m_Value = Mathf.Clamp(value, 0, System.Math.Max(0, options.Count - 1)); } }

        public void ClearOptions() { options.Clear(); m_Value = 0; }
        public void AddOptions(List<string> names) { foreach (string n in names) options.Add(new OptionData(n)); }
    }
}
