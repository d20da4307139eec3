// Stand-in for the Unity engine (Animator): written for this project, not Unity's code.
// Nothing animates: Play records the state name.

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        string state = "";

        public void Play(string stateName) => Play(stateName, -1, float.NegativeInfinity);
        public void Play(string stateName, int layer, float normalizedTime) => state = stateName ?? "";

        internal override string DumpInfo() => state.Length > 0 ? "Animator state=" + state : null;
    }
}
