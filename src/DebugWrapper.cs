using UnityEngine;

public class DebugWrapper {
	
	
	/// <summary>
	/// Both methods deliberately discard their argument.
	/// </summary>
	public static void Log(object o) {
	}
	
	public static void LogWarning(object o) {
	}
}
