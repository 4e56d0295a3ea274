/*
 * An entity with no behaviour beyond CEntity; construction goes straight to the base.
 */
using TwoDeePSM;

namespace MiraFen
{
    public class CMarkerEntity : CEntity
    {
        public CMarkerEntity(CEntityManager mgr, CEntityInstanceData inst) : base(mgr,inst)
        {

        }
    }
}
