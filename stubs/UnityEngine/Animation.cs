// Stand-in for the Unity engine, written from how the game calls it; not Unity.
// Animator controllers as data the host part gives in code, and a navigation agent without a navmesh.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// An animator controller as data: states with a length (0 = holds until a transition), their
    /// animation events and the state that follows, plus transitions on a trigger or a bool.
    /// Undeclared states hold and have no events; "Idle" is the entry state.
    /// </summary>
    public class RuntimeAnimatorController : Object
    {
        internal class State
        {
            public float length;
            public string next = "Idle";
            public (string method, float time)[] events = new (string, float)[0];
        }

        internal class Transition
        {
            public string[] from;
            public string to;
            public string trigger;
            public string boolName;
            public bool boolValue;
        }

        internal readonly Dictionary<string, State> states = new Dictionary<string, State>();
        internal readonly List<Transition> transitions = new List<Transition>();

        public RuntimeAnimatorController(string name) { this.name = name; }

        /// <summary>A state that lasts length seconds, then goes to next; each event calls a method at its time.</summary>
        public RuntimeAnimatorController AddState(string state, float length, string next = "Idle", params (string method, float time)[] events)
        {
            states[state] = new State { length = length, next = next, events = events };
            return this;
        }

        /// <summary>Setting the trigger moves from any of the states (from any state when none is named) to the target.</summary>
        public RuntimeAnimatorController AddTrigger(string trigger, string to, params string[] from)
        {
            transitions.Add(new Transition { trigger = trigger, to = to, from = from });
            return this;
        }

        /// <summary>The bool at the value moves from any of the states (any state when none is named) to the target.</summary>
        public RuntimeAnimatorController AddBool(string boolName, bool value, string to, params string[] from)
        {
            transitions.Add(new Transition { boolName = boolName, boolValue = value, to = to, from = from });
            return this;
        }

        internal State Get(string state) => states.TryGetValue(state, out State s) ? s : new State();
    }

    public struct AnimatorStateInfo
    {
        internal string state;

        public bool IsName(string name) => state == name;
    }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;

        private readonly HashSet<string> triggers = new HashSet<string>();
        private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        private string state = "Idle";
        private float stateTime = -1f;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { state = state };

        public void SetTrigger(string name) => triggers.Add(name);

        public void ResetTrigger(string name) => triggers.Remove(name);

        public void SetBool(string name, bool value) => bools[name] = value;

        public bool GetBool(string name) => bools.TryGetValue(name, out bool value) && value;

        public void SetFloat(string name, float value) => floats[name] = value;

        /// <summary>Takes a transition if one applies, then plays the state on and fires its events.</summary>
        internal void Advance(float dt)
        {
            if (runtimeAnimatorController == null || !enabled)
                return;
            var transition = runtimeAnimatorController.transitions.FirstOrDefault(t =>
                (t.from.Length == 0 || t.from.Contains(state)) &&
                (t.trigger != null ? triggers.Contains(t.trigger) : GetBool(t.boolName) == t.boolValue && t.to != state));
            if (transition != null)
            {
                if (transition.trigger != null)
                    triggers.Remove(transition.trigger);
                Enter(transition.to);
            }
            var current = runtimeAnimatorController.Get(state);
            float from = stateTime, to = stateTime < 0f ? dt : stateTime + dt;
            if (current.length > 0f && to >= current.length)
                to = current.length;
            stateTime = to;
            string playing = state;
            foreach (var e in current.events)
                if (e.time > from && e.time <= to)
                    if (state == playing)
                        Engine.SendToObject(gameObject, e.method);
            if (state == playing && current.length > 0f && stateTime >= current.length)
                Enter(current.next);
        }

        private void Enter(string next)
        {
            state = next;
            stateTime = -1f;
        }
    }

    /// <summary>No navmesh: the agent walks straight toward its destination at speed and stops within stoppingDistance.</summary>
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public float stoppingDistance;

        private Vector3? destination;
        private bool stopped;

        public float remainingDistance
        {
            get
            {
                if (destination == null)
                    return 0f;
                Vector3 d = destination.Value - transform.position;
                d.y = 0f;
                return d.magnitude;
            }
        }

        public bool SetDestination(Vector3 target)
        {
            Active("SetDestination");
            destination = target;
            return true;
        }

        public void Stop()
        {
            Active("Stop");
            stopped = true;
        }

        public void Resume()
        {
            Active("Resume");
            stopped = false;
        }

        /// <summary>As in Unity, an agent that is disabled or inactive refuses these calls.</summary>
        private void Active(string call)
        {
            if (!enabled || !gameObject.activeInHierarchy)
                throw new System.InvalidOperationException($"\"{call}\" can only be called on an active agent ({name}).");
        }

        internal void Advance(float dt)
        {
            if (!enabled || stopped || destination == null)
                return;
            float step = System.Math.Min(speed * dt, remainingDistance - stoppingDistance);
            if (step <= 0f)
                return;
            Vector3 d = destination.Value - transform.position;
            d.y = 0f;
            transform.position += d.normalized * step;
        }
    }
}
