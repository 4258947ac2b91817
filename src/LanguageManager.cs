using System;
using System.IO;
using UnityEngine;
using System.Collections;

public class LanguageManager : MonoBehaviour
{
	public static LanguageManager Instance;

	// Localized strings by key, read from the English strings file beside the program.
	private Hashtable strings;

	void Awake()
	{
		Instance = this;
		strings = (Hashtable)JSON.JsonDecode (File.ReadAllText (Path.Combine (AppContext.BaseDirectory, "English.json")));
	}

	public string GetLocalizedString(string key)
	{
		return (string)strings [key];
	}
}
