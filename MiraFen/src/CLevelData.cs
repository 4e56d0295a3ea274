/*
 * Holds the state of one level run: total and collected counts for acorns, fruit, baby squirrels
 * and collectables, plus hit points, a countdown timer with par time and added time, a time-record
 * flag, and the player, exit and boss references. Init runs Reset and then loads the time limit
 * and par time for the game data's current level. Other code then bumps the counters, steps the
 * timer with DecTimer and reads the results through the getters.
 */
using TwoDeePSM;

namespace MiraFen
{
    public class CLevelData
    {
        protected int m_iTotalCollectables;
        protected int m_iCollectedCollectables;
        protected int m_iTotalAcorns;
        protected int m_iCollectedAcorns;
        protected int m_iTotalBabySquirrels;
        protected int m_iCollectedBabySquirrels;
        protected int m_iTotalFruit;
        protected int m_iCollectedFruit;
        protected int m_iDamageCount;
        protected int m_iHitpoints;
        protected float m_fLevelTime;
        protected float m_fParTime;
        protected float m_fCurrentTime;
        protected float m_fTotalTimePenalties;
        protected bool m_bAcornRecord;
        protected bool m_bTimeRecord;
        protected float m_fAddedTime;
        protected CPlayerEntity m_Player;
        protected CExitEntity m_Exit;
        protected CEntity m_Boss;
        protected SVector2D m_vSpawnPos;

        public CLevelData()
        {
            Reset();
        }

        /// <summary>
        /// Returns counters, times and flags to their start values, with 3 hit points and no entity
        /// references. The spawn position is not touched here; only SetPlayer sets it.
        /// </summary>
        public void Reset()
        {
            m_iTotalCollectables = 0;
            m_iCollectedCollectables = 0;
            m_iTotalAcorns = 0;
            m_iCollectedAcorns = 0;
            m_iTotalBabySquirrels = 0;
            m_iCollectedBabySquirrels = 0;
            m_iTotalFruit = 0;
            m_iCollectedFruit = 0;
            m_iDamageCount = 0;
            m_iHitpoints = 3;
            m_fLevelTime = 0.0f;
            m_fParTime = 0.0f;
            m_fCurrentTime = 0.0f;
            m_fTotalTimePenalties = 0.0f;
            m_fAddedTime = 0.0f;
            m_bAcornRecord = false;
            m_bTimeRecord = false;
            m_Player = null;
            m_Exit = null;
            m_Boss = null;
        }

        public void Init(CGameData gameData)
        {
            Reset();

            int curLevel = gameData.GetCurrentLevel();

            // The countdown starts from the level's time limit.
            m_fCurrentTime = gameData.GetLevelTimeLimit(curLevel);
            m_fParTime = gameData.GetLevelParTime(curLevel);
        }

        /// <summary>
        /// Subtracts the step and holds the timer at zero. For example, 0.5 minus a step of 1.0
        /// ends at 0, not -0.5, and IsTimeOut then reports true.
        /// </summary>
        public void DecTimer(float fTimeStep)
        {
            m_fCurrentTime -= fTimeStep;

            // a negative timer is annoying! Looks like a bug
            if (m_fCurrentTime < 0.0f)
            {
                m_fCurrentTime = 0.0f;
            }
        }


        // ------------------------------------------------------------------------
        public void SetPlayer(CPlayerEntity player)
        {
            // The player must not be null, because its position is read at once. The position at
            // the time of this call is what GetPlayerSpawnPos returns.
            m_Player = player;
            m_vSpawnPos = player.GetPosition(); // save for respawn
        }

        // ------------------------------------------------------------------------
        public void SetExit(CExitEntity exit)
        {
            m_Exit = exit;
        }

        // ------------------------------------------------------------------------
        public void SetBoss(CEntity boss)
        {
            m_Boss = boss;
        }

        // ------------------------------------------------------------------------
        public void IncTotalAcorns()
        {
            // Each increment adds one. Nothing keeps a collected count at or below its total.
            m_iTotalAcorns++;
        }
        public void IncTotalCollectables()
        {
            m_iTotalCollectables++;
        }
        public void IncTotalBabySquirrels()
        {
            m_iTotalBabySquirrels++;
        }
        public void IncCollectedAcorns()
        {
            m_iCollectedAcorns++;
        }
        public void IncCollectedCollectables()
        {
            m_iCollectedCollectables++;
        }
        public void IncCollectedBabySquirrels()
        {
            m_iCollectedBabySquirrels++;
        }
        public void IncTotalFruit()
        {
            m_iTotalFruit++;
        }
        public void IncCollectedFruit()
        {
            m_iCollectedFruit++;
        }

        // ------------------------------------------------------------------------
        public int GetCollectedAcorns()
        {
            return m_iCollectedAcorns;
        }
        public int GetTotalAcorns()
        {
            return m_iTotalAcorns;
        }
        public int GetCollectedFruit()
        {
            return m_iCollectedFruit;
        }
        public int GetTotalFruit()
        {
            return m_iTotalFruit;
        }
        public int GetCollectedBabySquirrels()
        {
            return m_iCollectedBabySquirrels;
        }
        public int GetTotalBabySquirrels()
        {
            return m_iTotalBabySquirrels;
        }

        // ------------------------------------------------------------------------
        public CPlayerEntity GetPlayer()
        {
            return m_Player;
        }
        public CExitEntity GetExit()
        {
            return m_Exit;
        }
        public CEntity GetBoss()
        {
            return m_Boss;
        }

        // ------------------------------------------------------------------------
        public SVector2D GetPlayerSpawnPos()
        {
            return m_vSpawnPos;
        }

        // ------------------------------------------------------------------------
        public float GetTimer()
        {
            return m_fCurrentTime;
        }

        // ------------------------------------------------------------------------
        public float GetAddedTime()
        {
            return m_fAddedTime;
        }

        // ------------------------------------------------------------------------
        public bool IsTimeOut()
        {
            // Also true at exactly zero, which is where DecTimer holds an expired timer.
            return m_fCurrentTime <= 0.0f;
        }

        // ------------------------------------------------------------------------
        public void AddTime(float fTime)
        {
            // Raises the running countdown and adds the same amount to the added-time sum that
            // GetAddedTime returns; Reset clears both.
            m_fCurrentTime += fTime;
            m_fAddedTime += fTime;
        }

        // ------------------------------------------------------------------------
        public void FlagTimeRecord()
        {
            m_bTimeRecord = true;
        }
        public bool IsTimeRecord()
        {
            return m_bTimeRecord;
        }

        // ------------------------------------------------------------------------
        public void AddHitPoint()
        {
            // Hit points have no upper or lower bound. Starting at 3, three DecHitPoints calls
            // give 0 and a fourth gives -1.
            m_iHitpoints++;
        }
        public void DecHitPoints()
        {
            m_iHitpoints--;
        }
        public int GetHitPoints()
        {
            return m_iHitpoints;
        }
    };
}
