/*
 * Shared static speed and pause values read by the fade coroutine.
 */
using UnityEngine;

public static class FGlobalsBackFromMainGameHack {
	public static float GameSpeed = 1.0f;
	public static bool Paused = false;
}
