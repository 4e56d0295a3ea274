/*
 * Base for game UI screens. It keeps the owning UI and its two fonts for subclasses, sets both
 * fade speeds to 2.5, and turns fade progress into staggered per-item slide factors.
 */
using TwoDeePSM;

namespace MiraFen
{
	public class CUIScreen : CUISystemScreen
	{
		public CUIScreen (CUI pParent)
			: base ()
		{
			m_pUI = pParent;
			m_pMainFont = pParent.GetFont ();
			m_pTitleFont = pParent.GetTitleFont ();

			SetFadeSpeeds (2.5f, 2.5f);
		}

		public float TransitionAnim (int iItem, int iCount)
		{
			float fAlpha;

			return TransitionAnim (iItem, iCount, 0.5f, false, out fAlpha);
		}

		public float TransitionAnim (int iItem, int iCount, float fSpread)
		{
			float fAlpha;

			return TransitionAnim (iItem, iCount, fSpread, false, out fAlpha);
		}

		public float TransitionAnim (int iItem, int iCount, float fSpread, bool bBiDirectional)
		{
			float fAlpha;

			return TransitionAnim (iItem, iCount, fSpread, bBiDirectional, out fAlpha);
		}

		/// <summary>
		/// Subtracts the item's share of the spread from the eased fade and rescales. For example,
		/// with 3 items, spread 0.5 and eased fade 0.75, item 2 gives 1 - 0.25 / 0.5 = 0.5. Alpha
		/// is 1 minus the result, and a bidirectional exit reverses item order and negates the
		/// result.
		/// </summary>
		public float TransitionAnim (int iItem, int iCount, float fSpread, bool bBiDirectional, out float pAlpha)
		{
			float f = GetUnsmoothedFadeValue ();

			f = CMath.EaseIn (f);

			if (bBiDirectional && GetState () == EUIScreenState.Exiting)
			{
				iItem = iCount - iItem - 1;
			}

			float fItemFrac = 0;

			if (iCount > 1) fItemFrac = (float)iItem / (float)(iCount - 1);

			f -= (fItemFrac * fSpread);
			f = CMath.Clamp (1.0f - f / (1.0f - fSpread), 0, 1.0f);

			pAlpha = 1.0f - f;

			if (bBiDirectional && GetState () == EUIScreenState.Exiting) 
			{
				f = -f;
			}

			return f;
		}

		public bool CanAcceptInput ()
		{
			return GetState () == EUIScreenState.Active || GetState () == EUIScreenState.Entering;
		}

		public virtual bool ShowIAPIcon()
		{
			return false;
		}

		public virtual bool ShowBuyIcon()
		{
			return false;
		}

		protected CUI m_pUI;
		protected CFont m_pMainFont;
		protected CFont m_pTitleFont;
	}
}
