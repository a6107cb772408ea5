// Stand-in of Unity UI (Slider, Text) and of the immediate-mode GUI: not Unity's code. No pixels are drawn:
// the host reads the values and texts, and presses a GUI button by its label.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        internal static readonly List<string> clicked = new List<string>();
        // the labels of the buttons shown in the last frame
        public static readonly List<string> shown = new List<string>();
        static readonly List<string> showing = new List<string>();

        public static bool Button(Rect position, string text)
        {
            showing.Add(text);
            return clicked.Contains(text);
        }

        internal static void EndFrame()
        {
            shown.Clear();
            shown.AddRange(showing);
            showing.Clear();
            clicked.Clear();
        }
    }

    public enum EventType { Repaint }

    // the GUI event being handled: OnGUI is called once a frame here, as the frame's repaint event
    public sealed class Event
    {
        public static Event current { get; } = new Event();
        public EventType type => EventType.Repaint;
    }
}

namespace UnityEngine.UI
{
    public class Slider : MonoBehaviour
    {
        public float minValue = 0f;
        public float maxValue = 1f;
        [SerializeField] float m_Value;
        public float value
        {
            get => m_Value;
            // This stub raises no onValueChanged, unlike Unity's Slider.
            set => m_Value = Mathf.Clamp(value, minValue, maxValue);
        }
    }

    public class Text : MonoBehaviour
    {
        [SerializeField] string m_Text = "";
        public string text
        {
            get => m_Text;
            set => m_Text = value ?? "";
        }
    }
}
