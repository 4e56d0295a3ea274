/*
 * Holds the game's progress, level table, settings and unlocks, and persists them to a checksummed
 * save file. The constructor resets state, reads level metadata from XML, then initialises
 * achievements, leaderboards and season names. Levels are stored in flat arrays, and a flat index
 * is built from chapter, season and stage with five stages per season and four seasons per
 * chapter. Gameplay calls OnLevelCompleted after each level; it updates clear flags, best times
 * and unlocks, reports progress and calls Save when something changed. Load restores a save only
 * when its CRC and version match, and volumes are pushed to the sound system afterwards.
 */
using System;
using TwoDeePSM;
using System.Xml.Linq;

namespace MiraFen
{
	public class CGameData
	{
		public const int NumAvailableChapters = 3;
		public const int NumVisibleChapters = 3;
		public const int NumChapters = 3;
		public const int NumSeasons = 4;
		public const int NumStages = 5;
		/// <summary>
		/// Aliases of the stage and season counts, so a chapter spans 4 * 5 = 20 flat level
		/// indices, the last of which (19, 39, 59) is a boss level.
		/// </summary>
		public const int LEVELS_PER_SEASON = NumStages;
		public const int SEASONS_PER_CHAPTER = NumSeasons;
		public const int MAX_LEVELS_PER_CHAPTER = NumSeasons * NumStages;
		public const int NumLevelStyles = 4;
		public const int NumLevels = 60;
		public const int NumAvailableLevels = 60;
		public const int NumVisibleLevels = 60;
		public const int BonusAcorns = 10;
		public const int BossBonusAcorns = 50;
		public const int SaveVersion = 3;
		public const string SaveName = "Documents\\savegame.dat";
		public const int TrialLimit = 10;
		public const int NumBuyScreens = 1;

		/// <summary>
		/// Per-level progress, indexed by flat level number; the elements are value types and are
		/// written in place, so getters hand out copies.
		/// </summary>
		private SLevelState[] m_aLevelState = new SLevelState[ NumLevels ];
		/// <summary>
		/// Per-level static data filled from levelmeta.xml: existence, acorn count, time limit, par
		/// time and localised name.
		/// </summary>
		private SLevelInfo[] m_aLevelInfo = new SLevelInfo[ NumLevels ];
		private CAchievementState[] m_aAchievementState = new CAchievementState[ CAchievements.NumAchievements ];
		private CLeaderboardState[] m_aLeaderboardState = new CLeaderboardState[ CLeaderboards.NumLeaderboards ];

		// Total acorns accrued for each chapter before next chapter is accessible
		private static int[] s_iAcornTotalForNextChapter = new int[] { 600, 1250, 2000, 4000 }; 

		private string[] m_astrSeasons;

		private int m_iCurrentLevel;
		private int m_iPrevLevel;
		private int m_iCurrentChapter;
		private float m_fTotalPlayTime;
		/// <summary>
		/// A level the menu should move to; GetTargetLevel hands it out once and then clears it to
		/// -1.
		/// </summary>
		private int m_iTargetLevel;
		private bool m_bBossLevel;
		private ECustomizeElement[] m_aCustomization = new ECustomizeElement[ (uint)ECustomizeSlot.Count ];
		private bool[] m_abCustomizationUnlocked = new bool[ (uint)ECustomizeElement.Count ];
		private bool[] m_abPurchases = new bool[ (uint)EPeskyPurchase.Count ];

		private bool m_bAccelerometerEnabled = false;

		private SSavedSettings m_xSettings;

        private bool m_bBigFatCheat;

		/// <summary>
		/// Snapshot taken at the start of OnLevelCompleted, before any update, so callers can
		/// compare old and new results through the GetPrev accessors.
		/// </summary>
		private int m_iTotalOverallAcornsBefore;
		private bool m_bLevelClearedBefore;
		private bool m_bLevelFruitClearedBefore;
		private bool m_bLevelParredBefore;

		private EFailure m_eFailureType;

		/// <summary>
		/// Set by OnLevelCompleted to the costume unlocked by the latest completion, or None.
		/// </summary>
		private ECustomizeElement m_eCustomizeUnlocked;

		/// <summary>
		/// Level of the current attempt run; -1 after Reset so the first UpdateAttemptCounter call
		/// always starts a new count.
		/// </summary>
		private int m_iAttemptLevel;
		private int m_iAttemptCounter;

		/// <summary>
		/// Saved and loaded in both trial and full versions, unlike most progress.
		/// </summary>
		public bool[] abBuyScreensDisplayed = new bool[ NumBuyScreens ];

		public SLevelInfo GetLevelInfo(int iLvl)
		{
			return m_aLevelInfo[ iLvl ];
		}

		public SLevelState GetLevelState(int iLvl)
		{
			return m_aLevelState[ iLvl ];
		}

		/// <summary>
		/// Saves straight away, so the purchase is written even if no level is completed later.
		/// </summary>
		public void UnlockPurchase( EPeskyPurchase ePurchase )
		{
			m_abPurchases[ (uint)ePurchase ] = true;
			Save();
		}

		public bool HasPurchased( EPeskyPurchase ePurchase )
		{
			return m_abPurchases[ (uint)ePurchase ];
		}

		public bool BigFatCheatActive()
		{
			return m_bBigFatCheat;
		}

		public ECustomizeElement GetCustomizationUnlocked()
		{
			return m_eCustomizeUnlocked;
		}

		public int GetCurrentChapter()
		{
			return m_iCurrentChapter;
		}

		/// <summary>
		/// Read-once: returns the pending target and resets it to -1, so a second call without
		/// SetTargetLevel gets -1.
		/// </summary>
		public int GetTargetLevel()
		{
			int iTargetLevel = m_iTargetLevel;
			m_iTargetLevel = -1;
			return iTargetLevel;
		}

		public void SetTargetLevel(int i)
		{
			m_iTargetLevel = i;
		}

		public bool LevelExists(int iLvl)
		{
			return m_aLevelInfo[ iLvl ].bExists;
		}

		public bool LevelRecentlyUnlocked(int iLvl)
		{
			return m_aLevelState[ iLvl ].bRecentlyUnlocked;
		}

		public int GetMusicVolume()
		{
			return m_xSettings.iMusicVolume;
		}

		public int GetSFXVolume()
		{
			return m_xSettings.iFXVolume;
		}

		public void SetMusicVolume(int iVol)
		{
			m_xSettings.iMusicVolume = iVol;
		}

		public void SetSFXVolume(int iVol)
		{
			m_xSettings.iFXVolume = iVol;
		}

		public bool IsLetterboxed()
		{
			return m_xSettings.bLetterboxed;
		}


		public void SetLetterboxed(bool bEnable)
		{
			m_xSettings.bLetterboxed = bEnable;
		}

		public int GetPrevLevel()
		{
			return m_iPrevLevel;
		}

		public int GetPrevOverallAcorns()
		{
			return m_iTotalOverallAcornsBefore;
		}

		public bool GetPrevLevelCleared()
		{
			return m_bLevelClearedBefore;
		}

		public bool GetPrevLevelFruitCleared()
		{
			return m_bLevelFruitClearedBefore;
		}

		public bool GetPrevLevelParred()
		{
			return m_bLevelParredBefore;
		}

		public CAchievementState GetAchievementState( EAchievement eAchi )
		{
			return m_aAchievementState[ (uint)eAchi ];
		}

		public CLeaderboardState GetLeaderboardState( ELeaderboard eLdbd )
		{
			return m_aLeaderboardState[ (uint)eLdbd ];
		}

		/// <summary>
		/// Delegates to the trial-mode service; this result decides how much Save writes and which
		/// levels LevelUnlocked reports.
		/// </summary>
		public bool IsFullVersion()
		{
			return Main.TrialMode.IsFullVersion();
		}

		public void ShowMarketplace()
		{
			Main.TrialMode.Purchase();
		}

		public bool IsAccelerometerEnabled()
		{
			return m_bAccelerometerEnabled;
		}

		public void EnableAccelerometer(bool value)
		{
			m_bAccelerometerEnabled = value;
		}

		public void IncTotalPlayTime(float fTimeStep)
		{
			m_fTotalPlayTime += fTimeStep;
		}

		public float GetTotalPlayTime()
		{
			return m_fTotalPlayTime;
		}

		/// <summary>
		/// Achievement and leaderboard slots are objects and must exist before Reset writes their
		/// fields. Reset(false) sets level defaults before LoadLevelMetaData overwrites them from
		/// XML.
		/// </summary>
		public CGameData()
		{
			for ( int i = 0; i < m_aAchievementState.Length; i++ )
			{
				m_aAchievementState[ i ] = new CAchievementState();
			}
			for ( int i = 0; i < m_aLeaderboardState.Length; i++ )
			{
				m_aLeaderboardState[ i ] = new CLeaderboardState();
			}

			Reset(false);
			LoadLevelMetaData();

			// Here seems as good a place as any
			CAchievements.Init( this );
			CLeaderboards.Init( this );

			m_astrSeasons = new string[ NumSeasons ];
			m_astrSeasons[ 0 ] = CLocaliser.GetString("SEASON_0");
			m_astrSeasons[ 1 ] = CLocaliser.GetString("SEASON_1");
			m_astrSeasons[ 2 ] = CLocaliser.GetString("SEASON_2");
			m_astrSeasons[ 3 ] = CLocaliser.GetString("SEASON_3");
		}

		/// <summary>
		/// With bStateOnly true (the default) progress, settings, costumes and achievement state
		/// are cleared, while level metadata and purchases are kept; passing false also resets both
		/// of those.
		/// </summary>
		public void Reset(bool bStateOnly = true)
		{
			for ( int i = 0; i < NumLevels; i++ )
			{
				m_aLevelState[ i ].bUnlocked = false;
				// Every level starts flagged recently unlocked, and only level 0 is also unlocked
				// below.
				m_aLevelState[ i ].bRecentlyUnlocked = true;
				m_aLevelState[ i ].bFruitCleared = false;
				m_aLevelState[ i ].fBestTime = -1.0f;
				m_aLevelState[ i ].bAcornsCleared = false;
			}

			m_iCurrentLevel = 0;
			m_iCurrentChapter = 0;
			m_fTotalPlayTime = 0.0f;
			m_iTargetLevel = -1;
			m_bBossLevel = false;

			m_iAttemptLevel = -1;
			m_iAttemptCounter = 0;

			m_aLevelState[ 0 ].bUnlocked = true;
			m_aLevelState[ 0 ].bRecentlyUnlocked = true;
			
			m_xSettings.iFXVolume = 5;
			m_xSettings.iMusicVolume = 5;
			m_xSettings.bLetterboxed = false;

			// Level info defaults and purchases are wiped only on a full reset, so a progress
			// reset keeps loaded metadata and bought items.
			if ( !bStateOnly )
			{
				for (int i = 0; i < NumLevels; i++)
				{
					m_aLevelInfo[ i ].bExists = false;

					m_aLevelInfo[ i ].fParTime = 30.0f;
					m_aLevelInfo[ i ].fTimeLimit = 60.0f; // Default, should be overwritten by level data
					m_aLevelInfo[ i ].iNumAcorns = 0;
					m_aLevelInfo[ i ].strName = "";
				}

				for ( int i = 0; i < (uint)EPeskyPurchase.Count; i++ )
				{
					m_abPurchases[ i ] = false;
				}
			}
			for ( int i = 0; i < (uint)ECustomizeSlot.Count; i++ )
			{
				m_aCustomization[ i ] = ECustomizeElement.None;
			}

			for ( int i = 0; i < (uint)ECustomizeElement.Count; i++ )
			{
				m_abCustomizationUnlocked[ i ] = false;
			}
			for ( int i = 0; i < CAchievements.NumAchievements; i++ )
			{
				m_aAchievementState[ i ].bInSync = true;
				m_aAchievementState[ i ].iLocalProgress = 0;
			}
			for ( int i = 0; i < CLeaderboards.NumLeaderboards; i++ )
			{
				m_aLeaderboardState[ i ].bInSync = true;
				m_aLeaderboardState[ i ].iLocalScore = 0;
			}

			m_iTotalOverallAcornsBefore = 0;
			m_bLevelClearedBefore = false;
			m_bLevelFruitClearedBefore = false;
			m_bLevelParredBefore = false;

            m_bBigFatCheat = false;
		}

		/// <summary>
		/// XML attributes are 1-based and converted to 0-based before indexing. A missing attribute
		/// makes Attribute return null and the .Value access throw.
		/// </summary>
		protected void LoadLevelMetaData()
		{
			XDocument xDocument = XDocument.Load( "Application/Content/levels/levelmeta.xml" );
			XElement xRoot = xDocument.Element( "LevelMetaData" );

			XElement xLevels = xRoot.Element( "Levels" );
			if ( xLevels != null )
			{
				var vLevelNodes = xLevels.Elements( "Level" );
				foreach ( var xLevelNode in vLevelNodes )
				{
					int iChapter = 0;
					int iSeason = 0;
					int iStage = 0;

					iChapter = Convert.ToInt32( xLevelNode.Attribute( "Chapter" ).Value ) - 1;
					iSeason = Convert.ToInt32( xLevelNode.Attribute( "Season" ).Value ) - 1;
					iStage = Convert.ToInt32( xLevelNode.Attribute( "Level" ).Value ) - 1;

					// SetCurrentLevel is used to compute the flat index, which also changes the
					// current level, chapter and boss flag; those are put back to level 0 after
					// the loop.
					SetCurrentLevel( iChapter, iSeason, iStage );
					int iLevel = m_iCurrentLevel;

					m_aLevelInfo[ iLevel ].bExists = ( Convert.ToInt32( xLevelNode.Attribute( "Exists" ).Value ) == 0 ? false : true );
					m_aLevelInfo[ iLevel ].iNumAcorns = Convert.ToInt32( xLevelNode.Attribute( "Acorns" ).Value );
					m_aLevelInfo[ iLevel ].fTimeLimit = Convert.ToSingle( xLevelNode.Attribute( "TimeLimit" ).Value );
					m_aLevelInfo[ iLevel ].fParTime = Convert.ToSingle( xLevelNode.Attribute( "ParTime" ).Value );
					m_aLevelInfo[ iLevel ].strName = CLocaliser.GetString("LEVEL_"+(iChapter+1)+"_"+(iSeason+1)+"_"+(iStage+1));

					// An acorn count of 0 in the data is replaced: boss levels get BossBonusAcorns
					// (50), others get 1.
					if ( m_aLevelInfo[ iLevel ].iNumAcorns == 0 )
					{
						if ( IsBossLevel( m_iCurrentLevel ) )
						{
							m_aLevelInfo[ iLevel ].iNumAcorns = BossBonusAcorns;
						}
						else
						{
							m_aLevelInfo[ iLevel ].iNumAcorns = 1;
						}
					}
				}
			}

			// Restores the current level to index 0 after the loop moved it for each entry.
			SetCurrentLevel(0, 0, 0);
		}

		/// <summary>
		/// Builds a CSaveData with defaulted arrays, then fills it. The full version copies all
		/// progress; the trial copies only level 0's unlock flags, so trial progress is not kept
		/// across sessions. Buy-screen flags and settings are written in both cases.
		/// </summary>
		public void Save()
		{
			var save = new CSaveData();

			save.uVersion = SaveVersion;

			for ( int i = 0; i < (uint)ECustomizeSlot.Count; i++ )
			{
				save.aCustomization[ i ] = ECustomizeElement.None;
			}

			for ( int i = 0; i < (uint)ECustomizeElement.Count; i++ )
			{
				save.abCustomizationUnlocked[ i ] = false;
			}

			for ( int i = 0; i < save.aAchievementState.Length; i++ )
			{
				save.aAchievementState[ i ] = new CAchievementState();
			}
			for ( int i = 0; i < save.aLeaderboardState.Length; i++ )
			{
				save.aLeaderboardState[ i ] = new CLeaderboardState();
			}

			if ( IsFullVersion() )
			{
				save.iCurrentLevel = m_iCurrentLevel;
				save.iCurrentChapter = m_iCurrentChapter;
				save.fTotalPlayTime = m_fTotalPlayTime;
				save.iTargetLevel = m_iTargetLevel;
				for ( int i = 0; i < NumLevels; i++ )
				{
					save.aLevelState[ i ] = m_aLevelState[ i ];
				}
				for ( int i = 0; i < save.aAchievementState.Length; i++ )
				{
					save.aAchievementState[ i ] = m_aAchievementState[ i ];
				}
				for ( int i = 0; i < save.aLeaderboardState.Length; i++ )
				{
					save.aLeaderboardState[ i ] = m_aLeaderboardState[ i ];
				}
				for ( int i = 0; i < (uint)ECustomizeSlot.Count; i++ )
				{
					save.aCustomization[ i ] = m_aCustomization[ i ];
				}

				for ( int i = 0; i < (uint)ECustomizeElement.Count; i++ )
				{
					save.abCustomizationUnlocked[ i ] = m_abCustomizationUnlocked[ i ];
				}
				for ( int i = 0; i < (uint)EPeskyPurchase.Count; i++ )
				{
					save.abPurchases[ i ] = m_abPurchases[ i ];
				}

                save.bBigFatCheat = m_bBigFatCheat;
			}
			else
			{
				save.aLevelState[0].bUnlocked = m_aLevelState[ 0 ].bUnlocked;
				save.aLevelState[0].bRecentlyUnlocked = m_aLevelState[ 0 ].bRecentlyUnlocked;
			}

			for ( int i = 0; i < NumBuyScreens; i++ )
			{
				save.abBuyScreensDisplayed[ i ] = abBuyScreensDisplayed[ i ];
			}

			save.xSettings = m_xSettings;

			// Serialises once to compute a CRC32 over every byte from offset 8 on, stores it in
			// uChecksum, then serialises again so the written bytes carry it. Load checks the same
			// range, so both must use offset 8.
			var str = CFile.ObjectToByteArray(save);
			uint iChecksum = CFile.CRC32(ref str, 8, str.Length - 8);
			save.uChecksum = iChecksum;

			CFile o = new CFile();
			if (o.Open(SaveName, EOpenMode.EFileWriteSaveData))
			{
				str = CFile.ObjectToByteArray(save);
				o.Write(ref str, str.Length);
				o.Close();
			}
		}

        /// <summary>
        /// If the file opens, the bytes are deserialised and checksummed; exceptions are swallowed.
        /// State is replaced only when the stored checksum matches the computed one and the version
        /// equals SaveVersion; otherwise the current in-memory state is kept.
        /// </summary>
        public void Load()
        {
			var save = new CSaveData();

			CFile file = new CFile();
			if (file.Open(SaveName, EOpenMode.EFileReadSaveData))
			{
				byte[] aBytes = new byte[file.Length()];
				uint iRealChecksum = 0;
				try 
				{
					file.Read( ref aBytes, aBytes.Length );
					save = ( (CSaveData)CFile.ByteArrayToObject( aBytes, save.GetType() ) );
					iRealChecksum = CFile.CRC32( ref aBytes, 8, aBytes.Length - 8 );
				}
				catch(Exception) { }

				if ( save != null && save.uChecksum == iRealChecksum && save.uVersion == SaveVersion )
				{
					m_iCurrentLevel = save.iCurrentLevel;
					// Recomputes the chapter and boss flag from the saved level; the saved chapter
					// then overwrites the chapter value.
					SetCurrentLevel( m_iCurrentLevel );

					m_iCurrentChapter = save.iCurrentChapter;
					m_fTotalPlayTime = save.fTotalPlayTime;
					m_iTargetLevel = save.iTargetLevel;

             
					for (int i = 0; i < (uint)ECustomizeSlot.Count; i++)
					{
						m_aCustomization[ i ] = save.aCustomization[ i ];
					}

					for (int i = 0; i < (uint)ECustomizeElement.Count; i++)
					{
						m_abCustomizationUnlocked[ i ] = save.abCustomizationUnlocked[ i ];
					}
					for ( int i = 0; i < (uint)EPeskyPurchase.Count; i++ )
					{
						m_abPurchases[ i ] = save.abPurchases[ i ];
					}
					m_bBigFatCheat = save.bBigFatCheat;
					for (int i = 0; i < NumLevels; i++)
					{
						m_aLevelState[ i ] = save.aLevelState[ i ];
					}
					for ( int i = 0; i < save.aAchievementState.Length; i++ )
					{
						m_aAchievementState[ i ] = save.aAchievementState[ i ];
                        // A null entry in the save is replaced with a fresh state object so later
                        // lookups find an object in every slot.
                        if (m_aAchievementState[i] == null) m_aAchievementState[i] = new CAchievementState();
					}
					for ( int i = 0; i < save.aLeaderboardState.Length; i++ )
					{
						m_aLeaderboardState[ i ] = save.aLeaderboardState[ i ];
                        if (m_aLeaderboardState[i] == null) m_aLeaderboardState[i] = new CLeaderboardState();
					}

					for ( int i = 0; i < NumBuyScreens; i++ )
					{
						abBuyScreensDisplayed[ i ] = save.abBuyScreensDisplayed[ i ];
					}

					m_xSettings = save.xSettings;
				}

				file.Flush();
				file.Close();
			}
			
			// Runs whether or not a save was read, so the volumes always match the current
			// settings.
			UpdateMasterVolumes();
        }

		// Needs to be called as soon as we restore our settings, so we don't blow anyone's ears off
		public void UpdateMasterVolumes()
		{
			CGameSounds.SetMasterVolumes( m_xSettings.iMusicVolume, m_xSettings.iFXVolume );
		}

		public string GetCurrentLevelName()
		{
			return m_aLevelInfo[ m_iCurrentLevel ].strName;
		}

		/// <summary>
		/// The final stage of the last season uses the boss text with only the 1-based chapter.
		/// Other levels show chapter, localised season name and 1-based stage.
		/// </summary>
		public string GetCurrentLevelInfoString()
		{
			string ret;
			int iChap = GetChapter( m_iCurrentLevel );
			int iSea = GetSeason( m_iCurrentLevel );
			int iStg = GetStage( m_iCurrentLevel );

			if( iStg == 4 && iSea == 3 )
			{	// final boss level
				ret = string.Format( CLocaliser.GetString( "GAME_LEVELINFO_BOSSSTAGE" ), ( iChap + 1 ) );
			}
			else
			{	// normal level
				ret = string.Format( CLocaliser.GetString( "GAME_LEVELINFO_NORMALSTAGE" ), ( iChap + 1 ), GetSeasonName(iSea), ( iStg + 1 ) );
			}
			return ret;
		}

		/// <summary>
		/// Builds a path from the 1-based parts with a literal leading zero; level 33 (chapter 1,
		/// season 2, stage 3) gives "levels\\02-03-04".
		/// </summary>
		public string GetCurrentLevelFileName()
		{
			return "levels\\0" + ( GetChapter( m_iCurrentLevel ) + 1 ) + "-0" + ( GetSeason( m_iCurrentLevel ) + 1 ) + "-0" + ( GetStage( m_iCurrentLevel ) + 1 ) ;
		}

		public string GetSeasonName( int iSeason )
		{
			return m_astrSeasons[ iSeason ];
		}

		/// <summary>
		/// Index 4 is the last entry and is what GetLevelStyle returns for a chapter's final level.
		/// </summary>
		public string GetStyleName( int iStyle )
		{
			string[] astrStyles = new string[ NumLevelStyles + 1 ] {
				"spring",
				"summer",
				"autumn",
				"winter",
				"night"
			};
			return astrStyles[ iStyle ];
		}

		public void SetCurrentLevel(int iChapter, int iSeason, int iStage)
		{
			// Same formula as LevelFromChapterSeasonStage; chapter 1, season 2, stage 3 gives 3 +
			// (2 + 4) * 5 = 33.
			m_iCurrentLevel = iStage + (iSeason + iChapter * NumSeasons) * NumStages;
			m_iCurrentChapter = iChapter;

			m_bBossLevel = (iSeason == 3 && iStage == 4);
		}

		/// <summary>
		/// Reverses the flat index: level 33 gives chapter 33 / 20 = 1, season (33 - 20) / 5 = 2,
		/// stage 33 % 5 = 3, which is not the boss slot.
		/// </summary>
		public void SetCurrentLevel(int iLevel)
		{
			m_iCurrentLevel = iLevel;
			m_iCurrentChapter = iLevel / (NumSeasons * NumStages);
			
			int iSeason = GetSeason( iLevel );
			int iStage = GetStage( iLevel );
			m_bBossLevel = (iSeason == 3 && iStage == 4);
		}

		public bool IsBossLevel( int iLevel )
		{
			int iSeason = GetSeason( iLevel );
			int iStage = GetStage( iLevel );
			bool bRet = (iSeason == 3 && iStage == 4);
			return bRet;
		}

		public bool CurrentLevelIsBoss()
		{
			return m_bBossLevel;
		}

		public int LevelFromChapterSeasonStage(int iChapter, int iSeason, int iStage)
		{
			return iStage + (iSeason + iChapter * NumSeasons) * NumStages;
		}

		public int GetChapter(int iLvl)
		{
			return iLvl / (NumSeasons * NumStages);
		}

		public int GetSeason(int iLvl)
		{
			// Removes whole chapters first, then divides by stages; 59 gives (59 - 40) / 5 = 3.
			return (iLvl - GetChapter(iLvl) * (NumSeasons * NumStages)) / NumStages;
		}

		public int GetStage(int iLvl)
		{
			return iLvl % NumStages;
		}

		public int GetCurrentLevel()
		{
			return m_iCurrentLevel;
		}

		public float GetLevelTimeLimit(int iLevel)
		{
			return m_aLevelInfo[ iLevel ].fTimeLimit;
		}

		/// <summary>
		/// Sums each level's acorns (a flat 50 for the boss) plus 20 per level for the par and
		/// fruit bonuses. A chapter of nineteen 1-acorn levels and a boss gives 19 + 50 + 20 * 20 =
		/// 469.
		/// </summary>
		public int GetMaxAcorns(int iChapter)
		{
			int iMax = 0;

			for (int i = 0; i < NumSeasons; i++)
			{
				for (int j = 0; j < NumStages; j++)
				{
					int iLevel = LevelFromChapterSeasonStage(iChapter, i, j);

					if ( IsBossLevel( iLevel ) )
					{
						iMax += CGameData.BossBonusAcorns;
					}
					else
					{
						iMax += m_aLevelInfo[ iLevel ].iNumAcorns;
					}

					iMax += CGameData.BonusAcorns * 2;
				}
			}

			return iMax;
		}

		/// <summary>
		/// Returns -1 as soon as any level in the chapter has no positive best time; otherwise the
		/// sum of all 20 best times.
		/// </summary>
		public float GetTotalClearTime(int iChapter)
		{
			float fTime = 0.0f;

			for (int i = 0; i < NumSeasons; i++)
			{
				for (int j = 0; j < NumStages; j++)
				{
					int iLevel = LevelFromChapterSeasonStage(iChapter, i, j);
					SLevelState state = GetLevelState( iLevel );
					if ( state.fBestTime <= 0.0f )
					{
						return -1.0f;
					}
					fTime += state.fBestTime;
				}
			}

			return fTime;
		}

		public float GetLevelParTime( int iLevel )
		{
			return m_aLevelInfo[ iLevel ].fParTime;
		}

		/// <summary>
		/// A level counts its acorns only when acorn-cleared, plus 10 for being parred and 10 for a
		/// fruit clear.
		/// </summary>
		public int GetTotalCollectedAcorns(int iChapter)
		{
			int iTotal = 0;

			for (int i = 0; i < NumSeasons; i++)
			{
				for (int j = 0; j < NumStages; j++)
				{
					int iLevel = LevelFromChapterSeasonStage(iChapter, i, j);

					if (m_aLevelState[ iLevel ].bAcornsCleared)
					{
						iTotal += m_aLevelInfo[ iLevel ].iNumAcorns;
					}
					if ( LevelParred( iLevel ) )							iTotal += CGameData.BonusAcorns;
					if ( LevelFruitCleared( iLevel ) )						iTotal += CGameData.BonusAcorns;
				}
			}

			return iTotal;
		}

		public int GetOverallTotalCollectedAcorns()
		{
			int iTotal = 0;
			for (int i = 0; i < CGameData.NumChapters; i++)
			{
				iTotal += GetTotalCollectedAcorns(i);
			}

			return iTotal;
		}

		public int GetOverallTotalAcorns()
		{
			int iTotal = 0;
			for (int i = 0; i < CGameData.NumChapters; i++)
			{
				iTotal += GetMaxAcorns(i);
			}

			return iTotal;
		}

		public int GetTotalLevelAcorns( int iLevel )
		{
			int ret = m_aLevelInfo[ iLevel ].iNumAcorns;
			return ret;
		}

		public int GetCollectedLevelAcorns( int iLevel )
		{
			int ret = ( ( m_aLevelState[ iLevel ].bAcornsCleared ) ? m_aLevelInfo[ iLevel ].iNumAcorns : 0 );
			return ret;
		}

		public bool LevelCleared(int iLevel)
		{
			return m_aLevelState[ iLevel ].bAcornsCleared;
		}

		public bool LevelFruitCleared( int iLevel )
		{
			return m_aLevelState[ iLevel ].bFruitCleared;
		}

		/// <summary>
		/// A best time of -1 means no finish yet, so it is excluded before comparing with par; a
		/// time equal to par counts.
		/// </summary>
		public bool LevelParred( int iLevel )
		{
			bool bRet =
				( ( m_aLevelState[ iLevel ].fBestTime > 0.0f ) &&
				( m_aLevelState[ iLevel ].fBestTime <= m_aLevelInfo[ iLevel ].fParTime ) );

			return bRet;
		}

		/// <summary>
		/// Unlocks every level and costume, and marks the first two purchase slots as bought.
		/// </summary>
		public void UnlockAll()
		{
			for (int i = 0; i < NumChapters; i++)
			{
				for (int j = 0; j < NumSeasons; j++)
				{
					for (int k = 0; k < NumStages; k++)
					{
						int iLevel = LevelFromChapterSeasonStage(i, j, k);
						
						m_aLevelState[ iLevel ].bUnlocked = true;
						m_aLevelState[ iLevel ].bRecentlyUnlocked = false;
					}
				}
			}


			UnlockAllCustomizations();

			for ( int i = 0; i < 2; i++ )
			{
				m_abPurchases[ i ] = true;
			}
		}

        /// <summary>
        /// Unlocks levels only and sets the cheat flag, which Save writes only in the full version.
        /// </summary>
        public void UnlockBigFatCheat()
        {
            for (int i = 0; i < NumChapters; i++)
            {
                for (int j = 0; j < NumSeasons; j++)
                {
                    for (int k = 0; k < NumStages; k++)
                    {
                        int iLevel = LevelFromChapterSeasonStage(i, j, k);
                        
                        m_aLevelState[ iLevel ].bUnlocked = true;
                        m_aLevelState[ iLevel ].bRecentlyUnlocked = false;
                    }
                }
            }

            m_bBigFatCheat = true;
        }

		public bool AllCostumesUnlocked()
		{
			for (int i = 0; i < (uint)ECustomizeElement.Count; i++)
			{
				if ( !m_abCustomizationUnlocked[ i ] )		return false;
			}

			return true;
		}

		public void UnlockAllCustomizations()
		{
			for (int i = 0; i < (uint)ECustomizeElement.Count; i++)
			{
				m_abCustomizationUnlocked[ i ] = true;
			}
		}

		public void ClearRecentlyUnlockedLevels()
		{
			for (int i = 0; i < NumLevels; i++)
			{
				m_aLevelState[ i ].bRecentlyUnlocked = false;
			}
		}

		/// <summary>
		/// Per chapter, counts acorn-cleared levels and levels that are also fruit-cleared and
		/// parred, and reports these counts to the yearly achievements.
		/// </summary>
		public void UpdateProgressionAchievements()
		{
			// Sized for four chapters, while the loop fills only the first NumChapters (3), so the
			// fourth slot keeps its default of zero.
			bool[] abChapterFirsts = new bool[4];
			int[] aiChapterAcorns = new int[4];
			int[] aiChapterFruitsAndParsAcorns = new int[4];

			for (int i = 0; i < CGameData.NumChapters; i++)
			{
				abChapterFirsts[ i ] = false;
				aiChapterFruitsAndParsAcorns[ i ] = 0;
				aiChapterAcorns[ i ] = 0;
			
				for (int j = 0; j < CGameData.NumSeasons; j++)
				{
					for (int k = 0; k < CGameData.NumStages; k++)
					{
						int iLevel = LevelFromChapterSeasonStage(i, j, k);
						SLevelState state = GetLevelState(iLevel);

						if ( state.bAcornsCleared )
						{
							aiChapterAcorns[ i ]+=1;
							if ( state.bFruitCleared )
							{
								if ( LevelParred( iLevel ) )
								{
									aiChapterFruitsAndParsAcorns[ i ]+=1;
								}
							}
						}

						// The last season's last stage is the boss level; clearing its acorns sets
						// the chapter's flag.
						if ( j == CGameData.NumSeasons - 1 && k == CGameData.NumStages - 1 )
						{
							if ( state.bAcornsCleared )		abChapterFirsts[ i ] = true;
						}
					}
				}
			}

			CAchievements.ReportProgress( EAchievement.EAchi_Year1, aiChapterAcorns[0], true );
			CAchievements.ReportProgress( EAchievement.EAchi_Year2, aiChapterAcorns[1], true );
			CAchievements.ReportProgress( EAchievement.EAchi_Year3, aiChapterAcorns[2], true );
			CAchievements.ReportProgress( EAchievement.EAchi_Year4, aiChapterAcorns[3], true );
			
			CAchievements.ReportProgress( EAchievement.EAchi_Year1FullClear, aiChapterFruitsAndParsAcorns[0], true );
			CAchievements.ReportProgress( EAchievement.EAchi_Year2FullClear, aiChapterFruitsAndParsAcorns[1], true );
			CAchievements.ReportProgress( EAchievement.EAchi_Year3FullClear, aiChapterFruitsAndParsAcorns[2], true );
			CAchievements.ReportProgress( EAchievement.EAchi_Year4FullClear, aiChapterFruitsAndParsAcorns[3], true );
		
			// The perfectionist total adds the full-clear counts of the first three chapters.
			CAchievements.ReportProgress( EAchievement.EAchi_Perfectionist, aiChapterFruitsAndParsAcorns[0] + aiChapterFruitsAndParsAcorns[1] + aiChapterFruitsAndParsAcorns[2], true );
		}

		

		/// <summary>
		/// Checks only the first four costume elements; true if any of them is unlocked.
		/// </summary>
		public bool CustomizationUnlocked()
		{
			bool bUnlocked = false;

			for ( int i = 0; i < 4; i++ )
			{
				if ( m_abCustomizationUnlocked[ i ] )
				{
					bUnlocked = true;
				}
			}

			return bUnlocked;
		}

		public ECustomizeElement GetCustomizeElement( ECustomizeSlot eSlot )
		{
			return m_aCustomization[ (uint)eSlot ];
		}

		public void SetCustomizeElement( ECustomizeSlot eSlot, ECustomizeElement eElt )
		{
			m_aCustomization[ (uint)eSlot ] = eElt;
		}

		public bool CustomizationElementUnlocked( ECustomizeElement eElt )
		{
			bool bRet = m_abCustomizationUnlocked[ (uint)eElt ];
			return bRet;
		}

		/// <summary>
		/// Counts elements whose unlock threshold is positive, which are the ones
		/// CheckForCustomizationUnlock can unlock.
		/// </summary>
		public int GetNumUnlockableAccessories()
		{
			int iNumUnlockable = 0;
			for ( int i = 0; i < (uint)ECustomizeElement.Count; i++ )
			{
				CCustomizeElement xElt = CCustomSquirrel.GetElement( (ECustomizeElement)i );
				if ( xElt.iUnlockAt > 0 )
				{
					iNumUnlockable++;
				}
			}
			return iNumUnlockable;
		}

		public int GetNumAccessoriesUnlocked()
		{
			int iNumUnlocked = 0;
			for ( int i = 0; i < (uint)ECustomizeElement.Count; i++ )
			{
				if ( m_abCustomizationUnlocked[ i ] )
					iNumUnlocked++;
			}
			return iNumUnlocked;
		}

		/// <summary>
		/// Repeated calls for the same level count up; a different or negative level restarts at 1.
		/// Calls for 7, 7, 7 give 3, then 8 gives 1.
		/// </summary>
		public void UpdateAttemptCounter( int iLevel )
		{
			if ( iLevel != m_iAttemptLevel || iLevel < 0 )
			{
				m_iAttemptLevel = iLevel;
				m_iAttemptCounter = 1;
			}
			else
			{
				m_iAttemptCounter++;
			}
		}

		public int GetAttemptCount()
		{
			return m_iAttemptCounter;
		}

		public bool ShowCustomizationHintBubble()
		{
			return GetNumAccessoriesUnlocked() <= 15;
		}

		public void SetFailureType(EFailure eFail)
		{
			m_eFailureType = eFail;
		}

		public EFailure GetFailureType()
		{
			return m_eFailureType;
		}


		/// <summary>
		/// In the trial, levels from index 10 on report locked whatever their stored flag says.
		/// </summary>
		public bool LevelUnlocked( int iLevel )
		{
			bool bUnlocked = m_aLevelState[ iLevel ].bUnlocked;

			if(iLevel >= 10 && IsFullVersion() == false)
			{
				bUnlocked = false;
			}
			return bUnlocked;
		}
		


		/// <summary>
		/// A chapter's last level (iLevel % 20 == 19) gets the extra style 4; others use their
		/// season 0 to 3.
		/// </summary>
		public int GetLevelStyle(int iLevel)
		{
			int iStyle = GetSeason(iLevel);

			int iBonus = NumStages*NumSeasons;
			
			if((iLevel % iBonus) == iBonus - 1)
			{// Bonus Level
				iStyle = NumLevelStyles;
			}

			return iStyle;
		}


		/// <summary>
		/// The par string is always formatted; the best time is shown only when the level's acorns
		/// are cleared, else a not-cleared text.
		/// </summary>
		public void GetLevelInfoStrings( int iLevel, ref string pszA, ref string pszB, ref string pszC )
        {
            bool bCleared = LevelCleared( iLevel );

            var levelState = GetLevelState( iLevel );
            var levelInfo = GetLevelInfo( iLevel );
            string szBest = "";
            string szPar = "";
            FormatTime( ref szPar, levelInfo.fParTime, true );
            pszA =  CLocaliser.GetString( "GAME_LEVELTIME_TITLE" );
            if ( LevelCleared( iLevel))
			{
				FormatTime( ref szBest, levelState.fBestTime, true );
                pszB = string.Format( CLocaliser.GetString( "GAME_LEVELTIME_BEST" ), szBest );
			}
			else
			{
                pszB = CLocaliser.GetString( "GAME_LEVELTIME_NOTCLEARED" );
			}
            pszC = string.Format( CLocaliser.GetString( "GAME_LEVELTIME_SPEEDRUN" ), szPar );
        
        }

		/// <summary>
		/// Order matters: the before-values are captured first, then acorns, fruit, costumes, best
		/// time and unlocks are updated, and achievements and leaderboards run on the updated
		/// state.
		/// </summary>
		public void OnLevelCompleted( CLevelData levelData )
		{		
			bool bSave = false;
			m_iPrevLevel = m_iCurrentLevel;
			m_iTotalOverallAcornsBefore = GetOverallTotalCollectedAcorns();
			m_bLevelClearedBefore = LevelCleared( m_iCurrentLevel );
			m_bLevelFruitClearedBefore = LevelFruitCleared( m_iCurrentLevel );
			m_bLevelParredBefore = LevelParred( m_iCurrentLevel );

			int iCollectedAcorns = levelData.GetCollectedAcorns();

			// Boss levels are credited with BossBonusAcorns whatever was picked up, which is then
			// compared with the level's total.
			if (IsBossLevel(m_iCurrentLevel))
			{
				iCollectedAcorns = CGameData.BossBonusAcorns;
			}

			if ( iCollectedAcorns >= levelData.GetTotalAcorns() )
			{
				m_aLevelState[ m_iCurrentLevel ].bAcornsCleared = true;
				bSave = true;
			}

			bool bFruitCleared = ( levelData.GetCollectedFruit() >= levelData.GetTotalFruit() );
			if ( bFruitCleared )
			{
				m_aLevelState[ m_iCurrentLevel ].bFruitCleared = true;
				bSave = true;
				CAnalytics.LogEventWithParam( "FruityFinish", "Level", GetCurrentLevelInfoString() );
			}

			m_eCustomizeUnlocked = CheckForCustomizationUnlock();

			// Elapsed time is the limit minus the timer plus any added time; a 60 s limit, 22.5
			// timer and 5 added gives 42.5.
			float fLevelTime = m_aLevelInfo[ m_iCurrentLevel ].fTimeLimit - levelData.GetTimer() + levelData.GetAddedTime();
			
			// A negative stored best means no record yet, so the first completion always sets one.
			if ( fLevelTime < m_aLevelState[ m_iCurrentLevel ].fBestTime || m_aLevelState[ m_iCurrentLevel ].fBestTime < 0.0f )
			{
				if ( fLevelTime < m_aLevelInfo[ m_iCurrentLevel ].fParTime )
				{
					CAnalytics.LogEventWithParam( "SpeedySquirrel", "Level", GetCurrentLevelInfoString() ); 
				}

				levelData.FlagTimeRecord();
				m_aLevelState[ m_iCurrentLevel ].fBestTime = fLevelTime;
				bSave = true;
			}

			// Unlocks the next level only inside the same chapter; completing level 19 compares
			// chapters 0 and 1 and skips this. At level 59, index 60 gives chapter 3, so the array
			// past its end is never touched.
			if ( GetChapter( m_iCurrentLevel ) == GetChapter( m_iCurrentLevel + 1 ) ) // Show level load screens when starting new chapter
			{
				if ( !m_aLevelState[ m_iCurrentLevel + 1 ].bUnlocked )
				{
					ClearRecentlyUnlockedLevels();
					m_aLevelState[ m_iCurrentLevel + 1 ].bUnlocked = true;
					// In the trial, completing level 9 unlocks level 10 without flagging it
					// recently unlocked.
					if (m_iCurrentLevel < 9 || IsFullVersion())
                    {
					    m_aLevelState[ m_iCurrentLevel + 1 ].bRecentlyUnlocked = true;
                    }
					m_iTargetLevel = m_iCurrentLevel + 1;
					bSave = true;
				}
			}

			CAnalytics.LogEventWithParam( "LevelCompleted", "Level", GetCurrentLevelInfoString() );   

			// Chapter i + 1's first level unlocks when the overall acorn total reaches chapter i's
			// threshold. The target is set only when this completion crossed it: with 590 before
			// and 610 after, the 600 threshold sends the menu to level 20.
			if ( IsFullVersion() )
			{
				for (int i = 0; i < NumChapters; i++)
				{
					int iCollect = GetOverallTotalCollectedAcorns();

					
					if ( iCollect >= GetNextChapterUnlockThreshold( i ) )
					{
					   if ( i < CGameData.NumChapters - 1 )
						{
							if (  !m_aLevelState[ ( i + 1 ) * CGameData.NumSeasons * CGameData.NumStages ].bUnlocked )
							{
								int iTargetLevel = ( i + 1 ) * CGameData.NumSeasons * CGameData.NumStages;
								m_aLevelState[ ( i + 1 ) * CGameData.NumSeasons * CGameData.NumStages ].bUnlocked = true;
								m_aLevelState[ ( i + 1 ) * CGameData.NumSeasons * CGameData.NumStages ].bRecentlyUnlocked = true;
					
								if ( m_iTotalOverallAcornsBefore < GetNextChapterUnlockThreshold( i ) )
								{
									if ( iTargetLevel < CGameData.NumLevels )
									{
										m_iTargetLevel = iTargetLevel;
									}
								}
							}
						}
					}
				}
			}

			UpdateProgressionAchievements();
			CLeaderboards.UpdateScores();
		
			// An acorn or fruit clear, time record or level unlock triggers a save; a costume
			// unlock alone does not.
			if ( bSave )
			{
				Save();
			}
		}



		/// <summary>
		/// Counts fruit-cleared levels over the whole game and unlocks every locked element whose
		/// positive threshold is met. When several unlock at once, the highest index is returned;
		/// None means nothing new.
		/// </summary>
		protected ECustomizeElement CheckForCustomizationUnlock()
		{
			ECustomizeElement eUnlocked = ECustomizeElement.None;


			int iNumFruits = 0;
			for ( int j = 0; j < CGameData.NumLevels; j++ )
			{				
				if ( m_aLevelState[ j ].bFruitCleared )		iNumFruits++;
			}
			for ( int j = 0; j < (uint)ECustomizeElement.Count; j++ )
			{
				if ( !m_abCustomizationUnlocked[ j ] )
				{
					CCustomizeElement xElt = CCustomSquirrel.GetElement( (ECustomizeElement)j );
					if ( xElt.iUnlockAt > 0 )
					{
						if ( iNumFruits >= xElt.iUnlockAt )
						{	
							m_abCustomizationUnlocked[ j ] = true;
							eUnlocked = (ECustomizeElement)j;
						}
					}
				}
			}

			return eUnlocked;
		}

		public int GetNextChapterUnlockThreshold(int iChapter)
		{
			return s_iAcornTotalForNextChapter[ iChapter ];
		}

		/// <summary>
		/// In the trial, reaching level index 9 (TrialLimit - 1) shows the buy screen and records
		/// that it was shown.
		/// </summary>
		public bool DisplayBuyScreen()
		{
			if ( !IsFullVersion() )
			{
				if ( m_iCurrentLevel == CGameData.TrialLimit - 1 )
				{
					abBuyScreensDisplayed[ 0 ] = true;
					return true;
				}
				
			}

			return false;
		}

		/// <summary>
		/// Without hundredths the seconds are rounded up, so 61.2 becomes 62 and gives "1:02".
		/// </summary>
		public static void FormatTime( ref string szBuffer, float fSeconds, bool bHundredths = false )
        {
			if ( !bHundredths )
			{
				int iWholeSeconds = (int)CMath.Ceil( fSeconds );
				int iMinutes = iWholeSeconds / 60;
				int iSeconds = iWholeSeconds % 60;
            
				// I liked my Java formatter here for some reason

				szBuffer = string.Format( "{0}:{1:D2}", iMinutes, iSeconds );
			}
			else
			{
				// Rounds up to the hundredth first, so 61.234 gives 1:01.24 and 12.999 gives 0:13.00.
				int iHundredths = (int)CMath.Ceil( fSeconds * 100 );
				int iWholeSeconds = iHundredths / 100;
				int iMinutes = iWholeSeconds / 60;
				int iSeconds = iWholeSeconds % 60;
            
				// I liked my Java formatter here for some reason
				szBuffer = string.Format( "{0}:{1:D2}.{2:D2}", iMinutes, iSeconds, iHundredths % 100 );

			}
         }

		/// <summary>
		/// Same layout as the string version but written into a reused builder; the hundredths
		/// branch takes whole seconds by truncation and the hundredths by rounding up, so 61.234
		/// gives 1:01.24.
		/// </summary>
		public static void FormatTime( ref NTStringBuilder strb, float fSeconds, bool bHundredths )
        {
			if ( !bHundredths )
			{
				int iWholeSeconds = (int)CMath.Ceil( fSeconds );
				int iMinutes = iWholeSeconds / 60;
				int iSeconds = iWholeSeconds % 60;
            
				// Clears first because the builder is reused between calls.
				strb.Clear();
				strb.AppendNumber( iMinutes );
				strb.Append( ":" );
				strb.AppendNumber( iSeconds, 2 );
			}
			else
			{
				int iWholeSeconds = (int)fSeconds;
				int iMinutes = iWholeSeconds / 60;
				int iSeconds = iWholeSeconds % 60;

				int iHundredths = (int)CMath.Ceil( fSeconds * 100 ) % 100;
            
				strb.Clear();
				strb.AppendNumber( iMinutes );
				strb.Append( ":" );
				strb.AppendNumber( iSeconds, 2 );
				strb.Append( "." );
				strb.AppendNumber( iHundredths, 2 );
			}
         }
	}
}
