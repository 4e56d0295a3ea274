/*
 * Reads the game pad and the touch panel once per frame and turns them into per-key held and
 * just-pressed flags plus tracked touch positions. Initialize allocates the key and touch arrays
 * and must run before Update, KeyDown, KeyPressed or GetTouch. Update copies the last frame's held
 * state, samples pad 0, and sets each just-pressed flag from the change between the two. Touch
 * positions are mapped from device pixels into both the 2D view area and game space. All of this
 * state is static and shared by every caller.
 */
using System;
using Sce.PlayStation.Core.Input;

namespace TwoDeePSM
{
	public class CInput
	{
		/// <summary>
		/// Only touch slot 0 is tracked; any extra fingers are ignored.
		/// </summary>
		public const int MAX_TOUCHES = 1;
		/// <summary>
		/// An analog axis counts as a direction only past this value. Example: AnalogLeftX of -0.5
		/// gives LeftLeft, which Update reports as the Left key held.
		/// </summary>
		public const float THUMB_THRESHOLD = 0.35f;
		
		public static void  ClearTouch(int iTouch)
		{
			// This clears the tap only until the next Update, which sets bTap again from the touch
			// state.
			s_aTouches[iTouch].bTap = false;
		}
		
		public static bool KeyDown(EKeys eKey)
		{
			bool bDown = s_aKeyDown[(int) eKey];
			return bDown;
		}
		
		public static bool KeyPressed(EKeys eKey)
		{
			// True only on the frame a key changes from up to down; KeyDown stays true for as long
			// as it is held.
			bool bDown = s_aKeyPressed[(int) eKey];
			return bDown;
		}
		
		public static void  Initialize()
		{
			int iTouch;
			// Create Arrays
			s_aTouches = new STouch[MAX_TOUCHES];
			// Both key arrays are sized by EKeys.Max, so each EKeys value below it indexes them
			// directly.
			s_aKeyDown = new bool[(int) EKeys.Max];
			s_aKeyPressed = new bool[(int) EKeys.Max];
			
			// Initialize Touches
			for (iTouch = 0; iTouch < MAX_TOUCHES; ++iTouch)
			{
				s_aTouches[iTouch].bDown = false;
				s_aTouches[iTouch].bTap = false;
				s_aTouches[iTouch].vDownPos.fX = 0.0f;
				s_aTouches[iTouch].vDownPos.fY = 0.0f;
				s_aTouches[iTouch].vCurrPos.fX = 0.0f;
				s_aTouches[iTouch].vCurrPos.fY = 0.0f;
				s_aTouches[iTouch].vLastPos.fX = 0.0f;
				s_aTouches[iTouch].vLastPos.fY = 0.0f;
				
				s_aTouches[iTouch].vDownPosWorld.fX = 0.0f;
				s_aTouches[iTouch].vDownPosWorld.fY = 0.0f;
				s_aTouches[iTouch].vCurrPosWorld.fX = 0.0f;
				s_aTouches[iTouch].vCurrPosWorld.fY = 0.0f;
				s_aTouches[iTouch].vLastPosWorld.fX = 0.0f;
				s_aTouches[iTouch].vLastPosWorld.fY = 0.0f;
			}
			
			// Initialize Keys
			for (iTouch = 0; iTouch < (int) EKeys.Max; ++iTouch)
			{
				s_aKeyDown[iTouch] = false;
				s_aKeyPressed[iTouch] = false;
			}
		}
		
		public static void  Shutdown()
		{
		}
		
		public static bool IsButtonDown(GamePadData data, GamePadButtons test)
		{
			// With several buttons in the mask, any one of them held gives true.
			return ((data.Buttons & test) != (GamePadButtons)0);
		}
		
		public static bool IsThumbStickDir(GamePadData data, ThumbStickDir dir)
		{
			// A positive Y value means down, and the tests are strict, so a value of exactly 0.35
			// gives no direction.
			switch (dir)
			{
				
				case ThumbStickDir.RightDown: 
					return (data.AnalogRightY > THUMB_THRESHOLD);
				
				case ThumbStickDir.RightUp:  
					return (data.AnalogRightY < ( - THUMB_THRESHOLD));
				
				case ThumbStickDir.RightLeft: 
					return (data.AnalogRightX < ( - THUMB_THRESHOLD));
				
				case ThumbStickDir.RightRight:  
					return (data.AnalogRightX > THUMB_THRESHOLD);
				
				case ThumbStickDir.LeftDown: 
					return (data.AnalogLeftY > THUMB_THRESHOLD);
				
				case ThumbStickDir.LeftUp: 
					return (data.AnalogLeftY < ( - THUMB_THRESHOLD));
				
				case ThumbStickDir.LeftLeft:  
					return (data.AnalogLeftX < ( - THUMB_THRESHOLD));
				
				case ThumbStickDir.LeftRight:  
					return (data.AnalogLeftX > THUMB_THRESHOLD);
			}
			return false;
		}
		public static void  Update()
		{
			bool bFocus = CBase.IsFocused();
			int iKey;
			int iTouch;
			
			// Only pad 0 is read.
			GamePadData padPadData = GamePad.GetData(0);
			
			for (iKey = 0; iKey < (int) EKeys.Max; ++iKey)
			{
				// This snapshot must be taken before the new state is written, because the
				// just-pressed test below compares against it.
				s_aPrevDown[iKey] = s_aKeyDown[iKey];
			}
			
			// The d-pad and the left stick both drive the same direction keys.
			s_aKeyDown[(int) EKeys.Left] = (IsButtonDown(padPadData, GamePadButtons.Left) || IsThumbStickDir(padPadData, ThumbStickDir.LeftLeft));
			s_aKeyDown[(int) EKeys.Right] = (IsButtonDown(padPadData, GamePadButtons.Right) || IsThumbStickDir(padPadData, ThumbStickDir.LeftRight));
			s_aKeyDown[(int) EKeys.Up] = (IsButtonDown(padPadData, GamePadButtons.Up) || IsThumbStickDir(padPadData, ThumbStickDir.LeftUp));
			s_aKeyDown[(int) EKeys.Down] = (IsButtonDown(padPadData, GamePadButtons.Down) || IsThumbStickDir(padPadData, ThumbStickDir.LeftDown));
			
			s_aKeyDown[(int) EKeys.ActionA] = IsButtonDown(padPadData, GamePadButtons.Enter);
			// No button is mapped to ActionB, so it never reads as down.
			s_aKeyDown[(int) EKeys.ActionB] = false;
			s_aKeyDown[(int) EKeys.ActionBack] = IsButtonDown(padPadData, GamePadButtons.Back);
			s_aKeyDown[(int) EKeys.ActionPause] = IsButtonDown(padPadData, GamePadButtons.Start);
			s_aKeyDown[(int) EKeys.ActionLBumper] = IsButtonDown(padPadData, GamePadButtons.L);
			s_aKeyDown[(int) EKeys.ActionRBumper] = IsButtonDown(padPadData, GamePadButtons.R);
			
			// Update never sets this flag, so any value written elsewhere lasts only until the
			// next Update.
			s_bBackPressed = false;
			
			for (iKey = 0; iKey < (int) EKeys.Max; ++iKey)
			{
				if (bFocus == true)
				{
					// Example: Enter held for three frames reads as pressed only on the first of
					// them.
					s_aKeyPressed[iKey] = (s_aKeyDown[iKey] == true && s_aPrevDown[iKey] == false);
				}
				else
				{
					//	Force release all buttons when the app loses focus
					s_aKeyPressed[iKey] = false;
					// Because held is cleared here, a button still held when focus comes back
					// reads as pressed on the first focused frame.
					s_aKeyDown[iKey] = false;
				}
			}
			
			var touchData = Touch.GetData(0);
			SVector2D vScreenPos = new SVector2D();
			bool bPrevDown;
			
			for (iTouch = 0; iTouch < MAX_TOUCHES; ++iTouch)
			{
				bPrevDown = s_aTouches[iTouch].bDown;
				//Update Down
				if (iTouch < touchData.Count)
				{
					var data = touchData[iTouch];
					// Down and Move both count as held, and any other status counts as released.
					s_aTouches[iTouch].bDown = (data.Status == Sce.PlayStation.Core.Input.TouchStatus.Down || data.Status == Sce.PlayStation.Core.Input.TouchStatus.Move);
					// The shift by 0.5 and the scale by the device screen size give a whole-pixel
					// position; X of 0.0 on a screen 960 wide gives 480.
					vScreenPos.fX = (int)((data.X + 0.5f) * CRender.GetDevice().Screen.Width);
					vScreenPos.fY = (int)((data.Y + 0.5f) * CRender.GetDevice().Screen.Height);
				}
				
				bool bJustPressed = (s_aTouches[iTouch].bDown == true && bPrevDown == false);
				// A tap is true only on the first frame of contact.
				s_aTouches[iTouch].bTap = bJustPressed;
				
				//Update Position
				if (s_aTouches[iTouch].bDown)
				{
					//Get Current Screen Pos
					float screenWidth = CRender.GetScreenWidth();
					float screenHeight = CRender.GetScreenHeight();
					
					// Dividing the pixel position by the render screen size gives a 0 to 1 ratio,
					// which is reused for both mappings below.
					float normalX = vScreenPos.fX / screenWidth;
					float normalY = vScreenPos.fY / screenHeight;
					
					float x;
					float y;
					//Get 2D Pos
					x = CMath.Lerp(CRender.Get2DLeftX(), CRender.Get2DRightX(), normalX);
					// Example: a ratio of 0.5 gives the point midway between the left and right
					// edges of the 2D view.
					y = CMath.Lerp(CRender.Get2DTopY(), CRender.Get2DBottomY(), normalY);
					// LastPos keeps the previous frame's position, or the current one on the tap
					// frame.
					s_aTouches[iTouch].vLastPos = bJustPressed ? new SVector2D(x, y) : s_aTouches[iTouch].vCurrPos;
					s_aTouches[iTouch].vCurrPos = new SVector2D(x, y);
					
					//Get Game Pos
					x = CMath.Lerp(CRender.GetTwoDeeMin().fX, CRender.GetTwoDeeMax().fX, normalX);
					// The same ratios are mapped into game space between the TwoDeeMin and
					// TwoDeeMax corners.
					y = CMath.Lerp(CRender.GetTwoDeeMin().fY, CRender.GetTwoDeeMax().fY, normalY);
					s_aTouches[iTouch].vLastPosWorld = bJustPressed ? new SVector2D(x, y) : s_aTouches[iTouch].vCurrPosWorld;
					s_aTouches[iTouch].vCurrPosWorld = new SVector2D(x, y);
					
					//Update Down Pos
					if (s_aTouches[iTouch].bTap)
					{
						// The down position is set only on the tap frame, so it keeps the point
						// where contact began for as long as the touch is held.
						s_aTouches[iTouch].vDownPos = s_aTouches[iTouch].vCurrPos;
						s_aTouches[iTouch].vDownPosWorld = s_aTouches[iTouch].vCurrPosWorld;
					}
				}
				else
				{
					// On release, the current and world positions and the world down position
					// return to zero, while the last positions and the screen down position keep
					// their old values.
					s_aTouches[iTouch].vCurrPos = new SVector2D(0, 0);
					s_aTouches[iTouch].vCurrPosWorld = new SVector2D(0, 0);
					s_aTouches[iTouch].vDownPosWorld = new SVector2D(0, 0);
				}
			}
		}
		
		public static STouch GetTouch(int iTouch)
		{
			return s_aTouches[iTouch];
		}
		
		public static bool s_bBackPressed = false;
		//	Private Data
		private static STouch[] s_aTouches;
		private static bool[] s_aKeyDown;
		private static bool[] s_aKeyPressed;
		/// <summary>
		/// This array is allocated when the class loads, not in Initialize, so Update can copy into
		/// it from the first frame.
		/// </summary>
		private static bool[] s_aPrevDown = new bool[(int) EKeys.Max];
	}
}
