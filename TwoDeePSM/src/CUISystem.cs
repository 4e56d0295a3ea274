/*
 * Manages a stack of UI screens held as indices into a registry of 32 screens, with 8 stack slots
 * that each hold a screen index or -1. ActivateScreen writes the target slot and records it in
 * m_iNextScreenPtr, then tells the current screen to start its exit fade. UpdateAndRender, called
 * each frame, runs the current screen until it reports Finished, then moves the stack pointer to
 * the pending slot and enters the new screen. SetHoldScreenSwitching freezes that move, and
 * m_bSkipTransition makes the entered screen jump straight to Active.
 */
namespace TwoDeePSM
{
    public class CUISystem
    {
        public const int UI_SCREEN_STACK_DEPTH = 8;
        public const int UI_MAX_SCREENS = 32;

        /// <summary>
        /// No bounds checks are made, so pushing past slot 7 or popping below slot 0 throws
        /// IndexOutOfRangeException.
        /// </summary>
        private int[] m_aiScreenStack;
        private int m_iScreenStackPtr;
        /// <summary>
        /// Differs from m_iScreenStackPtr only while a switch waits for the current screen to
        /// finish fading out.
        /// </summary>
        private int m_iNextScreenPtr;

        protected CUISystemScreen[] m_apScreens;
        protected bool m_bHoldScreenSwitching;
        protected bool m_bSkipTransition;

        /// <summary>
        /// After FlushScreenStack both pointers are 0 and slot 0 is -1, so this returns false until
        /// a screen is activated.
        /// </summary>
        public bool IsActive()
        {
            return GetCurrentScreen() != null || m_iNextScreenPtr != m_iScreenStackPtr;
        }

        public CUISystemScreen GetScreen(int iScreen)
        {
            return m_apScreens[iScreen];
        }

        public void SetHoldScreenSwitching(bool bHold)
        {
            m_bHoldScreenSwitching = bHold;
        }

        public CUISystem()
        {
            m_aiScreenStack = new int[UI_SCREEN_STACK_DEPTH];
            m_apScreens = new CUISystemScreen[UI_MAX_SCREENS];
            Reset();
        }

        ~CUISystem()
        {
            Reset();
        }
        public void Reset()
        {
            FlushScreenStack();
            m_bHoldScreenSwitching = false;
            m_bSkipTransition = false;
        }

        /// <summary>
        /// The state is read before InternalUpdate, so a screen that reaches Finished during this
        /// update still renders this frame. Exit is called on the next frame, and the pending
        /// screen is entered in that same call.
        /// </summary>
        public void UpdateAndRender(float fTimeStep)
        {
            //Check if current screen is transitioning, if so don't move to next screen
            CUISystemScreen pCur = GetCurrentScreen();
            if ( pCur != null )
            {
                EUIScreenState eState = pCur.GetState();
                pCur.InternalUpdate(fTimeStep);
                if ( eState == EUIScreenState.Finished )
                {
                    pCur.Exit();
                    pCur = null;
                }
                else
                {
                    pCur.UpdateAndRender(fTimeStep);
                }
            }

            ////////////////////////////////////////////////////////////////////////////////
            //Time to activate new screen if current stack is empty
            if(!m_bHoldScreenSwitching)
            {
                // While switching is held, a finished screen gets Exit but nothing new is entered,
                // so the pending switch waits.
                if ( pCur == null && m_iNextScreenPtr != m_iScreenStackPtr )
                {
                    m_iScreenStackPtr = m_iNextScreenPtr;
                    pCur = GetCurrentScreen( );
                    if ( pCur != null )
                    {
                        // Resets the fade to 0 and the state to Entering, so a screen revisited
                        // after a pop fades in again.
                        pCur.InternalReset( );
                        pCur.Enter( );
                        if ( m_bSkipTransition )
                        {
                            pCur.SkipTransition( );
                        }
                    }
                }
            }
        }

        public CUISystemScreen GetCurrentScreen()
        {
            int iScreen = m_aiScreenStack[ m_iScreenStackPtr ];
            if ( iScreen >= 0 )
            {
                return m_apScreens[ iScreen ];
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Slot 0 is left at -1 and the first screen goes to slot 1, which keeps an empty slot 0
        /// for the Exit activation type.
        /// </summary>
        public void FlushScreenStack()
        {
            m_iScreenStackPtr = 0;
            m_iNextScreenPtr = 0;
            for ( int i = 0; i < UI_SCREEN_STACK_DEPTH; ++i )
            {
                m_aiScreenStack[ i ] = (-1);
            }
        }

        public void RegisterScreen(CUISystemScreen pScreen, int iScreen)
        {
            m_apScreens[iScreen] = pScreen;
        }

        public void DeleteScreen(int iScreen)
        {
            if ( m_apScreens[iScreen] != null )
            {
                m_apScreens[iScreen] = null;
            }
        }
        /// <summary>
        /// Example: InitialScreen A fills slot 1 and A enters on the next update. PushScreen B
        /// writes slot 2, sets the pending slot to 2 and starts A's exit; once A finishes, B
        /// enters. PopScreen then sets the pending slot back to 1, rewriting slot 1 with its own
        /// value, so B fades out and A enters again.
        /// </summary>
        public void ActivateScreen(int iScreen, EUIActivateType eType)
        {
            bool bActivate = true;

            m_bSkipTransition = false;
            switch ( eType )
            {
                case EUIActivateType.InitialScreen:
                    // The pointer is 0 after the flush and slot 0 is empty, so no screen is told
                    // to exit and the new screen enters on the next update.
                    FlushScreenStack( );
                    ChangeScreen( m_iScreenStackPtr + 1, iScreen );
                    break;
                case EUIActivateType.InitialScreenNoTransition:
                    FlushScreenStack( );
                    ChangeScreen( m_iScreenStackPtr + 1, iScreen );
                    m_bSkipTransition = true;
                    break;
                case EUIActivateType.PopScreen:
                    ChangeScreen( m_iScreenStackPtr - 1, m_aiScreenStack[ m_iScreenStackPtr - 1 ] );
                    break;
                case EUIActivateType.PushScreen:
                case EUIActivateType.Anim:
                case EUIActivateType.Wipe:
                case EUIActivateType.IAPSwirl:
                    ChangeScreen( m_iScreenStackPtr + 1, iScreen );
                    break;
                case EUIActivateType.PushScreenNoTransition:
                    ChangeScreen( m_iScreenStackPtr + 1, iScreen );
                    m_bSkipTransition = true;
                    break;
                // Both pointers move to the new slot at once and no exit is started, so the new
                // screen becomes current without InternalReset or Enter, and the screen it covers
                // is never told to exit.
                case EUIActivateType.PushWithoutActivate:
                    ChangeScreen( m_iScreenStackPtr + 1, iScreen );
                    ++m_iScreenStackPtr;
                    bActivate = false;
                    break;
                // iScreen is placed one slot up and made current, and the slot below becomes
                // pending, so the InternalExit below fades out iScreen and then the screen
                // underneath is entered.
                case EUIActivateType.PopFrom:
                    m_aiScreenStack[ m_iScreenStackPtr + 1 ] = iScreen;
                    ++m_iScreenStackPtr;
                    ChangeScreen( m_iScreenStackPtr - 1, m_aiScreenStack[ m_iScreenStackPtr - 1 ] );
                    break;
                case EUIActivateType.Exit:
                    // Slot 0 is only ever rewritten with its own value and so stays -1 after a
                    // flush; once the current screen finishes, nothing is entered and IsActive
                    // turns false.
                    m_iNextScreenPtr = 0;
                    break;
            }

            // This is the screen at m_iScreenStackPtr after the switch was recorded: usually the
            // one still shown, but for PopFrom it is iScreen.
            CUISystemScreen pExitScreen = GetCurrentScreen();
            if ( pExitScreen != null && bActivate )
            {
                pExitScreen.InternalExit();
            }
        }

        /// <summary>
        /// Records the slot only; the actual move and Enter happen later in UpdateAndRender.
        /// </summary>
        protected void ChangeScreen( int iStackPos, int iScreenIdx )
        {
            m_iNextScreenPtr = iStackPos;
            m_aiScreenStack[iStackPos] = iScreenIdx;
        }
    }
}
