using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Car showroom and garage page: browses GameManager.Instance.availableCars, shows a rotating 3D
/// copy of the chosen car, and handles buying, painting and selecting it.
/// </summary>
public class GUIScreenCars : MonoBehaviour
{
	/// <summary>
	/// Tells Purchase and PreparePurchaseButton whether the price and the stored item come from the
	/// car or from its paint.
	/// </summary>
	public enum PurchaseType
	{
		Car,
		Paint
	}

	// Hidden references
	[HideInInspector]
	public GameObject animationHandle;
	[HideInInspector]
	public GUIAnimator animator;
	[HideInInspector]
	private Camera UICamera;

	// Behaviour container that holds the transform's rotation speed along the Y axis.
	[HideInInspector]
	private float deltaCarRotation = 0.5f;
	/// <summary>
	/// Keeps the last spin speed so the slowdown after a touch continues from frame to frame.
	/// </summary>
	[HideInInspector]
	private float oldDeltaCarRotation = 0.5f;

	// Inspector-set references
	[Header("UI elements")]
	public Image carBorder;
	public Transform paintThumbnailsContainer;
	public GameObject ownedCarStatusBar;
	public GameObject paintThumbnail;
	public GameObject buttonSelectPrevious;
	public GameObject buttonSelectNext;

	[Header("3D UI parts")]
	public Transform UI3DRays_1;
	public Transform UI3DRays_2;
	public Transform carPivot;
	public GameObject carShadow;
	public GameObject spotLights;
	public GameObject UICamera3D;
	public Material carUI;
	public Material carUILocked;
	public Material UI3DRaysMaterial;

	[Header("Car ownership status")]
	public RectTransform statusSquare;
	public RectTransform statusSquareCenter;
	public GameObject statusImageSelected;
	public GameObject statusImageLock;
	public GameObject statusImageCoin;
	public GameObject statusImageCash;
	public GameObject statusImageIAP;
	public GameObject statusImageOwned;

	[Header("Backgrounds")]
	public GameObject backgroundGarage;
	public GameObject backgroundShowroom;

	[Header("Car data texts")]
	public Text textCarTitle;
	public Text textPaintTitle;
	public Text textCarEnergy;
	public Text textCarRepair;

	[Header("Car stats")]
	public Sprite tick_on;
	public Sprite tick_off;
	public Transform gripContainer;
	public Transform suspsContainer;
	public Transform accelContainer;
	public Transform brakeContainer;
	public Transform speedContainer;
	[Header("Usage buttons")]
	public CanvasGroup buttonBuyCanvas;
	private float buyButtonAnimPercent = 0.0f;
	private bool fadeInBuyButton = false;
	public GameObject buttonSelected;
	public GameObject buttonUse;
	public GameObject buttonPrice;
	public GameObject buttonLocked;
	public GameObject buttonBuy;
	public GameObject priceIcon;
	public GameObject priceIconCoins;
	public GameObject priceIconCash;
	public GameObject purchaseCarIcon;
	public GameObject purchasePaintIcon;
	public Button buttonBuyComponent;
	public Text textPriceButton;

	[Header ("Texts")]
	public Text textPageTitle;
	public Text textWheels;
	public Text textSuspension;
	public Text textBrakes;
	public Text textAcceleration;
	public Text textSpeed;
	public Text textUse;
	public Text textSelected;
	public Text textBuy;
	public Text textLocked;
	public Text textCharacteristics;

	[Header ("Transform Garage View")]
	public RectTransform garageView;

	// Module references
	private int currentSelectionIndex = 0;
	private Car selectedCar;
	private Car.Paint selectedPaint;
	private Hashtable selectedCarData;

	/// <summary>
	/// The camera is looked up by the exact object name "UIcamera"; renaming that object breaks
	/// touch hit-testing in Update.
	/// </summary>
	void Start()
	{
		UICamera = GameObject.Find ("UIcamera").GetComponent<Camera>();
		Localize ();
	}

	void Localize()
	{
		textPageTitle.text = LanguageManager.Instance.GetLocalizedString ("pr_cars_title");
		textWheels.text = LanguageManager.Instance.GetLocalizedString ("pr_label_wheels");
		textSuspension.text = LanguageManager.Instance.GetLocalizedString ("pr_label_suspension");
		textBrakes.text = LanguageManager.Instance.GetLocalizedString ("pr_label_brakes");
		textAcceleration.text = LanguageManager.Instance.GetLocalizedString ("pr_label_acceleration");
		textSpeed.text = LanguageManager.Instance.GetLocalizedString ("pr_label_speed");
		textUse.text = LanguageManager.Instance.GetLocalizedString ("pr_user_use").ToUpper();
		textSelected.text = LanguageManager.Instance.GetLocalizedString ("pr_label_gotogarage").ToUpper();
		textLocked.text = LanguageManager.Instance.GetLocalizedString ("locked").ToUpper();
		textBuy.text = LanguageManager.Instance.GetLocalizedString ("buy").ToUpper();
		textCharacteristics.text = LanguageManager.Instance.GetLocalizedString ("pr_garage_features").ToUpper();
	}

	void Awake()
	{
		// Find references to required components.
		animationHandle = transform.Find ("AnimationHandle").gameObject;
		animator = animationHandle.GetComponent<GUIAnimator> ();
	}

	/// <summary>
	/// Runs only while the animated page is active, so the buy-button fade and the rays stop when
	/// the page is hidden.
	/// </summary>
	void FixedUpdate()
	{
		if (!animator.gameObject.activeInHierarchy)
			return;

		statusSquare.position = statusSquareCenter.position;

		// Control the 'Buy' button behaviour.
		if (fadeInBuyButton) 
		{
			// Steps of 0.1 per fixed step give ten fixed steps between fully hidden and fully
			// shown.
			buyButtonAnimPercent += 0.1f;
		} 
		else 
		{
			buyButtonAnimPercent -= 0.1f;
		}
		buyButtonAnimPercent = Mathf.Clamp01 (buyButtonAnimPercent);
		buttonBuyCanvas.alpha = Mathf.SmoothStep (0, 1, buyButtonAnimPercent);

		// The button is deactivated only at 0, and it stays non-interactive until 0.95, so it
		// cannot be clicked halfway through a fade.
		if (buyButtonAnimPercent <= 0.0f) 
		{
			buttonBuy.SetActive (false);
		} 
		else if (buyButtonAnimPercent < 0.95f) 
		{
			if (buttonBuyCanvas.interactable)
				buttonBuyCanvas.interactable = false;
		} 
		else 
		{
			if (!buttonBuyCanvas.interactable)
				buttonBuyCanvas.interactable = true;
		}

		// Animate 3D rays
		if (UI3DRays_1.gameObject.activeInHierarchy) 
		{
			// The rays spin only while PurchaseAnimation has them active.
			UI3DRays_1.localEulerAngles += new Vector3 (0.0f, 0.0f, 1.5f);
		}
		if (UI3DRays_2.gameObject.activeInHierarchy) 
		{
			UI3DRays_2.localEulerAngles -= new Vector3 (0.0f, 0.0f, -1.0f);
		}
	}

	/// <summary>
	/// Child 0 is the page content; without this check touches and the back button would act while
	/// the page is closed.
	/// </summary>
	void Update()
	{
		if (!transform.GetChild (0).gameObject.activeSelf)
			return;

		// Touch handling.
		if (Input.touchCount > 0 && RectTransformUtility.RectangleContainsScreenPoint (garageView, UICamera.ScreenToWorldPoint(Input.GetTouch(0).position), null)) 
		{
			// Calculate the current frame's distance the finger has moved.
			// Take that distance and make it relative to the screen width.
			oldDeltaCarRotation = deltaCarRotation;
			// A touch drag sets the spin directly from the finger's horizontal pixel delta, capped
			// at ±35 so a fast swipe cannot spin the car too hard.
			deltaCarRotation = Mathf.Clamp(Input.GetTouch(0).deltaPosition.x, -35f, 35f);
		}
		else 
		{
			// With no touch, the speed moves 0.5 per frame toward a resting value of 0.5 from
			// either side. For example, 35 reaches 0.5 after 69 frames, and -3 reaches it after 7.
			deltaCarRotation = oldDeltaCarRotation;
			if (deltaCarRotation >= 0.5f) 
			{
				deltaCarRotation -= 0.5f;
				deltaCarRotation = Mathf.Clamp (deltaCarRotation, 0.5f, Mathf.Infinity);
			}
			else
			{
				deltaCarRotation += 0.5f;
				deltaCarRotation = Mathf.Clamp (deltaCarRotation, Mathf.NegativeInfinity, 0.5f);
			}
			// The rotation below turns the speed into degrees per second times 20: the resting 0.5
			// gives 10°/s and a full 35 gives 700°/s.
			oldDeltaCarRotation = deltaCarRotation;
		}

		// Apply the distance the mouse pointer has moved as a transform rotation value.
		// The value also has to be multiplied by Time.deltatime to have smooth motion.
		carPivot.transform.localEulerAngles += new Vector3(0, -deltaCarRotation * Time.deltaTime * 20f, 0);

		// Android back button handling
		GameManager.Instance.HandleAndroidBackButton (animator, () => GoBack ());
	}

	/// <summary>
	/// If the stored car ID matches no available car, ShowCar is not called and the page keeps what
	/// it showed before.
	/// </summary>
	void InitCarAndSelection()
	{
		// Get previously selected car
		string currentCarId = ObscuredPrefs.GetString ("user_selectedCar");
		string selectedPaintId = ObscuredPrefs.GetString ("user_selectedPaint");

		// Search for that car index
		for(int i = 0; i < GameManager.Instance.availableCars.Count; i++)
		{
			GameObject car = GameManager.Instance.availableCars[i];
			Car carComponent = car.GetComponent<Car> ();
			
			if (carComponent.ID == currentCarId) {
				currentSelectionIndex = i;
				ShowCar (currentCarId, selectedPaintId);
				return;
			}
		}
	}

	/// <summary>
	/// There is no wrap-around: at either end the click sound plays and nothing else changes.
	/// </summary>
	public void SelectOtherCar(bool forward)
	{
		AkSoundEngine.PostEvent ("click_play", GameManager.Instance.gameObject);
		
		if (forward) 
		{
			if (currentSelectionIndex < GameManager.Instance.availableCars.Count - 1) 
			{
				currentSelectionIndex++;
			} 
			else 
			{
				return;
			}
		} 
		else 
		{
			if (currentSelectionIndex > 0) 
			{
				currentSelectionIndex--;
			} 
			else 
			{
				return;
			}
		}

		string selectedCarId = GameManager.Instance.availableCars[currentSelectionIndex].GetComponent<Car> ().ID;

		// A null paint lets ShowCar choose the default paint for the new car.
		ShowCar (selectedCarId, null);
	}

	/// <summary>
	/// Rebuilds the whole page for one car. The paint is chosen in this order: the explicit
	/// paintId, then the stored selected paint, then the first owned paint, then the first paint in
	/// the list.
	/// </summary>
	private void ShowCar(string carId, string paintId)
	{
		string currentlySelectedCar = ObscuredPrefs.GetString("user_selectedCar");
		string currentlySelectedPaint = ObscuredPrefs.GetString("user_selectedPaint");

		// Disable prev or next buttons
		if (currentSelectionIndex < GameManager.Instance.availableCars.Count - 1)
			buttonSelectNext.SetActive (true);
		else
			buttonSelectNext.SetActive (false);
		
		if (currentSelectionIndex > 0)
			buttonSelectPrevious.SetActive (true);
		else
			buttonSelectPrevious.SetActive (false);

		// The old model and thumbnails are removed before anything new is built, so repeated calls
		// do not stack models.
		selectedPaint = null;
		// Clean earlier created car model.
		CleanCarModel ();
		// Clear all paint thumbnails.
		ClearPaintThumbnails ();

		selectedCar = null;
		foreach (GameObject car in GameManager.Instance.availableCars) {
			Car carComponent = car.GetComponent<Car> ();
			if (carComponent.ID == carId) {
				selectedCar = carComponent;
				break;
			}
		}

		// Gets whether this car and paint is owned by the player.
		bool isCarOwned = false;
		selectedCarData = GameManager.Instance.GetUserCarByID(selectedCar.ID);
		if (selectedCarData != null)
			isCarOwned = true;

		if (!string.IsNullOrEmpty (paintId)) {
			foreach (Car.Paint paint in selectedCar.availablePaints)
				if (paint.ID == paintId)
					selectedPaint = paint;
		}

		if (selectedPaint == null)
		{
			bool optimalPaintFound = false;
			foreach (Car.Paint paint in selectedCar.availablePaints)
			{
				// Grab the first paint.
				if (selectedPaint == null)
					selectedPaint = paint;

				if (isCarOwned && !optimalPaintFound) 
				{
					ArrayList paintList = (ArrayList)selectedCarData ["paints"];
					foreach (string pID in paintList)
						if (pID == paint.ID) {
							selectedPaint = paint;
							optimalPaintFound = true;
							break;
						}
				}

				// The stored selected paint ends the search, so it wins over the owned paint found
				// earlier.
				if (paint.ID == currentlySelectedPaint)
				{
					selectedPaint = paint;
					break;
				}
			}
		}

		// Independent of whether car is owned, if current paint is owned already, change it accordingly.
		bool isPaintOwned = false;
		// On the car that is already selected, viewing an owned paint saves that paint as selected
		// at once.
		if (isCarOwned) 
		{
			ArrayList paintList = (ArrayList)selectedCarData ["paints"];
			foreach (string pID in paintList) 
			{
				if (pID == selectedPaint.ID) 
				{
					isPaintOwned = true;
					if (selectedCar.ID == ObscuredPrefs.GetString ("user_selectedCar")) {
						ObscuredPrefs.SetString ("user_selectedPaint", pID);
						currentlySelectedPaint = pID;
					}
					break;
				}
			}
		}

		if (selectedCar == null) 
		{
			GameManager.Instance.Log("Cannot find car id '" + carId + "'; id is wrong or car doesn't exist.");
			return;
		}

		// Apply the car stats.
		ApplyCarStat (gripContainer, selectedCar.steer);
		ApplyCarStat (suspsContainer, selectedCar.suspensions);
		ApplyCarStat (accelContainer, selectedCar.acceleration);
		ApplyCarStat (brakeContainer, selectedCar.brake);
		ApplyCarStat (speedContainer, selectedCar.speed);

		// Disable all statuses and car buttons and modifiers.
		buttonBuy.SetActive(false);
		buttonPrice.SetActive(false);
		buttonSelected.SetActive(false);
		buttonUse.SetActive(false);
		buttonLocked.SetActive(false);

		priceIcon.SetActive(false);
		priceIconCoins.SetActive(false);
		priceIconCash.SetActive(false);
		purchaseCarIcon.SetActive(false);
		purchasePaintIcon.SetActive(false);

		ownedCarStatusBar.SetActive(false);
		statusImageCash.SetActive(false);
		statusImageCoin.SetActive(false);
		statusImageSelected.SetActive(false);
		statusImageLock.SetActive(false);
		statusImageIAP.SetActive(false);
		statusImageOwned.SetActive(false);

		backgroundGarage.SetActive (false);
		backgroundShowroom.SetActive (false);

		spotLights.SetActive (false);

		// Set status walls accordingly.
		if (isCarOwned) 
		{
			textPaintTitle.text = selectedPaint.paintName;
			textCarTitle.text = selectedCar.title;
			
			ownedCarStatusBar.SetActive (true);
			GeneratePaintThumbnails (selectedCar.availablePaints);	// Generate paint thumbnails.
			backgroundGarage.SetActive (true);
			
			LoadCarModel (carId, selectedPaint.ID, false);
			carBorder.color = new Color (1, 0.66f, 0.0f, 1);
			
			// JSON decoding yields numbers as double. Unboxing directly to int would throw, so
			// each value is unboxed to double first.
			int totalSetup = (int)(double)selectedCarData["setup_grip"]
				+ (int)(double)selectedCarData["setup_susp"]
					+ (int)(double)selectedCarData["setup_accel"]
						+ (int)(double)selectedCarData["setup_brake"]
							+ (int)(double)selectedCarData["setup_speed"];
			textCarEnergy.text = totalSetup.ToString("N0");
			
			float totalUsageNumber = GameManager.Instance.ConvertUsageValue((int)(double)selectedCarData["usage_grip"], (int)GameManager.Instance.resistance_grip)
				+ GameManager.Instance.ConvertUsageValue((int)(double)selectedCarData["usage_susp"], (int)GameManager.Instance.resistance_susp)
					+ GameManager.Instance.ConvertUsageValue((int)(double)selectedCarData["usage_accel"], (int)GameManager.Instance.resistance_accel)
						+ GameManager.Instance.ConvertUsageValue((int)(double)selectedCarData["usage_brake"], (int)GameManager.Instance.resistance_brake)
							+ GameManager.Instance.ConvertUsageValue((int)(double)selectedCarData["usage_speed"], (int)GameManager.Instance.resistance_speed);
			// Five usage values are averaged, clamped to 0..1 and shown as a percentage. For
			// example, a sum of 4.0 shows "80%".
			textCarRepair.text = (Mathf.Clamp01(totalUsageNumber / 5.0f) * 100.0f).ToString("N0") + "%";
			
			// Check if car is the selected one.
			if (carId == currentlySelectedCar) 
			{
				// Set statuses to selected.
				statusImageSelected.SetActive(true);
				
				// Check if paint is also selected.
				if (selectedPaint.ID == currentlySelectedPaint) 
				{
					buttonSelected.SetActive (true);
					spotLights.SetActive(true);
				}
				else 
				{
					// Because of the sync above, this branch is reached only when the viewed paint
					// of the selected car is not owned.
					buttonPrice.SetActive(true);
					PreparePurchaseButton (PurchaseType.Paint, selectedPaint.buyMode, selectedPaint.price);
				}
			} 
			else
			{
				// Set statuses to 'owned', because this is Element of User's collection.
				statusImageOwned.SetActive(true);
				
				// Check if paint is owned too, cause previous if was false.
				if (isPaintOwned) 
				{
					buttonUse.SetActive(true);
				} 
				else 
				{
					buttonPrice.SetActive(true);
					PreparePurchaseButton (PurchaseType.Paint, selectedPaint.buyMode, selectedPaint.price);
				}
			}
		} 
		else
		{
			backgroundShowroom.SetActive (true);

			carBorder.color = new Color (0.44f, 0.54f, 0.62f, 1);
			 
			// While the player level is below unlockLevel, the car shows in the locked material,
			// with no thumbnails and no price.
			if (GameManager.Instance.GetPlayerLevel () < selectedCar.unlockLevel) 
			{
				// Car is not owned and User is not able to buy it yet.
				LoadCarModel (carId, selectedPaint.ID, true);
				buttonLocked.SetActive (true);
				statusImageLock.SetActive (true);
				
				textPaintTitle.text = "";
				textCarTitle.text = string.Format (LanguageManager.Instance.GetLocalizedString ("pr_user_unlockat_1p"), selectedCar.unlockLevel.ToString ());
			} 
			else 
			{
				// Car is not owned, but User is able to buy it.
				GeneratePaintThumbnails (selectedCar.availablePaints);
				LoadCarModel (carId, selectedPaint.ID, false);
				textPaintTitle.text = selectedPaint.paintName;
				textCarTitle.text = selectedCar.title;
				buttonPrice.SetActive (true);
				
				switch (selectedCar.buyMode) 
				{
					case Car.BuyMode.Coins:	// Set status to Coins.
						statusImageCoin.SetActive (true);
						break;
					
					case Car.BuyMode.Cash:	// Set status to Cash.
						statusImageCash.SetActive (true);
						break;
					
					case Car.BuyMode.iAP:	// Set status to iAP, in order to buy.
						statusImageIAP.SetActive (true);
						break;
				}

				GameManager.Instance.Log ("Selected car price" + selectedCar.price);
				PreparePurchaseButton(PurchaseType.Car, selectedCar.buyMode, selectedCar.price);
			}
		}
	}

	/// <summary>
	/// The container must have at least 9 children, each with an Image as its first child. A value
	/// of 4 lights ticks 0–3, values ≤0 light none, and values ≥9 light all nine.
	/// </summary>
	private void ApplyCarStat(Transform container, int value)
	{
		for (int i = 0; i < 9; i++) 
		{
			Image tickImage = container.GetChild (i).GetChild (0).GetComponent<Image> ();
			
			if (i < value)
			{
				tickImage.sprite = tick_on;
			}
			else 
			{
				tickImage.sprite = tick_off;
			}
		}
	}

	// Destroy created paint thumbnails by GeneratePaintThumbnails
	private void ClearPaintThumbnails()
	{
		// Destroy takes effect at the end of the frame, so the old children remain under the
		// container until then.
		foreach(Transform child in paintThumbnailsContainer)
		{
			Destroy (child.gameObject);
		}
	}

	// Generate thumbnails for each paint.
	private void GeneratePaintThumbnails(Car.Paint[] paintList)
	{
		ClearPaintThumbnails ();
		
		// Owned paints come from the saved "user_cars" JSON, not from selectedCarData.
		Hashtable userCars = (Hashtable)JSON.JsonDecode (ObscuredPrefs.GetString ("user_cars"));

		// Index paint list
		foreach (Car.Paint paint in paintList) 
		{
			// Prepare generation for every paint thumbnail in array.
			bool isPaintOwned = false;
			// A paint counts as owned if any of the user's cars lists its ID.
			foreach(Hashtable userCar in userCars.Values)
			{
				if (isPaintOwned)
					break;
				ArrayList paintItems = (ArrayList)userCar ["paints"];
				foreach (string ownedPaintID in paintItems)
				{
					if (ownedPaintID == paint.ID) 
					{
						isPaintOwned = true;
						break;
					}
				}
			}

			// Skip hidden paints that are not owned.
			if (paint.hidden && !isPaintOwned)
				continue;

			// Instantiates a prefab of a statuswall container.
			GameObject paintThumb = Instantiate (paintThumbnail, paintThumbnailsContainer);
			paintThumb.transform.localScale = Vector3.one;
			// Get references of every element inside the prefab.
			paintThumb.transform.Find ("PaintColor_1").GetComponent<Image> ().color = new Color (
				paint.mainColor.r, paint.mainColor.g, paint.mainColor.b, 1.0f
			);
			paintThumb.transform.Find ("PaintColor_2").GetComponent<Image> ().color = new Color (
				paint.secondaryColor.r, paint.secondaryColor.g, paint.secondaryColor.b, 1.0f
			);
			if (!isPaintOwned)
				paintThumb.transform.Find ("Checkmark").gameObject.SetActive (false);

			// The selected paint's thumbnail gets no button, so clicking it does not trigger a
			// rebuild.
			if (selectedPaint.ID == paint.ID) {
				// Enable currently selected tag.
				paintThumb.transform.Find("GlassIdle").gameObject.SetActive(false);
				paintThumb.transform.Find("ButtonArea").gameObject.SetActive(false);
			}
			else
			{
				// Disable currently selected tag.
				paintThumb.transform.Find("GlassSelected").gameObject.SetActive(false);

				// Implement a listener to the button to select this paint.
				paintThumb.transform.Find("ButtonArea").GetComponent<Button>().onClick.AddListener(() => 
					{
						AkSoundEngine.PostEvent ("click_play", GameManager.Instance.gameObject);
						// Each listener captures its own paint from this iteration and rebuilds
						// the page with that paint.
						ShowCar(selectedCar.ID, paint.ID);
					});
			}
		}
	}

	// Generate 3D model for Animation and fill it with the corresponding car.
	private void LoadCarModel(string carId, string paintId, bool locked)
	{
		// Only matching cars are instantiated, so a wrong carId shows no model.
		foreach (GameObject car in GameManager.Instance.availableCars) 
		{
			Car carComponent = car.GetComponent<Car> ();
			
			if (carComponent.ID == carId) 
			{
				// Generate 3D
				GameObject carModel = Instantiate (car, carPivot);
				// The copy and its shadow are put on layer 18, both set in this method.
				carModel.layer = 18;
				carModel.transform.localPosition = Vector3.zero;
				carModel.transform.localScale = Vector3.one;
				carModel.transform.localEulerAngles = new Vector3 (0.0f, 155.0f, 0.0f);

				foreach (Transform child in carModel.transform) 
				{
					// All children of the copy are removed before the shadow is added, so the
					// shadow is not among them.
					Destroy (child.gameObject);
				}

				// Generate car shadow model
				GameObject shadowModel = Instantiate (carShadow, carModel.transform);
				shadowModel.layer = 18;
				shadowModel.transform.localPosition = new Vector3 (0.0f, 0.0f, 0.01f);
				shadowModel.transform.localEulerAngles = new Vector3 (90.0f, 0.0f, -90.0f);
				shadowModel.transform.localScale = new Vector3 (4.075f, 3.96f, 1.0f);

				// Set paint
				Renderer carModelRenderer = carModel.GetComponent<Renderer> ();
				if (locked) {
					carModelRenderer.material = carUILocked;
				} else {
					// Reading Renderer.material gives this renderer its own material copy, so the
					// texture set below does not change the carUI asset.
					carModelRenderer.material = carUI;

					foreach (Car.Paint paint in carComponent.availablePaints) 
					{
						if (paint.ID == paintId) 
						{
							carModelRenderer.material.mainTexture = paint.paintMaterial.mainTexture;
						}
					}
				}

				// Destroy script component
				Destroy (carModel.GetComponent<Car> ());
			}
		}
	}

	// Call this in order to clean up the 3D instantiated model of the car.
	private void CleanCarModel()
	{
		// Destroy is deferred, so the old model stays under carPivot until the frame ends.
		foreach (Transform child in carPivot) 
		{
			Destroy (child.gameObject);
		}

		// This frees assets that no longer have references, including material copies made for
		// earlier models.
		Resources.UnloadUnusedAssets ();
	}

	// Show correct purchase method. Coins, iAP or Cash.
	private void PreparePurchaseButton(PurchaseType type, Car.BuyMode buyMode, string amount)
	{
		// Clearing first keeps exactly one purchase handler on the shared button.
		buttonBuyComponent.onClick.RemoveAllListeners ();
		
		switch (type) 
		{
			case PurchaseType.Car:
				purchaseCarIcon.SetActive (true);
				// The lambda reads selectedCar and selectedPaint when clicked, not when the button
				// is prepared.
				buttonBuyComponent.onClick.AddListener (() => { Purchase (selectedCar.ID, selectedPaint.ID, PurchaseType.Car); });
				break;
			
			case PurchaseType.Paint:
				purchasePaintIcon.SetActive (true);
				buttonBuyComponent.onClick.AddListener (() => { Purchase (selectedCar.ID, selectedPaint.ID, PurchaseType.Paint); });
				break;
		}

		switch (buyMode)
		{
			case Car.BuyMode.Coins:	// Set Coins icon.
				priceIcon.SetActive(true);
				priceIconCoins.SetActive(true);
				// For Coins and Cash, amount must be an integer string, or Int32.Parse throws.
				textPriceButton.text = Int32.Parse(amount).ToString("N0");
				break;
			
			case Car.BuyMode.Cash:	// Set Cash icon.
				priceIcon.SetActive(true);
				priceIconCash.SetActive(true);
				textPriceButton.text = Int32.Parse(amount).ToString("N0");
				break;
			
			case Car.BuyMode.iAP:	// Set iAP icon.
				priceIcon.SetActive(false);
				// For iAP, amount is passed to PurchaseManager as a product key, and the price
				// text comes from there.
				textPriceButton.text = PurchaseManager.Instance.GetPriceForProduct(amount);
				break;
		}
	}
	
	public void Purchase(string carId, string paintId, PurchaseType type)
	{
		// Methods called by Invoke are looked up by name, so renaming RevertToPriceButton breaks
		// this silently.
		CancelInvoke("RevertToPriceButton");
		Invoke("RevertToPriceButton", 0.5f);
		AkSoundEngine.PostEvent ("click_play", GameManager.Instance.gameObject);
		
		Car.BuyMode buyMode = Car.BuyMode.Coins;
		string price = "0";
		
		if (type == PurchaseType.Car) 
		{
			buyMode = selectedCar.buyMode;
			price = selectedCar.price;
		} 
		else if (type == PurchaseType.Paint)
		{
			buyMode = selectedPaint.buyMode;
			price = selectedPaint.price;
		}
		
		switch (buyMode) 
		{
			case Car.BuyMode.Coins:
				// If coins are short, the player is sent to the coins shop and nothing is saved or
				// granted.
				if (ObscuredPrefs.GetInt ("user_coins") < Int32.Parse (price)) 
				{
					// Not enough money - Take user to earn coins page.
					SelectCoins();
					return;	// Propagate nothing.
				}

				ObscuredPrefs.SetInt ("user_coins", ObscuredPrefs.GetInt ("user_coins") - Int32.Parse (price));
				break;
			
			case Car.BuyMode.Cash:
				if (ObscuredPrefs.GetInt ("user_cash") < Int32.Parse (price)) 
				{
					// Not enough money - Take user to the cash page.
					SelectCash();
					return;	// Propagate nothing.
				}
			
				// A cash purchase also records a negative local transaction with the backend
				// manager.
				ObscuredPrefs.SetInt ("user_cash", ObscuredPrefs.GetInt ("user_cash") - Int32.Parse (price));

				// Creates a local Transaction in correspondence to what the user just made.
				BackendManager.Instance.GenerateLocalTransaction(-Int32.Parse(price));

				break;
			
			// No balance is checked or deducted here for iAP.
			case Car.BuyMode.iAP:
				break;
		}
		
		// Purchase successful, add to User data.
		if (type == PurchaseType.Car) 
		{
			// The car is saved before ShowCar so the page sees it as owned. SelectCar then stores
			// it as the selected car.
			AddCar (carId, paintId);

			ShowCar (carId, paintId);
			SelectCar ();	// With this, user's data is updated and showcase is updated.

			// Log this event in Google Analytics.
			GoogleAnalyticsV4.instance.LogEvent ("Purchase", "Car: "+ selectedCar.title + " (" + selectedCar.ID + ")", GameManager.Instance.GetPlayerLevel().ToString(), 0);
		} 
		else if (type == PurchaseType.Paint) 
		{
			AddPaint (carId, paintId);

			ShowCar (carId, paintId); 
			SelectCar (); 	// With this, user's data is updated and showcase is updated.

			// Log this event in Google Analytics.
			GoogleAnalyticsV4.instance.LogEvent ("Purchase", "Paint: "+ selectedPaint.paintName + " (" + selectedPaint.ID + ")", GameManager.Instance.GetPlayerLevel().ToString(), 0);
		}

		// Remove all previous replace methods.
		buttonBuyComponent.onClick.RemoveAllListeners ();

		// Refresh Coins on topbar.
		GameManager.Instance.RefreshCoins ();
		GameManager.Instance.RefreshCash ();

		// Call animation.
		StartCoroutine ("PurchaseAnimation");
		AkSoundEngine.PostEvent ("prize_car", GameManager.Instance.gameObject);
	}

	private IEnumerator PurchaseAnimation()
	{
		// The input blocker stays on for the whole animation, so no other purchase can start
		// meanwhile.
		GameManager.Instance.guiElements.inputBlocker.SetActive (true);

		float anim = 0.0f;

		UI3DRays_1.gameObject.SetActive (true);
		UI3DRays_2.gameObject.SetActive (true);

		// Steps of 0.02 give about 50 steps each way, each waiting 1/60 s of real time. That is
		// about 1.7 s in total, unaffected by Time.timeScale.
		while (anim < 1f)
		{
			UI3DRays_1.transform.localScale = Vector3.one * (Mathf.SmoothStep (100, 200, anim));
			UI3DRays_2.transform.localScale = Vector3.one * (Mathf.SmoothStep (50, 100, anim));
			Color c = UI3DRaysMaterial.GetColor ("_TintColor");
			// Alpha follows anim² × 0.5, so the rays peak at half opacity.
			UI3DRaysMaterial.SetColor ("_TintColor", new Color (c.r, c.g, c.b, anim * anim * 0.5f));

			anim += 0.02f;
			yield return new WaitForSecondsRealtime (1f/60f);
		}

		while (anim > 0f)
		{
			UI3DRays_1.transform.localScale = Vector3.one * (Mathf.SmoothStep (100, 200, anim));
			UI3DRays_2.transform.localScale = Vector3.one * (Mathf.SmoothStep (50, 100, anim));
			Color c = UI3DRaysMaterial.GetColor ("_TintColor");
			UI3DRaysMaterial.SetColor ("_TintColor", new Color (c.r, c.g, c.b, anim * anim * 0.5f));

			anim -= 0.02f;
			yield return new WaitForSecondsRealtime (1f/60f);
		}

		UI3DRays_1.gameObject.SetActive (false);
		UI3DRays_2.gameObject.SetActive (false);

		GameManager.Instance.guiElements.inputBlocker.SetActive (false);
	}


	/// <summary>
	/// Saves the car and paint currently shown as the player's choice, then refreshes the page to
	/// show it as selected.
	/// </summary>
	public void SelectCar()
	{
		AkSoundEngine.PostEvent ("click_play", GameManager.Instance.gameObject);
		
		ObscuredPrefs.SetString ("user_selectedCar", selectedCar.ID);
		ObscuredPrefs.SetString ("user_selectedPaint", selectedPaint.ID);

		ShowCar (selectedCar.ID, selectedPaint.ID);
	}

	public void SelectCoins()
	{
		FadeOut ();
		// The shop opens 0.1 s after the fade-out starts. OpenCoins, OpenCash and OpenGarage are
		// called only through Invoke by name.
		Invoke("OpenCoins", .1f);
	}
	private void OpenCoins()
	{
		GameManager.Instance.guiElements.shopView.gameObject.SetActive (true);
		GameManager.Instance.guiElements.shopView.FadeIn (gameObject);
		GameManager.Instance.guiElements.shopView.SelectCoinsShop ();
	}

	public void SelectCash()
	{
		FadeOut();
		Invoke("OpenCash", .1f);
	}
	private void OpenCash()
	{
		GameManager.Instance.guiElements.shopView.gameObject.SetActive (true);
		GameManager.Instance.guiElements.shopView.FadeIn (gameObject);
		GameManager.Instance.guiElements.shopView.SelectCashShop ();
	}

	public void SelectGarage()
	{
		AkSoundEngine.PostEvent ("click_play", GameManager.Instance.gameObject);
		FadeOut ();
		Invoke("OpenGarage", .1f);
	}
	private void OpenGarage()
	{
		GameManager.Instance.guiElements.garageView.backToCars = true;
		GameManager.Instance.guiElements.garageView.FadeIn ();
	}

	/// <summary>
	/// Every click restarts the 2-second timer, so the buy button hides 2 s after the last click.
	/// </summary>
	public void EnableBuyButton()
	{
		AkSoundEngine.PostEvent ("click_play", GameManager.Instance.gameObject);
		// Activate the button and set control value to start animation on next FixedUpdate call.
		buttonBuy.SetActive (true);
		fadeInBuyButton = true;

		// In case of multiple clicks, we remove the prior animation invoke.
		CancelInvoke ("RevertToPriceButton");
		// Call the animation in order to check the button after 2 seconds it has been shown to user.
		Invoke ("RevertToPriceButton", 2.0f);
	}

	// Hides the buy button.
	private void RevertToPriceButton()
	{
		fadeInBuyButton = false;
	}

	// Enable the Camera3D. Currently called by an Invoke command.
	private void EnableCamera()
	{
		UICamera3D.SetActive (true);
	}

	// Disable the Camera3D. Currently called by an Invoke command.
	private void DisableCamera()
	{
		UICamera3D.SetActive (false);
	}

	// Call this method with valid CarData in order to add a new Car to User
	public Hashtable AddCar(string carId, string paintId)
	{
		// A missing, unreadable or null "user_cars" value starts an empty collection.
		Hashtable userCars;
		try
		{
			userCars = (Hashtable)JSON.JsonDecode (ObscuredPrefs.GetString ("user_cars"));
		}
		catch
		{
			userCars = new Hashtable();
		}
	
		if(userCars == null)
		{
			userCars = new Hashtable();
		}
		
		try
		{
			// A car that is already owned is left unchanged and null is returned; nothing is
			// saved.
			if (userCars.ContainsKey (carId)) 
			{
				GameManager.Instance.Log ("Trying to add car id '" + carId + "' but it already exists.");
				return null;
			}
		}
		catch{}

		// Prepare a new car data Hashtable.
		Hashtable carData = new Hashtable ();
		// Add data to it.
		ArrayList paintList = new ArrayList ();
		paintList.Add (paintId);
		carData.Add ("paints", paintList);
		// Ints and floats here become doubles after the JSON round trip, which matches the casts
		// in ShowCar.
		carData.Add ("setup_grip", 0);
		carData.Add ("setup_susp", 0);
		carData.Add ("setup_accel", 0);
		carData.Add ("setup_brake", 0);
		carData.Add ("setup_speed", 0);
		carData.Add ("leftEnergy_grip", 1.0f);
		carData.Add ("leftEnergy_susp", 1.0f);
		carData.Add ("leftEnergy_accel", 1.0f);
		carData.Add ("leftEnergy_brake", 1.0f);
		carData.Add ("leftEnergy_speed", 1.0f);
		carData.Add ("usage_grip", 0);
		carData.Add ("usage_susp", 0);
		carData.Add ("usage_accel", 0);
		carData.Add ("usage_brake", 0);
		carData.Add ("usage_speed", 0);
		// Add car data to user's car data
		userCars.Add (carId, carData);

		// Serialize edited userCars.
		ObscuredPrefs.SetString ("user_cars", JSON.JsonEncode (userCars));

		return carData;
	}

	// Call this method to add a paint id to a given car id.
	public void AddPaint(string carId, string paintId)
	{
		// carId must already be in "user_cars", or the lookup below fails.
		Hashtable userCars = (Hashtable)JSON.JsonDecode(ObscuredPrefs.GetString("user_cars"));

		Hashtable carData = (Hashtable)userCars [carId];
		ArrayList paintList = (ArrayList)carData ["paints"];
		// A paint that is already owned is not added again, and nothing is saved.
		if (paintList.Contains (paintId)) 
		{
			GameManager.Instance.Log ("Could not add paint id '" + paintId + "' to car id '" + carId + "'; it already exists.");
			return;
		}

		paintList.Add (paintId);
		userCars [carId] = carData;
		ObscuredPrefs.SetString ("user_cars", JSON.JsonEncode(userCars));
	}

	// FadeIn, runs when the page is launched.
	public void FadeIn()
	{
		GameManager.Instance.guiElements.topBar.FadeOut ();
		GameManager.Instance.guiElements.bottomBar.FadeOut ();
		GameManager.Instance.guiElements.effectsBGWindow.FadeIn ();
		GameManager.Instance.guiElements.lastOpenedPage.SendMessage ("FadeOut", SendMessageOptions.DontRequireReceiver);
		GameManager.Instance.DisableShadows ();

		// The handle must be active before DoFadeIn and before InitCarAndSelection builds the
		// page.
		animationHandle.SetActive (true);
		animator.DoFadeIn ();
		AkSoundEngine.PostEvent ("environment_off", GameManager.Instance.gameObject);
		AkSoundEngine.PostEvent ("menu_selection", GameManager.Instance.gameObject);

		InitCarAndSelection ();
		// The 3D camera turns on 0.2 s after fade-in and off 0.3 s after fade-out.
		Invoke ("EnableCamera", 0.2f);
	}

	// FadeOut the current UI Page.
	public void GoBack()
	{
		AkSoundEngine.PostEvent ("click_play", GameManager.Instance.gameObject);
		GameManager.Instance.guiElements.effectsBGWindow.FadeOut ();
		GameManager.Instance.guiElements.lastOpenedPage.SendMessage ("FadeIn", SendMessageOptions.DontRequireReceiver);
		GameManager.Instance.guiElements.lastOpenedPage.SendMessage ("SetScrollerPosition", (int)GameManager.Instance.guiElements.lastScrollerPosition, SendMessageOptions.DontRequireReceiver);
		FadeOut ();
		GameManager.Instance.EnableShadows ();
		AkSoundEngine.PostEvent ("menu_main", GameManager.Instance.gameObject);
		AkSoundEngine.PostEvent ("environment_on", GameManager.Instance.gameObject);
	}

	// GUIAnimator call.
	public void FadeOut()
	{
		Invoke ("DisableCamera", 0.3f);
		animator.DoFadeOut ();
	}
}
