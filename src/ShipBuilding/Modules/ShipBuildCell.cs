/*
 * Drives the build-mode look of a ship grid cell, using HOTween tweens on the "color" property of
 * its base and half sprite renderers. UpdateGraphics picks the base and half colours from the
 * cell's module type flags and stores them as the colours that Clear, HighlightRed and
 * CancelHighlight fade back to. So UpdateGraphics must have run before those calls for the restore
 * to be right. SetModule flashes the cell white and then settles it on the occupied colour.
 * SelectHighlight colours the cell for the module being dragged, and CancelHighlight undoes that.
 * Most colour changes first kill the running tweens on both renderers so two fades do not fight.
 * During the first and second tutorial builds, fixed grid positions replace the usual type-flag
 * test.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

namespace ShipBuilding.Modules
{
    public class ShipBuildCell : ShipCell
    {
        [SerializeField]
        private Color m_internalColor;
        [SerializeField]
        private Color m_externalColor;
        [SerializeField]
        private Color m_engineColor;
        [SerializeField]
        private Color m_canPlaceColor;
        [SerializeField]
        private Color m_canPlaceOccupiedColor;
        [SerializeField]
        private Color m_cannotPlaceColor;
        [SerializeField]
        private Color m_occupiedColor;
        [SerializeField]
        private GameObject m_modHighlight;
        [SerializeField]
        private GameObject m_modDim;
        [SerializeField]
        private SpriteRenderer m_baseSpriteRenderer;
        [SerializeField]
        private SpriteRenderer m_halfSpriteRenderer;
        [SerializeField]
        private SpriteRenderer m_borderSpriteRenderer;
        /// <summary>
        /// Captured at the end of UpdateGraphics rather than in Awake, so a later change to the
        /// module flags updates the colour to restore.
        /// </summary>
        private Color m_originalColor;
        private Color m_halfOriginalColor;

        [SerializeField]
        private float m_colorFadeTime = 0.15f;
        [SerializeField]
        private float m_colorFadeDelay = 0.3f;
        [SerializeField]
        private float m_gridFlashDuration = 0.4f;
        [SerializeField]
        private EaseType m_gridFlashEase;

        /// <summary>
        /// Lets SelectHighlight skip repeated calls for the same module; CancelHighlight clears it
        /// so the next selection runs again.
        /// </summary>
        private Module m_lastHighlightedModule;

        // When the player can see all ship modules for demo showcasing or tutorial.
        private bool m_forceRenderersOn = false;

        //-------------------------------------------------------------------------
        private void Start()
        {
            // For normal ship, not full ship.
            if( m_moduleTypeFlags == ModuleTypes.None && !m_forceRenderersOn )
            {
                // Cells with no type flags are invisible in build mode unless forced on;
                // UpdateGraphics re-checks the same rule and turns the renderers back on once
                // flags are added.
                m_baseSpriteRenderer.enabled = false;
                m_halfSpriteRenderer.enabled = false;
                m_borderSpriteRenderer.enabled = false;
            }
        }

        //-------------------------------------------------------------------------
        public void ForceRenderersOn()
        {
            // This only sets the flag; the renderers change at the next Start or UpdateGraphics
            // call.
            m_forceRenderersOn = true;
        }

        //-------------------------------------------------------------------------
        public override void SetModule( Module m, bool isRoot = false )
        {
            // The base call stores the module and parents it first. Any running highlight tween is
            // then killed so it cannot overwrite the flash.
            base.SetModule( m, isRoot );

            HOTween.Kill( m_baseSpriteRenderer );
            HOTween.Kill( m_halfSpriteRenderer );

            m_baseSpriteRenderer.color = m_occupiedColor;
            m_halfSpriteRenderer.color = m_occupiedColor;

            // Opaque white is the peak of the placement flash.
            Color flashMaxColor = new Color( 1f, 1f, 1f, 1f );

            HOTween.To(
                m_baseSpriteRenderer,
                m_gridFlashDuration,
                new TweenParms(
                    ).Prop( "color", flashMaxColor
                    ).Ease( m_gridFlashEase )
            );

            // Only this tween has the OnComplete callback, so a single callback starts the
            // fade-back of both renderers.
            HOTween.To(
                m_halfSpriteRenderer,
                m_gridFlashDuration,
                new TweenParms(
                    ).Prop( "color", flashMaxColor
                    ).Ease( m_gridFlashEase
                    ).OnComplete( OnFlashMaxComplete )
            );

        }

        //-------------------------------------------------------------------------
        void OnFlashMaxComplete()
        {
            // This is the second half of the flash, fading from white to the occupied colour over
            // the same duration; no Ease is given, so HOTween's default applies.
            HOTween.To(
                m_baseSpriteRenderer,
                m_gridFlashDuration,
                new TweenParms(
                    ).Prop( "color", m_occupiedColor )
            );

            HOTween.To(
                m_halfSpriteRenderer,
                m_gridFlashDuration,
                new TweenParms(
                    ).Prop( "color", m_occupiedColor )
            );
        }

        //-------------------------------------------------------------------------
        public override void Clear()
        {
            // The base call only drops the module reference.
            base.Clear();

            // Running tweens are killed so a flash or highlight in progress cannot repaint over
            // the restored colours.
            HOTween.Kill( m_baseSpriteRenderer );
            HOTween.Kill( m_halfSpriteRenderer );

            m_baseSpriteRenderer.color = m_originalColor;
            m_halfSpriteRenderer.color = m_halfOriginalColor;
        }

        //-------------------------------------------------------------------------
        public override void UpdateGraphics()
        {
            base.UpdateGraphics();

            // showHighlight and showDim are public fields set elsewhere; they are applied here
            // each refresh.
            m_modHighlight.SetActive( showHighlight );
            m_modDim.SetActive( showDim );

            if( m_moduleTypeFlags == ModuleTypes.None && !m_forceRenderersOn )
            {
                m_baseSpriteRenderer.enabled = false;
                m_halfSpriteRenderer.enabled = false;
                m_borderSpriteRenderer.enabled = false;
            }
            else
            {
                m_baseSpriteRenderer.enabled = true;
                m_halfSpriteRenderer.enabled = true;
                m_borderSpriteRenderer.enabled = true;
            }

            // Transparent is kept when no flag matches, so a cell with no flags paints nothing
            // even when its renderers are forced on.
            Color baseColor = new Color( 0, 0, 0, 0 );
            Color halfColor = new Color( 0, 0, 0, 0 );

            if( m_moduleTypeFlags > ModuleTypes.None )
            {
                // The Internal flag always takes the base colour, and the half shows External if
                // present, otherwise Engine. Without Internal, Engine wins over External, and the
                // half stays transparent. For example, Internal|Engine gives an internal base with
                // an engine half, while Engine|External gives an engine base and nothing on the
                // half.
                if( ( m_moduleTypeFlags & ModuleTypes.Internal ) > 0 )
                {
                    baseColor = m_internalColor;

                    if( ( m_moduleTypeFlags & ModuleTypes.External ) > 0 )
                    {
                        halfColor = m_externalColor;
                    }
                    else if( ( m_moduleTypeFlags & ModuleTypes.Engine ) > 0 )
                    {
                        halfColor = m_engineColor;
                    }
                }
                else if( ( m_moduleTypeFlags & ModuleTypes.Engine ) > 0 )
                {
                    baseColor = m_engineColor;
                }
                else if( ( m_moduleTypeFlags & ModuleTypes.External ) > 0 )
                {
                    baseColor = m_externalColor;
                }
            }

            m_baseSpriteRenderer.color = baseColor;
            m_halfSpriteRenderer.color = halfColor;

            // have to recheck the color as lazy getting it in awake doesn't work
            // get the color each time, as we may have changed the module flags
            m_originalColor = m_baseSpriteRenderer.color;
            // A single-flag cell restores its half renderer to the base colour, so both halves
            // match when a highlight is cancelled.
            if( isDualCell )
            {
                m_halfOriginalColor = m_halfSpriteRenderer.color;
            }
            else
            {
                m_halfOriginalColor = m_baseSpriteRenderer.color;
            }
        }

        //-------------------------------------------------------------------------
        public void SelectHighlight( Module module )
        {
            // The same early return also applies to both tutorial branches below, so repeated
            // calls during a drag cost nothing.
            if( module == m_lastHighlightedModule )
            {
                return;
            }

            ModuleTypes moduleType = module.moduleType;

            // Earlier fades are killed so the highlight tween chosen below is the only one
            // running.
            HOTween.Kill( m_baseSpriteRenderer );
            HOTween.Kill( m_halfSpriteRenderer );

            FirstTimeFlow.FlowData data = FirstTimeFlow.Instance.data;
            // In the first tutorial build, an occupied cell is always cannot-place. An empty cell
            // is can-place only if an allowed module name matches one of its fixed grid positions.
            // Because && binds tighter than ||, each name is paired only with its own positions.
            // For example, with only "Reactor1x1" allowed, just the empty cell at (1,1) lights up.
            if( data.isFirstShipBuild )
            {
                if( !IsEmpty() )
                {
                    HighlightCannotPlace();
                    m_lastHighlightedModule = module;
                    return;
                }

                // The cell can take a module if any allowed module fits it; it is highlighted once.
                bool canPlace = false;
                foreach( string moduleName in data.canUseModules )
                {
                    // Highlight valid cells.
                    if( moduleName == "Ballistic1x1" && GridPosition.x == 1 && ( GridPosition.y == 2 || GridPosition.y == 3 ) ||
                        moduleName == "Reactor1x1" && GridPosition.x == 1 && GridPosition.y == 1 ||
                        moduleName == "Engine1x1" && GridPosition.x == 1 && GridPosition.y == 0 ||
                        moduleName == "Armor1x1" && ( ( GridPosition.x == 1 && GridPosition.y == 4 ) || ( GridPosition.x == 0 && GridPosition.y == 1 ) || ( GridPosition.x == 2 && GridPosition.y == 1 ) ) )
                    {
                        // The flag is only set, never cleared, so a single matching name is enough
                        // and the cell gets one highlight after the loop.
                        canPlace = true;
                    }
                }
                if( canPlace )
                {
                    HighlightCanPlace();
                }
                else
                {
                    HighlightCannotPlace();
                }

                m_lastHighlightedModule = module;
                return;
            }
            else if( data.isSecondShipBuild )
            {
                // Can place, but don't highlight the occupied cell that the player can not see.
                foreach( string moduleName in data.canUseModules )
                {
                    // Highlight valid cells.
                    if( moduleName == "Ballistic1x2" && GridPosition.x == 1 && ( GridPosition.y == 2 || GridPosition.y == 3 ) )
                    {
                        // This is called once per allowed name. A matching name starts the
                        // occupied-colour tweens and every other name starts cannot-place tweens,
                        // so the tweens started depend on every entry in canUseModules. An empty
                        // list starts none, and the cell keeps whatever colour the killed tweens
                        // left.
                        HighlightOccupied();
                    }
                    else
                    {
                        HighlightCannotPlace();
                    }
                }

                m_lastHighlightedModule = module;
                return;
            }

            // highlight based on what module type is being moved around
            // highlight those cells that can work with that module type
            if( m_moduleTypeFlags != 0 )
            {
                // if we can place this type
                // based on module type flags
                if( CanPlaceType( moduleType ) )
                {
                    // show we can place in this spot, OR if filled, we also CAN place, but its not allowed to
                    if( m_module )
                    {
                        // The type fits but the cell is taken, so it gets the distinct occupied
                        // colour instead of the can-place colour.
                        HighlightOccupied();
                    }
                    else
                    {
                        HighlightCanPlace();
                    }
                }
                else // we cant ANYWHERE place this module
                {
                    HighlightCannotPlace();
                }
            }
            m_lastHighlightedModule = module;
        }

        //-------------------------------------------------------------------------
        void HighlightOccupied()
        {
            // Each highlight helper fades both renderers linearly to an absolute colour
            // (isRelative false) over m_colorFadeTime, starting after m_colorFadeDelay.
            HOTween.To(
                m_baseSpriteRenderer,
                m_colorFadeTime,
                "color",
                m_canPlaceOccupiedColor,
                false,
                EaseType.Linear,
                m_colorFadeDelay
            );
            HOTween.To(
                m_halfSpriteRenderer,
                m_colorFadeTime,
                "color",
                m_canPlaceOccupiedColor,
                false,
                EaseType.Linear,
                m_colorFadeDelay
            );
        }

        //-------------------------------------------------------------------------
        void HighlightCannotPlace()
        {
            HOTween.To(
                m_baseSpriteRenderer,
                m_colorFadeTime,
                "color",
                m_cannotPlaceColor,
                false,
                EaseType.Linear,
                m_colorFadeDelay
            );
            // The half renderer fades to transparent, so only the base shows the cannot-place
            // colour.
            HOTween.To(
                m_halfSpriteRenderer,
                m_colorFadeTime,
                "color",
                new Color( 0, 0, 0, 0 ),
                false,
                EaseType.Linear,
                m_colorFadeDelay
            );
        }

        //-------------------------------------------------------------------------
        void HighlightCanPlace()
        {
            HOTween.To(
                m_baseSpriteRenderer,
                m_colorFadeTime,
                "color",
                m_canPlaceColor,
                false,
                EaseType.Linear,
                m_colorFadeDelay
            );
            HOTween.To(
                m_halfSpriteRenderer,
                m_colorFadeTime,
                "color",
                m_canPlaceColor,
                false,
                EaseType.Linear,
                m_colorFadeDelay
            );
        }

        //-------------------------------------------------------------------------
        public void HighlightRed()
        {
            // extend the fade out so it lingers red longer
            float baseInMult = 2.8f;
            // This queues two red pulses without killing earlier tweens. With the defaults 0.15
            // and 0.3, the cell goes red from 0.3 s to 0.72 s and back to the stored colours until
            // 1.17 s. It goes red again from 1.14 s to 1.56 s and back by 2.01 s.
            HOTween.To( m_baseSpriteRenderer, m_colorFadeTime * baseInMult, "color", Color.red, false, EaseType.Linear, m_colorFadeDelay );
            HOTween.To( m_halfSpriteRenderer, m_colorFadeTime * baseInMult, "color", Color.red, false, EaseType.Linear, m_colorFadeDelay );
            HOTween.To( m_baseSpriteRenderer, m_colorFadeTime * 3, "color", m_originalColor, false, EaseType.Linear, m_colorFadeDelay + ( m_colorFadeTime * baseInMult ) );
            HOTween.To( m_halfSpriteRenderer, m_colorFadeTime * 3, "color", m_halfOriginalColor, false, EaseType.Linear, m_colorFadeDelay + ( m_colorFadeTime * baseInMult ) );

            HOTween.To( m_baseSpriteRenderer, m_colorFadeTime * baseInMult, "color", Color.red, false, EaseType.Linear, m_colorFadeDelay + ( m_colorFadeTime * baseInMult * 2 ) );
            HOTween.To( m_halfSpriteRenderer, m_colorFadeTime * baseInMult, "color", Color.red, false, EaseType.Linear, m_colorFadeDelay + ( m_colorFadeTime * baseInMult * 2 ) );
            HOTween.To( m_baseSpriteRenderer, m_colorFadeTime * 3, "color", m_originalColor, false, EaseType.Linear, m_colorFadeDelay + ( m_colorFadeTime * baseInMult * 3 ) );
            HOTween.To( m_halfSpriteRenderer, m_colorFadeTime * 3, "color", m_halfOriginalColor, false, EaseType.Linear, m_colorFadeDelay + ( m_colorFadeTime * baseInMult * 3 ) );
        }

        //-------------------------------------------------------------------------
        public void CancelHighlight()
        {
            // Clearing the cache lets the next SelectHighlight, even for the same module, run
            // again.
            m_lastHighlightedModule = null;

            HOTween.Kill( m_baseSpriteRenderer );
            HOTween.Kill( m_halfSpriteRenderer );

            // Occupied cells return to the occupied colour and empty ones to the colours stored by
            // UpdateGraphics, with no delay and the default ease.
            if( m_module )
            {
                HOTween.To( m_baseSpriteRenderer, m_colorFadeTime, "color", m_occupiedColor );
                HOTween.To( m_halfSpriteRenderer, m_colorFadeTime, "color", m_occupiedColor );
            }
            else
            {
                HOTween.To( m_baseSpriteRenderer, m_colorFadeTime, "color", m_originalColor );
                HOTween.To( m_halfSpriteRenderer, m_colorFadeTime, "color", m_halfOriginalColor );
            }
        }
    }
}
