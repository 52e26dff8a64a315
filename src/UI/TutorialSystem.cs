/*
 * Shows tutorial tooltip panels built from inspector configs, either free-standing or attached to
 * a TutorialMarker, and limits how often each one appears. A request must pass the user setting, a
 * three-minute per-session cooldown, a persistent per-type view count, a check that the same type
 * isn't already on screen, and filters on challenge mode, multiplayer and game state. Only then is
 * a panel instantiated and tracked. Update closes each panel after eight seconds through
 * HideTutorialMarker, which also counts views and stamps cooldowns. The counts live in a static
 * history that is loaded from XML in the persistent data folder on first Start and written back on
 * destroy.
 */
using UnityEngine;
using System.Collections.Generic;
using com.lordelix.TIAD.UI;
using System.IO;
using System.Xml.Serialization;


namespace com.lordelix.TIAD.UI
{
	public class TutorialSystem : MonoBehaviour 
	{
		/// <summary>
		/// Each entry's numeric value indexes TutorialHistory.ViewedTutorials, so saved counts stay
		/// matched to their types only while existing entries keep their positions.
		/// </summary>
		public enum TutorialEnum
		{
			None,
			Goal,
			LocalPlayer,
			TrapArrow,
			TrapBomb,
			TrapCoin,
			TrapFlipper,
			TrapBridge,
			TrapJump,
			TrapLava,
			TrapGhostBridge,
			TrapPit,
			TrapMovingSaw,
			TrapSawLauncher,
			TrapStationarySaw,
			TrapTimedPlatform,
			TrapWallSpikes,
			Coin,
			TrapAcid,
			TrapHiddenJump,
			TrapFireball,
			TrapTriIce,
			LobbyOnline,
			LobbyLocalMutliplayer,
			GameScoring,
			LocalMultiplayerHiddenTrapPlacement,
			BuildGameState,
			CharacterGameState,
			GainedSuperTrap,
			SuperTrapDescription,
			TrapHammer
		}
		
		/// <summary>
		/// One entry per tutorial type in the inspector array; GetTutorialConfig returns the first
		/// entry whose Type matches.
		/// </summary>
		[System.Serializable]
		public struct TutorialConfig
		{
			public TutorialEnum Type;
			[Multiline]
			public string TextString;
			[Multiline]
			public string ChallengeModeTextString;
			public string Title;
			public bool ChallengeMode;
			public bool Multiplayer;
			/// <summary>
			/// Null or empty lets the tutorial show in any game state.
			/// </summary>
			public GameController.GameState[] ValidStates;
			public Sprite ImageSprite;
		}
		
		[SerializeField]
		private TutorialPanel panelTemplate;
		
		[SerializeField]
		private TutorialConfig[] tutorials;
		
		/// <summary>
		/// Set in Start, so it is null until the first instance has started, and a later instance
		/// replaces it.
		/// </summary>
		public static TutorialSystem Instance {get ; private set;}
		
		// Remembers what things have been shown this session
		private List<ActiveTutorialData> activeTutorials = new List<ActiveTutorialData>();
		
		// to stop accidentally triggering lots of times when you swap between build and character times.
		private Dictionary<TutorialEnum, System.DateTime> lastViewedLocalHistory = new Dictionary<TutorialEnum, System.DateTime>();
		
		/// <summary>
		/// Pairs a live panel with how long it has been on screen; Update advances the time.
		/// </summary>
		class ActiveTutorialData
		{
			public TutorialPanel panel;
			public float shownTime;
		}

		/// <summary>
		/// Static, so the view counts are shared by all instances; Start loads them only while this
		/// is still null.
		/// </summary>
		private static TutorialHistory tutorialHistory;
		
		/// <summary>
		/// Seconds this instance has been updating; ShowingTutorials stays false for the first
		/// three.
		/// </summary>
		float time;

		void Start()
		{
			Instance = this;
			
			if(tutorialHistory == null)
			{
				LoadTutorialHistory();
			}
		}
		
		private void OnDestroy()
		{
			SaveTutorialHistory();
		}
		
		private static string GetTutorialPathString()
		{
			return Application.persistentDataPath + "/Tutorials.xml";
		}

		/// <summary>
		/// Any read or parse error is logged and replaced by an empty history, so a damaged file
		/// resets the counts instead of stopping startup.
		/// </summary>
		private static void LoadTutorialHistory ()
		{
			try 
			{
				if(File.Exists(GetTutorialPathString()))
				{
					System.Xml.Serialization.XmlSerializer serializer =new System.Xml.Serialization.XmlSerializer(typeof(TutorialHistory));
					
					using (StreamReader reader = new StreamReader (GetTutorialPathString ())) 
					{
						tutorialHistory = (TutorialHistory)serializer.Deserialize(reader);
						
						if(tutorialHistory == null)
						{
							tutorialHistory = new TutorialHistory();
						}
						else
						{
							// Resizing to the enum's length lets a file saved with fewer types
							// still load; the added slots start at zero, so new tutorials count as
							// unseen.
							if(tutorialHistory.ViewedTutorials.Length != System.Enum.GetNames(typeof(TutorialEnum)).Length)
							{
								System.Array.Resize(ref tutorialHistory.ViewedTutorials, System.Enum.GetNames(typeof(TutorialEnum)).Length);
							}
						}
					}
				}
				else
				{
					tutorialHistory = new TutorialHistory();
				}
			}
			catch(System.Exception e)
			{
				Debug.LogError(e.ToString());
				Debug.LogError("Error reading tutorial history data");
				tutorialHistory = new TutorialHistory();
			}
		}
		
		/// <summary>
		/// A failed write is only logged as a warning, so this session's counts are lost in that
		/// case.
		/// </summary>
		private static void SaveTutorialHistory ()
		{
			try
			{
				System.Xml.Serialization.XmlSerializer serializer =new System.Xml.Serialization.XmlSerializer(typeof(TutorialHistory));
				using (StreamWriter writer = new StreamWriter (GetTutorialPathString ())) 
				{
					serializer.Serialize(writer, tutorialHistory);
				}
			}
			catch
			{
				Debug.LogWarning("[TutorialSystem] Error saving tutorial history xml");
			}
		}

		/// <summary>
		/// Replaces the counts and writes them at once so every tutorial can show again; the
		/// in-session three-minute cooldowns are left as they are.
		/// </summary>
		public static void ResetTutorialHistory()
		{
			tutorialHistory = new TutorialHistory();

			SaveTutorialHistory();
		}

		void Update () 
		{
			time += Time.deltaTime;
			
			// Timeout for tutorial tooltips
			List<ActiveTutorialData> toHide = new List<ActiveTutorialData>();
			
			for(int i=0; i<activeTutorials.Count; ++i)
			{
				activeTutorials[i].shownTime += Time.deltaTime;
				
				if(activeTutorials[i].shownTime > 8)
				{
					toHide.Add(activeTutorials[i]);
				}
			}

			foreach(var hide in toHide)
			{
				HideTutorialMarker(hide.panel.ShowingTutorialType);
			}
		}
		
		/// <summary>
		/// Returns false outside Build and CharacterGame. With no GameController, only the
		/// three-second warm-up and screen visibility decide.
		/// </summary>
		public bool ShowingTutorials()
		{
			if(GameController.Instance != null)
			{
				GameController.GameState state = GameController.Instance.GetActiveState();
				
				if(state != GameController.GameState.CharacterGame && state != GameController.GameState.Build)
				{
					return false;
				}
			}

			return time > 3 && ScreenWipe.Instance.ScreenIsVisible;
		}
		
		bool AlreadyShowing(TutorialEnum tutorial)
		{
			foreach(var showing in activeTutorials)
			{
				if(showing.panel.ShowingTutorialType == tutorial)
				{
					return true;
				}
			}
			
			return false;
		}

		/// <summary>
		/// Caps visible marker tutorials at one; ShowTutorial does not use this check.
		/// </summary>
		bool CheckShowingTooManyTutorials()
		{
			return activeTutorials.Count >= 1;
		}
		
		bool ShouldShowTutorial(TutorialEnum type)
		{
			// check config disabled
			if(!Config.User.Misc.TutorialsEnabled)
			{
				return false;
			}

			//do not show a tutorial twice in 3 minutes!
			if(lastViewedLocalHistory.ContainsKey(type))
			{
				if((System.DateTime.UtcNow - lastViewedLocalHistory[type]).TotalMinutes < 3)
				{
					return false;
				}
			}
			
			// A type can show while its stored count is at most 2, so it is counted up to three
			// times; a count of 3 blocks it until the history is reset.
			return tutorialHistory.ViewedTutorials[(int)type] <= 2;
		}

		// For UI stuff like buttons that dont have a tutorial marker
		public bool ShowTutorial(TutorialEnum type)
		{
			// Check it hasnt already been shown
			if(!ShouldShowTutorial(type) || AlreadyShowing(type))
			{
				return false;
			}
			
			// An unknown type gets a fallback config with ChallengeMode and Multiplayer both
			// false. Whichever mode is active, one of the two checks below rejects it, so it never
			// shows.
			TutorialConfig config = GetTutorialConfig(type);
			
			// In challenge mode only show challenge mode tutorials
			if(!config.ChallengeMode && GameController.Instance.IsChallengeMode)
			{
				return false;
			}
			
			// Otherwise only show multiplayer tutorials
			if(!config.Multiplayer && !GameController.Instance.IsChallengeMode)
			{
				return false;
			}
			
			// Check game state
			if(config.ValidStates != null && config.ValidStates.Length > 0)
			{
				bool validState = false;
				
				for(int i=0; i<config.ValidStates.Length; ++i)
				{
					if(config.ValidStates[i] == GameController.Instance.GetActiveState()) 
					{
						validState = true;
						break;
					}
				}
				
				if(!validState)
				{
					return false;
				}
			}
			
			TutorialPanel panel = this.InstantiateTemplate(panelTemplate);
			// Passing null gives the panel no marker transform, unlike ShowTutorialMarker.
			panel.Show(config, null);
			
			ActiveTutorialData data = new ActiveTutorialData();
			data.panel = panel;
			data.shownTime = 0;
			activeTutorials.Add(data);
			
			return true;
		}

		public bool ShowTutorialMarker(TutorialMarker marker)
		{
			// Check it hasnt already been shown
			if(!ShouldShowTutorial(marker.Tutorial) || AlreadyShowing(marker.Tutorial))
			{
				// A marker whose tutorial is blocked or already visible is disabled; the later
				// refusals below leave it enabled.
				marker.enabled = false;
				return false;
			}

			// Dont show another if one is already visible
			if(CheckShowingTooManyTutorials())
			{
				return false;
			}
			
			TutorialConfig config = GetTutorialConfig(marker.Tutorial);
			
			// In challenge mode only show challenge mode tutorials
			if(!config.ChallengeMode && GameController.Instance.IsChallengeMode)
			{
				return false;
			}
			
			// Otherwise only show multiplayer tutorials
			if(!config.Multiplayer && !GameController.Instance.IsChallengeMode)
			{
				return false;
			}
			
			// Check game state
			if(config.ValidStates != null && config.ValidStates.Length > 0)
			{
				bool validState = false;
				
				for(int i=0; i<config.ValidStates.Length; ++i)
				{
					if(config.ValidStates[i] == GameController.Instance.GetActiveState()) 
					{
						validState = true;
						break;
					}
				}
				
				if(!validState)
				{
					return false;
				}
			}
			
			TutorialPanel panel = this.InstantiateTemplate(panelTemplate);
			panel.Show(config, marker.transform);
			
			ActiveTutorialData data = new ActiveTutorialData();
			data.panel = panel;
			data.shownTime = 0;
			activeTutorials.Add(data);
			
			return true;
		}
		
		/// <summary>
		/// Hides every tracked panel of the given type. Only a panel shown for more than one second
		/// counts as a view and starts the three-minute cooldown, so a panel closed at once is not
		/// counted.
		/// </summary>
		public void HideTutorialMarker(TutorialEnum type)
		{
			List<ActiveTutorialData> remove = new List<ActiveTutorialData>();
			
			foreach(var active in activeTutorials)
			{
				if(active.panel.ShowingTutorialType == type)
				{
					remove.Add(active);
					active.panel.Hide();
				}
			}
			
			foreach(var removed in remove)
			{
				if(removed.shownTime > 1)
				{
					lastViewedLocalHistory[removed.panel.ShowingTutorialType] = System.DateTime.UtcNow;
					tutorialHistory.ViewedTutorials[(int)removed.panel.ShowingTutorialType]++;
				}
				activeTutorials.Remove(removed);
			}
		}
		
		TutorialConfig GetTutorialConfig(TutorialEnum tutorial)
		{
			foreach(var config in tutorials)
			{
				if(config.Type == tutorial)
				{
					return config;
				}
			}
			
			return new TutorialConfig()
			{
				Type = TutorialEnum.None,
				TextString = "ERROR",
			};
		}
	}
}
