/*
 * Runs the car page from the console. The first argument, if any, is handed to ObscuredPrefs.Load
 * as the save file. Scene.Build makes the objects, and a first short run of frames lets their
 * Awake and Start run before anything is printed. Each later input line is one command: it clicks
 * a button, drags across the garage view, presses back or waits. Every command is followed by half
 * a second of frames and a fresh printout, because touch and key input are only read inside a
 * frame. Print reads only active flags, texts, sprites, materials and the shadow setting of the
 * built objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

// Starts the showroom on the scene of Scene.Build, reads typed commands and prints the screen after each.
public static class Example
{
	public static void Main(string[] args)
	{
		// Without an argument the path is null, so the game starts from no saved values.
		ObscuredPrefs.Load (args.Length > 0 ? args [0] : null);
		GUIScreenCars cars = Scene.Build ();
		// 0.1 s at the fixed 0.02 s frame time is about five frames, enough for every behaviour's
		// Awake and Start to run once.
		Engine.Step (0.1f);
		Print (cars);
		string line;
		while ((line = Console.ReadLine ()) != null)
		{
			string[] words = line.Split (' ', StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
				continue;
			Console.WriteLine ("> " + line);
			switch (words [0])
			{
				case "click":
					// The optional third word is a 1-based index among active buttons of that
					// name, so "click Price 2" presses the second one.
					if (words.Length < 2 || !Scene.Click (words [1], words.Length > 2 ? int.Parse (words [2]) : 1))
						Console.WriteLine ("no such button to click");
					break;
				case "drag":
					// A finger slides DX a frame across the garage view for a few frames.
					for (int i = 0; i < 5; i++)
					{
						// Frames clear the touch at their end, so it is set again before each of
						// the five frames; it lands on the garage view's position, inside its
						// rect.
						Engine.touch = new Touch { position = cars.garageView.position, deltaPosition = new Vector2 (float.Parse (words [1]), 0) };
						Engine.Step (Time.deltaTime);
					}
					break;
				case "back":
					// The key is only set here; the first frame of the half-second step below
					// reads it through Input.GetKeyDown and then clears it.
					Engine.keyDown = KeyCode.Escape;
					break;
				case "wait":
					Engine.Step (float.Parse (words [1]));
					break;
				default:
					Console.WriteLine ("commands: click NAME [N], drag DX, back, wait SECONDS");
					break;
			}
			// Half a second is 25 frames, enough for a fade at alpha speed 5 per second (0.2 s) to
			// finish before printing.
			Engine.Step (0.5f);
			Print (cars);
		}
	}

	static void Print(GUIScreenCars cars)
	{
		GameManager.GUIElements ui = GameManager.Instance.guiElements;
		// A page counts as shown when its first child, the AnimationHandle, is active.
		var pages = new Dictionary<string, Transform> {
			{ "menu", ui.lastOpenedPage.transform }, { "topbar", ui.topBar.transform }, { "bottombar", ui.bottomBar.transform },
			{ "effects", ui.effectsBGWindow.transform }, { "cars", cars.transform }, { "garage", ui.garageView.transform },
			{ "shop", ui.shopView.transform } };
		// Active shop tabs, the input blocker and the garage's backToCars flag are added as extra
		// words; empty strings are dropped so no double spaces appear.
		Console.WriteLine ("pages: " + string.Join (" ", pages.Where (p => p.Value.GetChild (0).gameObject.activeSelf).Select (p => p.Key)
			.Append (Shown (ui.shopView.coinsTab, ui.shopView.cashTab, ui.inputBlocker)).Append (ui.garageView.backToCars ? "backToCars" : "").Where (s => s != ""))
			+ " | coins " + ui.textCoins.text + " | cash " + ui.textCash.text + " | shadows " + QualitySettings.shadows);
		// Car details are printed only while the cars page's AnimationHandle is active.
		if (!cars.animationHandle.activeSelf)
			return;

		Console.WriteLine ("  " + cars.textPageTitle.text + ": " + cars.textCarTitle.text + " | paint: " + cars.textPaintTitle.text
			+ (cars.ownedCarStatusBar.activeSelf ? " | energy " + cars.textCarEnergy.text + " | repair " + cars.textCarRepair.text : ""));
		Console.WriteLine ("  stats:" + string.Concat (new[] { cars.gripContainer, cars.suspsContainer, cars.accelContainer, cars.brakeContainer, cars.speedContainer }
			.Select (c => " " + c.gameObject.name + " " + Ticks (cars, c))));
		Console.WriteLine ("  shows: " + Shown (cars.statusImageSelected, cars.statusImageOwned, cars.statusImageLock, cars.statusImageCoin,
			cars.statusImageCash, cars.statusImageIAP, cars.backgroundGarage, cars.backgroundShowroom, cars.spotLights, cars.UI3DRays_1.gameObject, cars.UICamera3D));
		Console.WriteLine ("  buttons: " + Shown (cars.buttonSelectPrevious, cars.buttonSelectNext, cars.buttonSelected, cars.buttonUse,
			cars.buttonPrice, cars.buttonBuy, cars.buttonLocked)
			+ (cars.buttonPrice.activeSelf ? " | price " + cars.textPriceButton.text + " " + Shown (cars.priceIconCoins, cars.priceIconCash) : ""));
		Console.WriteLine ("  paints:" + string.Concat (cars.paintThumbnailsContainer.Cast<Transform> ().Select (t => Thumbnail (t))));
		foreach (Transform model in cars.carPivot)
		{
			// The pivot angle is folded into 0 to 360: -30 gives (-30 + 360) % 360 = 330.
			Console.WriteLine ("  model: " + Look (cars, model)
				+ (model.Find ("CarShadow(Clone)") != null ? " with shadow" : "") + " | turn " + ((cars.carPivot.localEulerAngles.y % 360 + 360) % 360).ToString ("0"));
		}
	}

	// The ticks on of a stat container.
	public static int Ticks(GUIScreenCars cars, Transform stat)
	{
		// Checks the first nine slots of the container, as Scene.Stat builds them, and counts
		// ticks whose sprite is the very tick_on object.
		return Enumerable.Range (0, 9).Count (i => stat.GetChild (i).GetChild (0).GetComponent<Image> ().sprite == cars.tick_on);
	}

	// The car model's paint texture, or "locked".
	public static string Look(GUIScreenCars cars, Transform model)
	{
		Material material = model.GetComponent<Renderer> ().material;
		// The comparison is by reference, so only the carUILocked material itself reads as
		// "locked".
		return material == cars.carUILocked ? "locked" : material.mainTexture.name;
	}

	static string Thumbnail(Transform thumbnail)
	{
		// "0.#" rounds to one decimal and drops a trailing zero: 1 prints "1", 0.5 prints "0.5".
		Color color = thumbnail.Find ("PaintColor_1").GetComponent<Image> ().color;
		return " [" + color.r.ToString ("0.#") + "," + color.g.ToString ("0.#") + "," + color.b.ToString ("0.#")
			+ (thumbnail.Find ("Checkmark").gameObject.activeSelf ? " owned" : "") + (thumbnail.Find ("GlassSelected").gameObject.activeSelf ? " shown" : "") + "]";
	}

	static string Shown(params GameObject[] objects)
	{
		// activeInHierarchy leaves out objects whose parent is hidden; with none shown the result
		// is "".
		return string.Join (" ", objects.Where (o => o.activeInHierarchy).Select (o => o.name));
	}
}
