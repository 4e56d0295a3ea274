/*
 * Toggles a blink flag on a timer. It stays off for a random wait between 0.3 and 6 time units
 * (with RandomFloat in 0–1), then on for 1/6 of a unit, then off again.
 */
using TwoDeePSM;

namespace MiraFen
{
    public class CBlinker
    {
        protected float fMinDelay;
        protected float fMaxDelay;
        protected float fBlinkLen;

        protected float fTimer;
        protected bool bBlink;

        public CBlinker()
        {
            fMinDelay = 0.3f;
            fMaxDelay = 6.0f;
            fBlinkLen = 0.16666667f;

            bBlink = false;
            fTimer = fMinDelay + CMath.RandomFloat() * ( fMaxDelay - fMinDelay );
        }

        public void Update( float fTimeStep )
        {
            fTimer -= fTimeStep;
            if ( fTimer < 0.0f )
            {
                // Each expiry flips the flag. An on phase gets the fixed blink length; an off
                // phase draws a new random wait.
                bBlink = !bBlink;

                if ( bBlink == true )
                {
                    fTimer = fBlinkLen;
                }
                else
                {
                    fTimer = fMinDelay + CMath.RandomFloat() * ( fMaxDelay - fMinDelay );
                }
            }
        }

        /// <summary>
        /// Sets the flag without touching the timer, so the next expiry still flips from the new
        /// value.
        /// </summary>
        public void SetBlink( bool bVal ) { bBlink = bVal; }
        public bool Blink() { return bBlink; }
    }
}
