// Stand-in for the sound engine plug-in: the sound engine is not rebuilt, and it plays nothing.
using UnityEngine;

public class AkSoundEngine
{
	public static uint PostEvent(string eventName, GameObject gameObject) { return 0; }
}
