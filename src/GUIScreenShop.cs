/*
 * A shop page that remembers which page opened it and shows exactly one of its two tabs at a time.
 */
using UnityEngine;

public class GUIScreenShop : GUIPage
{
	[Header("Shop tabs")]
	public GameObject coinsTab;
	public GameObject cashTab;

	// The page the shop was opened from.
	[HideInInspector]
	public GameObject previousPage;

	public void FadeIn(GameObject previousPage)
	{
		this.previousPage = previousPage;
		FadeIn ();
	}

	public void SelectCoinsShop()
	{
		coinsTab.SetActive (true);
		cashTab.SetActive (false);
	}

	public void SelectCashShop()
	{
		coinsTab.SetActive (false);
		cashTab.SetActive (true);
	}
}
