/*
 * Toggles the canvas group between hidden and visible with a half-second fade each time F4 is
 * pressed.
 */
using DG.Tweening;
using UnityEngine;
using com.lordelix.TIAD.UI;


public class UICanvasDisable : MonoBehaviour 
{
	[SerializeField]
	private CanvasGroup canvasGroup;
	
	private bool showing = true;
	
	public void Update()
	{
		if(Input.GetKeyDown(KeyCode.F4))
		{
			// Killing the running fade lets a quick second press reverse it from the current
			// alpha.
			canvasGroup.DOKill();
			canvasGroup.DOFade(showing ? 0.0f : 1.0f, 0.5f);
			
			showing = !showing;
		}
	}
}
