// Stand-in for UnityEngine.Animation, Animator and AnimatorStateInfo: nothing moves; they keep what
// plays and since when (Time.time), and report it back. Every state is taken to last one second,
// after which the Animator is back in its default state. Animation events given in a prefab file
// are raised as Unity raises them: the named function is called on the object's scripts when the
// playing clip (or state) passes the event's time; an Animation plays its clip when its object
// becomes active (playAutomatically).
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Animation : Behaviour
    {
        public string clip { get; private set; } = "";
        public bool isPlaying { get; private set; }
        /// <summary>Prefab file: the default clip plays whenever the object becomes active.</summary>
        public bool playAutomatically = true;
        /// <summary>Prefab file: the clip's animation events (the stand-in keeps one clip per object).</summary>
        public AnimationEvent[] events = new AnimationEvent[0];
        internal readonly AnimationEvents _events = new AnimationEvents();

        /// <summary>Plays the current (default) clip.</summary>
        public bool Play()
        {
            isPlaying = true;
            _events.Begin(Time.time);
            return true;
        }

        public bool Play(string animation)
        {
            clip = animation ?? "";
            return Play();
        }

        public void Stop()
        {
            isPlaying = false;
            _events.End();
        }

        internal void Activated()
        {
            if (playAutomatically && clip.Length > 0) Play();
        }

        internal void Tick() { _events.Raise(this, events); }
    }

    public sealed class AnimationEvent
    {
        public float time;
        public string functionName;
    }

    /// <summary>Raises a playing clip's events in time order, each once, as its time passes them.</summary>
    internal sealed class AnimationEvents
    {
        private float _start = float.NaN;
        private int _next;

        internal void Begin(float start)
        {
            _start = start;
            _next = 0;
        }

        internal void End() { _start = float.NaN; }

        internal void Raise(Behaviour owner, AnimationEvent[] events)
        {
            while (!float.IsNaN(_start) && events != null && _next < events.Length && Time.time - _start >= events[_next].time)
                Engine.SendMessage(owner.gameObject, events[_next++].functionName);
        }
    }

    public class Animator : Behaviour
    {
        private const float StateLength = 1f;

        private readonly Dictionary<int, string> _states = new Dictionary<int, string>();
        private readonly Dictionary<int, float> _startTimes = new Dictionary<int, float>();
        private float? _stoppedAt;
        /// <summary>Prefab file: the animation events of the clip of the state it is told to play.</summary>
        public AnimationEvent[] events = new AnimationEvent[0];
        private readonly AnimationEvents _events = new AnimationEvents();

        /// <summary>Starts stateName on the layer (-1: the first) at normalizedTime.</summary>
        public void Play(string stateName, int layer, float normalizedTime)
        {
            if (layer < 0) layer = 0;
            _states[layer] = stateName ?? "";
            _startTimes[layer] = Time.time - (float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime) * StateLength;
            _stoppedAt = null;
            _events.Begin(_startTimes[layer]);
        }

        /// <summary>Freezes the animator: state times stop advancing until the next Play.</summary>
        public void Stop()
        {
            if (_stoppedAt == null) _stoppedAt = Time.time;
            _events.End();
        }

        internal void Tick() { _events.Raise(this, events); }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            string state;
            float start;
            if (!_states.TryGetValue(layerIndex, out state)) state = "";
            if (!_startTimes.TryGetValue(layerIndex, out start)) start = 0f;
            float t = ((_stoppedAt ?? Time.time) - start) / StateLength;
            // A played state ends after its length: the animator is back in its default (unnamed) state.
            return t >= 1f ? new AnimatorStateInfo("", StateLength, t - 1f) : new AnimatorStateInfo(state, StateLength, t);
        }
    }

    public struct AnimatorStateInfo
    {
        private readonly string _name;
        private readonly float _length;
        private readonly float _normalizedTime;

        internal AnimatorStateInfo(string name, float length, float normalizedTime)
        {
            _name = name;
            _length = length;
            _normalizedTime = normalizedTime;
        }

        public bool IsName(string name) { return _name != null && _name == name; }
        public float length { get { return _length; } }
        public float normalizedTime { get { return _normalizedTime; } }
    }
}
