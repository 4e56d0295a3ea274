/*
 * Static Start, which takes a duration in milliseconds, and static Stop, both called without an
 * instance.
 */
namespace MiraFen
{
    class CRumble
    {
        public static void Start(int milliseconds)
        {
        }

        public static void Stop()
        {
        }
    }
}
