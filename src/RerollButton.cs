using UnityEngine;
  
/// <summary>
/// Our button has two objects: refresh or fight. These map to
/// the old UI version of RerollManager. Not great.
/// </summary>
public class RerollButton : MonoBehaviour {
  /// <summary>
  /// Called from Refresh button (if shown)
  /// </summary>
  public void Reroll() {
    // Both flags are passed as false. The meaning of the arguments lies in RerollManager.
    NonPersistentSingleton<RerollManager>.Instance.Reroll(false, false);
  }
  
  /// <summary>
  /// Called from the Fight button
  /// </summary>
  public void Fight() {
    NonPersistentSingleton<RerollManager>.Instance.StartBattle();
  }
}
