// Stand-in for UniVRM's runtime: only the blend shape presets, keys and the proxy that keeps their values.
using System.Collections.Generic;
using UnityEngine;

namespace VRM
{
    public enum BlendShapePreset { Unknown, Neutral, A, I, U, E, O }

    public struct BlendShapeKey
    {
        public BlendShapePreset Preset { get; private set; }

        public static BlendShapeKey CreateFromPreset(BlendShapePreset preset) => new BlendShapeKey { Preset = preset };
    }

    public class VRMBlendShapeProxy : MonoBehaviour
    {
        readonly Dictionary<BlendShapeKey, float> values = new Dictionary<BlendShapeKey, float>();

        public void ImmediatelySetValue(BlendShapeKey key, float value) => values[key] = value;
        public float GetValue(BlendShapeKey key) => values.TryGetValue(key, out float v) ? v : 0f;
    }
}
