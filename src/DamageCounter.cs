using UnityEngine;

public class DamageCounter : NonPersistentSingleton<DamageCounter> {
    [SerializeField] private TextMesh m_textMeshPrefab;

    internal void ShowDamageAt(Vector3 pos, float dmg)
    {
        var text = Instantiate(m_textMeshPrefab);
        text.transform.SetParent(transform);
        text.transform.position = pos;
        // Truncates toward negative infinity to one decimal: 12.37 shows 12.3.
        text.text = (Mathf.FloorToInt(dmg*10f)/10.0f).ToString();
    }
}
