using UnityEngine;

// A page that fades in and out through its AnimationHandle: top bar, bottom bar, effects window, menus.
public class GUIPage : MonoBehaviour
{
	// Hidden references
	[HideInInspector]
	public GUIAnimator animator;

	void Awake()
	{
		animator = transform.Find ("AnimationHandle").GetComponent<GUIAnimator> ();
	}

	public void FadeIn()
	{
		animator.DoFadeIn ();
	}

	public void FadeOut()
	{
		animator.DoFadeOut ();
	}
}
