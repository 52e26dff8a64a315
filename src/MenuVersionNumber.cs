/*
 * Shows "Version " followed by VersionNumber.Current in the Text component on the same object once
 * the scene starts.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace com.lordelix.TIAD {
	public class MenuVersionNumber : MonoBehaviour {
		// Use this for initialization
		void Start () {
			string displayText = "Version " + VersionNumber.Current;
			GetComponent<Text>().text = displayText;
		}
	}
}
