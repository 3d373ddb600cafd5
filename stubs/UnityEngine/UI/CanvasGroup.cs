// Stand-in for UnityEngine.CanvasGroup: the fade and input switches of a UI group, kept as set.

namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        private float _alpha = 1f;

        /// <summary>Opacity, clamped to [0, 1] as in Unity.</summary>
        public float alpha
        {
            get { return _alpha; }
            set { _alpha = Mathf.Clamp01(value); }
        }

        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
}
