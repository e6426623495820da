// Stand-in for UnityEngine (Unity engine API): Animator and Animation; they remember the state they were told to play and their parameters, and animate nothing.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length;
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips = new AnimationClip[0];
        public AnimatorControllerParameter[] parameters = new AnimatorControllerParameter[0];

        internal AnimationClip Clip(int hash)
        {
            foreach (var c in animationClips) if (c != null && Animator.StringToHash(c.name) == hash) return c;
            return null;
        }
    }

    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name = "";
        public AnimatorControllerParameterType type;
        public int nameHash { get { return Animator.StringToHash(name); } }
    }

    public struct AnimatorStateInfo
    {
        internal int hash;
        internal float len, time;

        public int shortNameHash { get { return hash; } }
        public float length { get { return len; } }
        public float normalizedTime { get { return time; } }
        public bool IsName(string name) { return Animator.StringToHash(name) == hash; }
    }

    public class Animator : Behaviour
    {
        public float speed = 1f;
        public bool logWarnings = true;
        public RuntimeAnimatorController runtimeAnimatorController;
        Dictionary<int, object> values = new Dictionary<int, object>();
        int stateHash;
        float stateStart, stateOffset;

        public bool isInitialized { get { return runtimeAnimatorController != null && gameObject.activeInHierarchy; } }
        /// <summary>
        /// Fixed at one layer, whereas Unity returns the layer count of the controller.
        /// </summary>
        public int layerCount { get { return 1; } }
        public AnimatorControllerParameter[] parameters { get { return runtimeAnimatorController != null ? runtimeAnimatorController.parameters : new AnimatorControllerParameter[0]; } }

        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (var b in Encoding.UTF8.GetBytes(name))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return (int)~crc;
        }

        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        /// <summary>
        /// The trigger stays set until ResetTrigger or Rebind, whereas Unity clears it when a
        /// transition consumes it.
        /// </summary>
        public void SetTrigger(int id) { values[id] = true; }
        public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
        public void ResetTrigger(int id) { values[id] = false; }
        /// <summary>
        /// Stores the value even when the controller has no such parameter, whereas Unity logs a
        /// warning and ignores it.
        /// </summary>
        public void SetBool(string name, bool value) { values[StringToHash(name)] = value; }
        public void SetBool(int id, bool value) { values[id] = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) { object v; return values.TryGetValue(id, out v) && v is bool && (bool)v; }
        public void SetFloat(string name, float value) { values[StringToHash(name)] = value; }
        public void SetFloat(int id, float value) { values[id] = value; }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
        public float GetFloat(int id) { object v; return values.TryGetValue(id, out v) && v is float ? (float)v : 0f; }
        public void SetInteger(string name, int value) { values[StringToHash(name)] = value; }
        public void SetInteger(int id, int value) { values[id] = value; }
        public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
        public int GetInteger(int id) { object v; return values.TryGetValue(id, out v) && v is int ? (int)v : 0; }

        /// <summary>
        /// The layer is ignored, and a state counts as present only when a clip's name hashes to
        /// the given id, whereas Unity looks up the controller's states.
        /// </summary>
        public bool HasState(int layerIndex, int stateID) { return runtimeAnimatorController != null && runtimeAnimatorController.Clip(stateID) != null; }

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f) { Play(StateHash(stateName), layer, normalizedTime); }
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f)
        {
            stateHash = stateNameHash;
            stateStart = Time.time;
            stateOffset = float.IsInfinity(normalizedTime) ? 0f : normalizedTime;
        }
        /// <summary>
        /// The fixed time is ignored, so the state starts at time 0, whereas Unity starts it at
        /// that many seconds.
        /// </summary>
        public void PlayInFixedTime(string stateName, int layer = -1, float fixedTime = 0f) { Play(stateName, layer); }
        /// <summary>
        /// Switches at once with no blending; the transition duration is ignored.
        /// </summary>
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = 0f) { Play(stateName, layer, normalizedTimeOffset); }
        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = 0f) { Play(stateHashName, layer, normalizedTimeOffset); }
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f) { Play(stateName, layer); }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            var clip = runtimeAnimatorController != null ? runtimeAnimatorController.Clip(stateHash) : null;
            var info = new AnimatorStateInfo { hash = stateHash, len = clip != null ? clip.length : 0f };
            info.time = info.len > 0 ? stateOffset + (Time.time - stateStart) * speed / info.len : stateOffset;
            return info;
        }

        /// <summary>
        /// Does nothing, whereas Unity advances the animator by deltaTime.
        /// </summary>
        public void Update(float deltaTime) { }
        public void Rebind() { values.Clear(); stateHash = 0; }

        static int StateHash(string stateName) { var dot = stateName.LastIndexOf('.'); return StringToHash(dot < 0 ? stateName : stateName.Substring(dot + 1)); }
    }

    public class AnimationState
    {
        public string name;
        public AnimationClip clip;
        public bool enabled;
    }

    public class Animation : Behaviour
    {
        public AnimationClip clip;
        public bool playAutomatically = true;
        List<AnimationState> states = new List<AnimationState>();

        public AnimationState this[string name] { get { return states.Find(s => s.name == name); } }

        public void AddClip(AnimationClip clip, string newName) { if (this[newName] == null) states.Add(new AnimationState { name = newName, clip = clip }); }
        public bool Play() { return clip != null && Play(clip.name); }
        /// <summary>
        /// Returns true even when no clip has the given name, whereas Unity returns false when the
        /// animation can't be played.
        /// </summary>
        public bool Play(string animation)
        {
            if (this[animation] == null) states.Add(new AnimationState { name = animation, clip = clip != null && clip.name == animation ? clip : null });
            foreach (var s in states) s.enabled = s.name == animation;
            return true;
        }
        public void CrossFade(string animation) { Play(animation); }
        public void CrossFade(string animation, float fadeLength) { Play(animation); }
        public void Stop() { foreach (var s in states) s.enabled = false; }
    }
}
