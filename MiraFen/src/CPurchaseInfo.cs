/*
 * Holds one purchasable item's display text, identifier, purchased flag and a timed message.
 */
using TwoDeePSM;

namespace MiraFen
{
  class CPurchaseInfo
  {
    public string szTitle;
    public string szDesc;
    public string szPrice;
    public EPeskyPurchase eID;
    public bool bPurchased;

    //message
    public float fMessageTimer;
    public string szMessage;
  }
}
