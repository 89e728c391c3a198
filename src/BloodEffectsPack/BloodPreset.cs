/*
 * Named asset holding one set of blood colour, shading and gravity values, created from the
 * editor's BloodEffectsPack create menu.
 */
using UnityEngine;

namespace BloodEffectsPack
{
    [CreateAssetMenu(fileName = "BloodPreset", menuName = "BloodEffectsPack/BloodPreset", order = 1)]
    public class BloodPreset : ScriptableObject
    {
        public string presetName;
        public Color color;
        public float colorIntensity;
        public float albedoPower;
        public float ambientColorIntensity;
        /// <summary>
        /// The Inspector slider limits hue shift to -180..180.
        /// </summary>
        [Range(-180f, 180f)]
        public float hueshift;
        public bool useSpecularity;
        public float gravityScale;
        public float smoothness;
    }
}
