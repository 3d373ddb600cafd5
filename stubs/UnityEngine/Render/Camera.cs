// Stand-in for UnityEngine.Camera: nothing is drawn; a simple perspective camera at its transform
// (vertical field of view, the screen's aspect) turns screen points into rays and back.
using System;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;

        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }

        /// <summary>The enabled Camera on the first active object tagged "MainCamera"; else the first enabled
        /// Camera on an active object; else, when nothing is tagged, the scene's (placeholder) main camera.</summary>
        public static Camera main
        {
            get
            {
                GameObject[] tagged = GameObject.FindGameObjectsWithTag("MainCamera");
                foreach (GameObject go in tagged)
                {
                    Camera camera = go.GetComponent<Camera>();
                    if (camera != null && camera.enabled) return camera;
                }
                foreach (Camera camera in FindObjectsOfType<Camera>())
                {
                    if (camera.enabled) return camera;
                }
                if (tagged.Length > 0) return null;
                GameObject placeholder = GameObject.FindGameObjectWithTag("MainCamera");
                Camera main = placeholder != null ? placeholder.GetComponent<Camera>() : null;
                return main != null && main.enabled ? main : null;
            }
        }

        private float TanHalfFov { get { return (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }
        private float Aspect { get { return Screen.height > 0 ? Screen.width / (float)Screen.height : 1f; } }

        /// <summary>A ray from the camera's position through the screen point (pixels, origin bottom left).</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            float nx = Screen.width > 0 ? 2f * position.x / Screen.width - 1f : 0f;
            float ny = Screen.height > 0 ? 2f * position.y / Screen.height - 1f : 0f;
            Vector3 local = new Vector3(nx * TanHalfFov * Aspect, ny * TanHalfFov, 1f);
            return new Ray(transform.position, transform.rotation * local);
        }

        /// <summary>Screen pixels of a world point; z is its depth in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float depth = Math.Abs(local.z) < 1E-06f ? 1E-06f : local.z;
            float nx = local.x / (depth * TanHalfFov * Aspect);
            float ny = local.y / (depth * TanHalfFov);
            return new Vector3((nx + 1f) * 0.5f * Screen.width, (ny + 1f) * 0.5f * Screen.height, local.z);
        }
    }
}
