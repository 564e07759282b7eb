/*
 * Accepts log and warning messages and does nothing with them.
 */
using UnityEngine;

public class DebugWrapper {
	
	
	public static void Log(object message) {
	}
	
	public static void LogWarning(object message) {
	}
}
