using UnityEngine;

/// <summary>
/// Implements a minimal Unity Monobehavior that calls Tune.Init, AutomateIapEventMeasurement and MeasureSession.
/// Make sure you set up Android/iOS define constants in Edit -> Project Settings -> Player -> Other settings -> Script Compilation.
/// </summary>

using TuneSDK;

public class TuneScript : MonoBehaviour
{
	void Awake ()
	{
		Tune.Init ("YOUR_ADVERTISER_ID", "YOUR_CONVERSION_KEY");
		Tune.AutomateIapEventMeasurement (true);
	// Measures both install and open
	//  - if the current version code doesn't exist then it measures install and open
	//  - if the current version code does exist then it measures an open
	//  - if the stored version code is less than the current version code then it measures an update and an open
		Tune.MeasureSession(); 
		// Kept across scene loads so OnApplicationPause keeps measuring sessions on resume.
		DontDestroyOnLoad (gameObject);
	}

	void OnApplicationPause (bool pauseStatus)
	{
		// Only resume (pause ended) counts as a new session; pausing measures nothing.
		if (!pauseStatus) {
			//Check version code on resuming the app, and compare with stored version code for updates
			Tune.MeasureSession();
		}
	}
}
