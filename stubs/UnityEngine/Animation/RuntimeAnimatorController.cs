// Stand-in for UnityEngine.RuntimeAnimatorController (Unity engine): a controller carries its animation-event table.
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    // Event table: the text asset "<controller path>.txt" under Resources, one line per event:
    //   param,value,time,method[,argument]
    // When the Animator's int parameter `param` changes to `value`, that state starts; `time` seconds of animator time
    // later `method` is called (with the int/float/string argument, or none) on the MonoBehaviours of the Animator's
    // GameObject. A line "param,value,time" without a method gives the state's length (default: its last event's
    // time, or 1 s). Blank lines and lines starting with # are ignored.
    public class RuntimeAnimatorController : Object
    {
        readonly Dictionary<long, List<AnimEvent>> _events = new Dictionary<long, List<AnimEvent>>();
        readonly Dictionary<long, float> _lengths = new Dictionary<long, float>();
        internal int first_param;

        internal RuntimeAnimatorController() { }

        static long Key(int param, int value) { return ((long)param << 32) | (uint)value; }

        internal List<AnimEvent> EventsOf(int param, int value)
        {
            List<AnimEvent> list;
            _events.TryGetValue(Key(param, value), out list);
            return list;
        }

        internal float LengthOf(int param, int value)
        {
            float length;
            if (_lengths.TryGetValue(Key(param, value), out length)) return length;
            List<AnimEvent> list = EventsOf(param, value);
            return list != null && list[list.Count - 1].time > 0f ? list[list.Count - 1].time : 1f;
        }

        internal static RuntimeAnimatorController Parse(string table)
        {
            RuntimeAnimatorController c = new RuntimeAnimatorController();
            bool first = true;
            foreach (string raw in table.Split('\n'))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line[0] == '#') continue;
                string[] f = line.Split(new[] { ',' }, 5);
                int param = Animator.StringToHash(f[0].Trim());
                long key = Key(param, int.Parse(f[1].Trim(), CultureInfo.InvariantCulture));
                float time = float.Parse(f[2].Trim(), CultureInfo.InvariantCulture);
                if (first) { c.first_param = param; first = false; }
                if (f.Length < 4 || f[3].Trim().Length == 0) { c._lengths[key] = time; continue; }
                List<AnimEvent> list;
                if (!c._events.TryGetValue(key, out list)) c._events[key] = list = new List<AnimEvent>();
                int at = list.FindIndex(e => e.time > time);
                list.Insert(at < 0 ? list.Count : at, new AnimEvent { time = time, method = f[3].Trim(), arg = f.Length > 4 ? f[4].Trim() : null });
            }
            return c;
        }
    }

    internal sealed class AnimEvent
    {
        internal float time;
        internal string method, arg;
    }
}
