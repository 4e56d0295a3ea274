/*
 * Shows an acorn progress tree. It is a scrolling tree whose fill column rises with the overall
 * acorn total, drawn with stat lines, a total counter and a continue button. Enter reads the game
 * data to build the stat lines and the chapter thresholds. UpdateAndRender runs a small state
 * machine (scroll up, slide in each stat line, count its acorns, then free scrolling) and draws
 * the UI, while RenderScene draws the tree, fill, branches and thresholds behind it. Each counted
 * acorn spawns a falling acorn from a fixed pool, and the shown total rises only when that acorn
 * lands in the fill. Exit writes the chosen next level back to the game data.
 */
using TwoDeePSM;
using Sce.PlayStation.Core.Audio;

namespace MiraFen
{
	public class CProgressTreeScreen : CUIScreen
	{
		private CButtonState m_xOKButton;
		private CButtonState m_xExitButton;
		
		/// <summary>
		/// Thirteen frames, matching the count passed to CSpriteSet.Init. RenderScene uses them by
		/// index: 0 for the base, 1 above it, 2 and 3 for the repeated side pieces, 4 for the
		/// opaque tiled trunk, 5 for threshold markers and 6 for the fill holder. Indices 7 and 8
		/// sit at the left edge, and 9 to 12 are the swinging branches.
		/// </summary>
		private SSpriteFrame[] g_aTreeFrames =
		{
			new SSpriteFrame(	0, 494,
								512, 76,
								256, 76),
			new SSpriteFrame(	75, 289,
								362, 205,
								181, 205),
			new SSpriteFrame(	75, 75,
								45, 160,
								181, 160),
			new SSpriteFrame(	400, 75,
								41, 160,
								-(181-37), 160),
			new SSpriteFrame(	98, 590,
								312, 128,
								158, 128),
			new SSpriteFrame(	80, 735,
								352, 16,
								176, 8),
			new SSpriteFrame(	98, 762,
								312, 60,
								158, 30),
			new SSpriteFrame(	0, 0,
								40, 488,
								21, 488/2),
			new SSpriteFrame(	42, 0,
								26, 72,
								26/2, 72/2),
			new SSpriteFrame(	144, 888,
								68*2, 134,
								50, 126),
			new SSpriteFrame(	8, 888,
								66*2, 134,
								90, 126),
			new SSpriteFrame(280, 970, 26 * 2, 50, 19, 46),
			new SSpriteFrame(336, 970, 26 * 2, 50, 19, 46),
		};
		
		/// <summary>
		/// Two clones of the same tree material, so the opaque copy can switch blending off without
		/// changing the alpha copy that every other frame uses.
		/// </summary>
		TwoDeePSM.CMaterial m_TreeMtlOpaque;
		TwoDeePSM.CMaterial m_TreeMtlAlpha;
		CSpriteSet m_aTreeSprites;
		
		private CMaterial	m_xBackgroundMaterial;
		private CSpriteDef	m_xBackgroundSprite;
		
		/// <summary>
		/// Scroll position as a 0 to 1 fraction of m_fScrollDist. 0 shows the bottom of the tree,
		/// and 1 shows the tree scrolled up by the full distance.
		/// </summary>
		private float		m_fScroll;
		
		/// <summary>
		/// Total drawn tree height in pixels: 190 + 1920 + 150 = 2260 with the constructor's
		/// values. The tiling loops in RenderScene stop at this height.
		/// </summary>
		private float		m_fTreeHeight;
		
		/// <summary>
		/// Pixel height of the empty fill above the tree base. Fill, thresholds and acorn bounce
		/// heights are all measured from here.
		/// </summary>
		private float		m_fAcornBase;
		/// <summary>
		/// Current drawn fill height. RenderScene recomputes it every frame and scales it down
		/// while scrolling to the top, and the acorn bounce test reads it.
		/// </summary>
		private float		m_fAcornLevel;
		private float		m_fTargetAcornLevel;
		/// <summary>
		/// Fill height when every acorn is collected. Thresholds and the fill are placed as a
		/// fraction of this value.
		/// </summary>
		private float		m_fMaxAcornLevel;
		
		/// <summary>
		/// Pixels the tree can scroll, that is the tree height minus the screen bottom Y.
		/// Multiplying m_fScroll by it gives the pixel offset.
		/// </summary>
		private float		m_fScrollDist;
		
		private float		m_fTreeX;
		
		public const int		MAX_PROGRESSTREE_ACORNS = 64;
		
		private bool		m_bResetSeasonalFX;
		
		
		/// <summary>
		/// Drives UpdateAndRender. From ScrollToTop the state goes to Idle when opened from the
		/// front end; otherwise it loops AnimateStatLine and CountAcorns once per stat line and
		/// then goes to Idle.
		/// </summary>
		private EProgTreeState	m_eState;
		/// <summary>
		/// Countdown reused by every state: a 1 to 0 scroll blend, a slide-in amount, and a
		/// per-acorn tick.
		/// </summary>
		private float			m_fStateTimer;
		
		// Stat lines ("if only")
		private int		m_iTotalStatLines;
		private int		m_iCurrentStatLine;

		CTouchScroller  m_xTreeScroller;
		
		/// <summary>
		/// Acorn count that means 100%. It divides the fill and threshold heights, so a zero here
		/// would give non-finite heights.
		/// </summary>
		private int	m_iMaxAcorns;
		/// <summary>
		/// Total shown on screen and used for the fill height. It starts at the previous total
		/// after gameplay and grows by one each time a falling acorn lands.
		/// </summary>
		private int	m_iTotalAcornsToDisplay;
		private int m_iTotalLevelAcorns;
		
		// Stat line stuff
		private string[] m_astrStatName;
		private string[] m_astrStatValue;
		/// <summary>
		/// Per stat line slide amount. 1 keeps the line pushed out by m_fTextAnimDist, and 0 has it
		/// in place.
		/// </summary>
		private float[] m_afStatLineAnim;
		/// <summary>
		/// Per stat line bounce from 1 down to 0. It drives a font size pulse and triggers
		/// particles.
		/// </summary>
		private float[] m_afStatLineBounce;
		private int[] m_aiStatValue;
		private int[] m_aiStatValueTarget;
		/// <summary>
		/// True when a stat line starts below its target. Only those lines bounce, play the
		/// kerching and use the title colour.
		/// </summary>
		private bool[] m_abStatValueChanged;
		
		// Total acorn counter
		private float m_fAcornX;
		private float m_fAcornCountX;
		
		// Bobble anim
		private float m_fAnimTimer;
		
		
		/// <summary>
		/// Pitch for the count-up sound. It grows 2% per acorn and resets to 1 at the end of each
		/// stat line.
		/// </summary>
		private float	m_fSoundPitch;
		
		/// <summary>
		/// Horizontal slide distance for stat text: half the screen width plus 50, so a line at
		/// full slide is pushed off past the centre.
		/// </summary>
		private float	m_fTextAnimDist;
		
		/// <summary>
		/// Fixed pool of falling acorns, reused by scanning for an inactive slot.
		/// </summary>
		private CProgressTreeAcorn[]	m_aAcorns;
		
		/// <summary>
		/// Two chapter thresholds plus a final 100% marker, filled in by Enter and drawn along the
		/// tree.
		/// </summary>
		private CProgressTreeThreshold[]	m_aThresholds;
		private int						m_iNumThresholds;
		
		private bool			m_bIsBossLevel;
		private int				m_iNextLevel;
		
		private CParticleEmitter	m_pScoreParticles;
		
		public CProgressTreeScreen(CUI pUI)
			: base(pUI)
		{
			m_xOKButton = new CButtonState();
			m_xExitButton = new CButtonState();
			
			// For stat lines up to 4
			m_astrStatName = new string[4];
			m_astrStatValue = new string[4];
			m_afStatLineAnim = new float[4];
			m_afStatLineBounce = new float[4];
			m_aiStatValue = new int[4];
			m_aiStatValueTarget = new int[4];
			m_abStatValueChanged = new bool[4];
			
			// Create our acorn pool
			m_aAcorns = new CProgressTreeAcorn[MAX_PROGRESSTREE_ACORNS];
			// Every slot is allocated up front, so spawning never allocates and the loops can
			// index all 64 slots without null checks.
			for(int i = 0; i < m_aAcorns.Length; ++i)
			{
				m_aAcorns[i] = new CProgressTreeAcorn();
			}
			
			// Create our text thresholds
			m_aThresholds = new CProgressTreeThreshold[3];
			for(int i = 0; i < m_aThresholds.Length; ++i)
			{
				m_aThresholds[i] = new CProgressTreeThreshold();
			}
			
			// Both materials start from the same texture. Only sprite 4, the repeated trunk tile,
			// gets the opaque one.
			m_TreeMtlAlpha = m_pUI.GetMaterial(EUITexture.ProgressTree).Clone();
			m_TreeMtlOpaque = m_pUI.GetMaterial(EUITexture.ProgressTree).Clone();
			m_TreeMtlOpaque.m_eBlendMode = EBlendMode.Off;
			
			m_aTreeSprites = new CSpriteSet();
			m_aTreeSprites.Init(m_TreeMtlAlpha, g_aTreeFrames, 13);
			m_aTreeSprites.Get(4).pMaterial = m_TreeMtlOpaque;
			
			m_fScroll = 0.0f;
			
			m_fAcornBase = 190.0f;
			m_fAcornLevel = 0.0f;
			m_fTargetAcornLevel = 0.0f;
			m_fMaxAcornLevel = 1920.0f;
			// Tree height adds 150 pixels above the top of the full fill, so the 100% marker and
			// the branches still have tree behind them.
			m_fTreeHeight = m_fAcornBase + m_fMaxAcornLevel + 150.0f;
			
			// For example, with a screen bottom Y of 544 the scroll distance would be 2260 - 544 =
			// 1716 pixels.
			m_fScrollDist = m_fTreeHeight - CRender.Get2DBottomY();
			
			m_fAcornX = -1.0f;
			m_fAcornCountX = -1.0f;
			m_eState = EProgTreeState.ScrollToTop;
			
			m_fStateTimer = 1.0f;
			m_fAnimTimer = 0.0f;
			m_fSoundPitch = 0.0f;
			
			m_xTreeScroller = new CTouchScroller();
			// Touch area runs from the left edge to 64 pixels right of the centre over the full
			// height, so drags there scroll the tree in the Idle state.
			m_xTreeScroller.Init(CRender.Get2DLeftX(), CRender.Get2DTopY(),
								 CRender.Get2DCentreX() + 64.0f - CRender.Get2DLeftX(), CRender.Get2DBottomY(), false);	
		
			SVector2D vPos = new SVector2D(0.0f, 0.0f);
			m_pScoreParticles = new CParticleEmitter(CGame.GetInstance().GetEntityManager(), CGame.GetInstance().GetEntityManager().GetParticleDef(EParticleDef.ProgTreeStars), vPos);
			
			m_xBackgroundSprite = new CSpriteDef();

		}
		
		public override void Enter()
		{
			// Enter resets all per-visit state, so the screen can be shown again without
			// rebuilding it; the constructor only allocates.
			m_fScroll = 0.0f;
			
			m_xOKButton.Reset();
			m_xTreeScroller.Reset();
			m_pScoreParticles.Reset();
			
			
			float fCX = CRender.Get2DCentreX();
			// Tree is centred by offsetting half of a 400 pixel width from the screen centre.
			m_fTreeX = (fCX - 0.5f*400.0f);
			
			m_eState = EProgTreeState.ScrollToTop;
			m_fStateTimer = 1.0f;
			
			// Tells the next RenderScene to restart the seasonal effects once; RenderScene clears
			// the flag afterwards.
			m_bResetSeasonalFX = true;
			
			m_fAcornX = -1.0f;
			m_fAcornCountX = -1.0f;
			
			m_fSoundPitch = 1.0f;
			
			// Initial stat line stuff
			m_iCurrentStatLine = 0;
			// Defaults for all four lines. The gameplay branch below overwrites only the lines it
			// uses, and the front end branch shows fixed strings, so these counters do not matter
			// there.
			for(int i = 0; i < 4; ++i)
			{
				m_afStatLineAnim[i] = 1.0f;
				m_aiStatValue[i] = 0;
				m_aiStatValueTarget[i] = 10;
				m_afStatLineBounce[i] = 0.0f;
			}
			
			
			CGameData pGameData = m_pUI.GetGameData();
			m_iMaxAcorns = pGameData.GetOverallTotalAcorns();
			
			m_iNextLevel = pGameData.GetCurrentLevel();
			m_bIsBossLevel = pGameData.CurrentLevelIsBoss();
			
			// Fetch the background bits.
			m_xBackgroundMaterial = m_pUI.GetBackdropMaterial();
			m_xBackgroundMaterial.m_Texture = m_pUI.GetCurrentBGTexture();
			
			SSpriteFrame xFrame = new SSpriteFrame(0, 0, 1024, 1024, 1024 / 2, 0);
			m_xBackgroundSprite.Init(m_xBackgroundMaterial, xFrame);
			
			// Non-overlapped viewing area plus what remains in it
			m_fTextAnimDist = 50.0f + (CRender.Get2DRightX() - CRender.Get2DLeftX()) / 2.0f;
				
			// Stat lines are different for FE usage than it is during normal gameplay....
			if(m_pUI.ProgressTreeFromFE())
			{
				// Front end mode shows the current total without counting it up, because no stat
				// line adds acorns there.
				m_iTotalAcornsToDisplay = pGameData.GetOverallTotalCollectedAcorns();
				
				int iTotalParred = 0, iTotalLevels = 0, iTotalFruitCollected = 0, iTotalBossCleared = 0, iTotalBossLevels = 0, iTotalCleared = 0;
				
				m_astrStatName[0] = CLocaliser.GetString("UI_PROGRESS_FE_STAT_1");
				m_astrStatName[1] = CLocaliser.GetString("UI_PROGRESS_FE_STAT_2");
				m_astrStatName[2] = CLocaliser.GetString("UI_PROGRESS_FE_STAT_3");
				m_astrStatName[3] = CLocaliser.GetString("UI_PROGRESS_FE_STAT_4");
				// Tallies the 60 levels. Boss and normal levels are counted apart, so the first
				// line is cleared normal levels out of non-boss levels, while fruit and par are
				// out of all 60.
				for(int k = 0; k < 60; ++k)
				{
					iTotalLevels++;
					if(pGameData.IsBossLevel(k))
					{
						iTotalBossLevels++;
					}
					if(pGameData.LevelCleared(k))
					{
						if (pGameData.IsBossLevel(k))
							iTotalBossCleared++;
						else
							iTotalCleared++;
					}
					if(pGameData.LevelFruitCleared(k))
					{
						iTotalFruitCollected++;
					}
					if(pGameData.LevelParred(k))
					{
						iTotalParred++;
					}
				}
				
				m_astrStatValue[0] = string.Format("{0}/{1}", iTotalCleared, (iTotalLevels - iTotalBossLevels));
				m_astrStatValue[1] = string.Format("{0}/{1}", iTotalBossCleared, iTotalBossLevels);
				m_astrStatValue[2] = string.Format("{0}/{1}", iTotalFruitCollected, iTotalLevels);
				m_astrStatValue[3] = string.Format("{0}/{1}", iTotalParred, iTotalLevels);
				
				m_iTotalStatLines = 4;
			}
			else
			{
				// Gameplay mode starts from the total before this level, so the counted acorns can
				// raise it visibly.
				m_iTotalAcornsToDisplay = pGameData.GetPrevOverallAcorns();
				
				int iLevelIndex = pGameData.GetCurrentLevel();
				
				SLevelInfo	xInfo = pGameData.GetLevelInfo(iLevelIndex);
				SLevelState	xState = pGameData.GetLevelState(iLevelIndex);
				m_iTotalLevelAcorns = pGameData.GetTotalLevelAcorns(iLevelIndex);
				
				int iIndex = 0;
				if(pGameData.IsBossLevel(iLevelIndex))
				{
					m_astrStatName[iIndex] = CLocaliser.GetString("UI_PROGRESS_STAT_2");
					m_aiStatValueTarget[iIndex] = pGameData.GetCollectedLevelAcorns(iLevelIndex);
					// A line starts at its target when the level was already cleared before, so
					// replays show the value with no count-up. Otherwise it counts up from 0.
					m_aiStatValue[iIndex] = pGameData.GetPrevLevelCleared() ? m_aiStatValueTarget[iIndex] : 0;
					iIndex++;
				}
				else
				{
					m_astrStatName[iIndex] = CLocaliser.GetString("UI_PROGRESS_STAT_1");
					m_aiStatValueTarget[iIndex] = pGameData.GetCollectedLevelAcorns(iLevelIndex);
					m_aiStatValue[iIndex] = pGameData.GetPrevLevelCleared() ? m_aiStatValueTarget[iIndex] : 0;
					iIndex++;
				}
				
				// Fruit and par lines appear only when achieved now, each worth 10. If they were
				// already achieved before, they start at 10 and so do not count.
				if(pGameData.LevelFruitCleared(iLevelIndex))
				{
					m_astrStatName[iIndex] = CLocaliser.GetString("UI_PROGRESS_STAT_3");
					m_aiStatValue[iIndex] = pGameData.GetPrevLevelFruitCleared() ? 10 : 0;
					m_aiStatValueTarget[iIndex] = 10;
					iIndex++;
				}
				if(pGameData.LevelParred(iLevelIndex))
				{
					m_astrStatName[iIndex] = CLocaliser.GetString("UI_PROGRESS_STAT_4");
					m_aiStatValue[iIndex] = pGameData.GetPrevLevelParred() ? 10 : 0;
					m_aiStatValueTarget[iIndex] = 10;
					iIndex++;
				}
				
				// If we start above our target (already collected and this was a repeat go)
				// then just set to the target
				for(int k = 0; k < iIndex; ++k)
				{
					// Clamped so counting never has to run downward; CountAcorns only counts while
					// below target.
					if(m_aiStatValueTarget[k] < m_aiStatValue[k])
						m_aiStatValue[k] = m_aiStatValueTarget[k];

					// If this stat starts from the same value as it finishes on,
					// don't bounce.
					m_abStatValueChanged[k] = !(m_aiStatValueTarget[k] == m_aiStatValue[k]);
				}
				
				// Number of lines actually filled, from 1 to 3. The loops and the state machine
				// use this instead of 4.
				m_iTotalStatLines = iIndex;
			}
			
			m_iNumThresholds = 0;
			for(int i = 0; i < 3; ++i)
			{
				CProgressTreeThreshold pThreshold = m_aThresholds[i];
				// Thresholds 0 and 1 use the unlock counts returned by the game data and get their
				// label from UI_PROGRESS_YEAR with 2 or 3. Threshold 2 is moved to the full acorn
				// count and labelled 100%.
				pThreshold.iAcornCount = m_pUI.GetGameData().GetNextChapterUnlockThreshold(i);
				
				// Starts at 1 when the shown total already meets the count, so RenderScene neither
				// plays the pop sound nor animates it again.
				pThreshold.fReached = m_iTotalAcornsToDisplay >= pThreshold.iAcornCount ? 1.0f : 0.0f;
				
				if(i == 2)
				{
					pThreshold.iAcornCount = m_iMaxAcorns;
					pThreshold.strText = "100%";
				}
				else
				{
					pThreshold.strText = string.Format(CLocaliser.GetString("UI_PROGRESS_YEAR"), (i + 2));
				}
				++m_iNumThresholds;
			}
			
			ResetAcorns();
			
			m_pUI.SetCurrentButton(m_xOKButton);
		}
		
		public override void Exit()
		{
			CGameData pGameData = m_pUI.GetGameData();
			// m_iNextLevel starts as the current level and changes only when the continue button
			// picks a following level to start.
			pGameData.SetCurrentLevel(m_iNextLevel);
		}
		
		public override void UpdateAndRender(float fTimeStep)
		{
			float fCX = CRender.Get2DCentreX();
			
			// Animate font (the bit not covered by the UI elements)
			float fBlendAmount, fOffset = 230.0f;
			
			bool bPerfectScoreBounce = false;
		
			m_fAnimTimer += fTimeStep;
		
		
			
			
			switch(m_eState)
			{
			case EProgTreeState.ScrollToTop:
				// Fraction of the scroll needed to bring the fill top to half the screen height.
				// The scroll eases up to that point rather than to the tree top.
				float fDistance = (m_fAcornBase + m_fTargetAcornLevel - CRender.Get2DBottomY() * 0.5f) / m_fScrollDist;
				// The timer runs faster for short scrolls: at a fraction of 1 it drops 0.45 per
				// second (about 2.2 s), and at 0 it drops 1.1 per second (about 0.9 s).
				m_fStateTimer -= fTimeStep * (0.45f + 0.65f * (1.0f - fDistance));
				m_fStateTimer = CMath.Max(0.0f, m_fStateTimer);
				// SmoothStep of the elapsed part gives an eased scroll. The clamp that follows
				// keeps it in range even when the fill sits below mid-screen and the fraction is
				// negative.
				m_fScroll = CMath.SmoothStep(1.0f - m_fStateTimer) * fDistance;
				m_fScroll = CMath.Clamp(m_fScroll, 0.0f, 1.0f);
				if(m_fStateTimer <= 0.0f)
				{
					m_fStateTimer = 1.0f;
					
					if(m_pUI.ProgressTreeFromFE())
					{
						m_eState = EProgTreeState.Idle;
					}
					else
					{
						m_eState = EProgTreeState.AnimateStatLine;
					}
				}
				break;
				
			case EProgTreeState.AnimateStatLine:
				
				// Correct lines are sliding out
				m_fStateTimer = CMath.Max(0.0f, m_fStateTimer - fTimeStep * 3.0f);
				m_afStatLineAnim[m_iCurrentStatLine] = m_fStateTimer;
				
				if(m_fStateTimer <= 0.0f)
				{
					// Reset ready for countign the acorns
					m_fStateTimer = 1.0f;
					m_eState = EProgTreeState.CountAcorns;
					
					// If the acorns changed slam the colour/scale up!
					if(m_abStatValueChanged[m_iCurrentStatLine])
					{
						m_afStatLineBounce[m_iCurrentStatLine] = 1.0f;
						CGameSounds.Play(EGameSound.Kerching, 1.0f, 1.0f);
						bPerfectScoreBounce = true;
					}
				}
				break;
				
			case EProgTreeState.CountAcorns:
				// Counts one point per tick until the line reaches its target. A line that starts
				// at target goes straight to the next line.
				if(m_aiStatValue[m_iCurrentStatLine] < m_aiStatValueTarget[m_iCurrentStatLine])
				{
					// Somewhat speed up depending on the size
					if(m_iCurrentStatLine == 0)
					{
						// The first line ticks every 0.05 s, 20 per second, because it can hold
						// many acorns. Other lines tick every 0.1 s.
						m_fStateTimer -= fTimeStep * 20.0f;
					}
					else
					{
						m_fStateTimer -= fTimeStep * 10.0f;
					}
					
					if(m_fStateTimer <= 0.0f)
					{
						m_aiStatValue[m_iCurrentStatLine]++;
						
						// Each acorn increments the sound pitch.
						CGameSounds.Play(EGameSound.ProgTreeScoreInc, 0.8f, m_fSoundPitch);
						// After 10 ticks the pitch is about 1.02^10, which is 1.22.
						m_fSoundPitch *= 1.02f;
						
						// The stat value rises right away, but the on-screen total only rises when
						// this acorn lands in UpdateAndRenderAcorns.
						SpawnAcorn();
						m_fStateTimer = 1.0f;
					}
				}
				else
				{
					m_fSoundPitch = 1.0f;
					
					m_fStateTimer = 1.0f;
					m_iCurrentStatLine++;
					
					// Check to find out if we have any left to animate!
					if(m_iCurrentStatLine < m_iTotalStatLines)
					{
						m_eState = EProgTreeState.AnimateStatLine;
					}
					else
					{
						m_eState = EProgTreeState.Idle;
					}
				}
				break;
				
				
			case EProgTreeState.Idle:
				{
					m_xTreeScroller.Update(fTimeStep);
					
					// Divide the pixels we've scrolled by the scroll
					// distance to get a 0.0f-1.0f blend value
					m_fScroll = CMath.Clamp(m_fScroll + m_xTreeScroller.PixelsScrolled() / m_fScrollDist, 0.0f, 1.0f);
				}
				break;
			}
			
			// Handle the stat line bounce
			for(int i = 0; i < m_iTotalStatLines; ++i)
			{
				// Only the first line, or lines already showing a value, lose bounce. The bounce
				// of a line set to 1 while at zero waits until its value rises.
				if(i == 0 || m_aiStatValue[i] > 0)
				{
					// The bounce decays to 0 over about a third of a second.
					m_afStatLineBounce[i] = CMath.Max(0.0f, m_afStatLineBounce[i] - fTimeStep * 3.0f);
				}
			}
			
			UpdateAndRenderAcorns(fTimeStep);


			SVector vecNormalCol = m_pUI.GetColour(EUIColour.PlainText);
			SVector vecTitleCol = m_pUI.GetColour(EUIColour.TitleText);
			
			// OK button
			float fButtonWidth = 320.0f;
			float fButtonHeight = 86.0f;
			
			float fBY = CRender.Get2DBottomY() - 90.0f;
			float fBL = fCX;
			// Buttons and stats sit between the centre and 450 pixels right of it, leaving the
			// left side for the tree.
			float fBR = fCX + 2.0f * 225.0f;
				
			// TransitionAnim gives the slide amount and the fade. At 1 the button sits 230 pixels
			// lower.
			fOffset = fOffset * TransitionAnim(0, 1, 0.0f, false, out fBlendAmount);
			
			// Bottom L/R
			if(m_pUI.Button(m_xOKButton, CLocaliser.GetString("UI_GENERAL_CONTINUE"), (fBL + fBR) * 0.5f, fBY + fOffset, fButtonWidth, fButtonHeight, fBlendAmount, EButtonFlags.Centred | EButtonFlags.Big))
			{
				// Do a check: have we finished a level this time around?
				bool bDoLevelStart = false;
				bool bEnd = false;
				
				CGameData pGameData = m_pUI.GetGameData();
				int iCurrentLevel = pGameData.GetCurrentLevel();
				int iNextLevel = iCurrentLevel + 1;
				
				if(!m_pUI.ProgressTreeFromFE())
				{
					// The next level starts directly only when it is in the same chapter, unlocked
					// and not yet cleared. Otherwise the player goes back to level select.
					if(iNextLevel < 60 && pGameData.GetChapter(iCurrentLevel) == pGameData.GetChapter(iNextLevel))
					{
						if(pGameData.LevelUnlocked(iNextLevel) && !pGameData.LevelCleared(iNextLevel))
						{
							bDoLevelStart = true;
							m_iNextLevel = iNextLevel;
						}
					}
					
					// When the next level opens a new chapter, it is only set as the target level,
					// and the exit still goes to level select.
					if(pGameData.GetChapter(iCurrentLevel) != pGameData.GetChapter(iNextLevel))
					{
						if(iNextLevel < 60)
						{
							if(pGameData.LevelUnlocked(iNextLevel) && !pGameData.LevelCleared(iNextLevel))
							{
								pGameData.SetTargetLevel(iNextLevel);
							}
						}
					}
					
					// If the current level is the last of the last one of the final chapter...
					if(iCurrentLevel == 59)
					{
						bEnd = true;
					}
				}
				
				if(bEnd)
				{
					m_pUI.SetExitCode(EUIExitCode.ToEndSequence);
					m_pUI.ActivateScreen(EUIScreen.None, EUIActivateType.Exit);
				}
				else if(bDoLevelStart)
				{
					m_pUI.SetExitCode(EUIExitCode.StartLevel);
					m_pUI.ActivateScreen(EUIScreen.None, EUIActivateType.Exit);
				}
				else
				{
					m_pUI.SetExitCode(EUIExitCode.QuitToLevelSelect);
					m_pUI.ActivateScreen(EUIScreen.None, EUIActivateType.Exit);
				}
			}
			
			RenderTotalAcorns(fBL, fBR);
			
			if(m_pUI.ProgressTreeFromFE())
			{
				RenderBasicStats(fBL, fBR);
			}
			else
			{
				RenderPopUpStats(fBL, fBR, bPerfectScoreBounce);
			}
			
			m_pScoreParticles.Update(fTimeStep, GetFadeValue());
			m_pScoreParticles.Render(CRender.Get2DRenderBuffer());
		}
		
		public void RenderScene()
		{
			// Fill fraction of total: 32 of 128 acorns gives 0.25 and a fill height of 1920 * 0.25
			// = 480 pixels. It is recomputed every frame, so landing acorns raise it at once.
			float fBlend = (float)m_iTotalAcornsToDisplay / (float)m_iMaxAcorns;
			float fAcornLevel = m_fMaxAcornLevel * fBlend;
			m_fTargetAcornLevel = m_fAcornLevel = fAcornLevel;
			
			if(m_eState == EProgTreeState.ScrollToTop)
			{
				float fScrollBlend = CMath.SmoothStep(1.0f - m_fStateTimer);
				// During the opening scroll the fill grows from empty with the same eased blend as
				// the scroll, so it rises as the view climbs.
				m_fAcornLevel *= fScrollBlend;
			}
				
				
			float fScroll = m_fScroll * m_fScrollDist;
			float fBase = fScroll + CRender.Get2DBottomY();
			
			float fX = CRender.Get2DCentreX(), fTreeX = m_fTreeX;
			
			CRenderBuffer pRB = CRender.Get2DRenderBuffer();
			CXForm2D xForm = new CXForm2D();
			uint uiUnmodulatedColour = 0xFFFFFFFF;
			
			// Scroll in such a manner that we can scroll off the top of
			// the tree and then scroll back on, at the bottom!
			float fBackOffset = 512.0f * 0.75f * (1.0f - m_fScroll);
			
			// Three 1024 wide copies, at the centre and one width to each side, so wide screens
			// have no gap.
			if(m_xBackgroundMaterial.m_Texture != null)
			{
				xForm.Set(0.0f, -1.0f, 1.0f, fX, -fBackOffset, 0.0f, null);
				pRB.DrawSprite(xForm, m_xBackgroundSprite, uiUnmodulatedColour, 50.0f);
				
				xForm.Set(0.0f, -1.0f, 1.0f, fX - 1024.0f, -fBackOffset, 0.0f, null);
				pRB.DrawSprite(xForm, m_xBackgroundSprite, uiUnmodulatedColour, 50.0f);
				
				xForm.Set(0.0f, -1.0f, 1.0f, fX + 1024.0f, -fBackOffset, 0.0f, null);
				pRB.DrawSprite(xForm, m_xBackgroundSprite, uiUnmodulatedColour, 50.0f);	
			}			
			
			// Render and update the seasonal FX
			m_pUI.UpdateAndRenderSeasonalFX(CBase.GetTimeStep(), 0.0f, fBackOffset * 2.0f, m_bResetSeasonalFX);
			m_bResetSeasonalFX = false;
			
			
			// If not using EBlendMode.Disabled for the first draw,
			// could draw the cut-off-portion of the tree first off?
			float fY = fBase - 76.0f;
			// Repeated opaque trunk tile every 128 pixels from just above the base to the tree
			// top.
			while(fY > fBase - m_fTreeHeight)
			{
				// Opaque section
				xForm.Set(0.0f, 1.0f, 1.0f, fTreeX, fY, 0.0f, null);
				pRB.DrawSprite(xForm, m_aTreeSprites.Get(4), uiUnmodulatedColour, 25.0f);
				
				fY -= 128.0f;
			}
			
			// Now do the remaining bits...
			xForm.Set(0.0f, 1.0f, 1.0f, fTreeX, fBase, 0.0f, null);
			pRB.DrawSprite(xForm, m_aTreeSprites.Get(0), uiUnmodulatedColour, 15.0f);
			
			xForm.Set(0.0f, 1.0f, 1.0f, fTreeX, fBase - 76.0f, 0.0f, null);
			pRB.DrawSprite(xForm, m_aTreeSprites.Get(1), uiUnmodulatedColour, 15.0f);
			
			// Side pieces start at 281 pixels, the 76 high base plus the 205 high piece above it,
			// and repeat every 76 pixels.
			fY = fBase - 281.0f;
			while(fY > fBase - m_fTreeHeight)
			{
				xForm.Set(0.0f, 1.0f, 1.0f, fTreeX, fY, 0.0f, null);
				pRB.DrawSprite(xForm, m_aTreeSprites.Get(2), uiUnmodulatedColour, 15.0f);
				pRB.DrawSprite(xForm, m_aTreeSprites.Get(3), uiUnmodulatedColour, 15.0f);
				
				fY -= 76.0f;
			}
			
			// Acorn position
			float fAcornBase = m_fAcornBase + m_fAcornLevel;
			
			// Acorn holder and fill
			CXForm2D xForm2 = new CXForm2D();
			xForm2.Set(0.0f, 1.0f, 1.0f, fTreeX, fBase - fAcornBase, 0.0f, null);
			pRB.DrawSprite(xForm2, m_aTreeSprites.Get(6), uiUnmodulatedColour, 18.0f);
			
			CSpriteDef xAcornSprite = new CSpriteDef();
			// Fill sprite built each frame with a height equal to the current fill level, so it
			// grows upward from the holder.
			xAcornSprite.Init(m_pUI.GetMaterial(EUITexture.AcornFill), 0.0f, 0.0f, 156 * 2, m_fAcornLevel, 157.0f, 0.0f);
			pRB.DrawSprite(xForm2, xAcornSprite, uiUnmodulatedColour, 19.0f);
				
			// Hang branch(s) off
			float fTemp = fAcornBase + 5.0f;
			// Branch anchor follows the fill top but never sits lower than 218 pixels above the
			// base.
			if(fTemp < 109.0f * 2.0f)
			{
				// Cap the min height of the base...
				fTemp = 109.0f * 2.0f;
			}

			xForm2.Set(0.0f, 1.0f, 1.0f, fTreeX, fBase - fTemp, 0.0f, null);
			
			// Let the branches swing about
			float fBranchJostle = CMath.Sin(m_fAnimTimer * 3.4f) * 0.0325f;
			
			xForm.Set(0.0f, 1.0f + fBranchJostle, 1.0f - fBranchJostle, 75.0f, 0.0f, 0.0f, xForm2);
			pRB.DrawSprite(xForm, m_aTreeSprites.Get(9), uiUnmodulatedColour, 19.5f);
			
			// For bending
			fBranchJostle = CMath.Sin(m_fAnimTimer * 2.5f) * 0.03f;
			
			xForm.Set(0.0f, 1.0f + fBranchJostle, 1.0f - fBranchJostle, -75.0f, 0.0f, 0.0f, xForm2);
			pRB.DrawSprite(xForm, m_aTreeSprites.Get(10), uiUnmodulatedColour, 19.5f);

			// Just use clamped-sin to make any up/down branches
			fBranchJostle = CMath.Sin(m_fAnimTimer * 4.5f) * 0.04f;
			// Clamped sine: zero for half of each cycle, then the branch dips by up to 30 or 40
			// pixels.
			float fPullDown = CMath.Clamp(CMath.Sin(m_fAnimTimer * 3.5f), 0.0f, 1.0f);
			xForm.Set(0.0f, 1.0f + fBranchJostle, 1.0f - fBranchJostle, 95.0f, -fPullDown * 30.0f, 0.0f, xForm2);
			pRB.DrawSprite(xForm, m_aTreeSprites.Get(11), uiUnmodulatedColour, 19.5f);
			
			fBranchJostle = CMath.Sin(m_fAnimTimer * 4.2f) * 0.04f;
			fPullDown = CMath.Clamp(CMath.Sin(m_fAnimTimer * 2.75f), 0.0f, 1.0f);
			xForm.Set(0.0f, 1.0f + fBranchJostle, 1.0f - fBranchJostle, 130.0f, -fPullDown * 40.0f, 0.0f, xForm2);
			pRB.DrawSprite(xForm, m_aTreeSprites.Get(12), uiUnmodulatedColour, 19.5f);

			fBranchJostle = CMath.Sin(m_fAnimTimer * 4.1f) * 0.04f;
			fPullDown = CMath.Clamp(CMath.Sin(m_fAnimTimer * 3.2f), 0.0f, 1.0f);
			// Negative first scale mirrors sprite 11 for the left side.
			xForm.Set(0.0f, -(1.0f + fBranchJostle), 1.0f - fBranchJostle, -105.0f, -fPullDown * 30.0f, 0.0f, xForm2);
			pRB.DrawSprite(xForm, m_aTreeSprites.Get(11), uiUnmodulatedColour, 19.5f);
			
			// Make the thresholds at the correct places...
			for(int i = 0; i < m_iNumThresholds; ++i)
			{
				CProgressTreeThreshold pThreshold = m_aThresholds[i];
				
				// Checked against the live total, so a threshold crossed by landing acorns during
				// counting plays its sound on the first frame and then ramps fReached to 1 over
				// one second.
				if(m_iTotalAcornsToDisplay >= pThreshold.iAcornCount)
				{
					if(pThreshold.fReached == 0.0f)
					{
						//...pop the sound
						CGameSounds.Play(EGameSound.ExitOpen, 1.0f, 1.0f);
					}
					pThreshold.fReached = CMath.Min(pThreshold.fReached + CBase.GetTimeStep(), 1.0f);
				}

				float fThresholdAcorns = (float)pThreshold.iAcornCount / (float)m_iMaxAcorns;

				// Same scale as the fill: a threshold at half of the maximum sits 190 + 960 = 1150
				// pixels above the base.
				float fThresholdHeight = m_fAcornBase + (m_fMaxAcornLevel * fThresholdAcorns);
				float fThresholdY = fBase - fThresholdHeight - 20.0f;
				
				xForm.Set(0.0f, 1.0f, 1.0f, fTreeX, fThresholdY, 0.0f, null);
				pRB.DrawSprite(xForm, m_aTreeSprites.Get(5), uiUnmodulatedColour, 23.0f);
				
				// Draw something that pops at the appropriate moment,
				// which is when the total number of Acorns has climbed past
				// the threshold
				SVector vecThresholdCol = new SVector(0.7f, 0.6f, 0.5f, 1.0f);
				// Colour reaches the title colour a quarter of the way into the one second ramp.
				vecThresholdCol = vecThresholdCol.Lerp(m_pUI.GetColour(EUIColour.TitleText), CMath.Min(1.0f, pThreshold.fReached * 4.0f));
				
				float fSize = m_pUI.GetFontSize(EUIFontSize.Normal);
				float fBlob = CMath.Sin(pThreshold.fReached * CMath.Pi) * 45.0f;
				// Size is normal at 0, (normal + 45) * 0.5 at 0.5, and 0 at 1, so a reached label
				// swells and then vanishes; thresholds met on entry are never drawn.
				fSize = (fSize + fBlob) * (1.0f - pThreshold.fReached);
				
				m_pMainFont.RenderString(pThreshold.strText, fTreeX, fThresholdY - 3.0f, fSize, (int)(ETextAlign.Centre | ETextAlign.Middle), ref vecThresholdCol, 23.0f);
			}
			
			// Animals
			uiUnmodulatedColour = 0x66666666;
			
			float fAnimalBaseX = CRender.Get2DLeftX() + 48.0f;
			
			// Correct animal X position for non-wide devices
			float fVirtualAspect = (float)CRender.GetVirtualWidth() / (float)CRender.GetVirtualHeight();
			// Screens of aspect 1.425 or less, such as 4:3 at 1.33, move these sprites closer to
			// the left edge.
			if(fVirtualAspect <= 1.425f)
			{
				fAnimalBaseX = CRender.Get2DLeftX() + 24.0f;
			}
			
			float fAnimalY = CRender.Get2DMiddleY();
			
			xForm.Set(0.0f, 1.0f, 1.0f, fAnimalBaseX, fAnimalY, 0.0f, null);
			pRB.DrawSprite(xForm, m_aTreeSprites.Get(7), uiUnmodulatedColour, 2.0f);
			
			// Hippo / Parrot - fiddly hack time: make parrot slide around vertically with the scn
			fY = (m_fScroll - 0.5f) * -416.0f;
			xForm.Set(0.0f, 1.0f, 1.0f, fAnimalBaseX, fAnimalY + fY, 0.0f, null);
			pRB.DrawSprite(xForm, m_aTreeSprites.Get(8), uiUnmodulatedColour, 0.0f);
		}
		
		public float	GetScrollOffset()
		{
			// Current scroll in pixels, using the same product as RenderScene and the acorn
			// update.
			return (m_fScrollDist * m_fScroll);
		}

		
		private void RenderBasicStats(float fLeft, float fRight)
		{
			SVector vecNormalCol = m_pUI.GetColour(EUIColour.PlainText);
			SVector vecTitleCol = m_pUI.GetColour(EUIColour.TitleText);
			
				
			// Text stuff
			float fY = 220.0f;
			float fDeltaY = 50.0f;
			for(int i = 0; i < m_iTotalStatLines; ++i)
			{
				// Every line uses the same slide from the screen transition, with no per-line
				// animation in front end mode.
				float fOffset = m_fTextAnimDist * CMath.FAbs(TransitionAnim(0, 1, 0.0f, true));
				m_pMainFont.RenderString(m_astrStatName[i], fLeft + fOffset, fY, m_pUI.GetFontSize(EUIFontSize.Normal), (int)ETextAlign.Left, ref vecNormalCol, float.MaxValue);
				m_pMainFont.RenderString(m_astrStatValue[i], fRight + fOffset, fY, m_pUI.GetFontSize(EUIFontSize.Normal), (int)ETextAlign.Middle | (int)ETextAlign.Right, ref vecTitleCol, float.MaxValue);
				
				fY += fDeltaY;
			}
		}
		
		private void RenderPopUpStats(float fLeft, float fRight, bool bParticles)
		{
			SVector vecNormalCol = m_pUI.GetColour(EUIColour.PlainText);
			SVector vecTitleCol = m_pUI.GetColour(EUIColour.TitleText);
			
			float fDeltaY = 50.0f;
			
			// Need to do something similar to Pause menu to get a smoother transition...
			float fY = 320.0f - (((fDeltaY * m_iTotalStatLines) + 1.0f) * 0.5f);
			
			// Centre, instead
			float fX = (fLeft + fRight) * 0.5f;
			

			float fXOffset = m_fTextAnimDist * CMath.FAbs(TransitionAnim(0, 1, 0.0f, true));
			m_pMainFont.RenderString(m_pUI.GetGameData().GetCurrentLevelInfoString(), fX + fXOffset, fY - 20.0f, m_pUI.GetFontSize(EUIFontSize.Normal), (int)ETextAlign.Centre, ref vecTitleCol, float.MaxValue);
			fY += fDeltaY;
			
			for(int i = 0; i < m_iTotalStatLines; ++i)
			{
				// Line offset is the screen transition plus the line's own slide, so lines not yet
				// animated stay pushed out by a full m_fTextAnimDist.
				float fLineXOffset = m_fTextAnimDist * (TransitionAnim(0, 1, 0.0f) + m_afStatLineAnim[i]);

				// The first normal-level line reads as value/level total, for example 7/20. The
				// other lines read +N and stay empty while at zero.
				if(i == 0 && !m_bIsBossLevel)
				{
					m_astrStatValue[i] = string.Format("{0}/{1}", m_aiStatValue[i], m_iTotalLevelAcorns);
				}
				else
				{
					if(m_aiStatValue[i] == 0)
					{
						m_astrStatValue[i] = "";
					}
					else
					{
						m_astrStatValue[i] = string.Format("+{0}", m_aiStatValue[i]);
					}
				}
				
				// Particles fire only on the frame the bounce starts, and only while the screen is
				// active rather than transitioning.
				if(m_afStatLineBounce[i] > 0.5f && bParticles == true && GetState() == EUIScreenState.Active)
				{
					SVector2D vPos = new SVector2D(0.5f*(fLeft+fRight), fY);
					m_pScoreParticles.SetPosition(vPos);
					m_pScoreParticles.Trigger();
				}
				
				// Bounce peaks at 16 extra points midway through its decay and returns to normal
				// at both ends.
				float fSizeOffset = 16.0f * CMath.Sin(m_afStatLineBounce[i] * CMath.Pi);
				
				m_pMainFont.RenderString(m_astrStatName[i], fLeft + fLineXOffset, fY, m_pUI.GetFontSize(EUIFontSize.Normal), (int)ETextAlign.Left, ref vecNormalCol, float.MaxValue);

				// Use the title colour for the number if it's changed from the previous value
				if (m_abStatValueChanged[i])
				{
					m_pMainFont.RenderString(m_astrStatValue[i], fRight + fLineXOffset, fY, fSizeOffset + m_pUI.GetFontSize(EUIFontSize.Normal), (int)ETextAlign.Middle | (int)ETextAlign.Right, ref vecTitleCol, float.MaxValue);
				}
				else
				{
					m_pMainFont.RenderString(m_astrStatValue[i], fRight + fLineXOffset, fY, fSizeOffset + m_pUI.GetFontSize(EUIFontSize.Normal), (int)ETextAlign.Middle | (int)ETextAlign.Right, ref vecNormalCol, float.MaxValue);
				}



				fY += fDeltaY;
			}
		}
		
		private void RenderTotalAcorns(float fLeft, float fRight)
		{
			string sAcorn = "";
				sAcorn = string.Format(CLocaliser.GetString("UI_PROGRESS_ACORNS"), m_iTotalAcornsToDisplay);
		
			SVector vecNormalCol = m_pUI.GetColour(EUIColour.PlainText);
			SVector vecTitleCol = m_pUI.GetColour(EUIColour.TitleText);

			float fCX = (fLeft + fRight) * 0.5f;
			
			float fSize = m_pUI.GetFontSize(EUIFontSize.Larger);
			float fAcornWidth = 56.0f;
			// Group width is the text plus a 56 pixel icon. For 144 pixel text the icon sits at
			// centre - 72 and the text ends at centre + 100.
			float fXSize = m_pMainFont.GetStringLength(sAcorn, fSize) + fAcornWidth;

			float fOffset = 200.0f * TransitionAnim(0, 1, 0.0f, false);

			float fX = fCX - ((fXSize - fAcornWidth) * 0.5f);
			// Eases 5% per frame toward the new spot, so the group re-centres smoothly as the
			// number gains digits.
			if(m_fAcornX < 0.0f)
				m_fAcornX = fX;
			else
				m_fAcornX = CMath.Lerp(m_fAcornX, fX, 0.05f);

			float fXPos = fCX + fXSize * 0.5f;
			if(m_fAcornCountX < 0.0f)
				m_fAcornCountX = fXPos;
			else
				m_fAcornCountX = CMath.Lerp(m_fAcornCountX, fXPos, 0.05f);

			m_pMainFont.RenderString(sAcorn, m_fAcornCountX, 75.0f - fOffset, fSize, (int)(ETextAlign.Middle | ETextAlign.Right), ref vecTitleCol, float.MaxValue);
				
			CXForm2D xForm = new CXForm2D();
			xForm.Set(0.0f, 1.0f, 1.0f, m_fAcornX, 75.0f - fOffset, 0.0f, null);
			
			CRenderBuffer pRB = CRender.Get2DRenderBuffer();
			pRB.DrawSprite(xForm, m_pUI.GetIcon(8), 0xFFFFFFFF, 0.0f);
		
		
			// Render completion percent if wanted...	
			if(m_pUI.ProgressTreeFromFE())
			{
				// Percentage of the maximum acorns, shown only in front end mode.
				float fPercent = 100.0f * ((float)m_iTotalAcornsToDisplay / (float)m_iMaxAcorns);
				string sPercent = "";
				sPercent = string.Format(CLocaliser.GetString("UI_PROGRESS_PERCENTAGE"), fPercent);
				
				m_pMainFont.RenderString(sPercent, fCX, 125.0f - fOffset, m_pUI.GetFontSize(EUIFontSize.Normal), (int)ETextAlign.Centre, ref vecNormalCol, float.MaxValue);
			}
		}
		
		
		// Acorn handling code
		private void ResetAcorns()
		{
			// Deactivates every slot, so acorns from an earlier visit neither draw nor add to the
			// total.
			for (int i = 0; i < MAX_PROGRESSTREE_ACORNS; ++i)
			{
				m_aAcorns[i].m_bActive = false;
			}
		}
		
		private void SpawnAcorn()
		{
			// Takes the first free slot. With all 64 in use the call does nothing.
			for(int i = 0; i < MAX_PROGRESSTREE_ACORNS; ++i)
			{
				if(!m_aAcorns[i].m_bActive)
				{
					m_aAcorns[i].m_bActive = true;
					m_aAcorns[i].m_bBounced = false;
					
					// Rough anim
					m_aAcorns[i].m_fAngle = CMath.RandomFloat() * 360.0f;
					m_aAcorns[i].m_fRotVel = CMath.RandomFloat() * 360.0f - 180.0f;
					m_aAcorns[i].m_vVel = new SVector2D(CMath.RandomFloat() * 450.0f - 225.0f, 0.0f);
					// Positions are relative to the tree base with Y up. Acorns start within 62.5
					// pixels of the centre and 650 pixels above the fill top, with random sideways
					// speed up to 225.
					m_aAcorns[i].m_vPos = new SVector2D((CMath.RandomFloat() - 0.5f) * 125.0f, m_fAcornLevel + 650.0f);
					
					m_aAcorns[i].m_fScale = 0.35f + CMath.RandomFloat() * 0.25f;
									
					return;
				}
			}
		}
		
		private void UpdateAndRenderAcorns(float fTimeStep)
		{
			// Get acorn pixel positions in 2D space for spawning
			float fScroll = m_fScroll * m_fScrollDist;
			float fBase = fScroll + CRender.Get2DBottomY();
			SVector2D vecBase = new SVector2D(m_fTreeX, fBase);
			
			float fGrav = 1000.0f;
			
			CRenderBuffer pRB = CRender.Get2DRenderBuffer();
			CXForm2D xForm = new CXForm2D();
			
			float fAlpha = GetFadeValue();
			uint uiUnmodulatedColour = CRender.RGBA(fAlpha, fAlpha, fAlpha, fAlpha);
		
			for(int i = 0; i < MAX_PROGRESSTREE_ACORNS; ++i)
			{
				if(m_aAcorns[i].m_bActive)
				{
					CProgressTreeAcorn pAcorn = m_aAcorns[i];
					
					// Add the new acorn movement to the acorns...
					pAcorn.m_vPos += pAcorn.m_vVel * fTimeStep;
					// Gravity of 1000 pixels per second squared pulls Y down, since Y points up
					// here.
					pAcorn.m_vVel.fY -= fGrav * fTimeStep;
					if(pAcorn.m_vVel.fY < 0.0f)
					{
						if(!pAcorn.m_bBounced)
						{
							// Hitting the Acorn field...
							// note: this and sound could be slightly off for very long levels
							//	when ACORN_BASE is not the zero base to use
							if(pAcorn.m_vPos.fY < m_fAcornBase + m_fAcornLevel)
							{
								pAcorn.m_vVel = -pAcorn.m_vVel * 0.35f;
								pAcorn.m_fRotVel = -pAcorn.m_fRotVel * 0.35f;
								pAcorn.m_bBounced = true;
								m_iTotalAcornsToDisplay++;
								
								float fVol = 0.75f;
								float fPitch = 4.0f + 2.0f * CMath.RandomFloat();
								
								CGameSounds.Play(EGameSound.Land, fVol, fPitch);
							}
						}
						else if(pAcorn.m_vPos.fY < m_fAcornBase + m_fAcornLevel - 50.0f)
						{
							pAcorn.m_bActive = false;
						}
						
						// Bounce around on the branches
						float fBranchWidth = 145.0f;
						// Walls 145 pixels each side of the centre reflect sideways motion, but
						// only while the acorn is falling.
						if(pAcorn.m_vPos.fX < -fBranchWidth)
						{
							pAcorn.m_vPos.fX = -fBranchWidth;
							pAcorn.m_vVel.fX = -pAcorn.m_vVel.fX;
						}
						
						if(pAcorn.m_vPos.fX > fBranchWidth)
						{
							pAcorn.m_vPos.fX = fBranchWidth;
							pAcorn.m_vVel.fX = -pAcorn.m_vVel.fX;
						}
					}
				
					// Render out the acorn...
					xForm.Set(pAcorn.m_fAngle, pAcorn.m_fScale, pAcorn.m_fScale, pAcorn.m_vPos.fX + vecBase.fX, vecBase.fY - pAcorn.m_vPos.fY, 0.0f, null);
					pRB.DrawSprite(xForm, m_pUI.GetIcon(9), uiUnmodulatedColour, 19.0f);
				}
			}
		}
		
	}
}
