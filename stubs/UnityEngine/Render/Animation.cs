// Stand-in for UnityEngine.Animation, Animator and AnimatorStateInfo: nothing moves; they keep what
// plays and since when (Time.time), and report it back. Every state is taken to last one second.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Animation : Behaviour
    {
        public string clip { get; private set; } = "";
        public bool isPlaying { get; private set; }

        /// <summary>Plays the current (default) clip.</summary>
        public bool Play()
        {
            isPlaying = true;
            return true;
        }

        public bool Play(string animation)
        {
            clip = animation ?? "";
            isPlaying = true;
            return true;
        }

        public void Stop() { isPlaying = false; }
    }

    public class Animator : Behaviour
    {
        private const float StateLength = 1f;

        private readonly Dictionary<int, string> _states = new Dictionary<int, string>();
        private readonly Dictionary<int, float> _startTimes = new Dictionary<int, float>();
        private float? _stoppedAt;

        /// <summary>Starts stateName on the layer (-1: the first) at normalizedTime.</summary>
        public void Play(string stateName, int layer, float normalizedTime)
        {
            if (layer < 0) layer = 0;
            _states[layer] = stateName ?? "";
            _startTimes[layer] = Time.time - (float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime) * StateLength;
            _stoppedAt = null;
        }

        /// <summary>Freezes the animator: state times stop advancing until the next Play.</summary>
        public void Stop()
        {
            if (_stoppedAt == null) _stoppedAt = Time.time;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            string state;
            float start;
            if (!_states.TryGetValue(layerIndex, out state)) state = "";
            if (!_startTimes.TryGetValue(layerIndex, out start)) start = 0f;
            float now = _stoppedAt ?? Time.time;
            return new AnimatorStateInfo(state, StateLength, (now - start) / StateLength);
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
