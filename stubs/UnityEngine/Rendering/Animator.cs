// Stand-in for Unity's Animator (UnityEngine): parameters in dictionaries and a current state per layer whose
// normalised time runs with Time over a 1-second clip. There is no controller asset: the states a controller would
// hold (for HasState and state tags), its trigger and exit transitions and its clips' events are declared with
// AddState, AddTrigger, AddExit and AddEvent; Play/CrossFade record any state name. Engine.Step runs StepAll after
// Update, as Unity evaluates its animators: root motion applied, triggers taken, clip events sent, ended clips left.
// Root motion: a state's clip declared with AddMotion moves the object along its forward (through its
// CharacterController when it has one, as Unity does) while applyRootMotion is on.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }
        public AnimatorControllerParameterType type { get; set; }
    }

    public struct AnimatorClipInfo
    {
    }

    public struct AnimatorStateInfo
    {
        internal string stateName, stateTag;
        public float normalizedTime { get; internal set; }
        public bool IsName(string name) { return stateName != null && (name == stateName || name.EndsWith("." + stateName)); }
        public bool IsTag(string tag) { return stateTag != null && tag == stateTag; }
    }

    public class Animator : Behaviour
    {
        class State { public string name, tag; public float time, sent = float.NegativeInfinity; }
        class Clip { public string state, function, parameter; public float time; }

        static readonly List<Animator> all = new List<Animator>();
        readonly Dictionary<string, string> triggers = new Dictionary<string, string>();
        readonly Dictionary<string, string> exits = new Dictionary<string, string>();
        readonly List<Clip> events = new List<Clip>();
        readonly Dictionary<string, KeyValuePair<float, string>> motions = new Dictionary<string, KeyValuePair<float, string>>();

        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly List<AnimatorControllerParameter> declared = new List<AnimatorControllerParameter>();
        readonly Dictionary<int, string> tags = new Dictionary<int, string>();
        readonly List<HashSet<int>> layerStates = new List<HashSet<int>> { new HashSet<int>() };
        readonly Dictionary<int, State> current = new Dictionary<int, State>();
        float speedValue = 1f, lastTime = float.NaN;

        public bool applyRootMotion { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public float speed { get { Advance(); return speedValue; } set { Advance(); speedValue = value; } }
        public int layerCount { get { return layerStates.Count; } }
        public AnimatorControllerParameter[] parameters { get { return declared.ToArray(); } }

        // Stand-in set-up: declares a state of the (absent) controller on a layer, with its tag.
        public void AddState(string name, string tag = null, int layer = 0)
        {
            while (layerStates.Count <= layer) layerStates.Add(new HashSet<int>());
            layerStates[layer].Add(StringToHash(name));
            if (tag != null) tags[StringToHash(name)] = tag;
        }

        // Stand-in set-up: from any state the trigger leads to the state.
        public void AddTrigger(string trigger, string state) { triggers[trigger] = state; }
        // Stand-in set-up: at the end of its clip the state leads to the next one.
        public void AddExit(string state, string next) { exits[state] = next; }
        // Stand-in set-up: an event of the state's clip at that normalised time calls the function on the object.
        public void AddEvent(string state, float time, string function, string parameter = null)
        {
            events.Add(new Clip { state = state, time = time, function = function, parameter = parameter });
        }

        // Stand-in set-up: the state's clip moves the object forward by speed metres a second (times the float parameter,
        // when one is named, as a blend tree's walk by "move").
        public void AddMotion(string state, float speed, string parameter = null)
        {
            motions[state] = new KeyValuePair<float, string>(speed, parameter);
        }

        public Animator() { all.Add(this); }

        internal static void StepAll()
        {
            all.RemoveAll(a => a == null);
            foreach (Animator a in all.ToArray()) if (a.isActiveAndEnabled) a.Step();
        }

        void Step()
        {
            Advance();
            State root;
            KeyValuePair<float, string> m;
            if (applyRootMotion && current.TryGetValue(0, out root) && motions.TryGetValue(root.name, out m))
            {
                Vector3 delta = transform.forward * (m.Key * (m.Value == null ? 1f : GetFloat(m.Value)) * speedValue * Time.deltaTime);
                CharacterController cc = GetComponent<CharacterController>();
                if (cc != null && cc.enabled) cc.Move(delta); else transform.position += delta;
            }
            foreach (KeyValuePair<string, string> t in triggers)
            {
                if (Get<bool>(t.Key)) { values[t.Key] = false; Play(t.Value); }
            }
            foreach (int layer in new List<int>(current.Keys))
            {
                State s = current[layer];
                foreach (Clip c in events.FindAll(c => c.state == s.name && c.time > s.sent && c.time <= s.time))
                {
                    gameObject.SendMessage(c.function, c.parameter, SendMessageOptions.DontRequireReceiver);
                }
                s.sent = s.time;
                string next;
                if (s.time >= 1f && current[layer] == s && exits.TryGetValue(s.name, out next)) Play(next, layer);
            }
        }

        public bool HasState(int layerIndex, int stateID) { return layerIndex >= 0 && layerIndex < layerStates.Count && layerStates[layerIndex].Contains(stateID); }

        // Unity's hash of a state or parameter name: the CRC-32 of its UTF-8 bytes.
        public static int StringToHash(string name) { return (int)Crc32.Of(Encoding.UTF8.GetBytes(name)); }

        void Set(string name, object value, AnimatorControllerParameterType type)
        {
            if (!values.ContainsKey(name)) declared.Add(new AnimatorControllerParameter { name = name, type = type });
            values[name] = value;
        }
        T Get<T>(string name) { object v; return values.TryGetValue(name, out v) && v is T t ? t : default(T); }

        public void SetFloat(string name, float value) { Set(name, value, AnimatorControllerParameterType.Float); }
        // Damped: moves toward value by deltaTime / dampTime of the way.
        public void SetFloat(string name, float value, float dampTime, float deltaTime)
        {
            float cur = GetFloat(name);
            SetFloat(name, dampTime <= 0f ? value : cur + (value - cur) * Math.Min(1f, deltaTime / dampTime));
        }
        public float GetFloat(string name) { return Get<float>(name); }
        public void SetBool(string name, bool value) { Set(name, value, AnimatorControllerParameterType.Bool); }
        public bool GetBool(string name) { return Get<bool>(name); }
        public void SetInteger(string name, int value) { Set(name, value, AnimatorControllerParameterType.Int); }
        public int GetInteger(string name) { return Get<int>(name); }
        public void SetTrigger(string name) { Set(name, true, AnimatorControllerParameterType.Trigger); }
        public void ResetTrigger(string name) { Set(name, false, AnimatorControllerParameterType.Trigger); }

        int LayerOf(string name, int layer)
        {
            if (layer >= 0) return layer;
            int h = StringToHash(name);
            for (int i = 0; i < layerStates.Count; i++) if (layerStates[i].Contains(h)) return i;
            return 0;
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Advance();
            string tag;
            tags.TryGetValue(StringToHash(stateName), out tag);
            current[LayerOf(stateName, layer)] = new State { name = stateName, tag = tag, time = float.IsInfinity(normalizedTime) ? 0f : normalizedTime };
        }

        // The transition is taken at once: the new state is current straight away.
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1) { Play(stateName, layer, 0f); }
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1) { Play(stateName, layer, 0f); }
        public bool IsInTransition(int layerIndex) { return false; }

        // Back to the default: no current state, every parameter at its default value.
        public void Rebind()
        {
            current.Clear();
            foreach (AnimatorControllerParameter p in declared)
                values[p.name] = p.type == AnimatorControllerParameterType.Float ? 0f : p.type == AnimatorControllerParameterType.Int ? (object)0 : false;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Advance();
            State s;
            return current.TryGetValue(layerIndex, out s) ? new AnimatorStateInfo { stateName = s.name, stateTag = s.tag, normalizedTime = s.time } : new AnimatorStateInfo();
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            Advance();
            return current.ContainsKey(layerIndex) ? new[] { new AnimatorClipInfo() } : new AnimatorClipInfo[0];
        }

        // Runs the states on by deltaTime * speed (clips are 1 second long).
        public void Update(float deltaTime)
        {
            Advance();
            foreach (State s in current.Values) s.time += deltaTime * speedValue;
        }

        // Catches up with the game clock while enabled.
        void Advance()
        {
            float now = Time.time;
            if (now > lastTime && enabled) foreach (State s in current.Values) s.time += (now - lastTime) * speedValue;
            lastTime = now;
        }
    }
}
