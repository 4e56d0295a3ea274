/*
 * Fills SParticleEmitterDef structs with fixed particle-effect presets. Each static Init method
 * takes the caller's def by ref and calls SetDefaults on it, which resets every field. It then
 * overwrites the fields that set its effect apart and stores the passed sprite sheet. Fields a
 * preset never touches keep the SetDefaults value. No state is kept between calls, so one def
 * variable can be set up again with another preset and nothing from the earlier preset survives.
 */
using System.Linq;
using TwoDeePSM;

namespace MiraFen
{
	/// <summary>
	/// Every method here has the same shape: a def by ref plus a sheet, no return value and no
	/// checks, so a null sheet is stored as is. Several presets are near twins, noted at each
	/// method, so a change meant for one effect must be repeated in each twin that should follow
	/// it.
	/// </summary>
	public static class CParticleDefs
	{
		/// <summary>
		/// Steady-stream preset (bBurst false) with random placement in a 12 by 12 emitter and a
		/// random frame from 0 through 7, per the iSpriteNumFrames note. It is one of the three
		/// presets with bPhysical true, together with Poison and Splat, so its particles rebound
		/// off collidable tiles.
		/// </summary>
		public static void InitDirtFragmentParticles(ref SParticleEmitterDef def, CSpriteSheet sprites)
		{
				// Must stay the first statement, because SetDefaults assigns every field and
				// calling it after the lines below would undo them. It also clears flags such as
				// bVelOrient or bParticlesOverTilemap that an earlier preset may have left set on
				// the same def.
				def.SetDefaults();
			
			def.iMaxParticles = 12;
			// Per the field notes, 32 spawns per second against a cap of 12 means the cap limits
			// the live count once particles outlast 12 / 32 = 0.375 s, and fLife here is 2.25 s.
			def.iSpawnRate = 32;
			def.bBurst = false;

			def.eEmitterShape = EEmitterShape.Circle;
			def.bEmitterEvenSpread = false;
			def.fEmitterHeight = 12;
			def.fEmitterWidth = 12;

			def.fVelocity = 150;
			def.fVelocityVariation = 0.5f;
			def.vConstantVelocity = new SVector2D(0, -150);
			def.fGravity = 1000;

			def.pSprites = sprites;
			def.iSpriteFirstFrame = 0;
			def.iSpriteNumFrames = 8;

			def.bPhysical = true;
			// Per the fBounce note, a particle keeps 0.35 of its velocity when it hits a
			// collidable tile.
			def.fBounce = 0.35f;
			def.fZDepth = 0;
			def.fZBias = 13;

			def.fLife = 2.25f;
			def.fLifeVariation = 0.6f;
			// Reading fFadeStart as a fraction of life, as its note states, a particle with the
			// nominal 2.25 s life starts fading at 0.25 * 2.25 = 0.5625 s.
			def.fFadeStart = 0.25f;

			def.fStartSize = 1.15f;
			def.fEndSize = 0.5f;
			def.fSizeVariation = 0.3f;

			def.fRotVel = 360;
			def.fRotVelVariation = 0.5f;
		}
		/// <summary>
		/// Shares shape, frame 11, depth, bias, sizes and rotation with InitFruitParticles. It
		/// differs in count (80 against 90), spawn rate (7 against 45), speed 120 with variation
		/// 0.4, gravity 900, a 1.15 s life and fade 0.5. It also leaves fBounce at the default 0.
		/// </summary>
		public static void InitAcornParticles(ref SParticleEmitterDef def, CSpriteSheet sprites)
		{
				def.SetDefaults();
			
			def.iMaxParticles = 80;
			def.iSpawnRate = 7;
			def.bBurst = true;

			def.eEmitterShape = EEmitterShape.Circle;
			def.bEmitterEvenSpread = true;
			def.fEmitterHeight = 12;
			def.fEmitterWidth = 12;

			def.fVelocity = 120;
			def.vConstantVelocity = new SVector2D(0, -400);
			def.fVelocityVariation = 0.4f;
			def.fGravity = 900;

			def.pSprites = sprites;
			def.iSpriteFirstFrame = 11;
			def.iSpriteNumFrames	= 1;

			def.bPhysical = false;
			def.fZDepth	= 20;
			def.fZBias = -3.0f;

			def.fLife = 1.15f;
			def.fLifeVariation = 0.55f;
			def.fFadeStart = 0.5f;

			def.fStartSize = 0.75f;
			def.fEndSize = 0.3f;
			def.fSizeVariation = 0.2f;

			def.fRotVel = 800;
			def.fRotVelVariation = 0.5f;

			// With fZBias -3, this follows the pattern shared by Acorn, Kill, Fruit and Baby: the
			// lowest sorting bias of any preset, yet drawn over the tile map.
			def.bParticlesOverTilemap = true;
		}
		/// <summary>
		/// Burst of up to 25 frame-10 particles that sets every velocity term except fVelocity 60
		/// to zero, with no variation, no constant velocity and no gravity. InitBreakDustParticles
		/// uses the same frame, bias, life, fade, sizes and rotation, but with 7 particles, speed
		/// 90 and a 20 by 18 emitter.
		/// </summary>
		public static void InitDustParticles(ref SParticleEmitterDef def, CSpriteSheet sprites)
		{
				def.SetDefaults();
			
			def.iMaxParticles = 25;
			def.iSpawnRate = 5;
			def.bBurst = true;

			def.eEmitterShape = EEmitterShape.Circle;
			def.bEmitterEvenSpread = true;
			def.fEmitterHeight = 0;
			def.fEmitterWidth = 24;

			def.fVelocity = 60;
			// Equals the SetDefaults value and is written out again here.
			def.vConstantVelocity = new SVector2D(0, 0);
			def.fVelocityVariation = 0;
			def.fGravity = 0;

			def.pSprites = sprites;
			def.iSpriteFirstFrame = 10;
			def.iSpriteNumFrames	= 1;

			def.bPhysical = false;
			def.fBounce	= 0.0f;
			def.fZDepth	= 0;
			def.fZBias = 7;

			def.fLife = 1;
			def.fLifeVariation = 0.5f;
			def.fFadeStart = 0.75f;

			def.fStartSize = 1.5f;
			def.fEndSize = 0.75f;
			def.fSizeVariation = 0.3f;

			def.fRotVel = 250;
			def.fRotVelVariation = 0.5f;
		}
		/// <summary>
		/// Every value written here equals the one SetDefaults has just assigned, so pSprites is
		/// the only real change. Because each value is written again, editing SetDefaults does not
		/// alter this preset, except for vConstantVelocity, fBounce, bAdditive, bVelOrient and
		/// bParticlesOverTilemap, which it leaves to SetDefaults.
		/// </summary>
		public static void InitPowerUpParticles(ref SParticleEmitterDef def, CSpriteSheet sprites)
		{
				def.SetDefaults();

			def.iMaxParticles = 50;
			def.iSpawnRate = 50;
			def.bBurst = false;

			def.eEmitterShape = EEmitterShape.Circle;
			def.fEmitterHeight	= 48;
			def.fEmitterWidth = 32;
			def.bEmitterEvenSpread = false;

			def.fVelocity = 20;
			def.fVelocityVariation = 0.5f;
			def.fGravity = 0;

			def.pSprites = sprites;
			def.iSpriteFirstFrame = 0;
			def.iSpriteNumFrames	= 8;

			def.bPhysical = false;
			def.fZDepth	= 0;
			def.fZBias = 9;

			def.fLife = 1;
			def.fLifeVariation = 0.5f;
			def.fFadeStart = 0.65f;

			def.fStartSize = 1;
			def.fEndSize = 0.5f;
			def.fSizeVariation = 0.25f;

			def.fRotVel = 360;
			def.fRotVelVariation = 0;
		}
		/// <summary>
		/// Matches the defaults in count 50, emitter shape and spread, speed 20, life variation,
		/// fade, sizes and rotation. It differs in spawn rate 25, a 16 by 16 emitter, the single
		/// frame 13 and a 0.75 s life. Its constant velocity (0, -150) and gravity 1000 are the
		/// same as in the dirt preset.
		/// </summary>
		public static void InitSnowParticles(ref SParticleEmitterDef def, CSpriteSheet sprites)
		{
				def.SetDefaults();

			def.iMaxParticles = 50;
			def.iSpawnRate = 25;
			def.bBurst = false;

			def.eEmitterShape = EEmitterShape.Circle;
			def.fEmitterHeight	= 16;
			def.fEmitterWidth	= 16;
			def.bEmitterEvenSpread = false;

			def.fVelocity = 20;
			def.fVelocityVariation = 0.5f;
			def.vConstantVelocity = new SVector2D(0, -150);
			def.fGravity = 1000;

			def.pSprites = sprites;
			def.iSpriteFirstFrame = 13;
			def.iSpriteNumFrames	= 1;

			def.bPhysical = false;
			def.fZDepth	= 0;
			def.fZBias = 9;

			// With fade at 0.65 of life, a nominal 0.75 s particle starts fading at 0.4875 s.
			def.fLife = 0.75f;
			def.fLifeVariation = 0.5f;
			def.fFadeStart = 0.65f;

			def.fStartSize = 1;
			def.fEndSize = 0.5f;
			def.fSizeVariation = 0.25f;

			def.fRotVel = 360;
			def.fRotVelVariation = 0;
		}
		/// <summary>
		/// Burst from an emitter with fEmitterWidth 150 and fEmitterHeight 4, spread evenly.
		/// InitProgTreeParticles copies every value except the emitter size (280 by 1), the count
		/// 140 and the spawn rate 70.
		/// </summary>
		public static void InitHUDParticles(ref SParticleEmitterDef def, CSpriteSheet sprites)
		{
				def.SetDefaults();

			def.iMaxParticles = 60;
			def.iSpawnRate = 20;
			def.bBurst = true;

			def.eEmitterShape = EEmitterShape.Circle;
			def.fEmitterHeight	= 4;
			def.fEmitterWidth	= 150;
			def.bEmitterEvenSpread = true;

			def.fVelocity = 120;
			// Under the field note's +/- reading, a variation of 0.9 on a speed of 120 gives
			// launch speeds from 12 to 228.
			def.fVelocityVariation = 0.9f;
			def.vConstantVelocity = new SVector2D(0, -100);
			def.fGravity = 350;

			def.pSprites = sprites;
			def.iSpriteFirstFrame = 5;
			def.iSpriteNumFrames	= 1;

			def.bPhysical = false;
			def.fZDepth	= 0;
			def.fZBias = 10;

			def.fLife = 1.2f;
			def.fLifeVariation = 0.5f;
			def.fFadeStart = 0.5f;

			def.fStartSize = 1;
			def.fEndSize = 0.7f;
			def.fSizeVariation = 0.25f;

			def.fRotVel = 360;
			def.fRotVelVariation = 0.7f;
		}
		/// <summary>
		/// Speed, life and size variation are all 0, so seven particles leave evenly spread at
		/// exactly 160 and each lives 0.6 s, starting to fade at 0.75 * 0.6 = 0.45 s. Rotation
		/// speed is the only varied term.
		/// </summary>
		public static void InitKillParticles(ref SParticleEmitterDef def, CSpriteSheet sprites)
		{
				def.SetDefaults();

			def.iMaxParticles = 7;
			def.iSpawnRate = 7;
			def.bBurst = true;

			def.eEmitterShape = EEmitterShape.Circle;
			def.bEmitterEvenSpread = true;
			def.fEmitterHeight = 12;
			def.fEmitterWidth = 12;

			def.fVelocity = 160;
			def.fVelocityVariation = 0.0f;
			def.fGravity = 0;

			def.pSprites = sprites;
			def.iSpriteFirstFrame = 8;
			def.iSpriteNumFrames	= 1;

			def.bPhysical = false;
			def.fZDepth	= 0;
			def.fZBias = -3.0f;

			def.fLife = 0.6f;
			def.fLifeVariation = 0.0f;
			def.fFadeStart = 0.75f;

			def.fStartSize = 1;
			def.fEndSize = 0.5f;
			
			def.fSizeVariation = 0;
			def.fRotVel = 360.0f;
			def.fRotVelVariation = 0.5f;

			def.bParticlesOverTilemap = true;
		}
		/// <summary>
		/// Physical twin of InitSplatParticles: both use frame 9, bounce 0.15, a 2.5 s life with no
		/// variation, fade 0.25, size variation 0.5 and rotation 900. Poison throws 10 larger
		/// particles (0.8 down to 0.5) harder, with speed 300, constant (0, -300) and gravity 1500,
		/// and places them at random rather than evenly.
		/// </summary>
		public static void InitPoisonParticles(ref SParticleEmitterDef def, CSpriteSheet sprites)
		{
				def.SetDefaults();

			def.iMaxParticles = 10;
			def.iSpawnRate = 10;
			def.bBurst = true;

			def.eEmitterShape = EEmitterShape.Circle;
			def.bEmitterEvenSpread = false;
			def.fEmitterHeight = 12;
			def.fEmitterWidth = 12;

			def.fVelocity = 300;
			def.vConstantVelocity = new SVector2D(0, -300);
			def.fVelocityVariation = 0.5f;
			def.fGravity = 1500;

			def.pSprites = sprites;
			def.iSpriteFirstFrame = 9;
			def.iSpriteNumFrames	= 1;

			def.bPhysical = true;
			def.fBounce = 0.15f;
			def.fZDepth	= 0;
			def.fZBias = 9;

			def.fLife = 2.5f;
			def.fLifeVariation = 0.0f;
			def.fFadeStart = 0.25f;

			def.fStartSize = 0.8f;
			def.fEndSize = 0.5f;
			def.fSizeVariation = 0.5f;

			def.fRotVel = 900;
			def.fRotVelVariation = 0.5f;
		}
		/// <summary>
		/// Six evenly spread physical particles launched at 100, with constant (0, -100) and
		/// gravity 1000. See InitPoisonParticles for the values the two share.
		/// </summary>
		public static void InitSplatParticles(ref SParticleEmitterDef def, CSpriteSheet sprites)
		{
				def.SetDefaults();
			
			def.iMaxParticles = 6;
			def.iSpawnRate = 6;
			def.bBurst = true;

			def.eEmitterShape = EEmitterShape.Circle;
			def.bEmitterEvenSpread = true;
			def.fEmitterHeight = 12;
			def.fEmitterWidth = 12;

			def.fVelocity = 100;
			def.vConstantVelocity = new SVector2D(0, -100);
			def.fVelocityVariation = 0.5f;
			def.fGravity = 1000;

			def.pSprites = sprites;
			def.iSpriteFirstFrame = 9;
			def.iSpriteNumFrames	= 1;

			def.bPhysical = true;
			def.fBounce = 0.15f;
			def.fZDepth	= 0;
			def.fZBias = 9;

			def.fLife = 2.5f;
			def.fLifeVariation = 0.0f;
			def.fFadeStart = 0.25f;
			
			def.fStartSize = 0.5f;
			def.fEndSize = 0.3f;
			def.fSizeVariation = 0.5f;
			
			def.fRotVel = 900;
			def.fRotVelVariation = 0.5f;
		}
		/// <summary>
		/// Identical to InitToggleParticles except for the frame (10 against 0), start size 1.5
		/// against 0.95, end size 0.75 against 0.45 and size variation 0.3 against 0.2. Toggle also
		/// draws over the tile map.
		/// </summary>
		public static void InitBreakDustParticles(ref SParticleEmitterDef def, CSpriteSheet sprites)
		{
				def.SetDefaults();
			
			def.iMaxParticles = 7;
			
			def.iSpawnRate = 7;
			def.bBurst = true;

			def.eEmitterShape = EEmitterShape.Circle;
			def.bEmitterEvenSpread = true;
			
			def.fEmitterHeight = 20;
			def.fEmitterWidth = 18;

			def.fVelocity = 90;
			def.fVelocityVariation = 0.2f;
			def.fGravity = 0;

			def.pSprites = sprites;
			def.iSpriteFirstFrame = 10;
			def.iSpriteNumFrames	= 1;

			def.bPhysical = false;
			def.fBounce	= 0.0f;
			def.fZDepth	= 0;
			def.fZBias = 7;

			def.fLife = 1;
			def.fLifeVariation = 0.3f;
			def.fFadeStart = 0.75f;
			def.fStartSize = 1.5f;
			
			def.fEndSize = 0.75f;
			def.fSizeVariation = 0.3f;
			def.fRotVel = 250;
			def.fRotVelVariation = 0.5f;
		}
		/// <summary>
		/// The only preset drawn over the tile map with a positive sorting bias (7). The others
		/// with bParticlesOverTilemap true use -3.
		/// </summary>
		public static void InitToggleParticles(ref SParticleEmitterDef def, CSpriteSheet sprites)
		{
				def.SetDefaults();
			
			def.iMaxParticles = 7;
			def.iSpawnRate = 7;
			def.bBurst = true;

			def.eEmitterShape = EEmitterShape.Circle;
			def.bEmitterEvenSpread = true;
			def.fEmitterHeight = 20;
			def.fEmitterWidth = 18;

			def.fVelocity = 90;
			def.fVelocityVariation = 0.2f;
			def.fGravity = 0;

			def.pSprites = sprites;
			def.iSpriteFirstFrame = 0;
			def.iSpriteNumFrames	= 1;

			def.bPhysical = false;
			def.fBounce	= 0.0f;
			def.fZDepth	= 0;
			def.fZBias = 7;

			def.fLife = 1;
			def.fLifeVariation = 0.3f;
			def.fFadeStart = 0.75f;
			def.fStartSize = 0.95f;
			
			def.fEndSize = 0.45f;
			def.fSizeVariation = 0.2f;
			def.fRotVel = 250;
			def.fRotVelVariation = 0.5f;

			def.bParticlesOverTilemap = true;
		}
		/// <summary>
		/// Burst of up to 90 particles at a spawn rate of 45, all on frame 11. InitBabyParticles
		/// copies every value except the count and the frames.
		/// </summary>
		public static void InitFruitParticles(ref SParticleEmitterDef def, CSpriteSheet sprites)
		{
				def.SetDefaults();
			
			def.iMaxParticles	= 90;
			def.iSpawnRate		= 45;
			def.bBurst			= true;

			def.eEmitterShape		= EEmitterShape.Circle;
			def.bEmitterEvenSpread	= true;
			def.fEmitterHeight		= 12f;
			def.fEmitterWidth		= 12f;

			def.fVelocity			= 200;
			def.vConstantVelocity	= new SVector2D(0, -400);
			// Under the field note's +/- reading, a variation of 0.8 on a speed of 200 gives
			// launch speeds from 40 to 360.
			def.fVelocityVariation	= 0.8f;
			def.fGravity			= 800;

			def.pSprites			= sprites;
			def.iSpriteFirstFrame	= 11;
			def.iSpriteNumFrames	= 1;

			def.bPhysical	= false;
			def.fBounce		= 0.5f;
			def.fZDepth		= 20.0f;
			def.fZBias		= -3.0f;

			def.fLife			= 1.5f;
			def.fLifeVariation	= 0.65f;
			def.fFadeStart		= 0.3f;
			
			def.fStartSize		= 0.75f;
			def.fEndSize		= 0.3f;
			def.fSizeVariation	= 0.2f;

			def.fRotVel			= 800;
			def.fRotVelVariation= 0.5f;

			def.bParticlesOverTilemap = true;
		}
		/// <summary>
		/// Same as InitFruitParticles except that iMaxParticles is 45, equal to the spawn rate, and
		/// each particle gets a random frame from 0 through 7 instead of the single frame 11.
		/// </summary>
		public static void InitBabyParticles(ref SParticleEmitterDef def, CSpriteSheet sprites)
		{
				def.SetDefaults();
			
			def.iMaxParticles	= 45;
			def.iSpawnRate		= 45;
			def.bBurst			= true;

			def.eEmitterShape		= EEmitterShape.Circle;
			def.bEmitterEvenSpread	= true;
			def.fEmitterHeight		= 12f;
			def.fEmitterWidth		= 12f;

			def.fVelocity			= 200;
			def.vConstantVelocity	= new SVector2D(0, -400);
			def.fVelocityVariation	= 0.8f;
			def.fGravity			= 800;

			def.pSprites			= sprites;
			def.iSpriteFirstFrame	= 0;
			def.iSpriteNumFrames	= 8;

			def.bPhysical	= false;
			def.fBounce		= 0.5f;
			def.fZDepth	= 20.0f;
			def.fZBias		= -3.0f;

			def.fLife			= 1.5f;
			def.fLifeVariation	= 0.65f;
			def.fFadeStart		= 0.3f;
			
			def.fStartSize		= 0.75f;
			def.fEndSize		= 0.3f;
			def.fSizeVariation	= 0.2f;

			def.fRotVel			= 800;
			def.fRotVelVariation= 0.5f;

			def.bParticlesOverTilemap = true;
		}
		/// <summary>
		/// See InitHUDParticles; only iMaxParticles, iSpawnRate, fEmitterHeight and fEmitterWidth
		/// differ from it.
		/// </summary>
		public static void InitProgTreeParticles(ref SParticleEmitterDef def, CSpriteSheet sprites)
		{
				def.SetDefaults();
			
			def.iMaxParticles	= 140;
			def.iSpawnRate		= 70;
			def.bBurst			= true;

			def.eEmitterShape		= EEmitterShape.Circle;
			def.fEmitterHeight		= 1;
			def.fEmitterWidth		= 280;
			def.bEmitterEvenSpread	= true;

			def.fVelocity				= 120;
			def.fVelocityVariation		= 0.9f;
			def.vConstantVelocity		= new SVector2D(0, -100);
			def.fGravity				= 350;

			def.pSprites			= sprites;
			def.iSpriteFirstFrame	= 5;
			def.iSpriteNumFrames	= 1;

			def.bPhysical				= false;
			def.fZDepth					= 0;
			def.fZBias				= 10;

			def.fLife					= 1.2f;
			def.fLifeVariation			= 0.5f;
			def.fFadeStart				= 0.5f;

			def.fStartSize				= 1;
			def.fEndSize				= 0.7f;
			def.fSizeVariation			= 0.25f;
			def.fRotVel					= 360;
			def.fRotVelVariation		= 0.7f;
		}
		/// <summary>
		/// Heavy burst of 75 particles launched at 170, with constant (0, -470) and gravity 1100,
		/// each on a random frame from 13 through 15. InitSmallSplashParticles shares the frames,
		/// depth 2.5, bias 3, the size curve from 1 to 0.8 and rotation. It uses 25 particles,
		/// speed 80, constant (0, -275), variation 0.7 and a 1.2 s life.
		/// </summary>
		public static void InitBigSplashAParticles(ref SParticleEmitterDef def, CSpriteSheet sprites)
		{
				def.SetDefaults();
			
			def.iMaxParticles	= 75;
			def.iSpawnRate		= 75;
			def.bBurst			= true;

			def.eEmitterShape		= EEmitterShape.Circle;
			def.bEmitterEvenSpread	= true;
			def.fEmitterHeight		= 12;
			def.fEmitterWidth		= 12;

			def.fVelocity				= 170;
			def.vConstantVelocity		= new SVector2D(0, -470);
			def.fVelocityVariation		= 0.8f;
			def.fGravity				= 1100;

			def.pSprites			= sprites;
			def.iSpriteFirstFrame	= 13;
			def.iSpriteNumFrames	= 3;

			def.bPhysical	= false;
			def.fBounce		= 0.5f;
			def.fZDepth		= 2.5f;
			def.fZBias		= 3.0f;

			def.fLife			= 1.5f;
			def.fLifeVariation	= 0.65f;
			def.fFadeStart		= 0.3f;

			def.fStartSize		= 1;
			def.fEndSize		= 0.8f;
			def.fSizeVariation	= 0.2f;
			def.fRotVel			= 200.0f;
			def.fRotVelVariation= 0.65f;
		}
		/// <summary>
		/// The only preset that turns on bVelOrient, so its 20 frame-12 particles face along their
		/// velocity, per the field note. fStartSize and fEndSize are both 1, so size does not
		/// change over life apart from the 0.2 variation. Bias, life, fade and rotation match
		/// InitBigSplashAParticles; depth is 2.25 against 2.5.
		/// </summary>
		public static void InitBigSplashBParticles(ref SParticleEmitterDef def, CSpriteSheet sprites)
		{
				def.SetDefaults();
			
			def.iMaxParticles	= 20;
			def.iSpawnRate		= 20;
			def.bBurst			= true;

			def.eEmitterShape		= EEmitterShape.Circle;
			def.bEmitterEvenSpread	= true;
			def.fEmitterHeight		= 12;
			def.fEmitterWidth		= 12;

			def.fVelocity				= 300;
			def.vConstantVelocity		= new SVector2D(0, -350);
			def.fVelocityVariation		= 0.8f;
			def.fGravity				= 900;
			def.bVelOrient				= true;

			def.pSprites			= sprites;
			def.iSpriteFirstFrame	= 12;
			def.iSpriteNumFrames	= 1;

			def.bPhysical	= false;
			def.fBounce		= 0.5f;
			def.fZDepth		= 2.25f;
			def.fZBias		= 3.0f;

			def.fLife			= 1.5f;
			def.fLifeVariation	= 0.65f;
			def.fFadeStart		= 0.3f;
			
			def.fStartSize		= 1;
			def.fEndSize		= 1;
			def.fSizeVariation	= 0.2f;
			
			def.fRotVel			= 200.0f;
			def.fRotVelVariation= 0.65f;
		}
		public static void InitSmallSplashParticles(ref SParticleEmitterDef def, CSpriteSheet sprites)
		{
				def.SetDefaults();
			
			def.iMaxParticles	= 25;
			def.iSpawnRate		= 25;
			def.bBurst			= true;

			def.eEmitterShape		= EEmitterShape.Circle;
			def.bEmitterEvenSpread	= true;
			def.fEmitterHeight		= 12;
			def.fEmitterWidth		= 12;
			
			// Here the sprite lines come before the velocity lines, which changes nothing, since
			// each assignment sets a separate field.
			def.pSprites			= sprites;
			def.iSpriteFirstFrame	= 13;
			def.iSpriteNumFrames	= 3;
			
			def.fVelocity				= 80;
			def.vConstantVelocity		= new SVector2D(0, -275);
			def.fVelocityVariation		= 0.7f;
			def.fGravity				= 1100;

			def.bPhysical	= false;
			def.fBounce		= 0.5f;
			def.fZDepth		= 2.5f;
			def.fZBias		= 3.0f;

			def.fLife			= 1.2f;
			def.fLifeVariation	= 0.65f;
			def.fFadeStart		= 0.3f;

			def.fStartSize		= 1;
			def.fEndSize		= 0.8f;
			def.fSizeVariation	= 0.2f;
			def.fRotVel			= 200.0f;
			def.fRotVelVariation= 0.65f;
		}
	}

	/// <summary>
	/// Plain value type holding one emitter configuration. Because it is a struct, the Init methods
	/// take it by ref, so SetDefaults and their assignments land on the caller's variable rather
	/// than on a copy. No field is checked here.
	/// </summary>
	public struct SParticleEmitterDef
	{
		public int			iMaxParticles;		//max number of simultaneous particles
		public int			iSpawnRate;			//how many particles to emit per second
		public bool			bBurst;				//if true, particles emitted all at once, but recycled only after all particles expired.
												//if false, steady stream of particles created rather than burst of emitted particles.

		public EEmitterShape eEmitterShape;		//shape of particle emitter
		public bool			bEmitterEvenSpread;	//particles can be emitted anywhere in emitter's shape, or spread out neatly for a more structured look.
		public float		fEmitterHeight;		//vertical size of emitter's shape. Must be > 0!
		public float		fEmitterWidth;		//horizontal size of emitter's shape. Must be > 0!
		
		public float		fVelocity;			//magnitude of particle velocity, from direction emitter's shape outward
		public SVector2D	vConstantVelocity;	//additional constant velocity
		public float		fVelocityVariation;	//% variation in particle velocity, +- this amount.
		public float		fGravity;			//gravity pulling on particle velocity
		
		public CSpriteSheet pSprites;			//particle's sprite sheet
		/// <summary>
		/// No preset in CParticleDefs sets this, so every one of them gets false from SetDefaults.
		/// </summary>
		public bool 		bAdditive;			//setup additive blending instead of alpha blending.
		public int			iSpriteFirstFrame;	//first frame of sprite sheet used by particles.
		public int			iSpriteNumFrames;	//number of sprite frames used by particle. Particle uses consecutive frames in sprite sheet from first frame.
												//If more than 1, a random frame will be chosen at particle's creation to give variety.

		public bool 		bPhysical;			//particles rebound on tilemap collidable tiles.
		public float		fBounce;			//amount of bounce velocity preserved when hitting collidable map tiles.
		public float		fZDepth;			//particle z-depth in-world. -1 is closer to camera, +1 is farthes away from camera.
		public float		fZBias;				//particle sorting bias. Higher value means particle will be rendered closer/nearer, lower means rendered farther away from camera.

		public float		fLife;				//Particle lifespam in seconds
		public float		fLifeVariation;		//% variation in particle life span (+/-).
		public float		fFadeStart;			//% of particle life (normalized, 0 to 1) at which particle will start to fade. Generally .5.

		public float		fStartSize;			//particle's starting size. 1 = 1:1 sprite resolution without any scaling.
		public float		fEndSize;			//particle's end (at death) size.
		public float		fSizeVariation;		//% variation in particle size +/-

		public float		fRotVel;			//maximum particle rotational velocity. Measured in degrees per second.
		public float		fRotVelVariation;	//% variation in particle rotational velocity. +/- this percentage.
		/// <summary>
		/// Set true only by InitBigSplashBParticles; every other preset keeps the false from
		/// SetDefaults.
		/// </summary>
		public bool			bVelOrient;			//particles orient on their velocity vector

		/// <summary>
		/// Set true by the Acorn, Kill, Toggle, Fruit and Baby presets.
		/// </summary>
		public bool			bParticlesOverTilemap;	//particle should render over tile map (such as when particles rendered behind water, lava, tilemap fg, etc)
		
		/// <summary>
		/// Assigns all 29 fields, so afterwards nothing remains from earlier contents. A
		/// default-constructed def instead has zero in every field, including iSpriteNumFrames 0.
		/// Each Init calls this first so that the fields it does not set take these values rather
		/// than whatever was there.
		/// </summary>
		public void SetDefaults()
		{
			iMaxParticles = 50;
			iSpawnRate = 50;
			bBurst = false;
			
			eEmitterShape = EEmitterShape.Circle;
			bEmitterEvenSpread = false;
			fEmitterHeight = 48;		//radius to ejection point if Line or Circle
			fEmitterWidth = 32;			//radius to ejection point if Line or Circle
			
			fVelocity = 20;				//initial particle speed
			vConstantVelocity = new SVector2D(0.0f, 0.0f);
			fVelocityVariation = 0.5f;
			fGravity = 0;
			
			// Null here; each Init replaces it with its sprites argument later in the same method.
			pSprites = null;
			bAdditive = false;
			iSpriteFirstFrame = 0;
			// Eight consecutive frames from frame 0 unless a preset overrides it. Most presets set
			// 1.
			iSpriteNumFrames	= 8;
			
			bPhysical	= false;
			fBounce		= 0.0f;
			fZDepth		= 0;
			fZBias		= 9;
			
			fLife = 1;
			fLifeVariation = 0.5f;
			fFadeStart = 0.65f;
			
			fStartSize = 1;
			fEndSize = 0.5f;
			fSizeVariation = 0.25f;
			
			fRotVel = 360;
			fRotVelVariation = 0;
			bVelOrient = false;

			bParticlesOverTilemap = false;
		}
	}
}
