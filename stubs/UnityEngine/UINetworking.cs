// Stand-in for the Unity engine: the networking attribute and component the scripts name (UnityEngine.Networking).
using System;

namespace UnityEngine.Networking {
	// The channel a networked class sends on; nothing sends over the network here.
	[AttributeUsage(AttributeTargets.Class)]
	public class NetworkSettingsAttribute : Attribute {
		public int channel = 0;
	}

	// Marks a place where a player may spawn; the scripts find these with FindObjectsOfType.
	public class NetworkStartPosition : MonoBehaviour { }
}
