// Stand-in of Unity's input: the legacy Input class and the Input System package's actions and controls.
// Not Unity's code. The host feeds key presses and mouse motion; they are applied at the start of the next frame,
// where actions fire their callbacks as Unity's do (started and performed on press, canceled on release).
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, Space, Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
    }

    public static class Input
    {
        static readonly List<(string key, bool down)> queued = new List<(string, bool)>();
        static float mouseX, mouseY;
        static bool mouseMoved;

        internal static void Queue(string key, bool down) => queued.Add((key.ToLowerInvariant(), down));
        internal static void QueueMouse(float dx, float dy) { mouseX += dx; mouseY += dy; mouseMoved = true; }

        static string Name(KeyCode key)
        {
            string n = key.ToString();
            return (n.StartsWith("Alpha") ? n.Substring(5) : n).ToLowerInvariant();
        }

        public static bool GetKey(KeyCode key) => InputDevices.Key(Name(key)).isPressed;
        public static bool GetKeyDown(KeyCode key) => InputDevices.Key(Name(key)).wasPressedThisFrame;
        public static bool GetKeyUp(KeyCode key) => InputDevices.Key(Name(key)).wasReleasedThisFrame;

        internal static void Update()
        {
            var events = queued.ToArray();
            queued.Clear();
            foreach (var (key, down) in events) InputDevices.Key(key).Set(down);
            InputDevices.mouseDelta.value = mouseMoved ? new Vector2(mouseX, mouseY) : Vector2.zero;
            mouseX = mouseY = 0;
            mouseMoved = false;
            foreach (var action in InputAction.enabledActions.ToArray()) action.Update();
        }
    }
}

namespace UnityEngine.InputSystem
{
    internal static class InputDevices
    {
        static readonly Dictionary<string, ButtonControl> keys = new Dictionary<string, ButtonControl>();
        internal static readonly Vector2Control mouseDelta = new Vector2Control { path = "/Mouse/delta" };

        internal static ButtonControl Key(string name)
        {
            if (!keys.TryGetValue(name, out var c)) keys[name] = c = new ButtonControl { path = "/Keyboard/" + name };
            return c;
        }

        // binding paths as Unity writes them: "<Keyboard>/w", "<Mouse>/delta"
        internal static InputControl Control(string binding)
        {
            string lower = binding.ToLowerInvariant();
            if (lower == "<mouse>/delta") return mouseDelta;
            if (lower.StartsWith("<keyboard>/")) return Key(lower.Substring("<keyboard>/".Length));
            // Only keyboard keys and the mouse delta are known to this stub, and any other binding
            // path throws, whereas Unity also accepts paths of other devices such as gamepads.
            throw new ArgumentException("unknown binding " + binding);
        }
    }

    public abstract class InputControl
    {
        public string path { get; internal set; }
        public string name => path.Substring(path.LastIndexOf('/') + 1);
        internal abstract bool actuated { get; }
        public override string ToString() => path;
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        public abstract TValue ReadValue();
    }

    public enum InputActionType { Value, Button, PassThrough }

    public sealed class InputAction
    {
        internal static readonly List<InputAction> enabledActions = new List<InputAction>();
        readonly List<InputControl> controls = new List<InputControl>();
        readonly Dictionary<string, ButtonControl> composite = new Dictionary<string, ButtonControl>();
        bool inProgress;
        object value;

        public string name { get; }
        public InputActionType type { get; }
        public bool enabled { get; private set; }

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null)
        {
            this.name = name;
            this.type = type;
            if (binding != null) controls.Add(InputDevices.Control(binding));
        }

        // a "2DVector" composite made of the parts Up, Down, Left and Right
        public CompositeSyntax AddCompositeBinding(string composite) => new CompositeSyntax(this);

        public struct CompositeSyntax
        {
            readonly InputAction action;
            internal CompositeSyntax(InputAction action) { this.action = action; }
            /// <summary>
            /// Every composite made through this stub is read as the Up, Down, Left and Right
            /// vector below, whatever name AddCompositeBinding received, and each part must be a
            /// button binding; Unity builds the composite type that the name selects, such as
            /// 1DAxis.
            /// </summary>
            public CompositeSyntax With(string part, string binding)
            {
                var c = (ButtonControl)InputDevices.Control(binding);
                action.composite[part.ToLowerInvariant()] = c;
                action.controls.Add(c);
                return this;
            }
        }

        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            enabledActions.Add(this);
        }

        public void Disable()
        {
            if (!enabled) return;
            enabled = false;
            enabledActions.Remove(this);
            // Disabling here drops an action in progress without a canceled callback; Unity
            // cancels it and calls canceled from within Disable.
            inProgress = false;
        }

        public TValue ReadValue<TValue>() where TValue : struct => value is TValue v ? v : default;

        object Current()
        {
            if (composite.Count > 0)
            {
                float Part(string p) => composite.TryGetValue(p, out var c) && c.isPressed ? 1f : 0f;
                // Diagonals give (1, 1) in this stub; Unity's 2DVector composite normalizes
                // digital input by default, giving about (0.71, 0.71).
                return new Vector2(Part("right") - Part("left"), Part("up") - Part("down"));
            }
            foreach (var c in controls)
            {
                if (c is ButtonControl b) return b.isPressed ? 1f : 0f;
                if (c is Vector2Control v) return v.value;
            }
            return null;
        }

        internal void Update()
        {
            InputControl changed = null, active = null;
            foreach (var c in controls)
            {
                if (c is ButtonControl b && (b.wasPressedThisFrame || b.wasReleasedThisFrame)) changed = changed ?? c;
                if (c.actuated) active = active ?? c;
            }
            if (changed == null && controls.Count > 0 && controls[0] is Vector2Control vc && (vc.actuated || inProgress)) changed = vc;
            if (changed == null) return;
            value = Current();
            var ctx = new CallbackContext(this, changed);
            if (active != null)
            {
                if (!inProgress)
                {
                    inProgress = true;
                    started?.Invoke(ctx);
                }
                performed?.Invoke(ctx);
            }
            else if (inProgress)
            {
                inProgress = false;
                canceled?.Invoke(ctx);
            }
        }

        public struct CallbackContext
        {
            public InputAction action { get; }
            public InputControl control { get; }
            internal CallbackContext(InputAction action, InputControl control) { this.action = action; this.control = control; }
            public TValue ReadValue<TValue>() where TValue : struct => action.ReadValue<TValue>();
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class AxisControl : InputControl<float>
    {
        internal float value;
        public override float ReadValue() => value;
        internal override bool actuated => value != 0;
    }

    public class ButtonControl : AxisControl
    {
        int pressedFrame = -1, releasedFrame = -1;
        public bool isPressed => value > 0.5f;
        public bool wasPressedThisFrame => pressedFrame == Engine.frame;
        public bool wasReleasedThisFrame => releasedFrame == Engine.frame;

        internal void Set(bool down)
        {
            if (down == isPressed) return;
            value = down ? 1f : 0f;
            if (down) pressedFrame = Engine.frame; else releasedFrame = Engine.frame;
        }
    }

    public class Vector2Control : InputControl<Vector2>
    {
        internal Vector2 value;
        public override Vector2 ReadValue() => value;
        internal override bool actuated => value.x != 0 || value.y != 0;
    }
}
