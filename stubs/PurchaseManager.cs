// Stand-in for the store's billing: it sells nothing. It holds the store's product list (product id to localized
// price) that its starter fills, and answers "" for a product that it does not list.
using System.Collections.Generic;

public class PurchaseManager
{
	public static PurchaseManager Instance = new PurchaseManager();
	public Dictionary<string, string> products = new Dictionary<string, string>();

	public string GetPriceForProduct(string productId) { return products.TryGetValue(productId, out string price) ? price : ""; }
}
