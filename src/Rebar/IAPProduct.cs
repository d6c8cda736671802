/*
 * Wraps one Google Play SKU listing as a store-neutral product. The constructor copies the fields
 * from a GoogleSkuInfo once, and the read-only properties expose them afterwards. ParsedPrice
 * turns the price text into a decimal, and the GoogleSkuInfo property rebuilds a JSON object from
 * the stored values under Google's key names.
 */
using System;
using System.Globalization;
using Prime31;
using Rebar;
using Rebar.Util;

namespace Rebar {
	public class IAPProduct {

		/// <summary>
		/// Kept only so the GoogleSkuInfo property can rebuild the JSON. The value is in millionths
		/// of the currency unit, as Google reports it.
		/// </summary>
		long GooglePriceAmountMicros;
		string GoogleType;
	
		public IAPProduct( GoogleSkuInfo prod ) {
			ProductId = prod.productId;
			Title = prod.title;
			Price = prod.price;
			FormattedPrice = prod.price;
			Description = prod.description;
			CurrencyCode = prod.priceCurrencyCode;
			GoogleType = prod.type;
			GooglePriceAmountMicros = prod.priceAmountMicros;
		}
		
		public string ProductId { get; private set; }
		public string Title { get; private set; }
		public string Price { get; private set; }
		public string FormattedPrice { get; private set; }
		public string Description { get; private set; }
		public string CurrencyCode { get; private set; }
		/// <summary>
		/// A product exists only once the platform store has listed it, so it can be bought.
		/// </summary>
		public InAppPurchaseValidity Validity { get { return InAppPurchaseValidity.Valid; } }
		public decimal ParsedPrice {
			get {
				decimal d;
				// TryParse leaves d at 0 when the text cannot be parsed, so an unparsable price
				// reads as 0 instead of throwing.
				Decimal.TryParse(Price, NumberStyles.Any, CultureInfo.InvariantCulture, out d);
				return d;
			}
		}
		public string GoogleSkuInfo {
			get {
				var dict = new JSONObject();
				dict["title"] = Title;
				dict["price"] = Price;
				dict["type"] = GoogleType;
				dict["description"] = Description;
				dict["productId"] = ProductId;
				dict["price_currency_code"] = CurrencyCode;
				dict["price_amount_micros"] = GooglePriceAmountMicros.ToString();
				return dict.ToString();
			}
		}
		
		public override string ToString() {
			return string.Format("[IAPProduct[: productId: {0}, title: {1}, price: {2}, description: {3}, priceCurrencyCode: {4}]",
			                     ProductId, Title, Price, Description, CurrencyCode);
		}

	}

}
