// Stand-in of Unity's Animator: not Unity's code. It keeps the parameters and layer weights and runs the
// controller's state machines (one per layer) each frame: triggers set and consumed, bool/int/float conditions,
// exit after a state's length, transitions from any state; StateMachineBehaviours get OnStateEnter/OnStateExit.
// No pose is computed: there is no renderer.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public class ScriptableObject : Object { }

    /// <summary>
    /// Only OnStateEnter and OnStateExit exist here. Unity's StateMachineBehaviour also has
    /// OnStateUpdate, OnStateMove, OnStateIK and the state-machine enter and exit messages, which
    /// this stub never calls.
    /// </summary>
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    /// <summary>
    /// Only length, normalizedTime and IsName are given here. Unity's AnimatorStateInfo also
    /// carries name hashes, speed, loop and tag data.
    /// </summary>
    public struct AnimatorStateInfo
    {
        readonly string state, layer;
        internal AnimatorStateInfo(string layer, string state, float length, float normalizedTime)
        {
            this.layer = layer;
            this.state = state;
            this.length = length;
            this.normalizedTime = normalizedTime;
        }
        public float length { get; }
        public float normalizedTime { get; }
        public bool IsName(string name) => name == state || name == layer + "." + state;
    }

    // the controller asset: parameters and layers, read from the project's JSON file
    public class RuntimeAnimatorController : Object
    {
        internal readonly Dictionary<string, (string type, float value)> parameters = new Dictionary<string, (string, float)>();
        internal readonly List<Layer> layers = new List<Layer>();

        internal class Layer
        {
            public string name, defaultState;
            public float weight;
            public readonly Dictionary<string, State> states = new Dictionary<string, State>();
            public readonly List<Transition> transitions = new List<Transition>();
        }
        internal class State
        {
            public string name, speedParameter;
            public float length = 1f, speed = 1f;
            public string[] behaviours = new string[0];
        }
        internal class Transition
        {
            public string from, to;
            public float? exitTime;
            public bool canTransitionToSelf;
            public (string param, string op, float value)[] conditions;
        }

        internal static RuntimeAnimatorController FromJson(string name, string json)
        {
            var c = new RuntimeAnimatorController { name = name };
            using var doc = JsonDocument.Parse(json, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
            var root = doc.RootElement;
            foreach (var p in root.GetProperty("parameters").EnumerateObject())
            {
                var parts = p.Value.GetString().Split(' ');
                c.parameters[p.Name] = (parts[0], parts.Length > 1 ? ParseValue(parts[1]) : 0f);
            }
            foreach (var l in root.GetProperty("layers").EnumerateArray())
            {
                var layer = new Layer { name = l.GetProperty("name").GetString(), defaultState = l.GetProperty("default").GetString(), weight = c.layers.Count == 0 ? 1 : 0 };
                foreach (var s in l.GetProperty("states").EnumerateArray())
                {
                    var st = new State { name = s.GetProperty("name").GetString() };
                    if (s.TryGetProperty("length", out var len)) st.length = len.GetSingle();
                    if (s.TryGetProperty("speed", out var sp)) st.speedParameter = sp.GetString();
                    if (s.TryGetProperty("behaviours", out var bs)) st.behaviours = Array.ConvertAll(bs.EnumerateArray().ToArray(), b => b.GetString());
                    layer.states[st.name] = st;
                }
                foreach (var t in l.GetProperty("transitions").EnumerateArray())
                {
                    var tr = new Transition { from = t.GetProperty("from").GetString(), to = t.GetProperty("to").GetString() };
                    var conds = new List<(string, string, float)>();
                    if (t.TryGetProperty("when", out var w))
                    {
                        foreach (var cond in w.GetString().Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                        {
                            var parts = cond.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                            conds.Add(parts.Length == 1 ? (parts[0], "if", 1f) : (parts[0], parts[1], ParseValue(parts[2])));
                        }
                    }
                    tr.conditions = conds.ToArray();
                    if (t.TryGetProperty("exit", out var e)) tr.exitTime = e.GetSingle();
                    else if (conds.Count == 0) tr.exitTime = 1f;
                    if (t.TryGetProperty("self", out var self)) tr.canTransitionToSelf = self.GetBoolean();
                    layer.transitions.Add(tr);
                }
                c.layers.Add(layer);
            }
            return c;
        }

        static float ParseValue(string v) => v == "true" ? 1f : v == "false" ? 0f : float.Parse(v, CultureInfo.InvariantCulture);
    }

    public class Animator : Behaviour
    {
        RuntimeAnimatorController controller;
        [NonSerialized] Dictionary<string, (string type, float value)> parameters;
        [NonSerialized] float[] weights;
        [NonSerialized] Run[] runs;

        class Run
        {
            public RuntimeAnimatorController.State state;
            public float time;
            public readonly Dictionary<string, StateMachineBehaviour[]> behaviours = new Dictionary<string, StateMachineBehaviour[]>();
        }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => controller;
            set { controller = value; parameters = null; runs = null; weights = null; }
        }

        Dictionary<string, (string type, float value)> Params()
        {
            if (parameters == null)
                parameters = controller == null ? new Dictionary<string, (string, float)>() : new Dictionary<string, (string, float)>(controller.parameters);
            return parameters;
        }

        void Set(string name, string type, float value)
        {
            var p = Params();
            if (p.TryGetValue(name, out var cur)) p[name] = (cur.type, value);
            else if (controller == null) p[name] = (type, value);
            else Debug.LogWarning("Parameter '" + name + "' does not exist.");
        }
        float Get(string name) => Params().TryGetValue(name, out var v) ? v.value : 0f;

        public void SetFloat(string name, float value) => Set(name, "float", value);
        public void SetInteger(string name, int value) => Set(name, "int", value);
        public void SetBool(string name, bool value) => Set(name, "bool", value ? 1 : 0);
        public void SetTrigger(string name) => Set(name, "trigger", 1);
        public void ResetTrigger(string name) => Set(name, "trigger", 0);
        public int GetInteger(string name) => (int)Get(name);
        public bool GetBool(string name) => Get(name) != 0;

        public int GetLayerIndex(string layerName) => controller == null ? -1 : controller.layers.FindIndex(l => l.name == layerName);

        float[] Weights()
        {
            if (weights == null) weights = controller == null ? new float[0] : controller.layers.ConvertAll(l => l.weight).ToArray();
            return weights;
        }
        public void SetLayerWeight(int layerIndex, float weight)
        {
            if (layerIndex < 0 || layerIndex >= Weights().Length) { Debug.LogError("Invalid Layer Index '" + layerIndex + "'"); return; }
            if (layerIndex > 0) weights[layerIndex] = weight;
        }

        internal string StateName(int layerIndex) => runs?[layerIndex].state?.name;

        internal void Tick(float dt)
        {
            if (controller == null) return;
            Params();
            if (runs == null)
            {
                runs = new Run[controller.layers.Count];
                for (int i = 0; i < runs.Length; i++) runs[i] = new Run();
            }
            for (int i = 0; i < runs.Length && !destroyed; i++)
            {
                var layer = controller.layers[i];
                var run = runs[i];
                if (run.state == null)
                {
                    Enter(i, layer, run, layer.states[layer.defaultState]);
                    continue;
                }
                float speed = run.state.speedParameter == null ? 1f : Get(run.state.speedParameter);
                run.time += dt * speed;
                foreach (var t in layer.transitions)
                {
                    bool any = t.from == "Any";
                    if (!any && t.from != run.state.name) continue;
                    if (any && t.to == run.state.name && !t.canTransitionToSelf) continue;
                    if (t.exitTime.HasValue && run.time < t.exitTime.Value * run.state.length) continue;
                    if (!Array.TrueForAll(t.conditions, Holds)) continue;
                    foreach (var c in t.conditions)
                        if (parameters[c.param].type == "trigger") parameters[c.param] = ("trigger", 0);
                    // A transition here switches states within one tick with no blending, so
                    // OnStateExit and OnStateEnter run back to back. Unity crossfades over the
                    // transition's duration and calls OnStateExit when the transition ends.
                    Exit(i, layer, run);
                    Enter(i, layer, run, layer.states[t.to]);
                    break;
                }
            }
        }

        bool Holds((string param, string op, float value) c)
        {
            float v = Get(c.param);
            switch (c.op)
            {
                case "if": return v != 0;
                case "==": return v == c.value;
                case "!=": return v != c.value;
                case ">": return v > c.value;
                case "<": return v < c.value;
                default: return false;
            }
        }

        StateMachineBehaviour[] Behaviours(Run run, RuntimeAnimatorController.State state)
        {
            if (!run.behaviours.TryGetValue(state.name, out var list))
            {
                list = Array.ConvertAll(state.behaviours, n => (StateMachineBehaviour)Activator.CreateInstance(FindType(n)));
                run.behaviours[state.name] = list;
            }
            return list;
        }

        void Enter(int index, RuntimeAnimatorController.Layer layer, Run run, RuntimeAnimatorController.State state)
        {
            run.state = state;
            run.time = 0;
            var info = new AnimatorStateInfo(layer.name, state.name, state.length, 0);
            foreach (var b in Behaviours(run, state))
            {
                try { b.OnStateEnter(this, info, index); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        void Exit(int index, RuntimeAnimatorController.Layer layer, Run run)
        {
            var state = run.state;
            var info = new AnimatorStateInfo(layer.name, state.name, state.length, state.length == 0 ? 1 : run.time / state.length);
            foreach (var b in Behaviours(run, state))
            {
                try { b.OnStateExit(this, info, index); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        static Type FindType(string name)
        {
            if (types.TryGetValue(name, out var t)) return t;
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                t = a.GetType(name);
                if (t != null && typeof(StateMachineBehaviour).IsAssignableFrom(t)) break;
                t = null;
            }
            return types[name] = t ?? throw new ArgumentException("no StateMachineBehaviour named " + name);
        }
    }
}
