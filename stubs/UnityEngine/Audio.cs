// Stand-in for the Unity engine's audio sources, particle systems and animators. Nothing is heard or shown: each keeps
// its state and its clock (a source plays until its clip's length has passed, in real time, unless it loops).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public bool playOnAwake = true;
		public float dopplerLevel = 1f;
		[NonSerialized] bool playing;
		[NonSerialized] bool paused;
		[NonSerialized] float offset;
		[NonSerialized] bool timeSet;
		[NonSerialized] float startedAt;
		[NonSerialized] float oneShotsEndAt;

		static float Now
		{
			get { return Time.realtimeSinceStartup; }
		}

		float Length
		{
			get { return clip != null ? clip.length : 0f; }
		}

		float Position
		{
			get { return offset + (paused ? 0f : (Now - startedAt) * Math.Abs(pitch)); }
		}

		/// <summary>The playback position in seconds within the clip.</summary>
		public float time
		{
			get
			{
				if (!playing)
				{
					return offset;
				}
				float p = Position;
				return loop && Length > 0f ? p % Length : Math.Min(p, Length);
			}
			set
			{
				offset = Mathf.Clamp(value, 0f, Length);
				startedAt = Now;
				timeSet = true;
			}
		}

		public bool isPlaying
		{
			get
			{
				if (!isActiveAndEnabled)
				{
					return false;
				}
				bool clipPlaying = playing && !paused && (loop || Position < Length);
				return clipPlaying || Now < oneShotsEndAt;
			}
		}

		internal override void OnActivated()
		{
			if (enabled && playOnAwake && clip != null)
			{
				Play();
			}
		}

		internal override void OnDeactivated()
		{
			Stop();
		}

		/// <summary>Starts the clip from the position last set with time, else from the start.</summary>
		public void Play()
		{
			if (clip == null)
			{
				return;
			}
			if (!timeSet)
			{
				offset = 0f;
			}
			timeSet = false;
			playing = true;
			paused = false;
			startedAt = Now;
		}

		public void Stop()
		{
			playing = false;
			paused = false;
			offset = 0f;
			timeSet = false;
			oneShotsEndAt = 0f;
		}

		public void Pause()
		{
			if (playing && !paused)
			{
				offset = Position;
				paused = true;
			}
		}

		public void UnPause()
		{
			if (paused)
			{
				paused = false;
				startedAt = Now;
			}
		}

		public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
		{
			if (clip != null)
			{
				oneShotsEndAt = Math.Max(oneShotsEndAt, Now + clip.length / Math.Max(Math.Abs(pitch), 0.01f));
			}
		}
	}

	public class ParticleSystem : Component
	{
		public float duration = 5f;
		public bool loop = true;
		public bool playOnAwake = true;
		[NonSerialized] bool played;
		[NonSerialized] bool stopped;
		[NonSerialized] float startedAt;

		/// <summary>Playing after Play until its duration has passed, unless it loops; from the start when it plays on awake and loops.</summary>
		public bool isPlaying
		{
			get
			{
				if (gameObject == null || !gameObject.activeInHierarchy || stopped)
				{
					return false;
				}
				return played ? loop || Time.time - startedAt < duration : playOnAwake && loop;
			}
		}

		public void Play(bool withChildren = true)
		{
			played = true;
			stopped = false;
			startedAt = Time.time;
			if (withChildren)
			{
				foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>())
				{
					if (p != this)
					{
						p.Play(false);
					}
				}
			}
		}

		public void Stop(bool withChildren = true)
		{
			stopped = true;
			if (withChildren)
			{
				foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>())
				{
					if (p != this)
					{
						p.Stop(false);
					}
				}
			}
		}
	}

	/// <summary>Keeps its parameters (by name hash); there is no animation.</summary>
	public class Animator : Behaviour
	{
		[NonSerialized] readonly Dictionary<int, object> parameters = new Dictionary<int, object>();

		/// <summary>A fixed 32-bit hash of the name (FNV-1a), the same in every run.</summary>
		public static int StringToHash(string name)
		{
			unchecked
			{
				uint h = 2166136261;
				foreach (char c in name)
				{
					h = (h ^ c) * 16777619;
				}
				return (int)h;
			}
		}

		public void SetBool(int id, bool value)
		{
			parameters[id] = value;
		}

		public void SetInteger(int id, int value)
		{
			parameters[id] = value;
		}
	}
}
