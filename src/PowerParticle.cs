/*
 * Flies a particle toward the power meter and destroys it once it gets close. Start fixes the
 * target and a random starting velocity, and Update then damps, steers and moves the particle
 * every frame.
 */
using UnityEngine;

public class PowerParticle : MonoBehaviour {
  private Vector3 m_targetPos;

  [SerializeField]
  private float m_startVelocity;

  [SerializeField]
  private float m_acceleration;

  [SerializeField]
  private float m_velocityDampen;

  private Vector2 m_velocity;

  private float m_scaleMultiplier;

  // Use this for initialization
  void Start () {
    // The scale factor grows with the camera's orthographic size: a size of 5.59 gives 1, and
    // 11.18 gives 2.
    m_scaleMultiplier = Camera.main.orthographicSize / 5.59f;

    m_targetPos = NonPersistentSingleton<PowerMeter>.Instance.transform.position * m_scaleMultiplier + Camera.main.transform.position;
    // Keeping the particle's own depth means the final distance check measures only the x and y
    // gaps.
    m_targetPos.z = transform.position.z;
    // The starting velocity points right and down: x is in [0, m_startVelocity] and y is in
    // [-m_startVelocity, 0].
    m_velocity = new Vector2(Random.Range(0.0f, m_startVelocity), Random.Range(-m_startVelocity, 0.0f));
  }
	
  
  // Update is called once per frame
  void Update () {
    // Damping is applied once per frame and is not scaled by deltaTime.
    m_velocity *= m_velocityDampen;

    //up or down depending on where target is
    Vector3 pos = transform.position;
    if (pos.x < m_targetPos.x) {
      m_velocity.x += m_acceleration * Time.deltaTime;
    } else {
      m_velocity.x -= m_acceleration * Time.deltaTime;
    }

    if (pos.y < m_targetPos.y) {
      m_velocity.y += m_acceleration * Time.deltaTime;
    } else {
      m_velocity.y -= m_acceleration * Time.deltaTime;
    }

    // move the particle
    transform.position += (Vector3)m_velocity * Time.deltaTime;

    //kill if its near enough
    if (Vector3.Distance(transform.position, m_targetPos) < 0.7f) {
      Destroy(gameObject);
    }
  }
}
