/*
 * Keeps local best scores for the online leaderboards and posts them one at a time through CStats.
 * UpdateScores raises the local scores from the game data and marks changed boards as out of sync.
 * Update runs each frame: it polls a post in flight and, when idle, starts the next post for an
 * out-of-sync board. Init must supply the game data before either method runs, because both read
 * it through a static reference.
 */
using TwoDeePSM;

namespace MiraFen
{
    public class CLeaderboardState
    {
        public int iLocalScore;
        public bool bInSync;

        public CLeaderboardState()
        {
            iLocalScore = 0;
            bInSync = true; // initial state, nothing to report
        }
    };

    public class CLeaderboards
    {
        public const int NumLeaderboards = (int)ELeaderboard.NUM_LEADERBOARDS;
        protected static CGameData s_pGameData = null;
        /// <summary>
        /// NUM_LEADERBOARDS means no post has started yet. During a post, this field names the
        /// board whose result is awaited.
        /// </summary>
        protected static ELeaderboard s_eCurrentLeaderboard = ELeaderboard.NUM_LEADERBOARDS;
        protected static bool s_bPosting = false;
        protected static float s_fRetryTimer = 0.0f;

        /// <summary>
        /// Indexed by ELeaderboard value; Update walks all five entries.
        /// </summary>
        public static string[] g_strLeaderboardIDS = new string[] { "TotalAcorns", "Year1Time", "Year2Time", "Year3Time", "Year4Time" };

        // --------------------------------------------------------------------
        public static void Init(CGameData pGameData)
        {
            s_pGameData = pGameData;
        }

        // --------------------------------------------------------------------
        public static void Update(float fTimeStep, bool bAllowPosting = true)
        {
            // The retry timer counts down every frame, even while a post is in flight, and never
            // goes below 0.
            s_fRetryTimer = CMath.Max(0.0f, s_fRetryTimer - fTimeStep);

            if (s_bPosting)
            {
                if (false == CStats.IsBusy())
                {
                    s_bPosting = false;

                    // On success, only the board named in s_eCurrentLeaderboard is marked in sync.
                    // A failure leaves it out of sync and holds off all posting for 15 seconds.
                    if (CStats.LastOperationSucceeded())
                    {
                        CLeaderboardState pState = s_pGameData.GetLeaderboardState(s_eCurrentLeaderboard);
                        pState.bInSync = true;
                    }
                    else
                    {
                        s_fRetryTimer = 15.0f; // try again in 15 seconds
                    }
                }
            }
            else if (true == bAllowPosting && s_pGameData.IsFullVersion() && CStats.IsAuthenticated() != false && CStats.IsBusy() == false)
            {
                if (s_fRetryTimer <= 0.0f)
                {
                    for (int i = 0; i < 5; ++i)
                    {
                        CLeaderboardState pState = s_pGameData.GetLeaderboardState((ELeaderboard)i);

                        // Once a report starts, the !s_bPosting test skips the remaining boards,
                        // so at most one post is in flight. The other boards are picked up on
                        // later updates after it completes.
                        if (!pState.bInSync && !s_bPosting)
                        {
                            int score = pState.iLocalScore;

                            // The total acorn board at index 0 posts even a score of 0; the time
                            // boards wait for a positive score.
                            if (i > 0 && score <= 0)
                            {
                                continue; // no score on this board yet
                            }

                            // If the report cannot start, posting stays off and the loop moves to
                            // the next board. This board stays out of sync and is tried again on a
                            // later update, with no retry delay.
                            if (CStats.ReportLeaderboardScore(g_strLeaderboardIDS[i], score))
                            {
                                s_bPosting = true;
                                s_eCurrentLeaderboard = (ELeaderboard)i;
                            }
                        }
                    }
                }
            }
        }

        // --------------------------------------------------------------------
        public static void UpdateScores()
        {
            int overall = s_pGameData.GetOverallTotalCollectedAcorns();

            // update total acorn leaderboard
            CLeaderboardState pBoard = s_pGameData.GetLeaderboardState(ELeaderboard.TotalAcorns);
            if (null != pBoard)
            {
                // The acorn score only rises: a lower overall count leaves the stored score and
                // sync flag unchanged.
                if (overall > pBoard.iLocalScore)
                {
                    pBoard.iLocalScore = overall;
                    pBoard.bInSync = false;
                }
            }

            // Covers the three boards from Year1Time on, reading clear times for indices 0 to 2.
            for (int i = 0; i < 3; ++i)
            {
                // update the year leaderboards

                pBoard = s_pGameData.GetLeaderboardState((ELeaderboard)((int)ELeaderboard.Year1Time + i));
                float timer = s_pGameData.GetTotalClearTime(i);

                // record the time in centiseconds
                if (timer > 0.0f)
                {
                    // Times are truncated to whole centiseconds, so 83.456 seconds becomes 8345. A
                    // lower time replaces the stored one. A stored 0 or less means no time yet, so
                    // any positive time is taken.
                    int score = (int)(timer * 100.0f);

                    if (score < pBoard.iLocalScore || pBoard.iLocalScore <= 0)
                    {
                        pBoard.iLocalScore = score;
                        pBoard.bInSync = false;
                    }
                }
            }
        }

        // --------------------------------------------------------------------
        public static string GetDebugStatusString()
        {
            return "";
        }
    };


};
