/*
 * Tracks whether the full version is owned, through the platform's InAppPurchaseDialog. Main calls
 * Init once and then Update every frame. Update requests product info, waits for the dialog to go
 * idle, and then marks the full version owned if any product's ticket is valid. Purchase starts a
 * buy of the single product ID, and later Updates finish pending purchases and re-read that
 * product's ticket.
 */
using Sce.PlayStation.Core.Services;


namespace MiraFen
{
    public class TrialMode
    {
        /// <summary>
        /// Returns the cached busy flag that Update syncs on state changes, not the dialog's live
        /// value.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return m_bIsBusy;
            }
        }

        public InAppPurchaseDialog Dialog
        {
            get
            {
                return m_Dialog;
            }
        }

        public bool IsFullVersion()
        {
			return m_bIsFullVersion;
        }

        /// <summary>
        /// Starts true. Only UpdateTrialState can set it false, and the Finished state only ever
        /// sets it true.
        /// </summary>
        private bool m_bIsFullVersion = true;
        private InAppPurchaseDialog m_Dialog;
        private string m_ID = "LA0003";
        private DialogState m_eState;
        private bool m_bIsBusy;

        public TrialMode()
        {
            
        }
        
        public void Purchase()
        {
            // Needs Init first. Does nothing if the full version is owned or the product's ticket
            // is already valid.
            if(!m_bIsFullVersion && !m_Dialog.ProductList[m_ID].IsTicketValid)
            {
                m_Dialog.Purchase(m_ID);
                m_bIsBusy = true;
                m_eState = DialogState.Purchasing;
            }
        }
        
        public void Init()
        {
            m_Dialog = new InAppPurchaseDialog();
            m_eState = DialogState.Start;
        }
        
        public void Update()
        {
            switch (m_eState)
            {
                case DialogState.Start:
                    if (!m_bIsBusy)
                    {
                        GetProductInfo();
                        m_bIsBusy = true;
                        m_eState = DialogState.Querying;
                    }
                    break;
                case DialogState.Querying:
                    // m_bIsBusy was set true at Start, so this fires as soon as the dialog reports
                    // not busy.
                    if (m_bIsBusy != m_Dialog.IsBusy)
                    {
                        m_bIsBusy = m_Dialog.IsBusy;
                        m_eState = DialogState.Finished;
                    }
                    break;
                case DialogState.Finished:
                    if (m_bIsBusy != m_Dialog.IsBusy)
                    {
                        m_bIsBusy = m_Dialog.IsBusy;
                    }

                    // The product list is read only while idle, and one valid ticket is enough to
                    // unlock.
                    if (!m_bIsBusy)
                    {
                        foreach (var entry in m_Dialog.ProductList)
                        {
                            if (entry.IsTicketValid)
                            {
                                m_bIsFullVersion = true;
                            }
                        }
                    }
                    break;
                case DialogState.Purchasing:
                    // When the dialog's busy flag flips, the ticket for m_ID is re-read and the
                    // state returns to Finished.
                    if (m_bIsBusy != m_Dialog.IsBusy)
                    {
                        m_bIsBusy = m_Dialog.IsBusy;
                        UpdateTrialState();
                        m_eState = DialogState.Finished;
                    }
                    break;
            }
            // Runs in every state, so a pending purchase is completed and ownership refreshed as
            // soon as the dialog reports it.
            if(m_Dialog.IsBusy && m_Dialog.PendingPurchase)
            {
               m_Dialog.FinishPurchase(); 
               UpdateTrialState();
            }
        }

        private void UpdateTrialState()
        {
            m_bIsFullVersion = m_Dialog.ProductList[m_ID].IsTicketValid;
        }

        private void GetProductInfo()
        {

            string[] productIds = new string[1];
            productIds[0] = m_ID;

            // Starts the query that the Querying state waits on by polling IsBusy.
            m_Dialog.GetProductInfo(null);
            
            
        }
    }
}
