/*
 * Hosts the application. The constructor caps the frame rate at 60 and pre-initialises TwoDeePSM.
 * Initialize builds the graphics context, TrialMode, TwoDeePSM and CGame, and Run then loops
 * without end, checking system events, updating and rendering. Each Update sleeps to hold the
 * frame cap, measures the real frame time, and ticks TrialMode, TwoDeePSM and the game in that
 * order.
 */
using System;
using System.Threading;
using System.Diagnostics;

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Services;

namespace MiraFen
{
    public class Main : IDisposable
    {
		//	Graphics
		static GraphicsContext	m_Graphics;
		public CGame			m_AcornsGame = null;
		private Stopwatch		stopwatch    = new Stopwatch();

        private long prevFpsTime;
        private long waitFpsTime;    // The upper frame-rate limit.
        private float nowFps;
        private float nowMs;
        
        public static TrialMode TrialMode;

        public Main()
        {
            // アップデートとレンダリングの上限FPSを60にセットする。
            SetUpperLimitFps( 60 );
            TwoDeePSM.CBase.PreInitialize();
        }

        // 固定FPSで動作させるためのメソッド セットした値をもとにスリープを入れる。
        public void SetUpperLimitFps( int LimitFps )
		{
			// WaitFpsTimeはフレームあたりの時間(ミリ秒)			
			if( LimitFps > 0 )
			{
				// Integer division: a limit of 60 gives 16 ms, not 16.67, so the real cap is about
				// 62.5 fps.
				waitFpsTime = 1000/LimitFps;
			}
			else
			{
				// Zero or negative limits store 0, so Update's sleep test is never true and
				// throttling is off.
				waitFpsTime = 0;
			}
		}
		
		//----------------------------------------
		//	Initialize()
		//	orinary	processing.
		//
		public void Initialize()
		{
			//	Create a GraphicsContext
			m_Graphics = new GraphicsContext();
			
			TrialMode = new TrialMode();
			// Must run before the first Update, because TrialMode.Update reads the dialog that
			// Init creates.
			TrialMode.Init();
			
			//	Initialize the TwoDeePSM library
			TwoDeePSM.CBase.Initialize( m_Graphics );
			
			//	Create the Scene object
			m_AcornsGame = new CGame();
			m_AcornsGame.Initialize();
			
			//  stopwatchを開始しておく
            stopwatch.Start();
		}
		
		//----------------------------------------
		//	OnUpdate()
		//	Application update event.
		//
		public void Update()
		{
			//	Update	things
			GamePadData data = GamePad.GetData (0);
			
			
			// FPSを制限する。
			long Now = stopwatch.ElapsedMilliseconds;
			// Milliseconds since the previous Update finished its timing, which includes that
			// frame's Render.
			long DiffTime = Now - prevFpsTime;
			// スリープ処理 経過時間よりも大きな値だった場合(設定値の矛盾)はスリープさせない。
			if( DiffTime < waitFpsTime && (waitFpsTime - DiffTime) < waitFpsTime )
			{
				// Sleeps off the rest of the budget: with 16 ms allowed and 10 ms elapsed, it
				// sleeps 6 ms. The second test fails when DiffTime is 0, so no zero-length sleep
				// is made.
				Thread.Sleep((int)( waitFpsTime - DiffTime ));
			}
			
			
			// 処理に使用した経過時間を保持する
			Now = stopwatch.ElapsedMilliseconds;
			// Guards the division: if no millisecond has passed since the last frame, fps is
			// reported as 0.
			if( Now - prevFpsTime > 0 )
			{
	            // ミリ秒/秒からFPSを取得・保持 1000ms = 1秒
				nowMs = Now - prevFpsTime;
	            nowFps = 1000f / nowMs;
			}
			else
			{
				nowMs = Now - prevFpsTime;
				nowFps = 0;
			}
			// The next frame's DiffTime is measured from here, after this frame's sleep.
			prevFpsTime = Now;
			
			TrialMode.Update();
			
			// TwoDeePSM receives the frame time in seconds, so 16 ms becomes 0.016.
			TwoDeePSM.CBase.Update( nowMs / 1000f );
			//	Update	the	game interface
			m_AcornsGame.Update();
		}

		//----------------------------------------
		//	OnRender()
		//	Application render event.
		//
		public void Render()
		{			
			//	Clear the screen
			TwoDeePSM.CRender.Clear( 0,0,0,1 );

			//	Render	a frame
			TwoDeePSM.CBase.BeginFrame();
			
			m_AcornsGame.Render(false);
			
			TwoDeePSM.CBase.EndFrame();

			//	Swap	buffers
			m_Graphics.SwapBuffers();
		}


		public void Run()
		{
			Initialize();
			
			// There is no break, so Run returns only if an exception escapes.
			while(true)
			{
				//	Check platform specific events
				SystemEvents.CheckEvents();
	
				Update();
				Render();
			}
		}

        #region IDisposable Support
        public void Dispose()
        {
        }
        #endregion
    }
}
