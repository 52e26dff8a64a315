// Stand-in for the Unity engine: audio sources, audio clips and movie textures (playback only follows Time.time).
using System;

namespace UnityEngine {
	public class AudioClip : Object {
		// Seconds; 0 when unknown, and then a clip never ends by itself.
		public float length { get; set; }
	}

	public class AudioSource : Behaviour {
		[NonSerialized] bool playing;
		[NonSerialized] double startedAt;

		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public float pitch { get; set; } = 1f;

		public void Play() {
			playing = clip != null;
			startedAt = Time.now;
		}

		public void Stop() => playing = false;

		float elapsed => (float)(Time.now - startedAt) * pitch;
		bool ended => !loop && clip.length > 0 && elapsed >= clip.length;

		public bool isPlaying => playing && !ended;

		public float time {
			get {
				if (!isPlaying) return 0f;
				return clip.length > 0 ? elapsed % clip.length : elapsed;
			}
		}
	}

	public class MovieTexture : Texture {
		[NonSerialized] bool playing;
		[NonSerialized] double startedAt;

		public AudioClip audioClip { get; set; }
		public bool loop { get; set; }
		// Seconds; 0 plays until stopped.
		public float duration { get; set; }

		public bool isPlaying => playing && (loop || duration <= 0 || Time.now - startedAt < duration);

		public void Play() {
			playing = true;
			startedAt = Time.now;
		}

		public void Stop() => playing = false;
	}
}
