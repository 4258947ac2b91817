using System;
using UnityEngine;

public class Car : MonoBehaviour
{
	public enum BuyMode
	{
		Coins,
		Cash,
		iAP
	}

	[Serializable]
	public class Paint
	{
		public string ID;
		public string paintName;
		public BuyMode buyMode;
		// An amount, or the store's product id for iAP.
		public string price;
		// Shown only once owned.
		public bool hidden;
		public Color mainColor;
		public Color secondaryColor;
		public Material paintMaterial;
	}

	[Header("Car data")]
	public string ID;
	public string title;
	// An amount, or the store's product id for iAP.
	public string price;
	public BuyMode buyMode;
	public int unlockLevel;

	[Header("Car stats (0 to 9)")]
	public int steer;
	public int suspensions;
	public int acceleration;
	public int brake;
	public int speed;

	public Paint[] availablePaints;
}
