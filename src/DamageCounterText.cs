/*
 * Moves a spawned text in a random direction at a random speed and destroys it one second after it
 * starts.
 */
using UnityEngine;

public class DamageCounterText : MonoBehaviour 
{
    private Vector2 m_direction;
    private float m_speed;

    void Start()
    {
        // Each axis is drawn separately from -1 to 1, so speed along a diagonal can be higher than
        // along an axis.
        m_direction = new Vector2(Random.Range(-1f, 1f), Random.Range(-1f, 1f));
        m_speed = Random.Range(5f, 15f);
        // Destroy with a delay removes the object one second after Start runs.
        Destroy(gameObject, 1);
        transform.localScale = Vector3.zero;
    }

    // Update is called once per frame
    void Update()
    {
        var position = transform.position;
        position.x += m_direction.x * Time.deltaTime * m_speed;
        position.y += m_direction.y * Time.deltaTime * m_speed;
        transform.position = position;
    }
}
