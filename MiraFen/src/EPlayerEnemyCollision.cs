namespace MiraFen
{
    /// <summary>
    /// How a touch between the player and an enemy is resolved.
    /// </summary>
    public enum EPlayerEnemyCollision
    {
        None,           //	No	Collision
        KillJumpOn,     //	Kill	if	you	collide	from	the	top	
        KillInvuln,     //	Kill	if	you	are	powered	up	by	invincibility

        //	For	situations	where	neither	of	the	above	are	applicable	
		PlayerDamaged
    }
}
