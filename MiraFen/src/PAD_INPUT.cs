namespace MiraFen
{
	/// <summary>
	/// Pad inputs a button answers to, passed in its flags. Only CIRCLE, the back key, has a
	/// bit (BackButton); touch and the other keys need none, so they are 0.
	/// </summary>
	public class PAD_INPUT
	{
		public const int TOUCH_DOWN = 0, CROSS = 0, SQUARE = 0, TRIANGLE = 0, START = 0, LEFT = 0, RIGHT = 0;
		public const int CIRCLE = (int)EUIButtonFlags.BackButton;
	}
}
