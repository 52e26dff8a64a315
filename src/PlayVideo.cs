/*
 * Plays a video from Resources/Video on a RawImage, with its sound played through an AudioSource
 * that is added the first time it is needed, or shows a still image from Resources/Images. It
 * overlays a localised caption, chosen by playback time from the titles given to SetTitles. Play
 * and ShowImage activate the object, Stop deactivates it, and disabling the object runs Stop, so
 * Stop handles both manual and automatic cleanup. For non-looping video, Update raises OnFinished
 * once when the texture stops.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using com.lordelix.TIAD.UI;
using System;


namespace com.lordelix.TIAD
{
	public class PlayVideo : MonoBehaviour 
	{
		[SerializeField]
		private RawImage image;
		
		[SerializeField]
		private Text titleText;
		
		[SerializeField]
		private bool looping = true;
		
		/// <summary>
		/// Not serialized, so it can only be set from code; Update invokes it once per non-looping
		/// playback and then clears isPlaying.
		/// </summary>
		[NonSerialized]
		public Action OnFinished;
		
		private AudioSource audioSource;

		private bool isPlaying;
		private float startedPlayingTime;
		/// <summary>
		/// Period used to wrap the audio time for title lookup, taken from the videoLength passed
		/// to Play.
		/// </summary>
		private float loopTime;

		private List<HelpPageData.VideoTitle> VideoTitles;
		
		public void SetTitles(List<HelpPageData.VideoTitle> titles)
		{
			VideoTitles = titles;
		}

		public void Play(string video, float videoLength)
		{
			// Just to stop prefab gubbins highlighting stuff wrongly
			if(image.texture != null)
			{
				Stop();
			}

			gameObject.SetActive(true);
			
			MovieTexture texture = Resources.Load<MovieTexture>("Video/" + video);
			
			image.texture = texture;
			// A missing resource leaves the image blank and isPlaying false, so Update shows no
			// titles and raises no OnFinished.
			isPlaying = texture != null;
			
			if(texture != null)
			{
				loopTime = videoLength;
				
				// Stopping first rewinds a texture that has played before, so every Play starts
				// from the beginning.
				texture.Stop ();
				texture.Play ();
				texture.loop = looping;
   				startedPlayingTime = Time.time;					
				
				if(audioSource == null)
				{
					audioSource = gameObject.AddComponent<AudioSource>();
				}
				
				audioSource.clip = texture.audioClip;
				audioSource.loop = looping;
				audioSource.Play();
			}
			else 	
			if(audioSource != null)
			{
				audioSource.Stop();			
			}
			
			titleText.text = string.Empty;
		}
		
		public void ShowImage(string material)
		{
			// Just to stop prefab gubbins highlighting stuff wrongly
			if(image.texture != null)
			{
				Stop();
			}

			gameObject.SetActive(true);
			
			Texture texture = Resources.Load<Texture>("Images/" + material);
			
			image.texture = texture;
		}
		
		public void Stop()
		{
			MovieTexture texture = image.texture as MovieTexture;
			
			if(texture != null)
			{
				texture.Stop();
			}
			
			if(audioSource != null)
			{
				audioSource.Stop();			
			}
			
			isPlaying = false;
			
			gameObject.SetActive(false);
			
			titleText.text = string.Empty;
		}
		
		private void OnDisable()
		{
			Stop();
		}
				

		private void Update()
		{
			if(!looping)
			{
				if(isPlaying)
				{
					MovieTexture texture = image.texture as MovieTexture;
					
					if(texture != null)
					{
						if(!texture.isPlaying)
						{
							isPlaying = false;
							
							OnFinished?.Invoke();
						}
					}
				}
			}
			
			if(isPlaying && VideoTitles != null && VideoTitles.Count > 0)
			{
				// The audio time is wrapped by the length given to Play, so 25 s into a 10 s loop
				// gives 5 s. If several title ranges [StartTime, EndTime) contain that time, the
				// last one in the list wins.
				float time = audioSource.time % loopTime;
				
				HelpPageData.VideoTitle activeTitle = null;
				
				foreach(var title in VideoTitles)
				{
					if(title.StartTime <= time && time < title.EndTime)
					{
						activeTitle = title;
					}
				}
				
				if(activeTitle == null)
				{
					titleText.text = string.Empty;
				}
				else
				{
					titleText.text = LocalisationManager.GetLocalisedString(activeTitle.Text);
				}
			}
		}
	}
}
