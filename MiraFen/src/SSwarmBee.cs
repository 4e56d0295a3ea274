using TwoDeePSM;
namespace MiraFen
{
public struct SSwarmBee
{
     /// <summary>
     /// Orbit settings for one bee in a swarm.
     /// </summary>
     public float m_fScale;
     public float m_fMajorAngleSpeed;
     public float m_fMinorAngleSpeed;

     public float m_fMajorAngle;
     public float m_fMinorAngle;

     public float m_fMajorRadius;
     public float m_fMinorRadius;
     public float m_fSpawnTimer;
     public float m_fAttackTimer;

     /// <summary>
     /// Used to store the position of the bee for lerping between the last and current position for rendering.
     /// </summary>
     public SVector2D m_vLerpPos;

     /// <summary>
     /// Reference	to	a	bee	entity	to	control
     /// </summary>
     public CBeeEntity m_rBee;
}
}
