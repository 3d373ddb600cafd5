using UnityEngine;
using System;

/// <summary>
/// DynamicContentManager
/// </summary>
namespace DCM
{
    /// <summary>
    /// Defines the common shader properties.
    /// </summary>
    [Serializable]
    public enum CommonShaderProperties
    {
        /// <summary>
        /// Names keep Unity's leading-underscore shader property spelling; Other comes last.
        /// </summary>
        _MainTex,
        _BumpMap,
        _Cube,
        _DecalTex,
        _Detail,
        _ParallaxMap,
        Other
    }
}
