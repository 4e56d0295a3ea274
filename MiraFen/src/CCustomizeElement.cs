/*
 * Plain data record for one customisation item. It holds the slot it occupies, a name, a sprite
 * index with X and Y offsets, several flags and an unlock threshold; the constructor copies each
 * argument unchanged into the matching public field.
 */
using TwoDeePSM;

namespace MiraFen
{
	public class CCustomizeElement
	{
		public CCustomizeElement( int iUnlockAt, ECustomizeSlot eSlot, string strName, bool bOverlay, int iSprite, float fXO, float fYO,
								  bool bRigid, bool bRemoveWithHat, bool bRemoveWithMask )
		{
			this.iUnlockAt		 = iUnlockAt;
			this.eSlot			 = eSlot;
			this.strName		 = strName;
			this.bOverlay		 = bOverlay;
			this.iSprite		 = iSprite;
			this.fXO 			 = fXO;
			this.fYO			 = fYO;
			this.bRigid			 = bRigid;
			this.bRemoveWithHat  = bRemoveWithHat;
            this.bRemoveWithMask = bRemoveWithMask;
		}

		public int				iUnlockAt;
		public ECustomizeSlot	eSlot;
		public string			strName;
		public bool  			bOverlay;
		public int				iSprite;
		public float 			fXO;
		public float 			fYO;
		public bool 			bRigid;
        public bool             bRemoveWithHat;
        public bool             bRemoveWithMask;
	}
}
