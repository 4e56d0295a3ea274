/*
 * Base class for UI screens, carrying a fade state machine that CUISystem drives. InternalReset
 * puts the screen in Entering at fade 0; each InternalUpdate then raises the fade by the time step
 * times the fade-in speed until it reaches 1 and the state becomes Active. InternalExit switches
 * to Exiting, and the fade falls back to 0 before the state becomes Finished. Subclasses override
 * Enter, Exit and UpdateAndRender and read GetFadeValue to draw their transitions.
 */
namespace TwoDeePSM
{
    public class CUISystemScreen
    {
        private float m_fFadeValue;
        /// <summary>
        /// Set only in InternalUpdate and SkipTransition, so just after InternalReset it keeps its
        /// old value until the next update.
        /// </summary>
        private float m_fSmoothedFadeValue;
        /// <summary>
        /// A speed of 1 makes a full fade take 1 second of accumulated time steps, while a speed of
        /// 4 takes 0.25 seconds.
        /// </summary>
        private float m_fFadeInSpeed;
        private float m_fFadeOutSpeed;
        private EUIScreenState m_eState;

        public CUISystemScreen( )
        {
            m_fFadeInSpeed = 1.0f;
            m_fFadeOutSpeed = 1.0f;
            InternalReset( );
        }

        ~CUISystemScreen( )
        {
        }

        public virtual void Enter()
        {
        }

        public virtual void Exit()
        {
        }

        public virtual void UpdateAndRender(float fTimeStep)
        {
        }

        public EUIScreenState GetState() {return m_eState;}

        /// <summary>
        /// Sets both fade values to 1 directly, bypassing SmoothStep.
        /// </summary>
        public virtual void SkipTransition()
        {
            m_eState = EUIScreenState.Active;
            m_fFadeValue = m_fSmoothedFadeValue = 1.0f;
        }
        public void InternalReset()
        {
            m_fFadeValue = 0.0f;
            m_eState = EUIScreenState.Entering;
        }

        /// <summary>
        /// Active and Finished leave the fade unchanged. Example: fade 0.9, step 0.25, speed 1
        /// gives 1.15, which is clamped to 1 and switches the state to Active.
        /// </summary>
        public void InternalUpdate(float fTimeStep)
        {
            //Game Screens can use these for transitions
            switch(m_eState)
            {
            case EUIScreenState.Entering:
                {
                    m_fFadeValue += fTimeStep * m_fFadeInSpeed;
                    if (m_fFadeValue >= 1.0f)
                    {
                        m_fFadeValue = 1.0f;
                        m_eState = EUIScreenState.Active;
                    }
                }
                break;

            case EUIScreenState.Exiting:
                {
                    m_fFadeValue -= fTimeStep * m_fFadeOutSpeed;
                    if (m_fFadeValue <= 0.0f)
                    {
                        m_fFadeValue = 0.0f;
                        m_eState = EUIScreenState.Finished;
                    }
                }
                break;
            }

            m_fSmoothedFadeValue = CMath.SmoothStep(m_fFadeValue);
        }

        /// <summary>
        /// The fade-out starts from the current fade value, so exiting halfway through a fade-in
        /// goes down from that point.
        /// </summary>
        public void InternalExit()
        {
            m_eState = EUIScreenState.Exiting;
        }

        /// <summary>
        /// A speed of zero keeps the fade from moving, so the screen stays in Entering or Exiting
        /// indefinitely.
        /// </summary>
        protected void SetFadeSpeeds(float fInSpeed, float fOutSpeed)
        {
            m_fFadeInSpeed = fInSpeed;
            m_fFadeOutSpeed = fOutSpeed;
        }

        public float GetFadeValue() {return m_fSmoothedFadeValue;}
        public float GetUnsmoothedFadeValue() {return m_fFadeValue;}


    }
}
