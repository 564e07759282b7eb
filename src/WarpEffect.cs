/*
 * Animates a warp with rotating coloured lights and particles, through a three-state machine of
 * Idle, RampUp and RampDown. RampUp plays a sound and counts a timer up. The ramp fraction drives
 * the light gradient, the rotation curve and a growing per-frame particle chance. When the timer
 * passes the duration it emits a splash and restarts, so ramp-up repeats until RampDown or Kill.
 * RampDown emits a splash, counts the timer down from its full duration and then goes Idle, which
 * switches the lights off. SetSize sets the padded area in which particles appear.
 */
using System.Collections.Generic;
using Audio;
using UnityEngine;
using ShipBuilding.Modules;

public class WarpEffect : MonoBehaviour
{
    [SerializeField]
    private Gradient m_lightColorGradient;
    [SerializeField]
    private AnimationCurve m_rotationSpeed;
    [SerializeField]
    private AnimationCurve m_rotationSpeedRampDown;
    [SerializeField]
    private float m_intensity;
    [SerializeField]
    private float m_rampUpDuration;
    [SerializeField]
    private float m_rampDownDuration;
    [SerializeField]
    private float m_particleRampUpRate;
    [SerializeField]
    private float m_particleRampDownRate;
    [SerializeField]
    private List<Light> m_lights;
    [SerializeField]
    private ParticleSystem m_particleSystem;
    [SerializeField]
    private ParticleSystem m_particleSplashSystem;
    [SerializeField]
    private int m_particleCount;
    [SerializeField]
    private Transform m_lightsContainer;
    [SerializeField]
    private AudioClip m_audioClip;

    private float m_time;
    private States m_state;
    /// <summary>
    /// This is the emission area in local units, centred on this transform; 3×8 is used until
    /// SetSize is called.
    /// </summary>
    private IntVector2 m_size = new IntVector2( 3, 8 );

    enum States
    {
        Idle,
        RampUp,
        RampDown,
    }

    void Start()
    {

    }

    public void Kill()
    {
        SetState( States.Idle );
    }

    public void RampUp()
    {
        // Repeated calls while already ramping up are ignored, so the sound does not replay and
        // the timer is not reset. RampDown has no such guard, and calling it again restarts the
        // ramp-down and its splash.
        if( m_state != States.RampUp )
        {
            SetState( States.RampUp );
        }
    }

    public void RampDown()
    {
        SetState( States.RampDown );
    }

    private void SetState( States state )
    {
        m_state = state;

        switch( m_state )
        {
            case States.Idle:
                // Idle only switches the lights off; Update has no Idle case, so rotation and
                // emission also stop.
                foreach( Light l in m_lights )
                {
                    l.enabled = false;
                }
                break;
            case States.RampDown:
                // The timer starts full, so the ramp-down fraction begins at 1 and falls to 0.
                m_time = m_rampDownDuration;
                SpawnSplashParticles( m_particleCount );
                foreach( Light l in m_lights )
                {
                    l.enabled = true;
                }
                break;
            case States.RampUp:
                AudioManager.Instance.Play( AudioManager.Channel.SoundEffectsGeneric, m_audioClip );
                m_time = 0;
                foreach( Light l in m_lights )
                {
                    l.enabled = true;
                }
                break;
        }
    }

    void Update()
    {
        switch( m_state )
        {
            case States.RampUp:
                m_time += Time.deltaTime;
                // With rampUpDuration 2 and m_time 0.5, the factor is 0.25, so each frame spawns a
                // particle with probability m_particleRampUpRate × 0.25. Because the chance is per
                // frame, the rate depends on frame rate.
                float factor = Mathf.Clamp01( m_time / m_rampUpDuration );
                m_lightsContainer.transform.Rotate( 0, 0, Time.deltaTime * m_rotationSpeed.Evaluate( factor ) );
                Color col = m_lightColorGradient.Evaluate( factor );
                foreach( Light l in m_lights )
                {
                    // Intensity follows the gradient's alpha, so a transparent gradient key dims
                    // the lights.
                    l.intensity = m_intensity * col.a;
                    l.color = col;
                }
                if( Random.value < m_particleRampUpRate * factor )
                {
                    SpawnRampParticle();
                }
                if( m_time > m_rampUpDuration )
                {
                    // The timer is reset rather than the state changed, so the ramp-up cycle
                    // starts over with a splash each time.
                    m_time = 0;
                    SpawnSplashParticles( m_particleCount );
                }
                break;
            case States.RampDown:
                m_time -= Time.deltaTime;
                factor = Mathf.Clamp01( m_time / m_rampDownDuration );
                m_lightsContainer.transform.Rotate( 0, 0, Time.deltaTime * m_rotationSpeedRampDown.Evaluate( factor ) );
                col = m_lightColorGradient.Evaluate( factor );
                foreach( Light l in m_lights )
                {
                    l.intensity = m_intensity * col.a;
                    l.color = col;
                }
                if( Random.value < m_particleRampDownRate * factor )
                {
                    // Unlike SpawnRampParticle, this uses the particle system's own emission
                    // settings and does not set a position.
                    m_particleSystem.Emit( 1 );
                }
                if( m_time < 0 )
                {
                    m_time = 0;
                    // The timer is clamped and the state moves to Idle, which switches the lights
                    // off.
                    SetState( States.Idle );
                }
                break;
        }
    }

    private void SpawnSplashParticles( int count )
    {
        for( int i = 0; i < count; i++ )
        {
            m_particleSplashSystem.Emit(
                RandomParticlePosition,
                Vector3.zero,
                m_particleSplashSystem.startSize,
                m_particleSplashSystem.startLifetime,
                m_particleSplashSystem.startColor
            );
        }
    }

    private void SpawnRampParticle()
    {
        // Size scales with the padded height over 14 plus a random 0 to 2. With the default height
        // 8 the base part is startSize × 8/14 ≈ 0.57 × startSize.
        float size = m_particleSystem.startSize * ( m_size.y / 14f );
        size += UnityEngine.Random.Range( 0f, 2f );
        m_particleSystem.Emit(
            RandomParticlePosition,
            Vector3.zero,
            size,
            m_particleSystem.startLifetime,
            m_particleSystem.startColor
        );
    }

    public float RampUpDuration
    {
        get { return m_rampUpDuration; }
    }

    internal void SetSize( IntVector2 size )
    {
        m_size = size;
        // For example, a 3×8 ship becomes a 5×9 emission area.
        m_size.x += 2; // some padding
        m_size.y += 1;
    }

    public Vector3 RandomParticlePosition
    {
        get
        {
            // The point is uniform within the rectangle centred on the local origin;
            // TransformPoint applies this transform's position, rotation and scale.
            float xs = Random.Range( -m_size.x / 2f, m_size.x / 2f );
            float ys = Random.Range( -m_size.y / 2f, m_size.y / 2f );

            return transform.TransformPoint( new Vector3( xs, ys ) );
        }
    }
}
