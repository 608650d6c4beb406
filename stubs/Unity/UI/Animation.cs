// Stand-in for the Unity engine: Animator (keeps the parameters it is given) and WindZone (not the engine; nothing is animated).
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public sealed class Animator : Behaviour
    {
        // As Unity, parameters are run-time state: kept outside the fields so that a copy made by Instantiate starts without them.
        static readonly ConditionalWeakTable<Animator, Dictionary<string, object>> parameterTable = new ConditionalWeakTable<Animator, Dictionary<string, object>>();

        Dictionary<string, object> parameters { get { return parameterTable.GetOrCreateValue(this); } }

        public float speed { get; set; } = 1f;

        public void SetBool(string name, bool value) { parameters[name] = value; }
        public void SetFloat(string name, float value) { parameters[name] = value; }
        // No state machine consumes triggers, so a trigger stays set and reads as true through GetBool.
        public void SetTrigger(string name) { parameters[name] = true; }

        public bool GetBool(string name)
        {
            object value;
            return parameters.TryGetValue(name, out value) && value is bool b && b;
        }
    }

    public sealed class WindZone : Component
    {
        public float windMain { get; set; } = 1f;
    }
}
