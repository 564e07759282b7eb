/*
 * Tints a battle ship cell each frame from its module's health fraction, blends in a short flash
 * after FlashDamage and flickers the alpha while that flash is fresh. Cells that had no module at
 * Start hide their sprite and skip Update for good. Start rolls once whether this cell may smoke.
 * If it may, a smoke effect is spawned from the shared EffectManager when health drops below
 * m_smokeHealthPercentage. The smoke is then moved onto the cell every frame, paused while the
 * ship warps, and stopped in OnDestroy. Setting isOffline toggles the offline icon.
 */
using System.Collections.Generic;
using Assets.Scripts.Effects;
using UnityEngine;

namespace ShipBuilding.Modules
{
    public class ShipBattleCell : ShipCell
    {
        [SerializeField]
        private List<Color> m_healthColors;
        [SerializeField]
        private Color m_destroyedColor;
        [SerializeField]
        private Color m_flashColor;
        [SerializeField]
        private float m_flashTime = 0.25f;

        private SpriteRenderer m_spriteRenderer;
        /// <summary>
        /// Set to m_flashTime by FlashDamage and counted down to 0 in Update; divided by
        /// m_flashTime it becomes the blend weight toward m_flashColor.
        /// </summary>
        private float m_damageFlashTimer;
        /// <summary>
        /// Set only in Start; when true, Update returns at once, so a cell that began empty never
        /// tints, flashes or smokes.
        /// </summary>
        private bool m_noModuleAtStart;

        /// <summary>
        /// Flipped every m_constantDamageFlickerTime seconds while the flicker window is open; when
        /// true the alpha is forced to 0.5.
        /// </summary>
        private bool m_constantDamageFlash = true;
        [SerializeField]
        private float m_constantDamageFlickerTime = 0.1f;
        private float m_constantDamageFlashTimer;

        private ParticleEffect m_smoke;
        [SerializeField]
        private List<ParticleEffect> m_smokePrefabs;
        [SerializeField]
        private float m_smokeHealthPercentage = 0.25f;
        [SerializeField]
        private float m_smokeChance = 0.05f;
        /// <summary>
        /// Rolled once in Start, so with the default 0.05 about one in twenty cells that start with
        /// a module can ever smoke.
        /// </summary>
        private bool m_canSmoke;

        private bool m_offline;
        [SerializeField]
        private SpriteRenderer m_offlineIconRenderer;

        //-------------------------------------------------------------------------
        private void Start()
        {
            m_spriteRenderer = GetComponent<SpriteRenderer>();
            if( !m_module )
            {
                m_spriteRenderer.enabled = false;
                m_noModuleAtStart = true;
                m_canSmoke = false;
            }
            else
            {
                m_canSmoke = ( Random.value < m_smokeChance );
            }
        }

        //-------------------------------------------------------------------------
        private void OnDestroy()
        {
            // The effect's lifetime is zeroed and its particle system stopped, because the effect
            // is not parented to the cell and would otherwise go on after the cell is gone.
            if( m_smoke != null )
            {
                m_smoke.SetLifetime( 0 );
                m_smoke.GetComponent<ParticleSystem>().Stop();
                m_smoke = null;
            }
        }

        //-------------------------------------------------------------------------
        private void Update()
        {
            // The cell has no module from the start, so it was always off.
            if( m_noModuleAtStart )
            {
                return;
            }

            float healthPercentage = 0;
            if( m_module )
            {
                // Once the module is gone, the else branch treats the cell as 0 health, so it
                // shows m_destroyedColor and may start smoking.
                healthPercentage = m_module.health / m_module.maxHealth;
            }
            else
            {
                // Destroyed as this cell has a module to start but is now broken
                healthPercentage = 0;
            }

            if( healthPercentage < m_smokeHealthPercentage && m_smoke == null && m_canSmoke )
            {
                // The integer overload of Random.Range excludes the upper bound, so any index of
                // m_smokePrefabs can be chosen.
                int smokeIndex = Random.Range( 0, m_smokePrefabs.Count );
                m_smoke = NonPersistentSingleton<EffectManager>.Instance.Spawn( m_smokePrefabs[smokeIndex], transform.position ) as ParticleEffect;
            }

            if( m_smoke )
            {
                // The scale is re-randomised every frame between 0.05 and 0.20, and the effect is
                // placed on the cell offset by -1 on z.
                float smokeScale = Random.Range( 0.05f, 0.20f );
                m_smoke.transform.localScale = new Vector3( smokeScale, smokeScale, 1 );
                m_smoke.transform.position = transform.position + new Vector3( 0, 0, -1 );
                // The lifetime is renewed to 5 each frame while the cell updates; OnDestroy sets
                // it to 0.
                m_smoke.SetLifetime( 5 );
                ParticleSystem ps = m_smoke.GetComponent<ParticleSystem>();
                // The particle system is paused during a warp and played again once the warp ends.
                if( m_ship.isWarping )
                {
                    ps.Pause();
                }
                else if( !ps.isPlaying )
                {
                    ps.Play();
                }
            }

            // slowly damages in the colors available
            int colorIndex = Mathf.Clamp( Mathf.FloorToInt( healthPercentage * m_healthColors.Count ), 0, m_healthColors.Count - 1 );

            // With four health colours and 60% health the index is floor(2.4) = 2; full health
            // gives 4, which is clamped to 3, so the last entry is the colour for full health.
            Color targetColor = m_healthColors[colorIndex];

            // Zero or negative health overrides the table with the destroyed colour.
            if( healthPercentage <= 0 )
            {
                targetColor = m_destroyedColor;
            }

            // Right after FlashDamage this is 1 (pure flash colour), and it falls linearly to 0
            // over m_flashTime.
            float lerp = m_damageFlashTimer / m_flashTime;

            targetColor = Color.Lerp( targetColor, m_flashColor, lerp );

            // make sure the alpha is at least what we ask it for
            targetColor.a = m_ship.baseHealthAlpha + lerp;

            // custom flash timer so we can control speed of flash
            if( m_damageFlashTimer >= m_flashTime - 0.1f )
            {
                // This runs only while the flash timer is within 0.1 s of full, which is about the
                // first 0.1 s after a hit at the default 0.25 s. If m_flashTime is 0.1 or less the
                // condition holds even at 0, so it runs every frame.
                m_constantDamageFlashTimer -= Time.deltaTime;
                if( m_constantDamageFlashTimer < 0 )
                {
                    m_constantDamageFlashTimer = m_constantDamageFlickerTime;
                    m_constantDamageFlash = !m_constantDamageFlash;
                }

                // if toggled use lighter color
                if( m_constantDamageFlash )
                {
                    targetColor.a = 0.5f;
                }
            }

            m_spriteRenderer.color = targetColor;

            // The clamp keeps the timer at 0 between hits instead of going negative, so lerp stays
            // at 0.
            m_damageFlashTimer -= Time.deltaTime;
            m_damageFlashTimer = Mathf.Clamp( m_damageFlashTimer, 0, m_flashTime );
        }

        //-------------------------------------------------------------------------
        public void FlashDamage()
        {
            // Restarts the flash at full strength; Update fades it out.
            m_damageFlashTimer = m_flashTime;
        }

        //-------------------------------------------------------------------------
        public bool isOffline
        {
            get { return m_offline; }

            set
            {
                // The icon is refreshed on every set, even when the value is unchanged.
                m_offline = value;
                UpdateOfflineGraphic();
            }
        }

        //-------------------------------------------------------------------------
        private void UpdateOfflineGraphic()
        {
            m_offlineIconRenderer.gameObject.SetActive( m_offline );
        }
    }
}
