// Stands in for the Unity engine's UI and TextMeshPro widgets: plain values; shown text is printed.
using UnityEngine;

namespace UnityEngine.UI
{
    public class Slider : MonoBehaviour
    {
        [SerializeField] float m_Value;

        public float value { get => m_Value; set => m_Value = value; }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : MonoBehaviour
    {
        [SerializeField] string m_text = "";

        // Setting the text shows it: the line "<object name>: <text>" is printed.
        public string text
        {
            get => m_text;
            set { m_text = value; Engine.Print($"{name}: {value}"); }
        }
    }

    public class TMP_InputField : MonoBehaviour
    {
        [SerializeField] string m_Text = "";

        public string text { get => m_Text; set => m_Text = value; }
    }
}
