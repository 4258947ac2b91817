/*
 * Builds in code the scene Unity would load: a GameManager with its helper components, four car
 * prefabs with paints, the shared bars and shop, and the cars page with every inspector field it
 * reads. Build only creates objects and sets fields. Awake and Start of these behaviours run on
 * the first engine frame afterwards, so GameManager.Instance and the pages' animators are unset
 * until then. Most UI pieces hang under a page's AnimationHandle so they hide and show with it.
 * Click then drives the built buttons the way a tap would.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

// Does Unity's part: builds in code the scene and prefabs that Unity would load, with the inspector's fields and clicks.
public static class Scene
{
	public static GUIScreenCars Build()
	{
		// Must come first: every new GameObject registers itself with the engine, and Reset drops
		// objects from any earlier build.
		Engine.Reset ();
		// Prefabs are kept under an inactive object, out of the scene.
		Transform prefabs = Child ("Prefabs", null, false).transform;

		GameObject manager = new GameObject ("GameManager");
		// GameManager.Instance is set only in its Awake on the first frame, so Click, which reads
		// it, needs a step to have run.
		GameManager game = manager.AddComponent<GameManager> ();
		manager.AddComponent<BackendManager> ();
		manager.AddComponent<LanguageManager> ();
		manager.AddComponent<GoogleAnalyticsV4> ();
		// Each part is worn out after 100 uses.
		game.resistance_grip = game.resistance_susp = game.resistance_accel = game.resistance_brake = game.resistance_speed = 100;
		// The first entry matters: GameManager.Start gives a new player this car in its first
		// paint. The racer's price is a store product id because its buy mode is iAP. The legend's
		// unlock level is 10.
		game.availableCars = new List<GameObject> {
			CarPrefab (prefabs, "roadster", "Roadster", Car.BuyMode.Coins, "2500", 0, new[] { 3, 4, 5, 3, 4 },
				Paint ("roadster_red", "Red", Car.BuyMode.Coins, "0", false, 1, 0, 0),
				Paint ("roadster_blue", "Blue", Car.BuyMode.Coins, "500", false, 0, 0, 1),
				Paint ("roadster_gold", "Gold", Car.BuyMode.Coins, "5000", true, 1, 0.8f, 0)),
			CarPrefab (prefabs, "coupe", "Coupe", Car.BuyMode.Cash, "30", 0, new[] { 5, 5, 6, 6, 5 },
				Paint ("coupe_white", "White", Car.BuyMode.Cash, "0", false, 1, 1, 1),
				Paint ("coupe_black", "Black", Car.BuyMode.Cash, "10", false, 0, 0, 0)),
			CarPrefab (prefabs, "racer", "Racer", Car.BuyMode.iAP, "com.example.racer", 0, new[] { 7, 6, 8, 7, 8 },
				Paint ("racer_green", "Green", Car.BuyMode.Coins, "800", false, 0, 1, 0),
				Paint ("racer_night", "Night", Car.BuyMode.iAP, "com.example.night", true, 0, 0, 0.3f)),
			CarPrefab (prefabs, "legend", "Legend", Car.BuyMode.Coins, "9000", 10, new[] { 9, 8, 9, 9, 9 },
				Paint ("legend_silver", "Silver", Car.BuyMode.Coins, "0", false, 0.8f, 0.8f, 0.8f),
				Paint ("legend_orange", "Orange", Car.BuyMode.Coins, "1000", false, 1, 0.5f, 0)),
		};
		// Only the racer's product gets a price; the night paint's id is not listed, so the price
		// lookup gives "" for it.
		PurchaseManager.Instance.products ["com.example.racer"] = "$4.99";
		new GameObject ("UIcamera").AddComponent<Camera> ();

		GameManager.GUIElements ui = game.guiElements;
		// Starts inactive; while it is active, Click refuses every button.
		ui.inputBlocker = Child ("InputBlocker", null, false);
		// The out handle is the page's AnimationHandle, so texts added to it hide along with the
		// bar.
		ui.topBar = Page<GUIPage> ("TopBar", true, out Transform topBar);
		ui.textCoins = Add<Text> ("Coins", topBar);
		ui.textCash = Add<Text> ("Cash", topBar);
		ui.bottomBar = Page<GUIPage> ("BottomBar", true, out _);
		ui.effectsBGWindow = Page<GUIPage> ("EffectsWindow", false, out _);
		ui.shopView = Page<GUIScreenShop> ("Shop", false, out Transform shop);
		ui.shopView.coinsTab = Child ("CoinsTab", shop);
		// Only the coins tab starts shown.
		ui.shopView.cashTab = Child ("CashTab", shop, false);
		ui.garageView = Page<GUIScreenGarage> ("Garage", false, out _);

		// h is the cars page's AnimationHandle; the page's parts below hang under it so the page
		// fade covers them.
		GUIScreenCars cars = Page<GUIScreenCars> ("Cars", false, out Transform h);
		ui.carsView = cars;
		GUIPage menu = Page<GUIPage> ("MainMenu", true, out Transform menuHandle);
		// The main menu's "Cars" button opens the cars page.
		Button ("Cars", menuHandle, cars.FadeIn);
		ui.lastOpenedPage = menu.gameObject;

		cars.carBorder = Add<Image> ("CarBorder", h);
		cars.paintThumbnailsContainer = Child ("PaintThumbnails", h).transform;
		cars.ownedCarStatusBar = Child ("OwnedCarStatusBar", h);
		// A prefab kept under the inactive Prefabs object; Example.Thumbnail finds its
		// PaintColor_1, Checkmark and GlassSelected children by name.
		cars.paintThumbnail = Child ("PaintThumbnail", prefabs);
		foreach (string part in new[] { "PaintColor_1", "PaintColor_2" })
			Add<Image> (part, cars.paintThumbnail.transform);
		foreach (string part in new[] { "Checkmark", "GlassIdle", "GlassSelected" })
			Child (part, cars.paintThumbnail.transform);
		Add<Button> ("ButtonArea", cars.paintThumbnail.transform);
		cars.buttonSelectPrevious = Button ("Previous", h, () => cars.SelectOtherCar (false));
		cars.buttonSelectNext = Button ("Next", h, () => cars.SelectOtherCar (true));

		// Rays and the 3D camera start inactive.
		cars.UI3DRays_1 = Child ("Rays_1", h, false).transform;
		cars.UI3DRays_2 = Child ("Rays_2", h, false).transform;
		cars.carPivot = Child ("CarPivot", h).transform;
		cars.carShadow = Child ("CarShadow", prefabs);
		cars.spotLights = Child ("SpotLights", h);
		cars.UICamera3D = Child ("Camera3D", h, false);
		// Fresh materials that are compared by reference later, as Example.Look does with
		// carUILocked.
		cars.carUI = new Material { name = "CarUI" };
		cars.carUILocked = new Material { name = "CarUILocked" };
		cars.UI3DRaysMaterial = new Material { name = "Rays" };

		// Rect adds the RectTransform before the parent is set, so the replacement transform is
		// the one listed as a child.
		cars.statusSquare = Rect ("StatusSquare", h);
		cars.statusSquareCenter = Rect ("StatusSquareCenter", h);
		cars.statusImageSelected = Child ("StatusSelected", h);
		cars.statusImageLock = Child ("StatusLock", h);
		cars.statusImageCoin = Child ("StatusCoin", h);
		cars.statusImageCash = Child ("StatusCash", h);
		cars.statusImageIAP = Child ("StatusIAP", h);
		cars.statusImageOwned = Child ("StatusOwned", h);
		cars.backgroundGarage = Child ("BackgroundGarage", h);
		cars.backgroundShowroom = Child ("BackgroundShowroom", h);

		cars.textCarTitle = Add<Text> ("CarTitle", h);
		cars.textPaintTitle = Add<Text> ("PaintTitle", h);
		cars.textCarEnergy = Add<Text> ("Energy", cars.ownedCarStatusBar.transform);
		cars.textCarRepair = Add<Text> ("Repair", cars.ownedCarStatusBar.transform);

		// Tick images are told apart by which of these two sprite objects they hold.
		cars.tick_on = new Sprite { name = "on" };
		cars.tick_off = new Sprite { name = "off" };
		cars.gripContainer = Stat ("Grip", h);
		cars.suspsContainer = Stat ("Suspension", h);
		cars.accelContainer = Stat ("Acceleration", h);
		cars.brakeContainer = Stat ("Brakes", h);
		cars.speedContainer = Stat ("Speed", h);

		// Starts hidden; its CanvasGroup lets Click skip the button while it is not interactable.
		cars.buttonBuy = Child ("Buy", h, false);
		cars.buttonBuyCanvas = cars.buttonBuy.AddComponent<CanvasGroup> ();
		cars.buttonBuyComponent = cars.buttonBuy.AddComponent<Button> ();
		cars.textBuy = Add<Text> ("TextBuy", cars.buttonBuy.transform);
		cars.purchaseCarIcon = Child ("PurchaseCarIcon", cars.buttonBuy.transform);
		cars.purchasePaintIcon = Child ("PurchasePaintIcon", cars.buttonBuy.transform);
		cars.buttonSelected = Button ("Selected", h, cars.SelectGarage);
		cars.textSelected = Add<Text> ("TextSelected", cars.buttonSelected.transform);
		cars.buttonUse = Button ("Use", h, cars.SelectCar);
		cars.textUse = Add<Text> ("TextUse", cars.buttonUse.transform);
		cars.buttonLocked = Child ("Locked", h);
		cars.textLocked = Add<Text> ("TextLocked", cars.buttonLocked.transform);
		// The price button itself does not buy; it calls EnableBuyButton.
		cars.buttonPrice = Button ("Price", h, cars.EnableBuyButton);
		cars.textPriceButton = Add<Text> ("TextPrice", cars.buttonPrice.transform);
		cars.priceIcon = Child ("PriceIcon", cars.buttonPrice.transform);
		cars.priceIconCoins = Child ("CoinsIcon", cars.priceIcon.transform);
		cars.priceIconCash = Child ("CashIcon", cars.priceIcon.transform);

		cars.textPageTitle = Add<Text> ("PageTitle", h);
		// These texts are added after the nine slots, so they become the tenth child and
		// GetChild(0) to GetChild(8) still reach the slots.
		cars.textWheels = Add<Text> ("TextWheels", cars.gripContainer);
		cars.textSuspension = Add<Text> ("TextSuspension", cars.suspsContainer);
		cars.textAcceleration = Add<Text> ("TextAcceleration", cars.accelContainer);
		cars.textBrakes = Add<Text> ("TextBrakes", cars.brakeContainer);
		cars.textSpeed = Add<Text> ("TextSpeed", cars.speedContainer);
		cars.textCharacteristics = Add<Text> ("TextCharacteristics", h);
		cars.garageView = Rect ("GarageView", h);
		// An 800 by 480 area; the drag command touches at its position, the rect's center, so the
		// touch falls inside.
		cars.garageView.sizeDelta = new Vector2 (800, 480);
		Button ("Back", h, cars.GoBack);
		return cars;
	}

	// Clicks the index-th (from 1) active button of that name, as a tap would; the input blocker and a button's
	// CanvasGroup that is not interactable stop it.
	public static bool Click(string name, int index = 1)
	{
		// Only buttons on active objects are found. A button without a CanvasGroup gives null, and
		// null != false, so it counts as clickable. An index of 0 or less skips nothing and acts
		// like 1.
		Button button = Object.FindObjectsOfType<Button> ()
			.Where (b => b.gameObject.name == name && b.GetComponent<CanvasGroup> ()?.interactable != false)
			.Skip (index - 1).FirstOrDefault ();
		// A blocked click returns false, the same as a missing button.
		if (button == null || GameManager.Instance.guiElements.inputBlocker.activeSelf)
			return false;
		button.onClick.Invoke ();
		return true;
	}

	/// <summary>
	/// The stats array is read in the order steer, suspensions, acceleration, brake, speed. Each
	/// value is expected from 0 to 9, because a stat container has nine tick slots.
	/// </summary>
	static GameObject CarPrefab(Transform prefabs, string id, string title, Car.BuyMode buyMode, string price, int unlockLevel, int[] stats, params Car.Paint[] paints)
	{
		GameObject prefab = Child (title, prefabs);
		// The Renderer is where the cars page can put a paint or locked material when it shows
		// this model.
		prefab.AddComponent<Renderer> ();
		Child ("Body", prefab.transform);
		Car car = prefab.AddComponent<Car> ();
		car.ID = id;
		car.title = title;
		car.buyMode = buyMode;
		car.price = price;
		car.unlockLevel = unlockLevel;
		car.steer = stats [0];
		car.suspensions = stats [1];
		car.acceleration = stats [2];
		car.brake = stats [3];
		car.speed = stats [4];
		car.availablePaints = paints;
		return prefab;
	}

	/// <summary>
	/// The texture is named after the paint id, which is what Example.Look prints. The secondary
	/// color is half the main one: (1, 0.8, 0) gives (0.5, 0.4, 0).
	/// </summary>
	static Car.Paint Paint(string id, string name, Car.BuyMode buyMode, string price, bool hidden, float r, float g, float b)
	{
		Material material = new Material { mainTexture = new Texture { name = id } };
		return new Car.Paint { ID = id, paintName = name, buyMode = buyMode, price = price, hidden = hidden,
			mainColor = new Color (r, g, b, 1), secondaryColor = new Color (r / 2, g / 2, b / 2, 1), paintMaterial = material };
	}

	// A page object, shown or not through its AnimationHandle (its first child) with a CanvasGroup and a GUIAnimator.
	static T Page<T>(string name, bool shown, out Transform handle) where T : MonoBehaviour, new()
	{
		// GUIPage's Awake finds the child named "AnimationHandle" by name, so that name must not
		// change.
		T page = new GameObject (name).AddComponent<T> ();
		// The shown flag only sets the handle's active state; the page object itself stays active
		// so its behaviour still gets frames.
		GameObject animationHandle = Child ("AnimationHandle", page.transform, shown);
		animationHandle.AddComponent<CanvasGroup> ();
		animationHandle.AddComponent<GUIAnimator> ();
		handle = animationHandle.transform;
		return page;
	}

	static GameObject Child(string name, Transform parent, bool active = true)
	{
		GameObject child = new GameObject (name);
		// A null parent leaves the object at the scene root.
		child.transform.SetParent (parent);
		child.SetActive (active);
		return child;
	}

	static T Add<T>(string name, Transform parent) where T : Component, new()
	{
		return Child (name, parent).AddComponent<T> ();
	}

	static GameObject Button(string name, Transform parent, UnityAction onClick)
	{
		Button button = Add<Button> (name, parent);
		button.onClick.AddListener (onClick);
		return button.gameObject;
	}

	static RectTransform Rect(string name, Transform parent)
	{
		GameObject rect = new GameObject (name);
		// AddComponent replaces the plain Transform at index 0, so SetParent must follow it;
		// parenting first would leave the discarded Transform in the parent's child list.
		rect.AddComponent<RectTransform> ().SetParent (parent);
		return (RectTransform)rect.transform;
	}

	// A stat container of 9 slots that each hold a tick Image.
	static Transform Stat(string name, Transform parent)
	{
		Transform container = Child (name, parent).transform;
		// Nine slots, one per point of a stat, matching the nine that Example.Ticks reads.
		for (int i = 0; i < 9; i++)
			Add<Image> ("Tick", Child ("Slot", container).transform);
		return container;
	}
}
