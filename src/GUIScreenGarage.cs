using UnityEngine;

public class GUIScreenGarage : GUIPage
{
	// Set when the garage was opened from the cars page.
	[HideInInspector]
	public bool backToCars = false;
}
