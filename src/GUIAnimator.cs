using UnityEngine;
using UnityEngine.UI;

// Fades a page's AnimationHandle in and out through its CanvasGroup.
public class GUIAnimator : MonoBehaviour
{
	// Alpha change per second.
	public float fadeSpeed = 5.0f;
	private bool fadeIn = true;

	public void DoFadeIn()
	{
		gameObject.SetActive (true);
		fadeIn = true;
	}

	public void DoFadeOut()
	{
		fadeIn = false;
	}

	void Update()
	{
		CanvasGroup canvasGroup = GetComponent<CanvasGroup> ();
		canvasGroup.alpha = Mathf.Clamp01 (canvasGroup.alpha + (fadeIn ? fadeSpeed : -fadeSpeed) * Time.deltaTime);

		// Deactivate once faded out.
		if (!fadeIn && canvasGroup.alpha <= 0.0f)
			gameObject.SetActive (false);
	}
}
