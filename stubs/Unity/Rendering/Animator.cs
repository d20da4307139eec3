// Stand-in for the Unity engine (Animator): written for this project, not Unity's code.
// Nothing animates: Play records the state name and the parameters are kept as data.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        [SerializeField] float m_Speed = 1f;
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        string state = "";

        public float speed { get => m_Speed; set => m_Speed = value; }

        public void Play(string stateName) => Play(stateName, -1, float.NegativeInfinity);
        public void Play(string stateName, int layer) => Play(stateName, layer, float.NegativeInfinity);
        public void Play(string stateName, int layer, float normalizedTime) => state = stateName ?? "";
        public void Play(int stateNameHash) => state = "#" + stateNameHash;

        public static int StringToHash(string name) => Shader.PropertyToID("Animator:" + name);

        public void SetBool(string name, bool value) => parameters[name] = value ? 1f : 0f;
        public bool GetBool(string name) => parameters.TryGetValue(name, out float v) && v != 0f;
        public void SetFloat(string name, float value) => parameters[name] = value;
        public float GetFloat(string name) => parameters.TryGetValue(name, out float v) ? v : 0f;
        public void SetInteger(string name, int value) => parameters[name] = value;
        public int GetInteger(string name) => (int)GetFloat(name);
        public void SetTrigger(string name) => parameters[name] = 1f;
        public void ResetTrigger(string name) => parameters[name] = 0f;

        internal override string DumpInfo() => state.Length > 0 ? "Animator state=" + state : null;
    }
}
