// Stand-in for the MasterAudio sound library (DarkTonic.MasterAudio.MasterAudio): its static API
// for sound groups, buses, ducking, mute/pause/solo, volumes and custom events, and the
// MasterAudio component of the scene (Instance). There is no sound: it keeps the state the game
// reads back (group volumes, mutes, pauses, what is playing, when a group last played), and its
// fades move volumes over frames. A group or bus comes into being when a call first names it, as
// if it were set up on the MasterAudio prefab. Fades need frames: when no MasterAudio component
// is in the scene, the first fade adds one.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class MasterAudio : MonoBehaviour
    {
        /// <summary>
        /// The game's sound-effects switch (player preferences): while off, no sound starts.
        /// </summary>
        public static bool wellezo_sfxEnabled = true;

        /// <summary>
        /// The game's music switch (player preferences). There are no playlists, so nothing reads it.
        /// </summary>
        public static bool wellezo_musicEnabled = true;

        /// <summary>
        /// Fraction of a ducking sound after which the music starts rising back.
        /// </summary>
        public float defaultRiseVolStart = 0.5f;

        public bool EnableMusicDucking = true;

        private static readonly List<string> groupNames = new List<string>();
        private static readonly Dictionary<string, AudioGroupInfo> groups = new Dictionary<string, AudioGroupInfo>();
        private static readonly List<string> busNames = new List<string>();
        private static readonly Dictionary<string, BusInfo> buses = new Dictionary<string, BusInfo>();
        private static readonly Dictionary<string, float> duckGroups = new Dictionary<string, float>();
        private static readonly List<VolumeFade> fades = new List<VolumeFade>();
        private static MasterAudio instance;

        /// <summary>
        /// The MasterAudio component of the scene, or null when there is none.
        /// </summary>
        public static MasterAudio Instance
        {
            get { return instance != null ? instance : null; }
        }

        public static List<string> RuntimeSoundGroupNames
        {
            get { return new List<string>(groupNames); }
        }

        public static List<string> RuntimeBusNames
        {
            get { return new List<string>(busNames); }
        }

        private void Awake()
        {
            if (Instance == null)
            {
                instance = this;
            }
        }

        private void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }

        private void Update()
        {
            StepFades();
        }

        #region Playing

        /// <summary>
        /// Plays the group's sound. The result's ActingVariation is the voice that plays, or null
        /// when nothing played (sound effects off, or the group muted).
        /// </summary>
        public static PlaySoundResult PlaySound(string sType, float volumePercentage = 1f)
        {
            AudioGroupInfo group = Group(sType);
            if (group == null || !wellezo_sfxEnabled || group.IsMuted)
            {
                return new PlaySoundResult(null);
            }

            group.LastTimePlayed = Time.time;
            group.Variation.Play(volumePercentage);
            return new PlaySoundResult(group.Variation);
        }

        /// <summary>
        /// PlaySound without the result; as nothing sounds, pitch, delay and variation change nothing.
        /// </summary>
        public static bool PlaySoundAndForget(string sType, float volumePercentage = 1f, float? pitch = null,
            float delaySoundTime = 0f, string variationName = null)
        {
            return PlaySound(sType, volumePercentage).ActingVariation != null;
        }

        public static void StopAllOfSound(string sType)
        {
            AudioGroupInfo group = Group(sType);
            if (group != null)
            {
                group.Variation.Stop();
            }
        }

        /// <summary>
        /// Fades the group's playing sound to silence over fadeTime, then stops it.
        /// </summary>
        public static void FadeOutAllOfSound(string sType, float fadeTime)
        {
            AudioGroupInfo group = Group(sType);
            if (group == null || !group.Variation.IsPlaying)
            {
                return;
            }

            SoundGroupVariation variation = group.Variation;
            variation.FadeToVolume(0f, fadeTime, variation.Stop);
        }

        public static void StopEverything()
        {
            foreach (string name in groupNames)
            {
                groups[name].Variation.Stop();
            }
        }

        /// <summary>
        /// Raises a custom event for the EventSounds receivers of the scene; the game has none.
        /// </summary>
        public static void FireCustomEvent(string customEventName, Vector3 eventOrigin)
        {
        }

        #endregion

        #region Groups

        public static AudioGroupInfo GetGroupInfo(string sType)
        {
            return Group(sType);
        }

        public static float GetGroupVolume(string sType)
        {
            AudioGroupInfo group = Group(sType);
            return group == null ? 0f : group.Volume;
        }

        public static void SetGroupVolume(string sType, float volumeLevel)
        {
            AudioGroupInfo group = Group(sType);
            if (group != null)
            {
                group.Volume = volumeLevel;
            }
        }

        /// <summary>
        /// Moves the group's volume to newVolume over fadeTime, then calls completionCallback.
        /// </summary>
        public static void FadeSoundGroupToVolume(string sType, float newVolume, float fadeTime, Action completionCallback = null)
        {
            AudioGroupInfo group = Group(sType);
            if (group == null)
            {
                return;
            }

            StartFade(new VolumeFade(() => group.Volume, v => group.Volume = v, newVolume, fadeTime, completionCallback, group));
        }

        public static void MuteGroup(string sType)
        {
            AudioGroupInfo group = Group(sType);
            if (group != null)
            {
                group.IsMuted = true;
            }
        }

        public static void UnmuteGroup(string sType)
        {
            AudioGroupInfo group = Group(sType);
            if (group != null)
            {
                group.IsMuted = false;
            }
        }

        #endregion

        #region Buses

        public static void MuteBus(string busName)
        {
            Bus(busName, b => b.IsMuted = true);
        }

        public static void UnmuteBus(string busName)
        {
            Bus(busName, b => b.IsMuted = false);
        }

        public static void PauseBus(string busName)
        {
            Bus(busName, b => b.IsPaused = true);
        }

        public static void UnpauseBus(string busName)
        {
            Bus(busName, b => b.IsPaused = false);
        }

        public static void SoloBus(string busName)
        {
            Bus(busName, b => b.IsSoloed = true);
        }

        public static void UnsoloBus(string busName)
        {
            Bus(busName, b => b.IsSoloed = false);
        }

        /// <summary>
        /// Stops what the bus plays; no group is routed to a bus, so nothing stops.
        /// </summary>
        public static void StopBus(string busName)
        {
            Bus(busName, b => { });
        }

        #endregion

        #region Everything

        public static void MuteEverything()
        {
            foreach (string name in groupNames)
            {
                groups[name].IsMuted = true;
            }
            foreach (string name in busNames)
            {
                buses[name].IsMuted = true;
            }
        }

        public static void UnmuteEverything()
        {
            foreach (string name in groupNames)
            {
                groups[name].IsMuted = false;
            }
            foreach (string name in busNames)
            {
                buses[name].IsMuted = false;
            }
        }

        public static void PauseEverything()
        {
            foreach (string name in groupNames)
            {
                groups[name].Variation.Pause();
            }
            foreach (string name in busNames)
            {
                buses[name].IsPaused = true;
            }
        }

        public static void UnpauseEverything()
        {
            foreach (string name in groupNames)
            {
                groups[name].Variation.Unpause();
            }
            foreach (string name in busNames)
            {
                buses[name].IsPaused = false;
            }
        }

        #endregion

        #region Ducking

        /// <summary>
        /// Puts the group on the list of sounds that lower the music while they play; riseVolumeStart
        /// is the fraction of the sound after which the music rises back.
        /// </summary>
        public static void AddSoundGroupToDuckList(string sType, float riseVolumeStart)
        {
            if (Group(sType) != null)
            {
                duckGroups[sType] = riseVolumeStart;
            }
        }

        public static void RemoveSoundGroupFromDuckList(string sType)
        {
            if (sType != null)
            {
                duckGroups.Remove(sType);
            }
        }

        #endregion

        #region State

        /// <summary>
        /// The group of that name, made on first use; null (with an error) for an empty name.
        /// </summary>
        private static AudioGroupInfo Group(string sType)
        {
            if (string.IsNullOrEmpty(sType))
            {
                Debug.LogError("MasterAudio: no Sound Group name given");
                return null;
            }

            AudioGroupInfo group;
            if (!groups.TryGetValue(sType, out group))
            {
                group = new AudioGroupInfo();
                groups.Add(sType, group);
                groupNames.Add(sType);
            }
            return group;
        }

        private static void Bus(string busName, Action<BusInfo> change)
        {
            if (string.IsNullOrEmpty(busName))
            {
                Debug.LogError("MasterAudio: no Bus name given");
                return;
            }

            BusInfo bus;
            if (!buses.TryGetValue(busName, out bus))
            {
                bus = new BusInfo();
                buses.Add(busName, bus);
                busNames.Add(busName);
            }
            change(bus);
        }

        /// <summary>
        /// Starts a fade; a newer fade of the same volume replaces an older one. A fade of no time
        /// ends at once.
        /// </summary>
        internal static void StartFade(VolumeFade fade)
        {
            fades.RemoveAll(f => f.owner == fade.owner);
            if (fade.duration <= 0f)
            {
                fade.Finish();
                return;
            }

            if (Instance == null)
            {
                GameObject go = new GameObject("MasterAudio");
                DontDestroyOnLoad(go);
                go.AddComponent<MasterAudio>();
            }
            fades.Add(fade);
        }

        internal static void StopFades(object owner)
        {
            fades.RemoveAll(f => f.owner == owner);
        }

        private static void StepFades()
        {
            foreach (VolumeFade fade in fades.ToArray())
            {
                if (!fades.Contains(fade))
                {
                    continue;
                }
                if (fade.Step())
                {
                    fades.Remove(fade);
                    fade.Finish();
                }
            }
        }

        /// <summary>
        /// What the game reads back of a sound group.
        /// </summary>
        public class AudioGroupInfo
        {
            internal AudioGroupInfo()
            {
                Variation = new SoundGroupVariation();
                Volume = 1f;
                LastTimePlayed = float.NegativeInfinity;
            }

            /// <summary>
            /// Time.time of the last play; negative infinity when the group never played.
            /// </summary>
            public float LastTimePlayed { get; internal set; }

            internal float Volume { get; set; }

            public bool IsMuted { get; internal set; }

            /// <summary>
            /// The group's one voice.
            /// </summary>
            public SoundGroupVariation Variation { get; private set; }
        }

        private class BusInfo
        {
            public bool IsMuted;
            public bool IsPaused;
            public bool IsSoloed;
        }

        /// <summary>
        /// A volume moving from where it is to a target over a duration of game time.
        /// </summary>
        internal class VolumeFade
        {
            private readonly Func<float> get;
            private readonly Action<float> set;
            private readonly float target;
            private readonly Action onDone;
            private readonly float from;
            private readonly float start;
            internal readonly float duration;
            internal readonly object owner;

            internal VolumeFade(Func<float> get, Action<float> set, float target, float duration, Action onDone, object owner)
            {
                this.get = get;
                this.set = set;
                this.target = target;
                this.duration = duration;
                this.onDone = onDone;
                this.owner = owner;
                from = get();
                start = Time.time;
            }

            /// <summary>
            /// Moves the volume to where it is at this time; true when the fade has run its time.
            /// </summary>
            internal bool Step()
            {
                float t = Mathf.Clamp01((Time.time - start) / duration);
                set(Mathf.Lerp(from, target, t));
                return t >= 1f;
            }

            internal void Finish()
            {
                set(target);
                if (onDone != null)
                {
                    onDone();
                }
            }
        }

        #endregion
    }
}
