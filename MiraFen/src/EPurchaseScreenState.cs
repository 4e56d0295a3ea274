namespace MiraFen
{
    /// <summary>
    /// States of the purchase screen.
    /// </summary>
    enum EPurchaseScreenState
    {
		StartQuery,			//Kick	off	the	price	query	
		Querying,			//Get	back	item	price	
		Offline,			//	We	are	not	online!	
		DisplayPurchases,	//Show	item	data	
		Purchasing			//Buying	stuff	via	the	store		
    }
}
