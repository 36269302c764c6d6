// Stand-in of Unity's animation, particles and audio (Animator, Animation, ParticleSystem,
// AudioSource, AudioClip, AudioListener): plain holders of the state the scripts set; nothing plays.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        public List<string> trueBools = new List<string>();
        /// <summary>The last trigger set, "" before any.</summary>
        public string lastTrigger = "";

        /// <summary>The "Show" bool once set, which shows or hides the animated panel.</summary>
        public bool? shown;

        public void SetBool(string name, bool value)
        {
            if (name == "Show") shown = value;
            trueBools.Remove(name);
            if (value) trueBools.Add(name);
        }

        public bool GetBool(string name) => trueBools.Contains(name);

        public void SetTrigger(string name)
        {
            lastTrigger = name;
        }
    }

    public class AnimationClip : Object { }

    [Serializable]
    public class AnimationState
    {
        public string name = "";
        public float time;
        public float speed = 1;
    }

    public class Animation : Behaviour
    {
        public AnimationClip clip;
        public bool isPlaying;
        /// <summary>The name of the clip last played, "" before any.</summary>
        public string playedClip = "";
        public int playCount;
        public List<AnimationState> states = new List<AnimationState>();

        public bool Play()
        {
            if (clip == null) return false;
            return Play(clip.name);
        }

        public bool Play(string animation)
        {
            isPlaying = true;
            playedClip = animation;
            playCount++;
            return true;
        }

        public void Stop() { isPlaying = false; }

        public AnimationState this[string name]
        {
            get
            {
                AnimationState state = states.Find(s => s.name == name);
                if (state == null)
                {
                    state = new AnimationState { name = name };
                    states.Add(state);
                }
                return state;
            }
        }
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying;
        public int playCount;

        public void Play()
        {
            isPlaying = true;
            playCount++;
        }

        public void Stop() { isPlaying = false; }
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public bool isPlaying;
        /// <summary>The clip last played (by Play or PlayOneShot), and how many were played.</summary>
        public AudioClip lastPlayed;
        public int playCount;

        public void Play()
        {
            isPlaying = clip != null;
            lastPlayed = clip;
            playCount++;
        }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1);

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            lastPlayed = clip;
            playCount++;
        }

        public void Stop() { isPlaying = false; }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1;
    }
}
