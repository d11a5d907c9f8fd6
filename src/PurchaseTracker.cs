/*
 * Keeps a static list of purchases and stores it as text under the user data key "purchases"
 * through ParseManager.user. The text has the form "$<total> (<item>,<item>)", and each item is
 * "$<price> - <title>". Once the data has loaded, Init parses that text and replaces the list with
 * it. AddPurchase appends an entry and writes the whole list back.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

public class PurchaseTracker :MonoBehaviour {
	public class PurchaseStat {
		public double Price;
		public string Currency;
		public string Title;
		
		public PurchaseStat() {
			this.Price = 0;
			this.Currency = "USDd";
			this.Title = string.Empty;
		}
		
		public PurchaseStat(double price, string currency, string title) {
			this.Price = price;
			this.Currency = currency;
			this.Title = title;
		}
		
		/// <summary>
		/// Currency is not written: price 4.99 with title "2000 Coins" becomes "$4.99 - 2000
		/// Coins".
		/// </summary>
		public string SerializePurchase() {
			StringBuilder retVal = new StringBuilder();
			retVal.Append("$");
			retVal.Append(Price.ToString(CultureInfo.InvariantCulture));
			retVal.Append(" - ");
			retVal.Append(Title);
			return retVal.ToString ();
		}
		
		public void DeserializePurchase(string data) {
			Match m = Regex.Match(data, @"\$(.*) - (.*)");
			int cont = 0;
			// Group 0 is the whole match, so the counter skips it; group 1 is the price and group
			// 2 is the title. A price that fails to parse leaves Price at 0.
			foreach (Group group in m.Groups) {
				if (cont == 1) {
					double.TryParse(group.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out Price);
				} else if(cont == 2) {
					this.Title = group.Value;
				}
				cont++;
			}
		}
	}
	
	/// <summary>
	/// Static, so every instance shares it; each parse clears it first.
	/// </summary>
	private static List<PurchaseStat> _purchases = new List<PurchaseStat>();
	private static bool _initialized = false;
	
	static public void Init() {
		// Without loaded data, Init returns and leaves the list as it is.
		if (!ParseManager.user.isDataLoaded) {
			return;
		}
		
		ParseFromUserData(ParseManager.user.GetData<string>("purchases"));
	}
	
	static protected void ParseFromUserData(string data) {
		_purchases.Clear();
		
		if (string.IsNullOrEmpty(data)){
			data = string.Empty;
		}
		
		// Only the text inside the parentheses is kept, so the stored total is not read back; it
		// is recomputed on the next save. Null or empty data matches nothing, which gives an empty
		// group and an empty list.
		Match m = Regex.Match(data,@".*\((.*)\)");
		
		string inParenthesesValue = m.Groups[1].Value;
		
		string[] items = inParenthesesValue.Split(',');
		
		foreach (string sItem in items) {
			if (string.IsNullOrEmpty(sItem)){
				continue;
			}
			
			PurchaseStat purchase = new PurchaseStat();
			purchase.DeserializePurchase(sItem);
			_purchases.Add(purchase);
		}
	}
	
	static public void AddPurchase(double price, string currency, string title) {
		_purchases.Add(new PurchaseStat(price, currency,title));
		
		TryToSaveAll();
	}
	
	static protected void TryToSaveAll() {
		string text = SerializeAll();

		ParseManager.user.SetData("purchases",text);
		ParseManager.user.SaveUserData(true, null);
	}
	
	protected static string SerializeAll() {
		double purchasesTotal = 0;
		StringBuilder items = new StringBuilder();
		
		// Prices 1.5 and 2 with titles A and B build "$3.5 ($1.5 - A,$2 - B)", and an empty list
		// gives "$0 ()". The total is formatted in the current culture, while each price uses the
		// invariant culture.
		for(int i = 0, count = _purchases.Count; i < count; ++i) {
			PurchaseStat purchase = _purchases[i];
			
			purchasesTotal += purchase.Price;
			if (i > 0) {
				items.Append(",");
			}
			items.Append(purchase.SerializePurchase());
		}
		
		StringBuilder dolPart = new StringBuilder();
		
		dolPart.Append("$");
		dolPart.Append(purchasesTotal);
		
		dolPart.Append(" (");
		items.Insert(0,dolPart.ToString ());
		items.Append(")");
		
		return items.ToString();
	}
	/// <summary>
	/// Self-check of the stored format: a sample purchase written and read back must keep its price
	/// and title. The purchase list is left untouched; a mismatch is only logged.
	/// </summary>
	static public void Test() {
		PurchaseStat sample = new PurchaseStat(4.99, "USD", "2000 Coins");
		PurchaseStat readBack = new PurchaseStat();
		readBack.DeserializePurchase(sample.SerializePurchase());
		
		if (readBack.Price != sample.Price || readBack.Title != sample.Title) {
			Debug.LogError("PurchaseTracker.Test() - purchase format does not read back: " + sample.SerializePurchase());
		}
	}
	
	#region Load
	/// <summary>
	/// Polls once per frame until the user data is loaded, then calls Init.
	/// </summary>
	System.Collections.IEnumerator WaitDataLoadAndInit() {
		while (!ParseManager.user.isDataLoaded) {
			yield return null;
		}
		
		Init();
	}
	#endregion

	private void Start() {
        StartCoroutine(WaitDataLoadAndInit());
	}
}
