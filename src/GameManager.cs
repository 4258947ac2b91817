using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

public class GameManager : MonoBehaviour
{
	// The scene's shared UI.
	[Serializable]
	public class GUIElements
	{
		public GameObject inputBlocker;
		public GUIScreenShop shopView;
		public GUIScreenGarage garageView;
		public GUIPage topBar;
		public GUIPage bottomBar;
		public GUIPage effectsBGWindow;
		public GameObject lastOpenedPage;
		public float lastScrollerPosition;
		public Text textCoins;
		public Text textCash;
		public GUIScreenCars carsView;
	}

	public static GameManager Instance;

	[Header("Cars")]
	public List<GameObject> availableCars = new List<GameObject> ();

	[Header("Uses each part takes before it is worn out")]
	public float resistance_grip;
	public float resistance_susp;
	public float resistance_accel;
	public float resistance_brake;
	public float resistance_speed;

	public GUIElements guiElements = new GUIElements ();

	void Awake()
	{
		Instance = this;
	}

	void Start()
	{
		// A new player gets the first car in its first paint.
		if (string.IsNullOrEmpty (ObscuredPrefs.GetString ("user_cars")))
		{
			Car firstCar = availableCars [0].GetComponent<Car> ();
			guiElements.carsView.AddCar (firstCar.ID, firstCar.availablePaints [0].ID);
			ObscuredPrefs.SetString ("user_selectedCar", firstCar.ID);
			ObscuredPrefs.SetString ("user_selectedPaint", firstCar.availablePaints [0].ID);
		}

		RefreshCoins ();
		RefreshCash ();
	}

	// The user's data of that car, or null when the car is not owned.
	public Hashtable GetUserCarByID(string carId)
	{
		Hashtable userCars = (Hashtable)JSON.JsonDecode (ObscuredPrefs.GetString ("user_cars"));
		if (userCars == null)
			return null;
		return (Hashtable)userCars [carId];
	}

	// The share of a part that is worn, from 0 to 1.
	public float ConvertUsageValue(int usage, int resistance)
	{
		return Mathf.Clamp01 ((float)usage / resistance);
	}

	public int GetPlayerLevel()
	{
		return ObscuredPrefs.GetInt ("user_level");
	}

	public void Log(string message)
	{
		Debug.Log (message);
	}

	public void RefreshCoins()
	{
		guiElements.textCoins.text = ObscuredPrefs.GetInt ("user_coins").ToString ("N0");
	}

	public void RefreshCash()
	{
		guiElements.textCash.text = ObscuredPrefs.GetInt ("user_cash").ToString ("N0");
	}

	// Calls the action when the back key is pressed while that page is shown.
	public void HandleAndroidBackButton(GUIAnimator animator, Action action)
	{
		if (Input.GetKeyDown (KeyCode.Escape) && animator.gameObject.activeSelf)
			action ();
	}

	public void DisableShadows()
	{
		QualitySettings.shadows = ShadowQuality.Disable;
	}

	public void EnableShadows()
	{
		QualitySettings.shadows = ShadowQuality.All;
	}
}
