/*
 * Mutable float rectangle holding position and size; the parameterless constructor makes a unit
 * square at the origin.
 */
namespace TwoDeePSM
{
	public class Rect
	{
		public float X;
		public float Y;
		public float Width;
		public float Height;

		public Rect()
		{
			Y = X = 0.0f;
			Height = Width = 1.0f;
		}

		public Rect(float x, float y, float width, float height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}
	}
}
