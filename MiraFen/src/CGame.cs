using System;
using System.Linq;
using TwoDeePSM;

namespace MiraFen
{
	public class CGame
	{
		protected static CGame s_Instance = null;

		public enum EGameState
		{
			Startup,
			InitialLoad,
			FrontEnd,
			ProgressTree,
			Paused,
			Intro,
			Credits,
			InGame,
		};

		protected EGameState	m_eGameState;
		protected EGameState	m_eTargetGameState;

		public enum EInitialLoad
		{
			Init = 0,
			StartPublisherScreen = 0,
			Start = 0,
			LoadingScreens,
			StandardFont,
			GameFont,
			GameCenter,
			Entities,
			StartDeveloperScreen = 5,
			UI, 
			HUD,
			StartLoadingScreen = 7,
			SFX,
			Music,
			Done,
		};
		protected EInitialLoad	m_eInitialLoadStep;
		
		// Unmanaged assets, DON'T use any CAssetManager calls on these without very good reason!
		// Assize Loading sets uninitialised assets to 0 so that they're invalid (no memory owned)
		protected CMaterial m_LoadingBarMaterial;
		protected CMaterial m_LoadingScreenMaterial;
		protected CMaterial m_PeskyScreenMaterial;
		protected CMaterial m_PublisherScreenMaterial;
		protected CTexture m_RenderTexture0;
		protected CTexture m_RenderTexture1;

		protected CEntityManager	m_EntityManager = null;
		
		protected CLevel m_Level = null;
		protected CTileMap m_Map = null;

		protected CHUD	m_HUD = null;
		
		protected CGameData			m_GameData = null;
		protected CLevelData		m_LevelData = null;

		protected CPlayerEntity	m_Player = null;
		protected SVector2D		m_vCameraTarget;
		protected SVector2D		m_vCameraPos;
		protected float			m_fCameraZoom;
		protected float			m_fZoom;
		protected float			m_fCamLockY;
		protected float				m_fAvgVelMag;
		
		protected CTransitions m_Transitions = null;
		protected bool			m_bJustReset;
		
		public int m_iSavedLevel = 0;
		public ERestoreFlag	m_eRestoreFlags = ERestoreFlag.None;

		protected bool			m_bResetFE;
		protected bool			m_bLevelOver;
		protected bool			m_bLevelComplete;
		protected float			m_fFailTimer;

		protected float			m_fTimeInState;
		
		protected CUI			m_UI = null;

		protected bool	m_bTriggerSignpost;
		
		protected bool m_bDoneEndOfLevelScoreUpdates;
		
		protected CCustomSquirrel m_CustomSquirrel = null;
		
		private float prevAccY = 0.0f;
		
		protected CFont		m_Font = null;
		protected CFont		m_TitleFont = null;
		protected CFont		m_DebugFont = null;
		
		private bool	m_bIntroFromOptionsScreen;

		protected CRenderBuffer		m_RBLevelBack = null;	// used when frontend over rendering transparent objects
		protected CRenderBuffer		m_RBLevelFront = null;	//   "

		public CGame()
		{
			s_Instance = this;
			 
			m_eGameState = EGameState.Startup;
			m_eTargetGameState = EGameState.Startup;
			m_eInitialLoadStep = EInitialLoad.Start;

			m_LoadingBarMaterial = new CMaterial();
			m_LoadingScreenMaterial = new CMaterial();
			m_PeskyScreenMaterial = new CMaterial();
			m_PublisherScreenMaterial = new CMaterial();

			m_EntityManager = null;
			m_HUD = null;
			m_GameData = null;
			m_Font = null;
			m_TitleFont = null;
			m_DebugFont = null;
			
			m_Player = null;
			m_Transitions = null;
			m_UI = null;
			
			m_fFailTimer = 0.0f;
			m_fTimeInState = 0.0f;
			
			m_bJustReset = false;
			
			m_bTriggerSignpost = false;
			
			m_bHelpScreen = false;
			m_bIntroFromOptionsScreen = false;
			m_bDoneEndOfLevelScoreUpdates = false;
		}
		
		public void DisableIntroVideo()
		{
			m_bHelpScreen = true;
		}

		public void Initialize()
		{
			m_RBLevelBack = new CRenderBuffer( 4096, 512, -10.0f, 100.0f, 1+7 );
			m_RBLevelFront = new CRenderBuffer( 4096, 512, -10.0f, 100.0f, 1+7 );
			
			RequestNewState( EGameState.InitialLoad );
			
			CAnalytics.Initialize("YOUR_ANALYTICS_API_KEY");
		}
		
		protected void FlushLevel( bool bFlushLevelAssets )
		{
			if( m_Level != null )
			{
				m_EntityManager.Reset();
				m_Level.Dispose();
				m_Level = null;
				m_Map = null;
				
				if( bFlushLevelAssets )
				{
					CAssetManager.FlushGroup( EAssetGroup.Level );
				}
			}
			
			CBase.ResetTimeStep(16.666667f/1000.0f);
		}
		
		protected void StartLevel()
		{
			FlushLevel(true);
			
			CAnalytics.LogEventWithParam( "StartLevel", "Level", m_GameData.GetCurrentLevelInfoString() );
			
			CAssetManager.MarkAsUnreferenced( EAssetGroup.Level );
			
			// update attempt counter
			int iLvl = m_GameData.GetCurrentLevel();
			m_GameData.UpdateAttemptCounter( iLvl );
			
			m_Level = new CLevel( this, m_GameData.GetCurrentLevelFileName() );
			m_Map = m_Level.GetTileMap();
			m_LevelData.Init(m_GameData);
			m_EntityManager.SetupLevel( m_Level );
			m_Player = m_EntityManager.GetPlayer();
			
			m_vCameraPos = m_Player.GetPosition();
			
			m_fCameraZoom = 1.0f;
			m_fZoom = 1.0f;
			m_fAvgVelMag = 0.0f;
			m_bLevelComplete = false;
			m_bLevelOver = false;
			m_fFailTimer = 0.0f;
			
			// start level music
			int iMusic = m_GameData.GetLevelStyle( iLvl );
			if( iMusic == 0 ) CGameSounds.PlayMusic("audio/music/spring.mp3");
			if( iMusic == 1 ) CGameSounds.PlayMusic("audio/music/summer.mp3");
			if( iMusic == 2 ) CGameSounds.PlayMusic("audio/music/autumn.mp3");
			if( iMusic == 3 ) CGameSounds.PlayMusic("audio/music/winter.mp3");
			if( iMusic == 4 ) CGameSounds.PlayMusic("audio/music/night.mp3");
			
			m_HUD.Reset();
			m_HUD.FadeIn();
			m_HUD.TriggerLevelInfo();
			
			m_bJustReset = true;
			
			m_bDoneEndOfLevelScoreUpdates = false;
			
			GC.Collect();
			
			CBase.ResetTimeStep(16.666667f/1000.0f);
		}
		
		public void Update()
		{
			float fTimeStep = CBase.GetTimeStep();
			
			m_fTimeInState += fTimeStep;
			
			if( m_GameData != null )
			{
				// keep track of the minutes: only once the minute counter rolls over do we need to check the time elapsed as it means
				// the player has stayed in a level
				int iTotalMins = (int)(m_GameData.GetTotalPlayTime() / 60.0f);
				m_GameData.IncTotalPlayTime( fTimeStep );
				if( ((int)(m_GameData.GetTotalPlayTime() / 60.0f)) > iTotalMins )
				{
					// report progress of playing 1 hour
					CAchievements.ReportProgress( EAchievement.EAchi_HourPlayed, 60, false );
				}
			}
			
			// Sometimes we need to fade to different destinations.
			UpdateStateTransitions();
			if( m_Transitions != null )
			{
				m_Transitions.Update( fTimeStep );
			}

			// Game
			switch( m_eGameState )
			{
				case EGameState.InitialLoad: UpdateInitialLoad(); break;
				case EGameState.InGame: UpdateGameplay(); break;
				case EGameState.FrontEnd: UpdateFrontEnd(); break;
				case EGameState.ProgressTree: UpdateProgressTree(); break;
				case EGameState.Paused: UpdatePause(); break;
				case EGameState.Intro: UpdateIntro(); break;
				case EGameState.Credits: UpdateCredits(); break;
			}

			if( m_UI != null )
			{
				bool	bAllowLeaderboardAnim = ( ( m_eGameState == EGameState.ProgressTree ||
					m_eGameState == EGameState.Paused ) && m_fTimeInState > 5.0f );

				// If we're in the FE and not fading then we want to update the leaderboards 10% of
				// the time so we can show a spin and pause even when there's no animation queued.
				if( ( ( m_eGameState == EGameState.FrontEnd || bAllowLeaderboardAnim ) &&
				   !m_Transitions.IsFading() ) )
				{
					if( ( m_UI != null ) && ( m_UI.ScreenIsActive( EUIScreen.Achievements ) ||
						m_UI.ScreenIsActive( EUIScreen.Leaderboards ) ) )
					{
						// While viewing the leaderboards take an accelerated view
						CLeaderboards.Update( fTimeStep, false );
					}
					else
					{
						CLeaderboards.Update( fTimeStep, true );
					}
				}
				else
				{
					CLeaderboards.Update( fTimeStep, false );
				}
				
				if( ( m_UI != null ) && ( m_UI.ScreenIsActive( EUIScreen.Achievements ) || m_UI.ScreenIsActive( EUIScreen.Leaderboards ) ) )
				{
					CAchievements.Update( fTimeStep, false );
				}
				else
				{
					CAchievements.Update( fTimeStep, true );
				}
			}

			// Update SFX
			CGameSounds.Update(fTimeStep);
			
			// Okay, we're done.
			// Wasn't that easy?!
		}
		
		public void Render( bool bRendertoTexture = false )
		{
			switch( m_eGameState )
			{
				case EGameState.InGame:
				{
					// note: these prolly need moving so they're only on when actually drawing something into them.
					// meanwhile the arrows may not be drawn in the same place as the camera will be zooming and panning
					SVector2D vUp;
					if( bRendertoTexture )
						vUp = new SVector2D( 0.0f, 1.0f );
					else
						vUp = new SVector2D( 0.0f, -1.0f );

					float fCameraOffset = 30.0f;
					if( CBase.GetDeviceType() == EDeviceType.Tablet )
					{
						fCameraOffset = 24.0f;
					}

					CRender.SetTwoDeeCamera( m_vCameraPos + new SVector2D( 0f, fCameraOffset ), vUp, m_fCameraZoom, 640.0f, 800.0f );
					m_RBLevelBack.BeginScene();
					m_RBLevelFront.BeginScene();
					m_Level.RenderBackdrop();
					m_EntityManager.Render();
					m_RBLevelBack.EndScene();
					m_RBLevelBack.Render();
					
					m_Level.Render();
					m_RBLevelFront.EndScene();
					m_RBLevelFront.Render();
					
					// set test camera (note: maybe pass 'extents' so that we use screenspace coords for the HUD when not on screen?)
					if( !CRender.RenderingToTexture() )
					{
						CRender.Set2DCamera( 640.0f, 800.0f );
						m_HUD.Render();
					}
				}
				break;

				case EGameState.FrontEnd:
				{
					// set test camera (note: maybe pass 'extents' so that we use screenspace coords for the HUD when not on screen?)
					CRender.Set2DCamera( 640.0f, 800.0f );
					m_UI.RenderFEBackdrop();
				}
				break;

				case EGameState.InitialLoad:
				{
					CRender.Set2DCamera( 640.0f, 800.0f ); // test
					
					CRenderBuffer	rb = CRender.Get2DRenderBuffer();

					const float	fStep = 3.0f;
					float		fEnd = 7.0f + fStep;	// loading screens + 2 * init steps
					// fA is the load bar fill fraction. With fEnd 10, step 7 (HUD) gives 0.7
					// and step 10 (Done) gives 1. Later steps clamp to 1.
					float		fA = CMath.Min( (int)m_eInitialLoadStep / fEnd, 1.0f );
					bool		bPublisher = (int)m_eInitialLoadStep < (int)EInitialLoad.StartDeveloperScreen;
					bool		bDeveloper = (int)m_eInitialLoadStep < (int)EInitialLoad.StartLoadingScreen;
					
					// When resuming from the progress tree, skip the publisher and developer
					// splashes and go straight to the loading screen with its bar.
					if( ( (int)m_eRestoreFlags & (int)ERestoreFlag.Tombstoned ) > 0 )
					{
						bPublisher = false;
						bDeveloper = false;
					}
					
					if( bPublisher )
					{
						RenderLoadingScreen( m_PublisherScreenMaterial, 0xFFFFFFFF );
					}else if( bDeveloper )
					{
						RenderLoadingScreen( m_PeskyScreenMaterial, 0xFFFFFFFF );
					}
					else
					{
						RenderLoadingScreen( m_LoadingScreenMaterial, 0xFFFFFFFF );
					}
					
					if( !bDeveloper )
					{
						CXForm2D	xf = new CXForm2D();
						xf.Set( 0.0f, 1.0f, 1.0f, CRender.Get2DCentreX(), CRender.Get2DBottomY() - 70.0f, 0.0f );
						
						// draw bar all the way across
						float fBorderSz = 8.0f;
						float fLeft = 93-fBorderSz/2;
						float fRight = 93+fBorderSz/2;
						float fScl = -1.0f;
						
						float fHeight = 32.0f;
						
						// fSplit is where the filled part of the bar ends. With an 8 pixel border
						// it runs from -4 at fA 0 to 159 at fA 1. The first sprite draws the
						// filled part and the second draws the remainder from the same split
						// point.
						float	fSplit = CMath.Lerp( 4.0f - fBorderSz, 167.0f-fBorderSz, fA );
						
						CSpriteDef sprite = new CSpriteDef(m_LoadingBarMaterial, 0.0f, 64.0f-fBorderSz, fLeft+fSplit, fHeight, 93.0f, 64.0f-fBorderSz-fScl);
						
						rb.DrawSprite( xf, sprite, 0xFFFFFFFF, 0.0f );
						
						sprite = new CSpriteDef( m_LoadingBarMaterial, fLeft+fSplit, 64.0f+fHeight, fRight-fBorderSz-fSplit, fHeight, 93.0f, 64.0f+fHeight-fScl );
						
						rb.DrawSprite( xf, sprite, 0xFFFFFFFF, 0.0f );
					}
				}
				break;

				case EGameState.Intro:
				{
					CRender.Set2DCamera( 640.0f, 800.0f ); // test

					// cheap way to fade in screen without preventing level start so video continues faster
					// re-uses background colour to reduce asset usage
					{
						CMaterial	Mtl = CRender.Get2DRenderBuffer().GetUntexturedMaterial().Clone();
						Mtl.m_eBlendMode = EBlendMode.Off;
						
						RenderLoadingScreen( Mtl, 0xFF000000 );
					}
				}
				break;
			
				case EGameState.Credits:
				{
					// set test camera (note: maybe pass 'extents' so that we use screenspace coords for the HUD when not on screen?)
					CRender.Set2DCamera( 640.0f, 800.0f );
					m_UI.RenderCreditsBackdrop();
				}
				break;
			}
			
			CRender.Set2DCamera( 640.0f, 800.0f );
			
			if( m_eGameState == EGameState.Paused )
			{
				const int	iPasses = 50;
				m_Transitions.BlitFadeToTexture( 1.0f, iPasses );
			}
			
			if( m_UI != null && !CRender.RenderingToTexture() )
			{
				m_UI.UpdateAndRender( CBase.GetTimeStep() );
				CAchievements.RenderPopups();
				
				if( m_eGameState == EGameState.ProgressTree )
				{
					m_UI.RenderProgressTreeBackdrop();
				}
			}
			
			if( m_Transitions != null )
			{
				m_Transitions.Render();
			}
			
			// debug
			if( m_DebugFont != null )
			{
				if( CBase.ShowDebugOutput() )
				{
					SVector	vWhite = new SVector( 1.0f, 1.0f, 1.0f, 1.0f );
					string	szDebugOutput = String.Format( "Batches: {0}", CRender.GetCounterValue( ERenderCount.Batches ) );
					m_DebugFont.RenderString( szDebugOutput, 10, 120, 20, 0, ref vWhite );
					
					szDebugOutput = String.Format( "Verts: {0}", CRender.GetCounterValue( ERenderCount.Verts ) );
					m_DebugFont.RenderString( szDebugOutput, 10, 140, 20, 0, ref vWhite );
					
					szDebugOutput = String.Format( "Mem: {0}Kb", GC.GetTotalMemory(false)/1024 );
					m_DebugFont.RenderString( szDebugOutput, 10, 180, 20, 0, ref vWhite );
				}
			}
		}

		// State transition management
		protected void RequestNewState( EGameState eState )
		{
			m_eTargetGameState = eState;
		}
		
		protected void UpdateStateTransitions()
		{
			// State changes are deferred: RequestNewState only records the target, and the switch
			// happens here once any fade-out has finished. Exit of the old state runs before Enter
			// of the new, and m_eGameState still holds the old state during both, which
			// EnterGameplay relies on to tell a resume from pause apart from a fresh start.
			if( m_eTargetGameState != m_eGameState ) // if there is a change pending ...
			{
				// First check if we need to hold off until a fade completes ...
				bool bFadesComplete = true;
				
				if( m_Transitions != null )
				{
					bFadesComplete = !m_Transitions.IsFadingOut();
				}

				if( bFadesComplete ) // .. proceed if we don't need to wait, i.e.
				{
					m_fTimeInState = 0.0f;
					
					// ... kill off anything from the current state
					switch( m_eGameState )
					{
						case EGameState.InitialLoad: ExitInitialLoad(); break;
						case EGameState.InGame: ExitGameplay(); break;
						case EGameState.FrontEnd: ExitFrontEnd(); break;
						case EGameState.ProgressTree: ExitProgressTree(); break;
						case EGameState.Paused: ExitPause(); break;
						case EGameState.Intro: ExitIntro(); break;
						case EGameState.Credits: ExitCredits(); break;
					}

					// ... then build the new state
					switch( m_eTargetGameState )
					{
						case EGameState.InitialLoad: EnterInitialLoad(); break;
						case EGameState.InGame: EnterGameplay(); break;
						case EGameState.FrontEnd: EnterFrontEnd(); break;
						case EGameState.ProgressTree: EnterProgressTree(); break;
						case EGameState.Paused: EnterPause(); break;
						case EGameState.Intro: EnterIntro(); break;
						case EGameState.Credits: EnterCredits(); break;
					}

					// ... finalize the state change
					m_eGameState = m_eTargetGameState;
					
					// The InGame restore flag marks gameplay or pause as the current state, so a
					// restored session can go straight back into a level from the Done load step.
					if( m_eGameState == EGameState.InGame || m_eGameState == EGameState.Paused )
					{
						m_eRestoreFlags |= ERestoreFlag.InGame;
					}
					else
					{
						m_eRestoreFlags &= ~ERestoreFlag.InGame;
					}
					
					if( m_UI != null )
						m_UI.ResetBouncingBabies();

					// The fade-in is only started if the transition is fully faded out. States
					// that set up their own transition, for example by calling Reset, are left
					// alone.
					if( m_Transitions != null && m_Transitions.IsFadedOut() )
					{
						m_Transitions.BeginFadeIn();
					}
				}
			}
		}

		protected void EnterInitialLoad()
		{
			// We want one of the render targets to be shared amongst many states so permanent load them here
			m_GameData = new CGameData();
			m_GameData.Load();
			
			m_RenderTexture0 = CTexture.CreateRenderTargetTexture( EAssetGroup.Permanent, "RenderTexture0", 0, 0, 1 );
			m_RenderTexture1 = CTexture.CreateRenderTargetTexture( EAssetGroup.Permanent, "RenderTexture1", 0, 0, 1 );

			// asset group 1 loads are just loaded directly from assize, to keep the group managed loads less complicated but added here so hitting loading screen doesn't hit a spike.
			m_PublisherScreenMaterial.m_Texture = CTexture.LoadTexture( EAssetGroup.Loading, "ui/zalrizo.png", false );
			m_PublisherScreenMaterial.m_eBlendMode = EBlendMode.Off;

			m_LoadingBarMaterial.m_Texture = CTexture.LoadTexture( EAssetGroup.Loading, "ui/loading.png", true );
			m_LoadingBarMaterial.m_eBlendMode = EBlendMode.Add;

			m_LoadingScreenMaterial.m_Texture = CTexture.LoadTexture( EAssetGroup.Loading, "ui/loadingbg.png", true );
			m_LoadingScreenMaterial.m_eBlendMode = EBlendMode.Off;
			
			m_PeskyScreenMaterial.m_Texture = CTexture.LoadTexture( EAssetGroup.Loading, "ui/ralnoria.png", true );
			m_PeskyScreenMaterial.m_eBlendMode = EBlendMode.Off;
			
			m_eInitialLoadStep = EInitialLoad.Start;
		}
		
		protected void ExitInitialLoad()
		{
			CAssetManager.FlushGroup( EAssetGroup.Loading );
		}

		protected void UpdateInitialLoad()
		{
			bool bResuming = ( ( (int)m_eRestoreFlags & (int)ERestoreFlag.Tombstoned ) > 0 );
			
			// Background work here, stepped through one state each update ...
			// (converted to manually managed assets to reduce reference counting!)
			//
			// Entity stuff core to frontend and gameplay has to be loaded here, entity
			// assets that are specific to gameplay can be lazy loaded
			
			// Asset managed stuff held off until this state so we can flush before full asset loading
			
			// Unlike previous loading code this will stall if the transition in/out doesn't complete first
			
			if( m_Transitions != null )
			{
				// Fading in or out, can't do anything just now ...
				if( m_Transitions.IsFadingIn() || m_Transitions.IsFadingOut() )
					return;

				// Faded out, can update the state and restart the fade
				if( m_Transitions.IsFadedOut() )
				{
					// Faded out means a splash step has just finished, so advance one step and
					// fade back in. While resuming, or once Done is reached, no fade-in is started
					// and the next update runs the next step directly.
					m_eInitialLoadStep = (EInitialLoad)((int)m_eInitialLoadStep+1);

					if( !bResuming && ( int )m_eInitialLoadStep < ( int )EInitialLoad.Done )
					{
						m_Transitions.BeginFadeIn( ETransitionType.FadeToWhite );
					}
					
					return;
				}
			}
			
			switch( m_eInitialLoadStep )
			{
			case EInitialLoad.Start:		// init transitions
				m_Transitions = new CTransitions( this );
				CBase.ResetTimeStep(16.666667f/1000.0f);
				m_Transitions.BeginFadeIn( ETransitionType.FadeToBlack );
				break;
			
			case EInitialLoad.StandardFont:

				m_DebugFont = CFont.LoadFont( EAssetGroup.Permanent, "base\\mainfont.xml", 0.0f );
				break;

			case EInitialLoad.GameFont:
				if( CLocaliser.CurrentLang == "ja-JP" )
				{
					m_TitleFont = CFont.LoadFont( EAssetGroup.Permanent, "fonts\\MSPGothic_88.fnt", 2.0f );
					m_Font = CFont.LoadFont( EAssetGroup.Permanent, "fonts\\MSPGothic_68.fnt", -0.0f );
				}
				else
				{
					m_TitleFont = CFont.LoadFont( EAssetGroup.Permanent, "fonts\\mailraystuff88.fnt", 2.0f );
					m_Font = CFont.LoadFont( EAssetGroup.Permanent, "fonts\\screengem68.fnt", -0.0f );
				}
				
				if( m_TitleFont  != null )
					m_TitleFont.SetTwoPassOutlined( true );
				
				if( m_Font != null )
					m_Font.SetTwoPassOutlined( true );
				break;
			
			case EInitialLoad.GameCenter:
				CStats.Initialize();
				
				break;

			case EInitialLoad.Entities:
				m_LevelData = new CLevelData();
				m_EntityManager = new CEntityManager( this, m_LevelData, m_GameData );
				// Setup any entities custom to the frontend eg. Squirrel motion
				m_CustomSquirrel = new CCustomSquirrel( m_EntityManager );
				break;
			
			case EInitialLoad.UI:
				m_UI = new CUI( m_Font, m_TitleFont, m_GameData, m_LevelData );
				break;
			
			case EInitialLoad.HUD:
				m_HUD = new CHUD( this );
				break;

			case EInitialLoad.SFX:
				CGameSounds.Initialize();
				break;

			case EInitialLoad.Music:
				CGameSounds.PlayMusic( "audio/music/title.mp3" );
				break;
			
			// The ProgressTree restore flag is cleared here so later updates and the loading
			// screen render stop treating the load as a resume. InGame restore takes priority over
			// IntroVideo, which takes priority over the plain front end.
			case EInitialLoad.Done:
					m_eRestoreFlags &= ~ERestoreFlag.Tombstoned;
					
					if( ( (int)m_eRestoreFlags & (int)ERestoreFlag.InGame ) > 0 )
					{
						m_Transitions.BeginFadeOut( ETransitionType.BlockWipe );
						m_GameData.SetCurrentLevel( m_iSavedLevel );
						RequestNewState( CGame.EGameState.InGame );
					}
					else
					if( ( (int)m_eRestoreFlags & (int)ERestoreFlag.PlayedVid ) > 0 )
					{
						m_eRestoreFlags &= ~ERestoreFlag.PlayedVid;
						DisableIntroVideo();
						m_Transitions.BeginFadeOut( ETransitionType.FadeToWhite );
						RequestNewState( EGameState.Intro );
					}
					else
					{
						m_eRestoreFlags &= ~ERestoreFlag.PauseOnResume;
						m_Transitions.BeginFadeOut( ETransitionType.FadeToWhite );
						RequestNewState( EGameState.FrontEnd );
					}
				
				m_bResetFE = true;
				CBase.ResetTimeStep(16.666667f/1000.0f);
				break;
			}
			
			// Unless resuming, GameCenter and UI end on a fade-out instead of advancing. The step
			// is bumped when the fade completes (above), which is what shows each splash screen
			// for a full fade cycle.
			if( !bResuming && (m_eInitialLoadStep == EInitialLoad.GameCenter || m_eInitialLoadStep == EInitialLoad.UI ) )
			{
				m_Transitions.BeginFadeOut( ETransitionType.FadeToWhite );
				CBase.ResetTimeStep(16.666667f/1000.0f);
			}
			else
			{
				m_eInitialLoadStep = (EInitialLoad)( (int)m_eInitialLoadStep + 1 );
			}

			EInitialLoad	eFinal = EInitialLoad.Start;
			
			if( bResuming )
			{
				eFinal = EInitialLoad.HUD;
			}
			
			// eFinal is Start (0) normally, so this never recurses. When resuming it is HUD, so
			// every step up to HUD runs within the same update with no splash screens, and
			// recursion depth is bounded by the step count.
			if( (int)m_eInitialLoadStep < (int)eFinal )
			{
				UpdateInitialLoad();
			}
		}

		protected void EnterGameplay()
		{
			// Load resources used in gameplay, characters/items
			// Initialise current level (from file via level class)
			// Start the game off!

			// Only start the level if not resuming from the pause so that it gets the level complete etc.
			m_bLevelComplete = false;
			// Coming back from Paused keeps the running level, including its complete or over
			// flags as set before pausing. Any other source state starts the level afresh.
			if( m_eGameState != EGameState.Paused )
			{
				if( m_GameData.IsAccelerometerEnabled() )
				{
					CBase.StartAccelerometer();
				}
				
				StartLevel();
			}
		}
		
		protected void ExitGameplay()
		{
			// Going to Paused keeps the level loaded so it can be resumed. Any other target
			// flushes the level and its asset group.
			if( m_eTargetGameState != EGameState.Paused )
			{	// Wind up everything loaded for the game so we're back in the menus.
				FlushLevel(true);
			}
		}

		protected void UpdateGameplay()
		{
			float fTimeStep = CBase.GetTimeStep();

			// The fail timer counts down from 1 at 0.75 per second, so about 1.33 seconds.
			// Gameplay time is scaled by the remaining fraction, so the world slows to a stop as
			// the fail screen approaches.
			if( m_fFailTimer > 0.0f )	// Count down to show failed screen
			{
				m_fFailTimer -= fTimeStep * 0.75f;
				
				float	fFailA = CMath.Clamp( m_fFailTimer, 0.0f, 1.0f );
				
				fTimeStep *= fFailA;    // fade out level music at the same time

				CGameSounds.DuckMusic( 4.0f, 0.0f );
			}

			// Pop up the HUD
			// if intro phase then pretend tap so the player doesn't need to drop all
			// the way through the water again after the first time!
			if( m_HUD.IsInLevelIntro() )
			{
				STouch Touch = CInput.GetTouch(0);
				if( Touch.bTap )
				{
					m_HUD.SkipLevelInfo();
				}
			}
			else
			{
				if( m_Player.IntroHold() )
				{
					m_Player.TriggerIntro();
				}
			}
			
			if( m_Player.IsActive() || m_Player.IsEntityControlled() )
			{
				m_LevelData.DecTimer( fTimeStep );
			}

			// If we're touching the screen, perhaps it was the pause button, or a tap to wake the screen!
			if( !m_Transitions.IsFading() )
			{
				STouch Touch = CInput.GetTouch(0);
				// A pending ResumeLevel restore is treated like pressing pause, so a restored
				// level opens on the pause screen. The flag is cleared once used, so this happens
				// only once.
				bool bResuming = ( (int)m_eRestoreFlags & (int)ERestoreFlag.PauseOnResume ) > 0;

				if( bResuming || Touch.bTap || CInput.KeyPressed( EKeys.ActionPause ) )
				{
					if( bResuming || CInput.KeyPressed( EKeys.ActionPause ) || m_HUD.PointInButton( Touch.vCurrPos, EHUDButton.PauseLeft ) || m_HUD.PointInButton( Touch.vCurrPos, EHUDButton.PauseRight ) )
					{
						CreateBlurredFrameGrab();

						m_Transitions.SetFadeToTexture( m_RenderTexture0, 0xFFFFFFFF );
						m_Transitions.BeginFadeOut( ETransitionType.FadeToTexture );
						RequestNewState( EGameState.Paused );
						CGameSounds.Play( EGameSound.Select, 1.0f, 1.0f );
						CInput.ClearTouch(0);
						
						if( bResuming )
						{
							m_eRestoreFlags &= ~ERestoreFlag.PauseOnResume;
						}
					}
				}
			}

			// While fading, gameplay time is frozen, except straight after StartLevel, where
			// m_bJustReset lets the level run during its opening wipe. The flag clears on the
			// first frame without a fade.
			if( m_Transitions.IsFading() )
			{
				if( !m_bJustReset )
					fTimeStep = 0.0f;	// to avoid the pop after a level transition
			}
			else
			{
				m_bJustReset = false;	// correct behaviour to auto-update time on resume game again
			}
			
			// Score updates run once per level, on the first frame the player is exiting, before
			// HasExited triggers the results screen.
			if( !m_bDoneEndOfLevelScoreUpdates && 
				( m_Player.IsExiting() ) )
			{
				// magical level stuff
				m_GameData.OnLevelCompleted( m_LevelData );
				m_bDoneEndOfLevelScoreUpdates = true;
			}

			if( m_Player.HasExited() )	// Auto-load results
			{
				if( !m_bLevelComplete )
				{
					CreateBlurredFrameGrab();
					m_Transitions.SetFadeToTexture( m_RenderTexture0, 0xFFFFFFFF );
					m_Transitions.BeginFadeOut( ETransitionType.FadeToTexture );
					RequestNewState( EGameState.Paused );
					
					m_bLevelComplete = true;
					m_bLevelOver = true;
					
					CGameSounds.DuckMusic( 4.0f, 0.35f );
				}
			}

			if( !m_bLevelOver && m_Player.IsDead() )	// Auto-load fail screen
			{
				m_fFailTimer = 1.0f;
				m_bLevelComplete = false;
				m_bLevelOver = true;
				m_GameData.SetFailureType( ( m_Player.IsDrowned() ? EFailure.Drowned : EFailure.Dead ) );
			}

			if( !m_bLevelOver && ( m_LevelData.GetTimer() <= 0.0f ) )	// Auto-load fail screen
			{
				m_fFailTimer = 1.0f;
				m_bLevelComplete = false;
				m_bLevelOver = true;
				m_GameData.SetFailureType( EFailure.TimeUp );
			}

			// The fail screen is requested only when no other state change is pending, so it
			// cannot override a pause or results request made on the same frame.
			if( m_bLevelOver && !m_bLevelComplete && m_fFailTimer <= 0.0f )
			{
				if( m_eTargetGameState == m_eGameState )
				{
					// If no fades in pending then this will start the fail screen as we're no longer allowing player input
					CreateBlurredFrameGrab();
					m_Transitions.SetFadeToTexture( m_RenderTexture0, 0xFFFFFFFF );
					m_Transitions.BeginFadeOut( ETransitionType.FadeToTexture );
					RequestNewState( EGameState.Paused );
					
					// m_bLevelOver stays true while m_bLevelComplete stays false, so EnterPause
					// shows the Failed screen. Resetting the timer to 1 keeps this branch from
					// re-firing until the timer runs down again.
					m_bLevelComplete = false;	// This stops us looping here! When pause is resumed we need to be 'over' but not complete
					m_fFailTimer = 1.0f; // reset timer to avoid a visual glitch where the fail screen un-fills the screen and refills it.
				}
			}

			// Long frames are split into up to 4 equal sub-steps. For example, a 50 ms step
			// exceeds 41.67 ms, so it becomes 3 steps of about 16.7 ms each.
			int	iSubSteps = 1;
			
			// This is a hack to detect frames got slow to reduce corruption for the intro cutscene which is too slow anyway; smooths out the worst case times at least ...
			if( fTimeStep > ( 25.0f / 1000.0f ) ) iSubSteps = 2;
			if( fTimeStep > ( 41.666667f / 1000.0f ) ) iSubSteps = 3;
			if( fTimeStep > ( 58.333333f / 1000.0f ) ) iSubSteps = 4;

			float	fSubStep = ( fTimeStep / iSubSteps );

			for( int i=0 ; i<iSubSteps ; i++ )
			{
				UpdateGameControls( fSubStep );
				m_EntityManager.PreUpdate( fSubStep );
				m_Level.Update( fSubStep );
				m_EntityManager.Update( fSubStep );
			}

			m_HUD.Update(fTimeStep, false);
			UpdateCamera();
		}
		
		private void UpdateCamera()
		{
			// The camera is frozen once a pause, results or fail screen is requested, so the
			// blurred frame grab and the later resume line up.
			if( m_eTargetGameState == EGameState.Paused )
			{
				// don't update camera whilst on results/control/... screens
				// (makes podium cam effects for results screen etc. much easier!)
				return;
			}
			
			if( m_Transitions.IsFadingIn() && m_Transitions.GetTransitionType() == ETransitionType.FadeToTexture )
			{
				// Well, this is a cheat to make the podium level end camera look
				// a bit more stable, by using the same code throughout the splitscreen
				// wipes would make as lot more sense but as there's only one frame
				// until the new screen fades in again ...
				return;
			}
			
			float	fTimeStep = CBase.GetTimeStep();

			SVector2D vMapMin = m_Map.GetMinExtents();
			SVector2D vMapMax = m_Map.GetMaxExtents();
			
			float	fScreenW = CRender.GetVirtualWidth();
			float	fScreenH = CRender.GetVirtualHeight();

			float	fMapW = vMapMax.fX - vMapMin.fX;
			
			float	fXRatio = ( vMapMax.fX - vMapMin.fX ) / fScreenW;
			float	fYRatio = ( vMapMax.fY - vMapMin.fY ) / fScreenH;

			// fMaxZoom is the largest zoom-out that still fits the map on both axes. For example,
			// a map 1.5 screens wide and 1.2 screens tall gives 1.2.
			float	fMaxZoom = CMath.Min( fXRatio, fYRatio );
			
			// Keep track of height at the time we jump so that if we jumped above
			// the end point we don't readjust downwards too quickly.
			SVector2D	vPlayerPos = m_Player.GetPosition();
			float		fY = vPlayerPos.fY;
			
			bool	bPerchJumping = m_Player.IsSuperJumping();
			
			bool	bClockworkMouse = m_Player.IsEntityControlled();
			
			// The vertical lock follows the player when grounded, spawning, swinging, super
			// jumping or entity controlled. While airborne it only rises with upward motion, so
			// falling back after a jump does not drag the camera down.
			if( m_Player.OnGround() || m_Player.IsSpawning() || m_Player.IsSwinging() || bPerchJumping || bClockworkMouse )
			{
				m_fCamLockY = fY;
			}
			else
			{
				SVector2D	vPlayerVel = m_Player.GetVelocity();
				
				if( vPlayerVel.fY > 0.0f )
				{
					// jumping upwards, can stay locked to current height
					if( fY > m_fCamLockY )
					{
						// ... unless we're reaching higher than the current lock
						m_fCamLockY = fY;
					}
				}
			}

			// cheat to track bird following fail screen
			if( m_bLevelOver && m_GameData.GetFailureType() == EFailure.BossWon )
			{
				SVector2D	vNew = new SVector2D( vPlayerPos.fX, m_fCamLockY );
				SVector2D	vBirdPos = m_EntityManager.GetBoss().GetPosition();
				
				float	fA = CMath.SmoothStep( CMath.Clamp( 2.0f - m_fFailTimer, 0.0f, 1.0f ) );
				
				vNew = vNew.Lerp( vBirdPos, fA );
				
				vPlayerPos.fX = vNew.fX;
				m_fCamLockY = vNew.fY;
			}

			// Work out a target zoom level based on the player's average velocity over time, to smooth out when landing etc.
			SVector2D	vVel = m_Player.GetVelocity();
			float		fVelMag;
			
			// Speed normalised over 400 units per second feeds an average that eases at a rate of
			// fTimeStep per frame. Zoom then ranges from 1.0 to 1.3, reaching 1.3 once the average
			// hits 0.8.
			if( vVel.MagnitudeSquared() > 1.0f )
			{
				fVelMag = CMath.Clamp( vVel.Magnitude()/400.0f, 0.0f, 1.0f );
				m_fAvgVelMag = CMath.Lerp( m_fAvgVelMag, fVelMag, fTimeStep );
			}
			else
			{
				m_fAvgVelMag = CMath.Lerp( m_fAvgVelMag, 0.0f, fTimeStep );
			}

			float fZoom = 1.0f + CMath.Clamp( m_fAvgVelMag * 1.25f, 0.0f, 1.0f ) * 0.3f;
			
			// Smooth zoom out when exiting or over
			if( m_Player.IsExiting() || m_bLevelOver )
			{
				if( m_bLevelOver || m_Player.IsDying() )
				{
					fZoom = 1.0f;
				}
				else
				{
					fZoom = 0.7f;
				}
				
				// don't go past max zoom out (which depends on level dims)
				if( fZoom > fMaxZoom ) fZoom = fMaxZoom;
				
				m_fZoom = CMath.Lerp( m_fZoom, fZoom, 1.5f * fTimeStep );
			}
			else
			{
				if( m_Player.IsSpawning() )
				{
					m_fZoom = 1.0f;
				}
				else
				{
					// don't go past max zoom out (which depends on level dims)
					if( fZoom > fMaxZoom ) fZoom = fMaxZoom;
						
					// if we're meant to zoom out, zoom out quickly, zoom in more slowly
					if( fZoom > m_fCameraZoom ) m_fZoom = CMath.Lerp( m_fZoom, fZoom, 1.0f * fTimeStep );
					else						m_fZoom = CMath.Lerp( m_fZoom, fZoom, 0.5f * fTimeStep );
				}
			}
			
			m_fCameraZoom = m_fZoom;

			// don't go past max zoom out (which depends on level dims)
			if( m_fCameraZoom > fMaxZoom ) m_fCameraZoom = fMaxZoom;
			
			// The camera is clamped so the visible area stays inside the map extents. Half the
			// scaled screen size is kept in from each edge. If the map is smaller than the view,
			// min exceeds max and Clamp decides the result.
			float	fMinX = vMapMin.fX + 0.5f * fScreenW * m_fCameraZoom;
			float	fMaxX = vMapMax.fX - 0.5f * fScreenW * m_fCameraZoom;
			
			float	fMinY = vMapMin.fY + 0.5f * fScreenH * m_fCameraZoom;
			float	fMaxY = vMapMax.fY - 0.5f * fScreenH * m_fCameraZoom;
			
			if( m_Player.IsActive() || m_Player.IsSpawning() || m_Player.IsExiting() || bClockworkMouse )
			{
				m_vCameraTarget = vPlayerPos;
				m_vCameraTarget.fY = m_fCamLockY;
			}

			// Stop the camera going too far beyond the extents of the map
			m_vCameraTarget.fX = CMath.Clamp( m_vCameraTarget.fX, fMinX, fMaxX );
			m_vCameraTarget.fY = CMath.Clamp( m_vCameraTarget.fY, fMinY, fMaxY );
			
			// Smooth out the camera position, moving up a little slower
			m_vCameraPos.fX = CMath.Lerp( m_vCameraPos.fX, m_vCameraTarget.fX, fTimeStep * 8.0f );
			
			// The camera drops toward a lower target at a quarter of the rate it uses to rise (2
			// against 8 per second), so landings do not jerk the view down.
			if( m_vCameraTarget.fY >= m_vCameraPos.fY )
			{
				m_vCameraPos.fY = CMath.Lerp( m_vCameraPos.fY, m_vCameraTarget.fY, fTimeStep * 8.0f );
			}
			else
			{
				m_vCameraPos.fY = CMath.Lerp( m_vCameraPos.fY, m_vCameraTarget.fY, fTimeStep * 2.0f );
			}
					
			// Re-run the clamping after the smoothing
			m_vCameraPos.fX = CMath.Clamp( m_vCameraPos.fX, fMinX, fMaxX );
			m_vCameraPos.fY = CMath.Clamp( m_vCameraPos.fY, fMinY, fMaxY );
		}
		
		/// <summary>
		/// The current frame is rendered into texture 0, then ping-ponged between the two render
		/// targets for 6 passes. The first 2 passes are opaque and shrink the image inward. Passes
		/// 2 to 5 alpha blend at half strength with growing offsets. Tex0 ends up holding the final
		/// result, which is the same texture as m_RenderTexture0 because 6 swaps is an even number.
		/// </summary>
		protected void CreateBlurredFrameGrab()
		{
			// render front-end to texture 0
			m_RenderTexture0.BeginFrame(true);
			Render(true);
			m_RenderTexture0.EndFrame();
			
			const int	iNumPasses = 6;
			CBase.YieldMS( 0 );

			CTexture	Tex0 = m_RenderTexture0;
			CTexture	Tex1 = m_RenderTexture1;
			for( int i=0 ; i<iNumPasses ; i++ )
			{
				Tex1.BeginFrame(false);
				
				CRender.Set2DCamera( 640.0f, 800.0f ); // test
				CRenderBuffer rb = CRender.Get2DRenderBuffer();

				mtl.m_Texture = Tex0;
				mtl.m_eShader = EShader.EShader_DefaultNoVertCols;
				// The first two passes are drawn opaque so the stale contents of each target are
				// fully replaced. Later passes blend over the previous image.
				mtl.m_eBlendMode = i < 2 ? EBlendMode.Off : EBlendMode.Standard; // first pass needs to overwrite the background!
				mtl.m_bUWrap = false;
				mtl.m_bVWrap = false;
				
				float	fW = CRender.Get2DRightX();
				float	fH = CRender.Get2DBottomY();

				float	fBlur = -1.65f * i;
				if( i > 3 ) fBlur = 1.5f * i;
				
				rb.DrawRect( mtl, -fBlur, -fBlur, fW + 2.0f * fBlur, fH + 2.0f * fBlur, i < 2 ? 0xFFFFFFFF : 0x80FFFFFF, 0.0f );
				Tex1.EndFrame();
				
				CTexture	Tmp = Tex0;
				Tex0 = Tex1;
				Tex1 = Tmp;
				
				CBase.YieldMS( 0 );
			}
		}
		
		private void UpdateGameControls( float fTimeStep )
		{
			// Update the game controls
			bool	bMoveL = false;
			bool	bMoveR = false;
			bool	bJump  = false;
			
			bool	bLeftPressed = false;
			bool	bRightPressed = false;
			bool	bJumpPressed = false;
			
			// User inputs
			STouch Touch;
			const int	kiNumTouchSensorsUseSinglePixelCtrlColumn = 1;
			for( int i=0 ; i<kiNumTouchSensorsUseSinglePixelCtrlColumn ; i++ )	// note the current layout isn't great with >1 sensor active on the control columns.
			{
				Touch = CInput.GetTouch(i);

				if( Touch.bDown )
				{
					bLeftPressed |= m_HUD.PointInButton( Touch.vCurrPos, EHUDButton.Left );
					bRightPressed |= m_HUD.PointInButton( Touch.vCurrPos, EHUDButton.Right );
					bJumpPressed |= m_HUD.PointInButton( Touch.vCurrPos, EHUDButton.Jump );
				}
			}
			
			bool	bAcceld = false;
			bool	bRawKeys = false;
			bool	bRawTilted = false;
			
			if( bRightPressed || CInput.KeyDown( EKeys.Right ) )
			{
				bRawKeys = true;
				bMoveR = true;
			}
			
			if( bLeftPressed || CInput.KeyDown( EKeys.Left ) )
			{
				bRawKeys = true;
				bMoveL = true;
			}
			
			if( bJumpPressed || CInput.KeyDown( EKeys.ActionA ) )
			{
				bRawKeys = true;
				bJump = true;
			}
			
			// maintain a key only mode (for PSVita because touch is pretty awful)
			if( CInput.KeyDown( EKeys.Left ) || CInput.KeyDown( EKeys.Right ) || CInput.KeyDown( EKeys.ActionA ) )
			{
				bRawKeys = false;
				bRawTilted = true;
			}

			if( bAcceld )
			{
				bRawKeys = false;
				bRawTilted = true;
			}

			m_HUD.SetInputType( bRawKeys, bRawTilted );
			
			// Cancel out direct opposing motion (mostly interfered by kb noise! or pressing the opposite direction incorrectly!)
			if( bMoveL && bMoveR )
			{
				bMoveL = bMoveR = false;
			}
			
			m_Player.SetButtonsPressed( bMoveL, bMoveR, bJump );
			m_HUD.SetButtonsPressed( bMoveL, bMoveR, bJump );
		}
		
		/// <summary>
		/// The blurred grab must be made before requesting Paused. After the request, the camera
		/// stops updating and the fade-to-texture needs its target.
		/// </summary>
		public void TriggerSignpost( string szText, string szIconFile )
		{
			// We then start cross-fading to the paused screen from the current one
			CreateBlurredFrameGrab();
			
			m_Transitions.SetFadeToTexture( m_RenderTexture0, 0xFFFFFFFF );
			m_Transitions.BeginFadeOut( ETransitionType.FadeToTexture );
			
			m_bTriggerSignpost = true;
			m_UI.SetSignpostData( szText, szIconFile );
			RequestNewState( EGameState.Paused );
		}

		protected void EnterFrontEnd()
		{
			CGameSounds.PlayMusic( "audio/music/title.mp3" );
			
			// entering FE
			m_GameData.UpdateAttemptCounter(-1);
			
			// m_bResetFE chooses between the title screen and rebuilding the menu stack. Title is
			// pushed underneath the other screens with QUIT so that back navigation from
			// LevelSelect or Buy reaches it.
			if( m_bResetFE )
			{
				// fresh game so start from the title screen
				m_UI.ActivateScreen( EUIScreen.Title, EUIActivateType.InitialScreen );
			}
			else
			{
				m_UI.FlushScreenStack();	// FE will go to LevelSelect or Customize screen handled later

				if( m_UI.CustomizeFromResultsScreen() )
				{
					m_UI.ActivateScreen( EUIScreen.Customization, EUIActivateType.PushScreen );
				}
				else
				if( m_UI.BuyFromResultsScreen() )
				{
					m_UI.SetBuyFromResultsScreen( false );
					m_UI.ActivateScreen( EUIScreen.Title, EUIActivateType.PushWithoutActivate );	//Need this in the stack to correctly navigate back
					m_UI.ActivateScreen( EUIScreen.Buy, EUIActivateType.PushScreen );
				}
				else
				{
					m_UI.ActivateScreen( EUIScreen.Title, EUIActivateType.PushWithoutActivate );	// Don't show title screen
					m_UI.ActivateScreen( EUIScreen.LevelSelect, EUIActivateType.PushScreen );
				}
			}
		}

		protected void UpdateFrontEnd()
		{
			// Wait for ui then air the game again
			if( !m_UI.IsActive() )
			{
				if( m_UI.GetExitCode() != EUIExitCode.None )
				{
					if( m_UI.GetExitCode() == EUIExitCode.ToProgressTree )
					{
						m_bResetFE = true;
						
						m_Transitions.BeginFadeOut( ETransitionType.FadeToBlack );
						RequestNewState( EGameState.ProgressTree );
						
						if( m_UI.CustomizeFromResultsScreen() )
						{
							m_UI.SetCustomizeFromResultsScreen( false );
							m_UI.SetProgressTreeFromFE( false );
						}
						else
						{
							m_UI.SetProgressTreeFromFE( true );
						}
					}
					else
					if( m_UI.GetExitCode() == EUIExitCode.StartIntro || m_UI.GetExitCode() == EUIExitCode.StartIntroFromOptions )
					{
						m_bHelpScreen = !CBase.FeatureSupported( EDeviceFeature.Video );
						m_bIntroFromOptionsScreen = ( m_UI.GetExitCode() == EUIExitCode.StartIntroFromOptions );
						
						m_Transitions.BeginFadeOut( ETransitionType.FadeToBlack );
						m_Transitions.FadeMusicOut();

						RequestNewState( EGameState.Intro );
					}
					else
					if( m_UI.GetExitCode() == EUIExitCode.HelpScreen )
					{
						m_bHelpScreen = true;
						m_bIntroFromOptionsScreen = true;
						
						m_Transitions.BeginFadeOut( ETransitionType.FadeToBlack );
						m_Transitions.FadeMusicOut();
						
						RequestNewState( EGameState.Intro );
					}
					else
					if( m_UI.GetExitCode() == EUIExitCode.CreditsScreen )
					{
						m_bHelpScreen = true;
						m_bIntroFromOptionsScreen = true;
						
						m_Transitions.BeginFadeOut( ETransitionType.FadeToBlack );
						m_Transitions.FadeMusicOut();
						
						RequestNewState( EGameState.Credits );
					}
					else
					{
						m_Transitions.BeginFadeOut( ETransitionType.BlockWipe );
						m_Transitions.FadeMusicOut();
						
						RequestNewState( EGameState.InGame );
					}
					
					m_UI.SetExitCode( EUIExitCode.None );
				}
			}
		}
		
		protected void ExitFrontEnd()
		{
			m_UI.Reset();
			// Nothing for now, just clear out whatever UI stuff did.
		}
		
		protected void EnterProgressTree()
		{
			m_UI.ActivateScreen( EUIScreen.ProgressTree, EUIActivateType.InitialScreenNoTransition );
		}

		protected void UpdateProgressTree()
		{
			// Wait for ui then air the game again
			if( !m_UI.IsActive() && !m_Transitions.IsFading() )
			{
				bool bNoLevelWipe = false;
				
				// ProgressTreeFromFE decides the destination. When it was entered from the front
				// end, leaving always returns there, whatever the exit code.
				m_bResetFE = m_UI.ProgressTreeFromFE();
				if( m_bResetFE || m_UI.GetExitCode() == EUIExitCode.QuitToLevelSelect )
				{
					RequestNewState( EGameState.FrontEnd );
					m_Transitions.BeginFadeOut( ETransitionType.FadeToBlack );
				}
				else if( m_UI.GetExitCode() == EUIExitCode.ToEndSequence )
				{
					RequestNewState( EGameState.Credits );
					m_Transitions.BeginFadeOut( ETransitionType.FadeToBlack );
				}
				else
				{
					// The music keeps playing into the next level when its style matches the
					// previous level's. Otherwise it fades out with the wipe.
					bNoLevelWipe = ( m_GameData.GetLevelStyle( m_GameData.GetCurrentLevel() ) == m_GameData.GetLevelStyle( m_GameData.GetPrevLevel() ) );
					RequestNewState( EGameState.InGame );
					m_Transitions.BeginFadeOut( ETransitionType.BlockWipe );
				}
				
				if( !m_UI.ProgressTreeFromFE() && !bNoLevelWipe )
				{
					m_Transitions.FadeMusicOut();
				}
				
				m_UI.SetExitCode( EUIExitCode.None );
			}
		}

		protected void ExitProgressTree()
		{
			m_UI.Reset();
		}

		// In Game -> Paused (initialise first time through) <-> Paused next time
		protected void EnterPause()
		{
			m_Transitions.Reset();
				
			if( m_bLevelOver )
			{
				if( m_bLevelComplete )
				{
					m_UI.ActivateScreen( EUIScreen.Results, EUIActivateType.InitialScreenNoTransition );
				}
				else
				{
					m_UI.ActivateScreen( EUIScreen.Failed, EUIActivateType.InitialScreenNoTransition );
				}
			}
			else if( m_bTriggerSignpost == true )
			{
				m_UI.ActivateScreen( EUIScreen.Signpost, EUIActivateType.InitialScreenNoTransition );
			}
			else
			{
				m_UI.ActivateScreen( EUIScreen.Paused, EUIActivateType.InitialScreenNoTransition );
			}
			
			m_bTriggerSignpost = false;
		}

		protected void UpdatePause()
		{
			float fTimeStep = CBase.GetTimeStep();

			m_HUD.Update( fTimeStep, true );

			// Wait for the pause menu to exit, react to any exit codes
			if( !m_UI.IsActive() )
			{
				// These exit checks run in sequence within a single frame. Restart calls
				// StartLevel immediately while still paused, so the following EnterGameplay sees
				// Paused as the old state and does not start the level a second time.
				if( m_UI.GetExitCode() == EUIExitCode.Restart )
				{
					// Restart everything
					m_Transitions.BeginFadeOut( ETransitionType.BlockWipe );
					StartLevel();
					RequestNewState( EGameState.InGame );
				}

				if( m_UI.GetExitCode() == EUIExitCode.Resume )
				{
					// Back to current level
					m_Transitions.BeginFadeIn( ETransitionType.FadeToTexture );
					RequestNewState( EGameState.InGame );
				}

				if( m_UI.GetExitCode() == EUIExitCode.QuitToLevelSelect ||
					m_UI.GetExitCode() == EUIExitCode.LevelComplete )
				{
					// Back to the level select menu
					if( m_UI.GetExitCode() == EUIExitCode.LevelComplete )
						m_Transitions.BeginFadeOut( ETransitionType.FadeToWhite );
					else
						m_Transitions.BeginFadeOut( ETransitionType.FadeToBlack );
					
					m_Transitions.FadeMusicOut();

					RequestNewState( EGameState.FrontEnd );
					
					m_bResetFE = false;
				}
				
				if( m_UI.GetExitCode() == EUIExitCode.ToProgressTree )
				{
					m_Transitions.BeginFadeOut( ETransitionType.FadeToWhite );

					RequestNewState( EGameState.ProgressTree );
					
					m_bResetFE = false;
					
					m_UI.SetProgressTreeFromFE( false );
				}

				if( m_UI.GetExitCode() == EUIExitCode.ToCustomizeScreen )
				{
					m_Transitions.BeginFadeOut( ETransitionType.FadeToWhite );

					RequestNewState( EGameState.FrontEnd );

					m_bResetFE = false;
					
					m_UI.SetCustomizeFromResultsScreen( true );	// Load the customize screen on returning to FE
				}

				if( m_UI.GetExitCode() == EUIExitCode.QuitToTitleScreen )
				{
					// Back to the title menu
					m_Transitions.BeginFadeOut( ETransitionType.FadeToBlack );
					m_Transitions.FadeMusicOut();

					RequestNewState( EGameState.FrontEnd );
					m_bResetFE = true;
				}
				
				if( m_UI.GetExitCode() == EUIExitCode.BuyScreen )
				{
					// Go to the ecommerce menu
					m_Transitions.BeginFadeOut( ETransitionType.FadeToBlack );
					m_Transitions.FadeMusicOut();

					RequestNewState( EGameState.FrontEnd );
					m_UI.SetBuyFromResultsScreen( true );
					m_bResetFE = false;
				}


				m_UI.SetExitCode( EUIExitCode.None );
			}
		}

		// This one shouldn't normally leave anything to reset up
		protected void ExitPause()
		{
			m_UI.Reset();
		}

		protected void EnterIntro()
		{
			m_Transitions.Reset();
			
			if( m_bHelpScreen )
			{
				// if the player clicked help explicitly start with the controls screen next time.
				// otherwise first time through don't.
				m_UI.ActivateScreen( EUIScreen.IntroControls, EUIActivateType.InitialScreenNoTransition );
			}
			else
			{
				m_UI.ActivateScreen( EUIScreen.IntroControls, EUIActivateType.InitialScreenNoTransition );
			}
			
			bool	bPC = CBase.GetDeviceType() == EDeviceType.PC;
			m_LoadingScreenMaterial.m_Texture = CTexture.LoadTexture ( EAssetGroup.Loading, bPC ? "ui\\controlstutorial_lo.png" : "ui\\controlstutorial.png", true );
			m_LoadingScreenMaterial.m_eBlendMode = EBlendMode.Off;
			
			if( CBase.GetDeviceType() == EDeviceType.PC )
			{
				m_LoadingScreenMaterial.m_fMipBias = -0.25f;
			}
		}

		protected void UpdateIntro()
		{
			float fTimeStep = CBase.GetTimeStep();

			m_HUD.Update( fTimeStep, true );

			// Wait for the controls screen to exit
			if( !m_UI.IsActive() )
			{
				if( m_UI.GetExitCode() == EUIExitCode.StartLevel )
				{
					RequestNewState( EGameState.InGame );
					m_bResetFE = true;
					
					m_UI.SetExitCode( EUIExitCode.None );
					
					m_Transitions.BeginFadeOut( ETransitionType.BlockWipe );
					m_Transitions.SkipFade();
				}
				
				if( m_UI.GetExitCode() == EUIExitCode.QuitToTitleScreen )
				{
					RequestNewState( EGameState.FrontEnd );
					m_bResetFE = true;
					
					m_UI.SetExitCode( EUIExitCode.None );
					
					m_Transitions.BeginFadeOut( ETransitionType.FadeToBlack );
					m_Transitions.SkipFade();
				}
			}
		}

		protected void ExitIntro()
		{
			m_UI.Reset();
			CAssetManager.FlushGroup( EAssetGroup.Loading );
			m_bIntroFromOptionsScreen = false;
			m_bHelpScreen = false;
		}
		
		protected void EnterCredits()
		{
			m_UI.ActivateScreen( EUIScreen.Credits, EUIActivateType.InitialScreenNoTransition );
			CGameSounds.PlayMusic( "audio/music/night.mp3" );
		}

		protected void UpdateCredits()
		{
			float fTimeStep = CBase.GetTimeStep();

			m_HUD.Update( fTimeStep, true );
			
			if( !m_UI.IsActive() )
			{
				if( m_UI.GetExitCode() == EUIExitCode.QuitToTitleScreen )
				{
					m_UI.SetExitCode( EUIExitCode.None );
					RequestNewState( EGameState.FrontEnd );
					m_bResetFE = true;
					
					m_Transitions.BeginFadeOut( ETransitionType.FadeToBlack );
					m_Transitions.FadeMusicOut();
				}
			}
		}
		
		protected void ExitCredits()
		{
			m_UI.Reset();
		}

		public void RenderLoadingScreen( CMaterial Mtl, uint uCol )
		{
			CRender.Set2DCamera( 640.0f, 800.0f );
			CRenderBuffer rb = CRender.Get2DRenderBuffer();

			CSpriteDef sprite = new CSpriteDef();
			
			int iWidth = CRender.GetScreenWidth();
			int iHeight = CRender.GetScreenHeight();
			
			float	fVScrW = CRender.GetVirtualWidth();
			float	fVScrH = CRender.GetVirtualHeight();

			// Vita is a weirdo
			float	fAR = fVScrW / fVScrH;
			
			// Screens 480 or 960 wide sample a 960-wide region of the 1024x768 image, centred.
			// Textures narrower than 1024 are half-size sources, so their offsets and size are
			// halved. For example, a 1024 width at 16:9 gives a height of 576 and a vertical
			// offset of 96.
			float	fTexW = 1024.0f;
			if( iWidth == 480 || iWidth == 960 )
				fTexW = 960.0f;
			
			float	fTexH = fTexW / fAR;

			if( Mtl.m_Texture != null && Mtl.m_Texture.GetWidth() < 1024 )
			{
				sprite.Init( Mtl, 0.25f * ( 1024.0f - fTexW ), 0.25f * ( 768.0f - fTexH ), 0.5f * fTexW, 0.5f * fTexH, 0.0f, 0.0f );
			}
			else
			{
				sprite.Init( Mtl, 0.5f * ( 1024.0f - fTexW ), 0.5f * ( 768.0f - fTexH ), fTexW, fTexH, 0.0f, 0.0f );
			}
			
			rb.DrawSpriteRect( sprite, 0, 0, fVScrW, fVScrH , uCol, 64.0f );
		}

		public static CGame GetInstance()
		{
			return s_Instance;
		}
		
		public CEntityManager GetEntityManager()
		{
			return m_EntityManager;
		}
		
		public CGameData GetGameData()
		{
			return m_GameData;
		}

		public CLevelData GetLevelData()
		{
			return m_LevelData;
		}
		
		public CRenderBuffer GetSceneRenderBuffer( int iLayer )
		{
			// Layer 0 selects the back buffer. Any other value selects the front buffer.
			return iLayer == 0 ? m_RBLevelBack : m_RBLevelFront;
		}

		public CCustomSquirrel GetCustomSquirrel()
		{
			return m_CustomSquirrel;
		}
		
		public CHUD GetHUD()
		{
			return m_HUD;
		}

		public CUI	GetUI()
		{
			return m_UI;
		}
		
		public bool InFrontEnd()
		{
			return m_eGameState == EGameState.FrontEnd;
		}
		public bool InProgressTree()
		{
			return m_eGameState == EGameState.ProgressTree;
		}

		public bool WasIntroFromOptionsScreen()
		{
			return m_bIntroFromOptionsScreen;
		}
		
		public CMaterial	GetLoadingScreenMaterial()
		{
			return m_LoadingScreenMaterial;
		}

		/// <summary>
		/// This is a shared scratch material for the blur passes. It is static and its fields are
		/// overwritten on every pass.
		/// </summary>
		private static CMaterial mtl = new CMaterial();
		
		public bool IsFading()
		{
			if( m_Transitions != null )
				return m_Transitions.IsFading();
			else
				return false;
		}
		
		public bool IsTitleScreen()
		{
			return m_UI.ScreenIsActive( EUIScreen.Title );
		}

		public SVector2D GetPlayerPosition()
		{
			if( m_EntityManager != null )
			{
				CEntity	Player = m_EntityManager.GetPlayer();
				
				if( Player != null )
				{
					return Player.GetPosition();
				}
			}

			// Returns the origin when no entity manager or player exists yet.
			return new SVector2D( 0.0f, 0.0f );
		}
		
		private bool m_bHelpScreen;
	}
}
