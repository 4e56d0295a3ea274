/*
 * A power-up's timer and visibility, plus its discard animation's timer, flip and position.
 */
using TwoDeePSM;

namespace MiraFen
{
public struct SPowerUp
{
	public float fTimer;
	public bool bVisible;
	public float fDiscardTimer;
	public float fDiscardFlip;
	public SVector2D vDiscardPos;
};

}
