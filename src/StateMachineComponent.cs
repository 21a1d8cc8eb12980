using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This class is a helper used to easy organising logic so when dealing with per-object switching states.
/// 
/// StateMachine class is inherited from Unity's MonoBehaviour, and its main benefit is the possibility of using
/// abstract states instead of flags/coroutines/etc (which is not the case when inheriting from MonoBehaviour).
/// 
/// Using State Machine
/// Checkout spider AI logic.
/// </summary>
public class StateMachineComponent : MonoBehaviour
{
	
	private int activeStateIndex = -1;
	private int targetStateIndex = -1;
	private List<State> states = new List<State>();

    /// <summary>
    /// The key is the time threshold passed to AfterOnce. Each threshold fires only once per stay
    /// in a state, and the map is cleared on every transition.
    /// </summary>
    private Dictionary<float, bool> WasAfterTriggered = new Dictionary<float, bool>(10);

    protected virtual void Start()
    {
        ProcessStateChanges();
    }

	public virtual void Update()
	{
		PreUpdate();

		// This guard is never hit after the first frame, because PreUpdate always makes some state
		// active.
		if (activeStateIndex == -1) return; // Should not happen, but who knows their collision system?

		TimeInActiveState += Time.deltaTime;
		states[activeStateIndex].Update();
	}

	protected void AddState(State state)
	{
		states.Add(state);
	}

	/// <summary>
	/// Shift to a target state by given type.
	/// WARNING: the state must be of exactly the type given as a parameter.
	/// </summary>
	/// <param name="targetStateType">Type of the state you want to change to</param>
	public void Shift(System.Type targetStateType)
	{
		// Only the first state whose exact runtime type matches is selected, and subclasses do not
		// count. The change is just queued until the next PreUpdate.
		for (var index = 0; index < states.Count; index++)
		{
			if (states[index].GetType() == targetStateType)
			{
				targetStateIndex = index;
				return;
			}
		}

		throw new System.Exception("Target state " + targetStateType.Name + " not found in machine " + this.GetType().Name);
	}

	public void Shift(State targetState)
	{
		for (var index = 0; index < states.Count; index++)
		{
			if (states[index] == targetState)
			{
				targetStateIndex = index;
				return;
			}
		}
		
		throw new System.Exception("Target state " + targetState.GetType().Name + " not found in machine " + this.GetType().Name);
	}

    private void ProcessStateChanges()
    {
        if (targetStateIndex != -1)
        {
            if (activeStateIndex != -1)
            {
                if (DebugStateChanges) Debug.Log("Machine " + this.GetType().Name + " leaving state " + states[activeStateIndex].GetType());
                states[activeStateIndex].OnLeave(states[targetStateIndex]);
            }

            int previousStateIndex = activeStateIndex;
            activeStateIndex = targetStateIndex;
            TimeInActiveState = 0;

            if (previousStateIndex != -1)
            {
                // TimeInActiveState is reset before OnEnter runs, so OnEnter already sees zero.
                states[targetStateIndex].OnEnter(states[previousStateIndex]);
            }
            else
            {
                states[targetStateIndex].OnEnter(null);
            }
			if (DebugStateChanges) Debug.Log("Machine " + this.GetType().Name + " entering state " + states[targetStateIndex].GetType());
            targetStateIndex = -1;

            WasAfterTriggered.Clear();
        }

        // If no state change has been requested yet, the state at index 0 becomes active.
        if (activeStateIndex == -1)
        {
            activeStateIndex = 0;
            states[activeStateIndex].OnEnter(null);
			if (DebugStateChanges) Debug.Log("Machine " + this.GetType().Name + " entering state " + states[activeStateIndex].GetType());
            TimeInActiveState = 0;
        }
    }

    public void PreUpdate()
    {
        ProcessStateChanges();
        states[activeStateIndex].PreUpdate();
    }

    public void PostUpdate()
    {
        if (activeStateIndex == -1) return; // Should not happen, but who knows their collision system?

        states[activeStateIndex].PostUpdate();
    }

    public void ProcessAction(string action)
    {
        states[activeStateIndex].ProcessAction(action);
    }

	/// <summary>
	/// Finds state by type.
	/// </summary>
	/// <typeparam name="T">State type. Is defended that only state types could be passed.</typeparam>
	/// <returns>State with given type or inherited from it, null otherwise</returns>
	public T FindStateByType<T>() where T : State
	{
		System.Type type = typeof (T);

		foreach (State state in states)
		{
			// Unlike Shift, this search also matches subclasses, and it returns the first match
			// found.
			if (state.GetType() == type || state.GetType().IsSubclassOf(type))
			{
				return (T) state;
			}
		}

		return null;
	}

	public State CurrentState
	{
		get
		{
			return activeStateIndex != -1 ? states[activeStateIndex] : null;
		}
	}

	/// <summary>
	/// Represents a generic state with "machine" field bound to a generic type (may be left empty)
	/// </summary>
	/// <typeparam name="T">The machine type we want to have</typeparam>
	public class State<T> : State where T : StateMachineComponent
	{
		protected new T machine;

		public State(StateMachineComponent machine) : base(machine)
		{
			this.machine = machine as T;
		}
	}

    /// <summary>
    /// Standard State bound to a StateMachine.
    /// </summary>
    public class State
    {
        protected StateMachineComponent machine;

        public State(StateMachineComponent machine)
        {
            this.machine = machine;
            // This registers the state with the machine. Adding it again through AddState puts it
            // in the list twice.
            machine.AddState(this);
        }

        protected T MachineAs<T>() where T : StateMachineComponent
        {
            return machine as T;
        }

        public virtual void OnEnter(State previousState)
        {
        }

        public virtual void OnLeave(State nextState)
        {
        }

		public virtual void PreUpdate()
		{
			
		}

        public virtual void Update()
        {

        }

        public virtual void PostUpdate()
        {
            
        }

		protected void Shift(System.Type targetStateType)
		{
			machine.Shift(targetStateType);
		}

        public virtual void ProcessAction(string action)
        {

        }

        protected bool AfterOnce(float time)
        {
            if (machine.TimeInActiveState >= time && !machine.WasAfterTriggered.ContainsKey(time))
            {
                machine.WasAfterTriggered[time] = true;
                return true;
            }

            return false;
        }

        public bool After(float time)
        {
            return machine.TimeInActiveState >= time;
        }
    }

	public float TimeInActiveState
	{
		get;
		private set;
	}

	public bool DebugStateChanges
	{
		get;
		set;
	}
}
