/*
 * Ways a level attempt can fail, from dying to running out of time.
 */
namespace MiraFen
{
    public enum EFailure
    {
        Dead,
        Drowned,
        BossWon,
        TimeUp
    }
}
