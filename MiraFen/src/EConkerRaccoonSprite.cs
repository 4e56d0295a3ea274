/*
 * Conker raccoon sprite parts: the first six of ERaccoonSprite, without Peashooter.
 */
namespace MiraFen {
    public enum EConkerRaccoonSprite
    {
        Body,
        Tail,
        FrontArm,
        Arm,
        Eyes,
        BlinkEyes,
		Count,
    }
}
