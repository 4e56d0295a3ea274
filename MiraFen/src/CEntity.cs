using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Graphics;

using TwoDeePSM;

namespace MiraFen
{
	/// <summary>
	/// Base for level objects: a world position, collision bounds as offsets from that position,
	/// and links to the manager and to other entities.
	/// </summary>
	public class CEntity
	{		  

		protected EEntityTypeID		m_eEntityType;		// enum to identify the type of entity
		protected SVector2D			m_vPos;				// the entity's current position in the level
		protected float				m_fVisCheckRadius;	// max distance from the corner of the screen that we should do vis check for. ie entities closer to the player will always update
		protected bool				m_bVisCheck;		// whether we check if the entity is on screen or not
		protected float				m_fDeSync;			// to randomize absolute time
		protected bool				m_bIsEnemy;			// pickups and things like that have their own entity class to identify them
		protected CCollisionRect	m_Bounds;			// bounds for collision detection
		public  CEnemy				m_Enemy = null;

		public virtual void Init()
		{
		}

		public virtual void PreUpdate( float fTimeStep )
		{
		}

		public virtual bool Update( float fTimeStep )
		{
			return true;
		}

		public virtual void Render()
		{
		}

		public virtual void RenderLate()
		{
		}

		public virtual void AdjustAttachedPickup( ref SVector2D rvPos, ref float rfRot )
		{
		}

		protected CEntityInstanceData	m_InstanceData = null;
		public CEntityManager			m_Manager = null;
		public CEntity					m_Prev = null;			// linked list
		public CEntity					m_Next = null;
		public CEntity					m_LinkTarget = null;

		/// <summary>
		/// The constructor registers the entity with the manager, so mgr must not be null. Without
		/// instance data, the position stays at its default.
		/// </summary>
		public CEntity(CEntityManager mgr, CEntityInstanceData inst)
		{
			m_fVisCheckRadius = 0.0f;
			m_Manager = mgr;
			m_bIsEnemy = false;
			// A per-entity time offset of up to 3, so entities of the same type do not animate in
			// lockstep.
			m_fDeSync = CMath.RandomFloat() * 3.0f;
			m_Bounds = new CCollisionRect();

			if (inst != null)
			{
				m_InstanceData = inst;
				m_vPos = m_InstanceData.GetPos();
			}

			// add ourselves to the manager
			m_Manager.AddEntity( this );
		}

		public virtual void DebugRender()
		{
			uint color = 0xffb0b000;
			CRenderBuffer rb = m_Manager.GetSceneRenderBuffer(0);
			rb.DrawAABB( m_vPos + new SVector2D(m_Bounds.fX0, m_Bounds.fY0), m_vPos + new SVector2D(m_Bounds.fX1, m_Bounds.fY1), color, 0.0f );
		}

		// Rect-Rect collision test between this entity and another entity

		public bool CollisionTest( CEntity ent )
		{
			SVector2D vPos = ent.GetPosition();
			CCollisionRect bounds = ent.GetCollisionBounds();

			// Touching edges count as a hit, because only strict separation returns false.
			if( m_vPos.fX + m_Bounds.fX1 < vPos.fX + bounds.fX0 ) return false;
			if( m_vPos.fX + m_Bounds.fX0 > vPos.fX + bounds.fX1 ) return false;
			if( m_vPos.fY + m_Bounds.fY1 < vPos.fY + bounds.fY0 ) return false;
			if( m_vPos.fY + m_Bounds.fY0 > vPos.fY + bounds.fY1 ) return false;
			return true;
		}

		protected float GetAbsoluteTime()
		{
			return m_Manager.GetAbsoluteTime() + m_fDeSync;
		}

		public virtual int GetUpdatePriority()
		{
			return 100;
		}

		public void ResolveLinks() 
		{
			if ( m_InstanceData != null )
			{
				int iLinkUID = m_InstanceData.GetLinkUID();
				// A link UID of 0 or below means no link and clears any earlier target.
				if ( iLinkUID > 0 )
				{
					// find target of the link, and store it in our member
					m_LinkTarget = m_Manager.FindEntityByUID( iLinkUID );
				}
				else
				{
					m_LinkTarget = null;
				}
			}
		}

		/// <summary>
		/// All four arguments are positive distances from the position. Left and up are stored
		/// negated, so e.g. (10, 10, 20, 0) gives x from -10 to 10 and y from -20 to 0.
		/// </summary>
		protected void SetCollisionBounds( float fLeft, float fRight, float fUp, float fDown )
		{
			m_Bounds.fX0 = -fLeft;
			m_Bounds.fX1 = fRight;
			m_Bounds.fY0 = -fUp;
			m_Bounds.fY1 = fDown;
		}

		public SVector2D GetPosition()
		{
			return( m_vPos );
		}

		public void SetPosition( SVector2D vPos )
		{
			m_vPos = vPos;
		}

		// Accessors
		public virtual bool IsEnemy()
		{
			return m_bIsEnemy;
		}

		public CEntityManager GetManager()
		{
			return m_Manager;
		}

		public void SetTypeID( EEntityTypeID eType )
		{
			m_eEntityType = eType;
		}

		public EEntityTypeID GetTypeID()
		{
			return m_eEntityType;
		}

		public void SetVisCheck( Boolean bVal )
		{
			m_bVisCheck = bVal;
		}

		public Boolean GetVisCheck()
		{
			return m_bVisCheck;
		}

		public float GetVisCheckRadius()
		{
			return m_fVisCheckRadius;
		}

		public CCollisionRect GetCollisionBounds()
		{
			return m_Bounds;
		}

		public CEntityInstanceData GetInstanceData()
		{
			return m_InstanceData;
		}

		public CEntity GetLinkTarget()
		{
			return m_LinkTarget;
		}

		public void SetEnemy( bool bEnemy )
		{
			m_bIsEnemy = bEnemy;
		}

		public int GetUID()
		{
			if ( m_InstanceData != null )
			{
				return m_InstanceData.GetUID();
			}
			// -1 marks an entity created without instance data.
			return -1;
		}
	}
}
