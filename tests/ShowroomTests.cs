/*
 * Drives the showroom page through a built scene and checks what it shows and what it saves. Every
 * test first calls Open, which reloads prefs with null, seeds coins and cash, builds the scene,
 * steps once and clicks the Cars button. The helpers then click named buttons, set a key or a
 * touch on Engine and step time. After that the tests read texts, active flags, the car pivot's
 * rotation and the stored prefs. ObscuredPrefs, GameManager.Instance and Engine are static, so
 * each test relies on Open to reset them before it reads anything.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using Xunit;

// The stand-ins hold static state: the tests run one at a time, each on a fresh scene and fresh prefs.
[assembly: CollectionBehavior (DisableTestParallelization = true)]

// Each test runs the example's scene, clicks its buttons, lets frames pass and reads the screen and the saved prefs.
public class ShowroomTests
{
	/// <summary>
	/// The showroom page returned by Scene.Build, replaced on every Open.
	/// </summary>
	GUIScreenCars cars;
	GameManager.GUIElements ui;

	// Starts the scene on a saved game with these coins and cash, and opens the showroom.
	void Open(int coins = 0, int cash = 0)
	{
		// Prefs are loaded before the coins and cash are set, so the load cannot overwrite the
		// seeded values.
		ObscuredPrefs.Load (null);
		ObscuredPrefs.SetInt ("user_coins", coins);
		ObscuredPrefs.SetInt ("user_cash", cash);
		cars = Scene.Build ();
		// One short step runs the new scene before its manager is read and the Cars button is
		// clicked.
		Engine.Step (0.1f);
		ui = GameManager.Instance.guiElements;
		Click ("Cars");
	}

	void Click(string name, int index = 1)
	{
		// The name is passed as the assertion message, so a failed test reports which button could
		// not be clicked.
		Assert.True (Scene.Click (name, index), name);
		// Every click is followed by half a second, which is shorter than the two-second timers
		// that tests wait out with their own steps.
		Engine.Step (0.5f);
	}

	void Press(KeyCode key)
	{
		// The key is set before the step, so the page sees it during that frame.
		Engine.keyDown = key;
		Engine.Step (0.5f);
	}

	/// <summary>
	/// A page counts as shown when its first child is active.
	/// </summary>
	static bool Shows(Component page) { return page.transform.GetChild (0).gameObject.activeSelf; }
	/// <summary>
	/// Reads the user's car record and returns its paints list as strings, in stored order.
	/// </summary>
	static string[] Paints(string carId) { return ((ArrayList)GameManager.Instance.GetUserCarByID (carId) ["paints"]).Cast<string> ().ToArray (); }
	Transform[] Thumbnails() { return cars.paintThumbnailsContainer.Cast<Transform> ().ToArray (); }
	string ModelLook() { return Example.Look (cars, cars.carPivot.GetChild (0)); }

	[Fact]
	public void OpeningFadesTheMenuOutAndShowsTheSelectedCar()
	{
		Open ();
		Assert.False (Shows (ui.topBar) || Shows (ui.bottomBar) || Shows (ui.lastOpenedPage.transform));
		Assert.True (Shows (ui.effectsBGWindow) && Shows (cars));
		Assert.Equal (ShadowQuality.Disable, QualitySettings.shadows);
		Assert.Equal ("Cars", cars.textPageTitle.text);
		Assert.Equal ("GO TO GARAGE", cars.textSelected.text);
		Assert.Equal (("Roadster", "Red", "roadster_red"), (cars.textCarTitle.text, cars.textPaintTitle.text, ModelLook ()));
	}

	[Fact]
	public void BrowsingHidesNextOnTheLastCarAndPreviousOnTheFirst()
	{
		Open ();
		Assert.False (cars.buttonSelectPrevious.activeSelf);
		// Three Next clicks pass Coupe and Racer; the fourth car is locked and shows its unlock
		// text instead of a name.
		foreach (string title in new[] { "Coupe", "Racer", "Unlock at level 10" })
		{
			Click ("Next");
			Assert.Equal (title, cars.textCarTitle.text);
		}
		Assert.False (cars.buttonSelectNext.activeSelf);
		Click ("Previous");
		Click ("Previous");
		Click ("Previous");
		Assert.Equal ("Roadster", cars.textCarTitle.text);
		Assert.False (cars.buttonSelectPrevious.activeSelf);
	}

	[Fact]
	public void DetailsShowStatsEnergyRepairAndStatus()
	{
		Open ();
		Hashtable roadster = GameManager.Instance.GetUserCarByID ("roadster");
		foreach (var (part, setup, usage) in new[] { ("grip", 1, 50), ("susp", 2, 100), ("accel", 3, 0), ("brake", 4, 0), ("speed", 5, 300) })
		{
			roadster ["setup_" + part] = setup;
			roadster ["usage_" + part] = usage;
		}
		// Writes a collection that holds only the edited roadster; its details are checked after
		// moving away to the coupe and back.
		ObscuredPrefs.SetString ("user_cars", JSON.JsonEncode (new Hashtable { { "roadster", roadster } }));
		Click ("Next");
		// The unowned coupe shows 5, 5, 6, 6 and 5 ticks on its five bars, a cash status and the
		// showroom background.
		Assert.Equal (new[] { 5, 5, 6, 6, 5 }, new[] { cars.gripContainer, cars.suspsContainer, cars.accelContainer, cars.brakeContainer, cars.speedContainer }.Select (s => Example.Ticks (cars, s)));
		Assert.True (cars.statusImageCash.activeSelf && cars.backgroundShowroom.activeSelf && !cars.ownedCarStatusBar.activeSelf);
		Click ("Previous");
		// Worn parts: half, whole, none, none, and one past its resistance that counts as whole.
		Assert.Equal (("15", "50%"), (cars.textCarEnergy.text, cars.textCarRepair.text));
		Assert.True (cars.statusImageSelected.activeSelf && cars.backgroundGarage.activeSelf && cars.spotLights.activeSelf);
		Assert.NotNull (cars.carPivot.GetChild (0).Find ("CarShadow(Clone)"));
	}

	[Fact]
	public void ClickingAPaintShowsTheCarInItAndItsPrice()
	{
		Open ();
		// The hidden gold paint is not owned, so it has no thumbnail.
		Assert.Equal (2, Thumbnails ().Length);
		Assert.True (Thumbnails () [0].Find ("Checkmark").gameObject.activeSelf && Thumbnails () [0].Find ("GlassSelected").gameObject.activeSelf);
		Assert.False (Thumbnails () [1].Find ("Checkmark").gameObject.activeSelf);
		// ButtonArea at index 1 is the second thumbnail, the blue paint, which is not owned and so
		// offers its price.
		Click ("ButtonArea");
		Assert.Equal (("Blue", "roadster_blue", "500"), (cars.textPaintTitle.text, ModelLook (), cars.textPriceButton.text));
		Assert.True (Thumbnails () [1].Find ("GlassSelected").gameObject.activeSelf && cars.buttonPrice.activeSelf && !cars.buttonSelected.activeSelf);
	}

	[Fact]
	public void ThePriceButtonShowsTheBuyButtonForTwoSeconds()
	{
		Open ();
		Click ("Next");
		Assert.Equal ("30", cars.textPriceButton.text);
		Assert.True (cars.priceIconCash.activeSelf);
		Click ("Price");
		Assert.True (cars.buttonBuy.activeSelf && cars.purchaseCarIcon.activeSelf);
		// Two more seconds let the buy button's timer run out.
		Engine.Step (2.0f);
		Assert.False (cars.buttonBuy.activeSelf);
		// An iAP car shows the store's price and no icon.
		Click ("Next");
		Assert.Equal ("$4.99", cars.textPriceButton.text);
		Assert.False (cars.priceIcon.activeSelf);
	}

	[Fact]
	public void BuyingAPaintTakesTheCoinsAndSelectsIt()
	{
		Open (coins: 3000);
		Click ("ButtonArea");
		Click ("Price");
		Click ("Buy");
		// The blue paint costs 500 coins, so 3000 becomes 2500, shown with a thousands separator.
		Assert.Equal (2500, ObscuredPrefs.GetInt ("user_coins"));
		Assert.Equal ("2,500", ui.textCoins.text);
		Assert.Equal (new[] { "roadster_red", "roadster_blue" }, Paints ("roadster"));
		Assert.Equal ("roadster_blue", ObscuredPrefs.GetString ("user_selectedPaint"));
		// Right after the purchase the input blocker and the rays are on; two seconds later both
		// are off.
		Assert.True (ui.inputBlocker.activeSelf && cars.UI3DRays_1.gameObject.activeSelf && cars.buttonSelected.activeSelf);
		Engine.Step (2.0f);
		Assert.False (ui.inputBlocker.activeSelf || cars.UI3DRays_1.gameObject.activeSelf);
	}

	[Fact]
	public void TooLittleMoneyOpensTheShopAndCashIsRecorded()
	{
		// The coupe costs 30 cash: with 40 it is bought, leaving 10 and a transaction of -30; with
		// 29 the shop opens on its cash tab and nothing is saved.
		foreach (var (cash, tab) in new[] { (40, (string)null), (29, "CashTab") })
		{
			Open (cash: cash);
			Click ("Next");
			Click ("Price");
			Click ("Buy");
			if (tab == null)
			{
				Assert.Equal (("coupe", 10, "10"), (ObscuredPrefs.GetString ("user_selectedCar"), ObscuredPrefs.GetInt ("user_cash"), ui.textCash.text));
				Hashtable transaction = (Hashtable)((ArrayList)JSON.JsonDecode (ObscuredPrefs.GetString ("user_transactions"))) [0];
				Assert.Equal (-30.0, transaction ["amount"]);
				continue;
			}
			Assert.True (Shows (ui.shopView) && ui.shopView.cashTab.activeSelf && !ui.shopView.coinsTab.activeSelf && !Shows (cars));
			Assert.Equal ((29, null), (ObscuredPrefs.GetInt ("user_cash"), GameManager.Instance.GetUserCarByID ("coupe")));
		}
		// The blue paint costs 500 coins, so 499 opens the coins tab and leaves the paints
		// unchanged.
		Open (coins: 499);
		Click ("ButtonArea");
		Click ("Price");
		Click ("Buy");
		Assert.True (ui.shopView.coinsTab.activeSelf && !ui.shopView.cashTab.activeSelf);
		Assert.Equal ((499, 1), (ObscuredPrefs.GetInt ("user_coins"), Paints ("roadster").Length));
	}

	[Fact]
	public void UsingAnOwnedCarSelectsIt()
	{
		Open ();
		// AddCar grants the coupe in black without a purchase, so the page shows it as owned.
		cars.AddCar ("coupe", "coupe_black");
		Click ("Next");
		Assert.Equal ("Black", cars.textPaintTitle.text);
		Assert.True (cars.statusImageOwned.activeSelf);
		Click ("Use");
		Assert.Equal (("coupe", "coupe_black"), (ObscuredPrefs.GetString ("user_selectedCar"), ObscuredPrefs.GetString ("user_selectedPaint")));
		Assert.True (cars.buttonSelected.activeSelf && cars.statusImageSelected.activeSelf);
	}

	[Fact]
	public void TheSelectedCarsButtonOpensTheGarage()
	{
		Open ();
		Click ("Selected");
		Assert.True (Shows (ui.garageView) && ui.garageView.backToCars);
		Assert.False (Shows (cars));
	}

	[Fact]
	public void TheBackKeyReturnsToTheLastPage()
	{
		Open ();
		// Escape closes the showroom, brings back the last page and restores all shadows.
		Press (KeyCode.Escape);
		Assert.True (Shows (ui.lastOpenedPage.transform));
		Assert.False (Shows (ui.effectsBGWindow) || Shows (cars));
		Assert.Equal (ShadowQuality.All, QualitySettings.shadows);
	}

	[Fact]
	public void TheBackKeyActsOnlyWhileThePageIsOpen()
	{
		Open ();
		Click ("Selected");
		// Escape is pressed while the garage has replaced the showroom, so the last page stays
		// hidden.
		Press (KeyCode.Escape);
		Assert.False (Shows (ui.lastOpenedPage.transform));
		Assert.True (Shows (ui.effectsBGWindow) && Shows (ui.garageView));
	}

	[Fact]
	public void DraggingTurnsTheCarThenItEasesBackToIdle()
	{
		Open ();
		float before = cars.carPivot.localEulerAngles.y;
		for (int i = 0; i < 3; i++)
		{
			// Three frames of 30-pixel drags over the garage view turn the pivot by more than 30
			// degrees in all, towards lower y.
			Engine.touch = new Touch { position = cars.garageView.position, deltaPosition = new Vector2 (30, 0) };
			Engine.Step (Time.deltaTime);
		}
		Assert.True (before - cars.carPivot.localEulerAngles.y > 30);
		// After three seconds the drag has eased off, and the next second turns the pivot by -10
		// degrees, to two decimal places.
		Engine.Step (3.0f);
		float eased = cars.carPivot.localEulerAngles.y;
		Engine.Step (1.0f);
		Assert.Equal (-10.0f, cars.carPivot.localEulerAngles.y - eased, 2);
	}

	[Fact]
	public void TheCollectionRefusesWhatIsOwned()
	{
		Open ();
		// AddCar returns null for a car already owned, and adding the same paint twice stores it
		// once.
		Assert.Null (cars.AddCar ("roadster", "roadster_blue"));
		Assert.NotNull (cars.AddCar ("coupe", "coupe_white"));
		cars.AddPaint ("coupe", "coupe_black");
		cars.AddPaint ("coupe", "coupe_black");
		Assert.Equal (new[] { "coupe_white", "coupe_black" }, Paints ("coupe"));
		Assert.Equal (new[] { "roadster_red" }, Paints ("roadster"));
	}

	[Fact]
	public void LockedCarsAndHiddenPaintsShowNoThumbnails()
	{
		Open ();
		// Owning the gold paint adds a third thumbnail, which appears once the page is rebuilt by
		// leaving the car and returning.
		cars.AddPaint ("roadster", "roadster_gold");
		Click ("Next");
		Click ("Previous");
		Assert.Equal (3, Thumbnails ().Length);
		Click ("Next");
		Click ("Next");
		Click ("Next");
		Assert.Equal (("Unlock at level 10", "", "locked"), (cars.textCarTitle.text, cars.textPaintTitle.text, ModelLook ()));
		Assert.Empty (Thumbnails ());
		Assert.True (cars.buttonLocked.activeSelf && cars.statusImageLock.activeSelf && !cars.buttonPrice.activeSelf);
		// Level 10 unlocks the last car, which shows its name and two thumbnails once the page is
		// rebuilt.
		ObscuredPrefs.SetInt ("user_level", 10);
		Click ("Previous");
		Click ("Next");
		Assert.Equal (("Legend", 2), (cars.textCarTitle.text, Thumbnails ().Length));
	}
}
