// Stand-in for the Unity engine: Animator (states, parameters, humanoid bones found by name), audio and
// the humanoid bone enum. Nothing is animated or heard; the host reads what was played.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum HumanBodyBones
    {
        Hips, LeftUpperLeg, RightUpperLeg, LeftLowerLeg, RightLowerLeg, LeftFoot, RightFoot, Spine, Chest, Neck, Head,
        LeftShoulder, RightShoulder, LeftUpperArm, RightUpperArm, LeftLowerArm, RightLowerArm, LeftHand, RightHand,
        LeftToes, RightToes, LeftEye, RightEye, Jaw, UpperChest = 54, LastBone = 55,
    }

    public struct AnimatorStateInfo
    {
        internal string state;
        public float normalizedTime { get; internal set; }
        public bool IsName(string name) => state == name;
    }

    public class Animator : Behaviour
    {
        public float speed = 1f;
        [NonSerialized] string state = "";
        [NonSerialized] float stateTime;
        [NonSerialized] readonly Dictionary<string, bool> parameters = new Dictionary<string, bool>();
        [NonSerialized] Dictionary<HumanBodyBones, Transform> boneCache;

        /// <summary>The transform under the animator named exactly as the bone, looked up once and remembered.</summary>
        public Transform GetBoneTransform(HumanBodyBones bone)
        {
            if (boneCache == null)
            {
                boneCache = new Dictionary<HumanBodyBones, Transform>();
                foreach (var t in GetComponentsInChildren<Transform>(true))
                    if (Enum.TryParse(t.name, out HumanBodyBones b) && b != HumanBodyBones.LastBone && !boneCache.ContainsKey(b))
                        boneCache[b] = t;
            }
            return boneCache.TryGetValue(bone, out var found) && found != null ? found : null;
        }

        public bool isHuman => GetBoneTransform(HumanBodyBones.Hips) != null;

        public void Play(string stateName) => Play(stateName, -1, 0f);
        public void Play(string stateName, int layer) => Play(stateName, layer, 0f);

        public void Play(string stateName, int layer, float normalizedTime)
        {
            state = stateName;
            stateTime = normalizedTime;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            new AnimatorStateInfo { state = state, normalizedTime = stateTime };

        public void SetBool(string name, bool value) => parameters[name] = value;
        public bool GetBool(string name) => parameters.TryGetValue(name, out bool v) && v;
        /// <summary>A trigger stays set (GetBool gives true) until the state machine would use it.</summary>
        public void SetTrigger(string name) => parameters[name] = true;
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public float pitch = 1f;
        public float volume = 1f;
        public AudioClip clip;

        /// <summary>Host side: the clips played so far, in order.</summary>
        [NonSerialized] public List<AudioClip> played = new List<AudioClip>();

        public void PlayOneShot(AudioClip clip) => played.Add(clip);
    }
}
