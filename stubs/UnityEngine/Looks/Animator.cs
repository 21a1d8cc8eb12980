// Stand-in for the Unity engine (UnityEngine): Animator, AnimatorStateInfo, AnimatorControllerParameter,
// AnimatorUpdateMode and RuntimeAnimatorController. The Animator keeps the parameters set on it (in the order
// they were first set) and the state that Play/CrossFade name. With no controller it has no transition: with no
// state named it plays a default state (no name) from when it was last enabled. A controller (what a scene's
// animator controller holds, built by the host) names a default state and transitions between named states;
// each frame after Update the player loop takes the first transition out of the current state whose condition
// holds: a parameter equal to a value (a trigger or bool set, an int), the state's normalizedTime past an exit
// time, or both. Transitions are instant, and a trigger is used up when a transition takes it. As in Unity, an
// Animator with a controller goes back to its default state and parameter defaults when it is disabled.
// A state's normalizedTime grows by one each second (one second a clip) times speed, on scaled time or, in
// UnscaledTime mode, unscaled time.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorUpdateMode
    {
        Normal = 0,
        UnscaledTime = 2
    }

    public class AnimatorControllerParameter
    {
        internal string m_Name;
        internal float m_Value;
        internal bool m_Trigger;

        public string name { get { return m_Name; } }
    }

    public struct AnimatorStateInfo
    {
        internal string m_Name;
        internal float m_NormalizedTime;

        public float normalizedTime { get { return m_NormalizedTime; } }

        public bool IsName(string name) { return m_Name != null && m_Name == name; }

        // No controller gives a state a tag, so every state has Unity's default tag, the empty string.
        public bool IsTag(string tag) { return m_Name != null && tag == ""; }
    }

    public class RuntimeAnimatorController : Object
    {
        internal struct Transition
        {
            internal string m_From, m_To, m_Parameter;
            internal float m_Value, m_ExitTime;
        }

        internal readonly string m_DefaultState;
        internal readonly List<Transition> m_Transitions = new List<Transition>();

        public RuntimeAnimatorController(string defaultState) { m_DefaultState = defaultState; }

        // From one state to another when the parameter (none if null) equals the value and, if exitTime is not
        // negative, the state's normalizedTime has reached it.
        public void AddTransition(string from, string to, string parameter, float value, float exitTime)
        {
            m_Transitions.Add(new Transition { m_From = from, m_To = to, m_Parameter = parameter, m_Value = value, m_ExitTime = exitTime });
        }
    }

    public class Animator : Behaviour
    {
        readonly List<AnimatorControllerParameter> m_Parameters = new List<AnimatorControllerParameter>();
        string m_State;
        RuntimeAnimatorController m_Controller;
        // normalizedTime = m_TimeBase + (clock - m_ClockStart) * speed
        float m_TimeBase;
        float m_ClockStart;
        float m_Speed = 1f;
        AnimatorUpdateMode m_UpdateMode = AnimatorUpdateMode.Normal;
        // Enabled and active, as the player loop last saw it (a copy starts anew).
        [System.NonSerialized] bool m_Active;

        public bool isInitialized { get { return true; } }

        // Called by the player loop when its enabled state or its object's activity may have changed.
        internal void Refresh()
        {
            if (m_Active == isActiveAndEnabled) return;
            m_Active = !m_Active;
            if (m_Controller != null && !m_Active) Rebind();
            else if (m_Active && (m_State == null || m_Controller != null)) ForceStateNormalizedTime(0f);
        }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set { m_Controller = value; Rebind(); }
        }

        // Called by the player loop each frame after Update: the first transition out of the state that holds.
        internal void UpdateController()
        {
            if (m_Controller == null || !isActiveAndEnabled) return;
            foreach (RuntimeAnimatorController.Transition t in m_Controller.m_Transitions) {
                if (t.m_From != m_State || (t.m_ExitTime >= 0f && StateTime < t.m_ExitTime)) continue;
                if (t.m_Parameter != null) {
                    if (Value(t.m_Parameter) != t.m_Value) continue;
                    foreach (AnimatorControllerParameter p in m_Parameters) {
                        if (p.m_Name == t.m_Parameter && p.m_Trigger) p.m_Value = 0f;
                    }
                }
                Play(t.m_To);
                return;
            }
        }

        public AnimatorControllerParameter[] parameters { get { return m_Parameters.ToArray(); } }

        public AnimatorControllerParameter GetParameter(int index) { return m_Parameters[index]; }

        float Clock { get { return m_UpdateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledTime : Time.time; } }

        float StateTime { get { return m_TimeBase + (Clock - m_ClockStart) * m_Speed; } }

        // Folds the time passed so far into the base, so that a new speed or clock applies from now on.
        void Rebase()
        {
            m_TimeBase = StateTime;
            m_ClockStart = Clock;
        }

        public float speed
        {
            get { return m_Speed; }
            set { Rebase(); m_Speed = value; }
        }

        public AnimatorUpdateMode updateMode
        {
            get { return m_UpdateMode; }
            set {
                Rebase();
                m_UpdateMode = value;
                m_ClockStart = Clock;
            }
        }

        AnimatorControllerParameter Parameter(string name)
        {
            foreach (AnimatorControllerParameter p in m_Parameters) {
                if (p.m_Name == name) return p;
            }
            AnimatorControllerParameter added = new AnimatorControllerParameter { m_Name = name };
            m_Parameters.Add(added);
            return added;
        }

        float Value(string name)
        {
            foreach (AnimatorControllerParameter p in m_Parameters) {
                if (p.m_Name == name) return p.m_Value;
            }
            return 0f;
        }

        public void SetBool(string name, bool value) { Parameter(name).m_Value = value ? 1f : 0f; }
        public bool GetBool(string name) { return Value(name) != 0f; }
        public void SetInteger(string name, int value) { Parameter(name).m_Value = value; }

        // A trigger stays set until ResetTrigger or a controller's transition takes it.
        public void SetTrigger(string name) { SetTrigger(name, 1f); }
        public void ResetTrigger(string name) { SetTrigger(name, 0f); }

        void SetTrigger(string name, float value)
        {
            AnimatorControllerParameter p = Parameter(name);
            p.m_Value = value;
            p.m_Trigger = true;
        }

        public void Play(string stateName)
        {
            m_State = stateName;
            m_TimeBase = 0f;
            m_ClockStart = Clock;
        }

        // Transitions are instant: the state changes at once.
        public void CrossFade(string stateName, float transitionDuration) { Play(stateName); }
        public void CrossFade(string stateName, float transitionDuration, int layer) { Play(stateName); }

        public void ForceStateNormalizedTime(float normalizedTime)
        {
            m_TimeBase = normalizedTime;
            m_ClockStart = Clock;
        }

        public bool IsInTransition(int layerIndex) { return false; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { m_Name = m_State, m_NormalizedTime = m_State != null || m_Active ? StateTime : 0f };
        }

        // Never in a transition, so there is no next state.
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }

        // Back to the controller's default state (no state without one) and every parameter at its default.
        public void Rebind()
        {
            foreach (AnimatorControllerParameter p in m_Parameters) p.m_Value = 0f;
            m_State = m_Controller != null ? m_Controller.m_DefaultState : null;
            m_TimeBase = 0f;
            m_ClockStart = Clock;
        }
    }
}
