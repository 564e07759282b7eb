/*
 * Singleton that spawns a damage number as a text object at a world position and places it under
 * itself.
 */
using UnityEngine;

public class DamageCounter : NonPersistentSingleton<DamageCounter> {
    [SerializeField] private TextMesh m_textMeshPrefab;

    internal void ShowDamageAt(Vector3 pos, float dmg)
    {
        var damageText = Instantiate(m_textMeshPrefab);
        damageText.transform.SetParent(transform);
        damageText.transform.position = pos;
        // Rounds down to one decimal: 12.37 becomes 123.7, floors to 123, and shows as 12.3.
        damageText.text = (Mathf.FloorToInt(dmg*10f)/10.0f).ToString();
    }
}
