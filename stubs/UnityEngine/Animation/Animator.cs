// Stand-in for UnityEngine.Animator, AnimatorStateInfo and RuntimeAnimatorController. No animation is evaluated and
// there is no state machine: the animator keeps its parameters (any name is accepted), the state last played on
// each layer (Play) and layer weights. A trigger stays set until ResetTrigger (GetBool reads it).
// For tests: triggersSet and statesPlayed list every SetTrigger and Play, oldest first.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        protected RuntimeAnimatorController() { }
    }

    public struct AnimatorStateInfo
    {
        internal string m_Name, m_FullPath;
        internal float m_Length, m_NormalizedTime;

        /// <summary>True when name is the state's name or its "Layer.State" path.</summary>
        public bool IsName(string name) { return m_Name != null && (name == m_Name || name == m_FullPath); }
        /// <summary>Seconds; the stand-in reads no clips, so every state lasts Animator.DefaultStateLength.</summary>
        public float length { get { return m_Length; } }
        public float normalizedTime { get { return m_NormalizedTime; } }
    }

    public class Animator : Behaviour
    {
        /// <summary>Stand-in: the length of every state (no clips are read).</summary>
        public const float DefaultStateLength = 1f;

        struct State { public string name; public float start; }

        RuntimeAnimatorController m_Controller;
        float m_Speed = 1f;
        readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        readonly Dictionary<string, int> m_Ints = new Dictionary<string, int>();
        readonly Dictionary<string, bool> m_Bools = new Dictionary<string, bool>();
        readonly HashSet<string> m_Triggers = new HashSet<string>();
        readonly Dictionary<int, State> m_States = new Dictionary<int, State>();
        readonly Dictionary<int, float> m_LayerWeights = new Dictionary<int, float>();
        readonly List<string> m_TriggerLog = new List<string>();
        readonly List<string> m_PlayLog = new List<string>();

        /// <summary>Setting another controller clears the parameters and states, as the new controller's defaults would.</summary>
        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set
            {
                if (m_Controller == value) return;
                m_Controller = value;
                m_Floats.Clear(); m_Ints.Clear(); m_Bools.Clear(); m_Triggers.Clear(); m_States.Clear();
            }
        }

        public float speed { get { return m_Speed; } set { m_Speed = value; } }

        /// <summary>Stand-in: every trigger set, oldest first.</summary>
        public IReadOnlyList<string> triggersSet { get { return m_TriggerLog; } }
        /// <summary>Stand-in: every state played, oldest first.</summary>
        public IReadOnlyList<string> statesPlayed { get { return m_PlayLog; } }
        /// <summary>Stand-in: whether the trigger is set (not reset since).</summary>
        public bool IsTriggerSet(string name) { return m_Triggers.Contains(name); }
        /// <summary>Stand-in: the name of the state last played on the layer, or null.</summary>
        public string CurrentStateName(int layerIndex = 0) { return m_States.TryGetValue(layerIndex, out State s) ? s.name : null; }

        public void SetFloat(string name, float value) { m_Floats[name] = value; }
        public float GetFloat(string name) { return m_Floats.TryGetValue(name, out float v) ? v : 0f; }
        public void SetInteger(string name, int value) { m_Ints[name] = value; }
        public int GetInteger(string name) { return m_Ints.TryGetValue(name, out int v) ? v : 0; }
        public void SetBool(string name, bool value) { m_Bools[name] = value; }
        public bool GetBool(string name) { return m_Bools.TryGetValue(name, out bool v) ? v : m_Triggers.Contains(name); }
        public void SetTrigger(string name) { m_Triggers.Add(name); m_TriggerLog.Add(name); }
        public void ResetTrigger(string name) { m_Triggers.Remove(name); }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            if (stateName == null) return;
            float t = float.IsInfinity(normalizedTime) || float.IsNaN(normalizedTime) ? 0f : normalizedTime;
            m_States[Math.Max(0, layer)] = new State { name = stateName, start = Time.time - t * DefaultStateLength / (m_Speed == 0f ? 1f : m_Speed) };
            m_PlayLog.Add(stateName);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            var info = new AnimatorStateInfo { m_Length = DefaultStateLength };
            if (!m_States.TryGetValue(layerIndex, out State s)) return info;
            info.m_Name = s.name;
            info.m_FullPath = (layerIndex == 0 ? "Base Layer" : "Layer " + layerIndex) + "." + s.name;
            info.m_NormalizedTime = (Time.time - s.start) * m_Speed / DefaultStateLength;
            return info;
        }

        /// <summary>There are no transitions: always the empty state info, as Unity gives outside a transition.</summary>
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }

        public float GetLayerWeight(int layerIndex) { return m_LayerWeights.TryGetValue(layerIndex, out float w) ? w : layerIndex == 0 ? 1f : 0f; }
        public void SetLayerWeight(int layerIndex, float weight) { m_LayerWeights[layerIndex] = weight; }
    }
}
