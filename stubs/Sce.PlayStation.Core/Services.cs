// Stands in for the PlayStation Mobile SDK store: every request completes at once and nothing is paid for.
using System.Collections;
using System.Collections.Generic;
using Sce.PlayStation.Core.Environment;

namespace Sce.PlayStation.Core.Services
{
	public class InAppPurchaseProduct
	{
		public string Label { get; internal set; }
		public string Name { get; internal set; }
		public string Price { get; internal set; }
		public bool IsTicketValid { get; internal set; }
	}

	public class InAppPurchaseProductList : IEnumerable<InAppPurchaseProduct>
	{
		internal List<InAppPurchaseProduct> m_products = new List<InAppPurchaseProduct>();

		public int Count { get { return m_products.Count; } }
		public InAppPurchaseProduct this[int index] { get { return m_products[index]; } }
		public InAppPurchaseProduct this[string label] { get { return m_products.Find(p => p.Label == label) ?? throw new KeyNotFoundException(label); } }

		public IEnumerator<InAppPurchaseProduct> GetEnumerator() { return m_products.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public class InAppPurchaseDialog
	{
		// Shared by every dialog, as the store's record is.
		static InAppPurchaseProductList s_products = new InAppPurchaseProductList { m_products =
		{
			new InAppPurchaseProduct { Label = "LA0001", Name = "Unlock All Levels", Price = "$0.99" },
			new InAppPurchaseProduct { Label = "LA0002", Name = "Costumes", Price = "$0.99" },
			new InAppPurchaseProduct { Label = "LA0003", Name = "Full Game", Price = "$2.99" },
		} };

		public CommonDialogState State { get; private set; }
		public CommonDialogResult Result { get; private set; }
		public InAppPurchaseProductList ProductList { get { return s_products; } }
		public bool IsProductInfoComplete { get; private set; }
		public bool IsTicketInfoComplete { get; private set; }
		public bool IsBusy { get { return false; } }
		public bool PendingPurchase { get { return false; } }

		public void GetProductInfo(string[] labels) { IsProductInfoComplete = true; Finish(CommonDialogResult.OK); }
		public void GetTicketInfo() { IsTicketInfoComplete = true; Finish(CommonDialogResult.OK); }
		public void Purchase(string label) { Finish(CommonDialogResult.Canceled); }
		public void FinishPurchase() { }

		void Finish(CommonDialogResult result) { Result = result; State = CommonDialogState.Finished; }

		// For tests only: marks a product as paid for. Nothing in the program calls it.
		public static void MarkPaidForTest(string label) { s_products[label].IsTicketValid = true; }
		// For tests only: marks every product unpaid again, as the store starts.
		public static void ResetForTest() { foreach (InAppPurchaseProduct p in s_products) p.IsTicketValid = false; }
	}
}
