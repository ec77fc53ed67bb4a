// Stand-in for UnityEngine.Animator and AnimatorStateInfo (Unity engine): parameters, speed and state time are kept,
// and the controller's event table fires the animation events (see RuntimeAnimatorController.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal AnimatorStateInfo(float normalizedTime, float length) { this.normalizedTime = normalizedTime; this.length = length; }
        public float normalizedTime { get; }
        public float length { get; }
    }

    public class Animator : Behaviour
    {
        Dictionary<int, int> _ints = new Dictionary<int, int>();
        RuntimeAnimatorController _controller;
        int _param, _value, _next, _generation;
        float _time;

        public float speed { get; set; } = 1f;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return _controller; }
            set { _controller = value; int p = value != null ? value.first_param : 0; Enter(p, GetInteger(p), 0f); }
        }

        public static int StringToHash(string name)
        {
            // These numbers differ from what Unity's own StringToHash returns, so they match only
            // other hashes made by this method, not ids taken from Unity.
            int h = 17;
            foreach (char c in name) h = unchecked(h * 31 + c);
            return h;
        }

        // A change of value starts that state; setting the same value again does not restart it.
        public void SetInteger(int id, int value)
        {
            int old = GetInteger(id);
            _ints[id] = value;
            if (old != value) Enter(id, value, 0f);
        }

        public int GetInteger(int id) { int v; _ints.TryGetValue(id, out v); return v; }

        public void ForceStateNormalizedTime(float normalizedTime) { Enter(_param, _value, normalizedTime * Length()); }

        /// <summary>
        /// layerIndex is ignored and the one tracked state is returned, where Unity answers for the
        /// layer asked.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { float length = Length(); return new AnimatorStateInfo(_time / length, length); }

        float Length() { return _controller != null ? _controller.LengthOf(_param, _value) : 1f; }

        List<AnimEvent> Events() { return _controller != null ? _controller.EventsOf(_param, _value) : null; }

        void Enter(int param, int value, float time)
        {
            _param = param;
            _value = value;
            _time = time;
            _generation++;
            List<AnimEvent> events = Events();
            _next = 0;
            while (events != null && _next < events.Count && events[_next].time < time) _next++;
        }

        internal override void EngineUpdate()
        {
            float dt = Time.deltaTime * speed;
            if (dt <= 0f) return;
            _time += dt;
            List<AnimEvent> events = Events();
            int generation = _generation;
            while (events != null && _next < events.Count && events[_next].time <= _time)
            {
                Fire(events[_next++]);
                if (generation != _generation) return;
            }
        }

        // As Unity's animation events: the method (any access) is called on every MonoBehaviour of the GameObject that has it.
        void Fire(AnimEvent e)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>())
                for (Type t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    MethodInfo m = Array.Find(t.GetMethods(flags), x => x.Name == e.method && x.GetParameters().Length <= 1);
                    // A method name that no script has is skipped without any message, while Unity
                    // logs an error that the event has no receiver.
                    if (m == null) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    object[] args = ps.Length == 0 ? null : new[] { Argument(e.arg, ps[0].ParameterType) };
                    m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, args, null);
                    break;
                }
        }

        static object Argument(string arg, Type type)
        {
            if (type == typeof(string)) return arg;
            if (string.IsNullOrEmpty(arg)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            return Convert.ChangeType(arg, type, CultureInfo.InvariantCulture);
        }
    }
}
