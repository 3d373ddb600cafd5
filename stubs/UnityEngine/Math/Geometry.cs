// Stand-in for UnityEngine.Ray and UnityEngine.Plane: a half-line and an infinite plane.
using System.Globalization;

namespace UnityEngine
{
    public struct Ray
    {
        private Vector3 _origin;
        private Vector3 _direction;

        public Ray(Vector3 origin, Vector3 direction) { _origin = origin; _direction = direction.normalized; }

        public Vector3 origin { get { return _origin; } set { _origin = value; } }
        public Vector3 direction { get { return _direction; } set { _direction = value.normalized; } }

        public Vector3 GetPoint(float distance) { return _origin + _direction * distance; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Origin: {0}, Dir: {1}", _origin, _direction);
        }
    }

    /// <summary>The points p with Dot(normal, p) + distance = 0.</summary>
    public struct Plane
    {
        private Vector3 _normal;
        private float _distance;

        public Plane(Vector3 inNormal, float d) { _normal = inNormal.normalized; _distance = d; }

        public Vector3 normal { get { return _normal; } }
        public float distance { get { return _distance; } }

        /// <summary>True when the ray meets the plane ahead of its origin; enter is the distance along the ray
        /// (0 when parallel, negative when the plane is behind).</summary>
        public bool Raycast(Ray ray, out float enter)
        {
            float along = Vector3.Dot(ray.direction, _normal);
            float toPlane = -Vector3.Dot(ray.origin, _normal) - _distance;
            if (Mathf.Approximately(along, 0f))
            {
                enter = 0f;
                return false;
            }
            enter = toPlane / along;
            return enter > 0f;
        }
    }
}
