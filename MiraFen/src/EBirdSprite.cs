/*
 * Bird sprite parts, including its egg; Count is 10.
 */
namespace MiraFen
{
    public enum EBirdSprite
    {
		Body,
        Beret,
		Eyes,
        EyesBlink,
		Pupils,
		Wing,
		WingBlur,
		BeakClosed,
		BeakOpen,
		Egg,
    	Count
    }
}
