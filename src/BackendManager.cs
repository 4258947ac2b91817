/*
 * Appends each amount with its UTC time to a JSON list kept under "user_transactions", which is
 * read and rewritten whole on every call.
 */
using System;
using UnityEngine;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;

public class BackendManager : MonoBehaviour
{
	public static BackendManager Instance;

	void Awake()
	{
		Instance = this;
	}

	// Keeps a transaction in the local list, to be sent to the backend later.
	public void GenerateLocalTransaction(int amount)
	{
		ArrayList transactions = (ArrayList)JSON.JsonDecode (ObscuredPrefs.GetString ("user_transactions"));
		// JsonDecode gives null for text that is not JSON, so a missing or unreadable list starts
		// over empty.
		if (transactions == null)
			transactions = new ArrayList ();

		Hashtable transaction = new Hashtable ();
		transaction.Add ("amount", amount);
		transaction.Add ("time", DateTime.UtcNow.ToString ("o"));
		transactions.Add (transaction);
		ObscuredPrefs.SetString ("user_transactions", JSON.JsonEncode (transactions));
	}
}
