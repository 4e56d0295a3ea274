using System.Text;
using TwoDeePSM;

namespace MiraFen
{
  public class CStarParticle
  {
    public float fLife;
    public float fDecay;
    public SVector2D vPos;
    public SVector2D vVel;
    public float fRot;
    public float fRotVel;
    public float fScale;
    public int iType;
  }

  public class CResultsScreen : CUIScreen
  {
    public const int MAX_STAR_PARTICLES = 128;

    CButtonState m_xContinueButton;
    CButtonState m_xReplayButton;
    CButtonState m_xExitButton;
    float m_fTime;
    bool m_bFruitClear, m_bSpeedySquirrel;
    bool m_bSpawnedStars;
    float m_fTimer;
    bool m_bCustomizationUnlocked;
    float m_fCustomizationBubbleFade;

    CStarParticle[] m_aStars;

    public CResultsScreen(CUI pUI) : base(pUI)
    {
      //set up the buttons normally
      m_xContinueButton = new CButtonState();
      m_xReplayButton = new CButtonState();
      m_xExitButton = new CButtonState();

      //allocate star memory
      m_aStars = new CStarParticle[MAX_STAR_PARTICLES];
      for (int i = 0; i < MAX_STAR_PARTICLES; i++)
      {
        m_aStars[i] = new CStarParticle();
      }
    }

    public override void Enter()
    {
      //reset buttons
      m_xContinueButton.Reset();
      m_xReplayButton.Reset();
      m_xExitButton.Reset();

      //gain handles to stuff
      CLevelData pLevelData = m_pUI.GetLevelData();
      CGameData pGameData = m_pUI.GetGameData();
      int iLevel = pGameData.GetCurrentLevel();

      //reset stuff
      m_fTimer = 0.0f;
      m_bCustomizationUnlocked = pGameData.CustomizationUnlocked();

      //get the time dependent upon if this was a selected timer or not
      m_fTime = pGameData.GetLevelTimeLimit(iLevel) - pLevelData.GetTimer() +
        pLevelData.GetAddedTime();

      m_fCustomizationBubbleFade = 0.0f;

      //check the time, fruit, etc
      m_bFruitClear = (pLevelData.GetCollectedFruit()
        >= pLevelData.GetTotalFruit());
      // The par check uses the clear time computed above, so any added time counts against the
      // par.
      m_bSpeedySquirrel = m_fTime <= pGameData.GetLevelInfo(iLevel).fParTime;

      m_bSpawnedStars = false;

      //see if we should show the customization hint bubble here
      if (m_bFruitClear && m_pUI.GetGameData().ShowCustomizationHintBubble() == true)
        m_fCustomizationBubbleFade = 4.5f;

      //reset the star particles
      ResetStars();

      //set the current button to select
      m_pUI.SetCurrentButton(m_xContinueButton);
    }

    public override void UpdateAndRender(float fTimeStep)
    {

      //figure out what we'll need for buttons etc
      float fCentreX = CRender.Get2DCentreX();
      float fBottomY;
      float fAnimOffset;
      const float YOFFSET = 230.0f;

      //figure out the colours we'll use
      SVector vPlainCol = m_pUI.GetColour(EUIColour.PlainText);
      SVector vTitleCol = m_pUI.GetColour(EUIColour.TitleText);

      //gain handles to stuff as normal
      CLevelData pLevelData = m_pUI.GetLevelData();
      CGameData pGameData = m_pUI.GetGameData();
      int iLevel = pGameData.GetCurrentLevel();

      //keep track of the time
      m_fTimer += fTimeStep;

      //launch the star particles when the screen is mostly faded in
      if (m_bSpawnedStars == false && GetFadeValue() >= 1.0f)
      {
        //check the firework type to launch
        if (m_bSpeedySquirrel == true)
        {
          CGameSounds.Play(EGameSound.Congrats2, 1.0f, 1.0f);
          SpawnStars(false, false);
        }
        else if (m_bFruitClear == false)
        {
          CGameSounds.Play(EGameSound.Congrats0, 1.0f, 1.0f);
          SpawnStars(true, false);
        }
        else
        {
          CGameSounds.Play(EGameSound.Congrats1, 1.0f, 1.0f);
          SpawnStars(false, true);
        }

        m_bSpawnedStars = true;
      }

      //figure out which strings we'll be showing
      string szTitle = "";
      string szSubtitle = "";
      string szDisplay0 = "";
      string szDisplay1 = "";
      string szTempString = "";

      #region Figure out title text
      if (m_bSpeedySquirrel == true)
      {
        //we got the speedy squirrel medal
        szTitle = CLocaliser.GetString("UI_RESULTS_SPEEDY");
      }
      else if (m_bFruitClear == true)
      {
        //we picked up all the fruit!
        szTitle = CLocaliser.GetString("UI_RESULTS_FRUITFINISH");
      }
      else
      {
        //check if this was a boss
        if (m_pUI.GetGameData().CurrentLevelIsBoss() == true)
        {
          szTitle = CLocaliser.GetString("UI_RESULTS_BOSS");
        }
        else
        {
          //show normal acorn text
          szTitle = CLocaliser.GetString("UI_RESULTS_ACORNS");
        }
      }
      #endregion

      #region Figure out our medal text
      ECustomizeElement eElementUnlock = m_pUI.GetGameData().GetCustomizationUnlocked();

      // An unlock takes over both display lines, so the record, best-time and fruit-cleared
      // messages are not shown on the screen where an accessory is unlocked.
      if (eElementUnlock != ECustomizeElement.None)
      {
        //we just unlocked a new bit of kit for the squirrel
        CGameData.FormatTime(ref szTempString, m_fTime, true);
        szSubtitle = string.Format(CLocaliser.GetString("UI_RESULTS_CLEARTIME"), szTempString);
        CCustomizeElement pElement = CCustomSquirrel.GetElement(eElementUnlock);
        szDisplay0 = CLocaliser.GetString("UI_RESULTS_UNLOCK");
        szDisplay1 = string.Format("{0}/{1}: '{2}'", m_pUI.GetGameData().GetNumAccessoriesUnlocked(),
          m_pUI.GetGameData().GetNumUnlockableAccessories(), pElement.strName);
      }
      else
      {
        //see if we're out of medals
        if (m_bSpeedySquirrel == true)
        {
          //say that the levels time limit was the same as the par time
          CGameData.FormatTime(ref szTempString, m_pUI.GetGameData().GetLevelInfo(iLevel).fParTime, true);
          szSubtitle = string.Format(CLocaliser.GetString("UI_RESULTS_SPEEDRUN"), szTempString);

          //tell us what the cleartime was
          CGameData.FormatTime(ref szTempString, m_fTime, true);
          szDisplay0 = string.Format(CLocaliser.GetString("UI_RESULTS_CLEARTIME"), szTempString);
        }
        else
        {
          //display the current cleartime
          CGameData.FormatTime(ref szTempString, m_fTime, true);
          szSubtitle = string.Format(CLocaliser.GetString("UI_RESULTS_CLEARTIME"), szTempString);

          //check if the cleartime was a record one, otherwise show us our best time
          if (pLevelData.IsTimeRecord() == true)
          {
            //say that the time was a record one
            szDisplay1 = CLocaliser.GetString("UI_RESULTS_NEWRECORD");
          }
          else if (m_bFruitClear == true)
          {
            szDisplay1 = CLocaliser.GetString("UI_RESULTS_FRUITCLEARED");
          }
          else
          {
            //display our proper best time
            CGameData.FormatTime(ref szTempString, pGameData.GetLevelState(iLevel).fBestTime,
              true);
            szDisplay1 = string.Format(CLocaliser.GetString("UI_RESULTS_BEST"), szTempString);
          }
        }
      }
      #endregion

      //figure out our base offsets
      fAnimOffset = -YOFFSET * TransitionAnim(0, 1, 0.0f, false);
      float fTitleY = fAnimOffset + 180.0f;

      m_pUI.Title(szTitle, 120.0f + fAnimOffset);

      //figure out the stuff that'll be scaly
      m_pMainFont.RenderString(m_pUI.GetGameData().GetCurrentLevelName(), fCentreX,
        fTitleY, m_pUI.GetFontSize(EUIFontSize.Normal),
        (int)ETextAlign.Centre, ref vTitleCol, float.MaxValue);

      m_pMainFont.RenderString(szSubtitle, fCentreX,
        fTitleY + 40.0f, m_pUI.GetFontSize(EUIFontSize.Normal),
        (int)ETextAlign.Centre, ref vPlainCol, float.MaxValue);

      float fScaleY = CRender.Get2DMiddleY() + 30.0f;

      //figure the kick and scale
      float fScale;
      float fPower;
      float fMult;

      if (m_bSpeedySquirrel == true || pLevelData.IsTimeRecord() == true)
      {
        fPower = 2.356184f;
        // fMult normalises the curve so that fScale ends at exactly 1 when the fade reaches 1.
        // With a power of about 3π/4 the sine peaks at fade ≈ 0.67 (scale ≈ 1.41) before settling
        // back to 1, which gives the kick for speedy or record times.
        fMult = 1.0f / CMath.Sin(fPower);
        fScale = CMath.Sin(GetUnsmoothedFadeValue() * fPower) * fMult;
      }
      else
      {
        // About π/2, so the sine rises smoothly to exactly 1 at the end with no overshoot.
        fPower = 1.570790f;
        fMult = 1.0f / CMath.Sin(fPower);
        fScale = CMath.Sin(GetUnsmoothedFadeValue() * fPower) * fMult;
      }

      //apply the scale over the text
      vPlainCol.fW = vTitleCol.fW = CMath.Min(1.0f, GetUnsmoothedFadeValue() * 2.0f);

      CXForm2D pXForm = new CXForm2D();
      pXForm.Set(0, fScale, fScale, fCentreX, fScaleY, 0.0f, null);

      // This transform centres szDisplay0 and szDisplay1 at fScaleY, so their x and y are offsets
      // from that point. It must be cleared again afterwards, otherwise the buttons and other
      // later 2D draws would inherit the scale.
      CRender.Set2DXForm(pXForm);

      m_pMainFont.RenderString(szDisplay0, 0.0f, -30.0f, m_pUI.GetFontSize(EUIFontSize.Larger),
        (int)ETextAlign.Centre, ref vPlainCol, float.MaxValue);

      m_pMainFont.RenderString(szDisplay1, 0.0f, 30.0f, m_pUI.GetFontSize(EUIFontSize.Larger),
        (int)ETextAlign.Centre, ref vTitleCol, float.MaxValue);

      CRender.Set2DXForm(null);

      #region Back to handling the buttons n stuff
      //setup the buttons
      float fButtonY = CRender.Get2DBottomY() - 115.0f;
      float fButtonStep = 260.0f;
      float fHeight = 86.0f;

      float fXOffset = 270.0f;

      //update and render the buttons
      fAnimOffset = YOFFSET * TransitionAnim(0, 1, 0.0f, false, out fBottomY);

      bool bExit = m_pUI.Button(m_xExitButton, CLocaliser.GetString("UI_GENERAL_EXIT"),
        fCentreX - fXOffset, fButtonY + fAnimOffset, fButtonStep, fHeight,
        fBottomY, EUIActionButtons.Select | EUIActionButtons.Square);

      bool bRetry = m_pUI.Button(m_xReplayButton, CLocaliser.GetString("UI_GENERAL_RETRY"),
        fCentreX, fButtonY + fAnimOffset, fButtonStep, fHeight, fBottomY,
        EUIActionButtons.Options);

      bool bContinue = m_pUI.Button(m_xContinueButton, CLocaliser.GetString("UI_GENERAL_CONTINUE"),
        fCentreX + fXOffset, fButtonY + fAnimOffset, fButtonStep, fHeight, fBottomY,
        EUIActionButtons.Select | EUIActionButtons.Triangle);

      bool bGoCustomize = false;

      //if we've got a new accessory to show, show it now
      if (m_bCustomizationUnlocked == true)
      {
        //figure out the new accessory bits
        float fSwingLength = (1.0f - GetFadeValue()) * 220.0f;
        float fBaseX = CRender.Get2DRightX() - 120.0f;
        float fBaseY = CRender.Get2DTopY() - 40.0f;

        SVector2D vSwingCentre = new SVector2D(fBaseX + fSwingLength * 0.85f, fBaseY);
        // This counts down in seconds from the 4.5 set in Enter. It is doubled and clamped, so the
        // bubble only starts to fade out during the last half second.
        m_fCustomizationBubbleFade = CMath.Max(m_fCustomizationBubbleFade - fTimeStep, 0.0f);
        float fBubbleFade = CMath.Clamp(m_fCustomizationBubbleFade * 2.0f, 0.0f, 1.0f);

        //update and render the frustrated squirrel
        bGoCustomize = m_pUI.UpdateAndRenderSwingingSquirrel(m_fTimer, vSwingCentre,
          fSwingLength, 0.5f, fBubbleFade);
      }

      // Only one exit is taken per frame, and the customize option takes priority over retry,
      // continue and exit.
      if (bGoCustomize == true)
      {
        m_pUI.SetExitCode(EUIExitCode.ToCustomizeScreen);
        m_pUI.ActivateScreen(EUIScreen.None, EUIActivateType.Exit);
      }
      else if (bRetry == true)
      {
        //reactivate all the previous screens with a transition
        m_pUI.SetExitCode(EUIExitCode.Restart);
        m_pUI.ActivateScreen(EUIScreen.None, EUIActivateType.Exit);
      }
      else if (bContinue == true)
      {
        // Continue goes to the buy screen instead of the progress tree whenever the game data asks
        // for it.
        if (m_pUI.GetGameData().DisplayBuyScreen() == true)
          m_pUI.SetExitCode(EUIExitCode.BuyScreen);
        else
          m_pUI.SetExitCode(EUIExitCode.ToProgressTree);

        m_pUI.ActivateScreen(EUIScreen.None, EUIActivateType.Exit);
      }
      else if (bExit == true)
      {
        //just deactivate all previous screens
        m_pUI.SetExitCode(EUIExitCode.QuitToLevelSelect);
        m_pUI.ActivateScreen(EUIScreen.None, EUIActivateType.Exit);
      }
      #endregion

      //update and render the stars
      UpdateAndRenderStars(fTimeStep);
    }

    /// <summary>
    /// Setting fLife to zero marks every slot as free, so the next burst can reuse all of them.
    /// </summary>
    void ResetStars()
    {
      //reset the lifetime of each particle so they're dead
      for (int i = 0; i < MAX_STAR_PARTICLES; i++)
      {
        m_aStars[i].fLife = 0.0f;
      }
    }

    void UpdateAndRenderStars(float fTimeStep)
    {
      //create a quick handle to the renderbuffer
      CRenderBuffer pBuffer = CRender.Get2DRenderBuffer();

      //create a scratch transform
      CXForm2D pXForm = new CXForm2D();

      float fPower = GetUnsmoothedFadeValue();
      SVector vColour = new SVector(fPower, fPower, fPower, fPower);
      uint uiRGBA = vColour.ToARGB();

      //update and render all the particles
      for (int i = 0; i < MAX_STAR_PARTICLES; i++)
      {
        CStarParticle pParticle = m_aStars[i];

        //check the particle is alive!
        if (pParticle.fLife > 0.0f)
        {
          //update the alpha value based on how much life is left
          if (pParticle.fLife <= 1.0f)
          {
            uint uiThisFrame = uiRGBA;

            if (pParticle.fLife > 0.9f)
            {
              //start fading in the particles using a tweak of alpha
              float fFade = fPower * (1.0f - (pParticle.fLife - 0.9f) / 0.1f);
              SVector vCol = new SVector(fFade, fFade, fFade, fFade);
              uiThisFrame = vCol.ToARGB();
            }

            //update the particle
            pParticle.vPos += pParticle.vVel * fTimeStep;
            pParticle.fRot += pParticle.fRotVel * fTimeStep;
            // Gravity pulls the particle down at 500 units per second squared, since y grows
            // downward here, given that spawning uses a negative y velocity to launch particles
            // upward.
            pParticle.vVel.fY += fTimeStep * 500.0f;

            //get hold of the sprite def
            CSpriteDef pSpriteDef = m_pUI.GetIcon(pParticle.iType);

            //render the particle
            pXForm.Set(pParticle.fRot, pParticle.fScale, pParticle.fScale,
              pParticle.vPos.fX, pParticle.vPos.fY, 15.0f, null);

            pBuffer.DrawSprite(pXForm, pSpriteDef, uiThisFrame, 0.0f);
          }

          //tweak the particle lifetimes
          pParticle.fLife -= pParticle.fDecay * fTimeStep;
        }
      }
    }

    void SpawnStars(bool bAcorns, bool bFruit)
    {
      //figure out the base offset and random centre for the swoof
      float fOffset = 160.0f;
      float fCentreX = CRender.Get2DCentreX();
      float fY = CRender.Get2DTopY() + 90.0f;

      //the amount of particles we'll spawn
      int iAmount = bAcorns ? 45 : bFruit ? 45 : 200;

      for (int j = 0; j < iAmount; j++)
      {
        for (int i = 0; i < MAX_STAR_PARTICLES; i++)
        {
          // Only dead slots are reused, so a burst never overwrites a particle that is still
          // alive; if no slot is free this pass of the outer loop spawns nothing.
          if (m_aStars[i].fLife <= 0.0f)
          {
            //figure out where we are in the circle
            float fAngle = CMath.RandomFloat() * CMath.Pi * 2.0f;
            float fSinAngle = CMath.Sin(fAngle);
            float fCosAngle = CMath.Cos(fAngle);

            //set up this free particle and stop looking after one
            CStarParticle pStar = m_aStars[i];
            pStar.fLife = 1.0f + 0.2f * CMath.RandomFloat();
            pStar.fDecay = 0.2f;
            // Particles start on an ellipse 160 wide and 40 tall. Their outward speed is halved in
            // x and shifted 250 upward in y.
            pStar.vPos.fX = fCentreX + fSinAngle * fOffset;
            pStar.vPos.fY = fY + fCosAngle * 40.0f;
            pStar.fRot = CMath.RandomFloat() * 360.0f;
            pStar.fRotVel = CMath.Lerp(-360.0f, 360.0f, CMath.RandomFloat());

            float fVel = 30.0f + CMath.RandomFloat() * 300.0f;
            pStar.vVel.fX = 0.5f * fSinAngle * fVel;
            pStar.vVel.fY = -250.0f + fCosAngle * fVel;

            pStar.fScale = 0.5f + CMath.RandomFloat() * 0.5f;

            if (bFruit == true)
            {
              //send out a colour variety of fruit
              pStar.iType = 10 + i % 5;
            }
            else
            {
              //send out acorns or toasted acorns
              //we'll only have them on particles 0.. 9 to avoid blending the sprites
              //all together into mush
              if (j < 10)
              {
                pStar.iType = bAcorns ? 8 : 7;
              }
              else
              {
                pStar.iType = bAcorns ? 1 : 2;
              }
            }
            // Stop after filling a single slot so each pass of the outer loop spawns exactly one
            // particle.
            break;
          }
        }
      }
    }
  }
}
