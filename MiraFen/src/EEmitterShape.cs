/*
 * Shapes an emitter can take; Circle, valued 0, is the only member.
 */
namespace MiraFen
{
    public enum EEmitterShape
    {
        Circle
    }
}
