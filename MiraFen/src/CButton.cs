using System.Linq;
using System.Xml.Serialization;

using TwoDeePSM;

namespace MiraFen
{
    #region Touch buttons

    public struct SUITexture {
        public string szFileName;   // Filename.
        public bool bMipMapForLoRes;   // Should MipMaps be generated when loading for low-res devices?
        public bool bMipMapForHiRes;   // Should MipMaps be generated when loading for hi-res devices?
        public EBlendMode eBlend;      // Blend mode we want to use to render this.
        public bool bUVWrap;           // Should it wrap, or clamp, when rendering? Wrapping may lead to seams.
        public SUITexture(string szFileName, bool bMipMapForLoRes, bool bMipMapForHiRes, EBlendMode eBlend, bool bUVWrap) {
            this.szFileName = szFileName;
            this.bMipMapForLoRes = bMipMapForLoRes;
            this.bMipMapForHiRes = bMipMapForHiRes;
            this.eBlend = eBlend;
            this.bUVWrap = bUVWrap;
        }
    };

    //-----------------------------------------------------------------------------------------
    //
    // Button states - The actual values are maintained outside the UI class, so we can easily
    // reset all of the buttons when needed. This association is done at render time by mapping
    // indices into the UI class's answer buffer.
    //
    //-----------------------------------------------------------------------------------------
    public class CButtonState {
        /// <summary>
        /// Reset sets iOverrideSFX to -1, not 0, so -1 is its cleared value.
        /// </summary>
        public float fPressAnim;
        public bool bPressed;
        public bool bGreyed;
        public int iOverrideSFX;

        /// <summary>
        /// Also clears bGreyed, so a greyed state must be set again after each reset.
        /// </summary>
        public void Reset() {
            fPressAnim = 0.0f;
            bPressed = false;
            bGreyed = false;
            iOverrideSFX = -1;
        }
    }
    #endregion 

    #region CButtonMap
    //-----------------------------------------------------------------------------------------
    //
    // CButtonMap - defines a button layout as a grid
    //
    //-----------------------------------------------------------------------------------------
    public class CButtonMap {
        /// <summary>
        /// Several cells may share one button state, as the buy button does on the title screen.
        /// </summary>
        public CButtonState   buttonState;
        public bool bEnabled;
        public SVector2D aPosition;
        public SVector2D aDimensions;
    };

    #endregion


    #region CTouchScroller 
    //-----------------------------------------------------------------------------------------
    //
    // CTouchScroller - A class that supports handling 1D scrolling using touch input.
    //
    // First, call Init with a rectangle within which touch input will be processed. Second,
    // call Update to provide scroll information from touch. Finally, call PixelsScrolled 
    // to obtain the amount of scrolling that's occurred thus far. 
    //
    //-----------------------------------------------------------------------------------------
    public class CTouchScroller {
        // Left, top, width and height of the rectangle in which we process touches.
        protected float m_fX;
        protected float m_fY;
        protected float m_fW;
        protected float m_fH;

        // Should we scroll horizontally, or vertically?
        protected bool m_bHorizontal;

        // Is a touch on the screen currently dragging us?
        protected bool m_bDragging;

        // Position of drag start.
        protected float m_fDragStartPos;

        // Position on previous update that we were touching.
        protected float m_fDragPrevPos;

        // Scroll velocity, in pixels per second.
        protected float m_fDragScrollVel;
        
        // Scroll (in pixels) since last update.
        protected float m_fDragAmount;

        // Return the number of pixels we've been scrolled.
        public float PixelsScrolled() {
            return m_fDragAmount;
        }

        // Initialise this instance.
        public void Init( float fX, float fY, float fW, float fH, bool bHoriz = false ) {
            m_fX = fX;
            m_fY = fY;
            m_fW = fW;
            m_fH = fH;
            m_bHorizontal = bHoriz;
        }

        // Reset the touch scroller so that it's ready to be used from the start.
        public void Reset() {
            m_fDragAmount = 0.0f;
            m_fDragScrollVel = 0.0f;
            m_bDragging = false;
        }

        // Process current touch input.
        public void Update( float fTimeStep ) {
            STouch sTouch = CInput.GetTouch(0);
            // Only the first touch counts, and it must lie inside the rectangle with the edges
            // included; leaving the rectangle ends the drag.
            if ( sTouch.bDown && sTouch.vCurrPos.fX <= m_fX + m_fW &&
                                 sTouch.vCurrPos.fY <= m_fY + m_fH &&
                                 sTouch.vCurrPos.fX >= m_fX &&
                                 sTouch.vCurrPos.fY >= m_fY ) {
                // The first frame of a drag only records the start, so the first frame never
                // scrolls.
                if ( !m_bDragging ) {
                    m_bDragging = true;
                    m_fDragPrevPos = m_fDragStartPos = m_bHorizontal ? sTouch.vCurrPos.fX : sTouch.vCurrPos.fY;
                } 
                else {
                    if ( m_bHorizontal ) {
                        // Velocity assumes 60 updates per second: a 5-pixel move in one frame
                        // gives 300 pixels per second.
                        m_fDragScrollVel = ( sTouch.vCurrPos.fX - m_fDragPrevPos ) * 60.0f;
                        m_fDragAmount = sTouch.vCurrPos.fX - m_fDragPrevPos;
                        m_fDragPrevPos = sTouch.vCurrPos.fX;
                    }
                    else {
                        m_fDragScrollVel = ( sTouch.vCurrPos.fY - m_fDragPrevPos ) * 60.0f;
                        m_fDragAmount = sTouch.vCurrPos.fY - m_fDragPrevPos;
                        m_fDragPrevPos = sTouch.vCurrPos.fY;
                    }
                }
            }
            else {
                m_bDragging = false;
            }
            // After release the velocity decays by 6 × fTimeStep each frame, about 10% per frame
            // at 60 per second; a step of 1/6 second or more stops it at once.
            if ( !m_bDragging ) {
                m_fDragScrollVel *= 1.0f - fTimeStep * 6.0f;
                m_fDragAmount = m_fDragScrollVel * fTimeStep;
            }
        }
    }
    #endregion
}
