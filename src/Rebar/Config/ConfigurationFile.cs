using System;
using System.Collections.Generic;
using System.Globalization;
using Rebar.Util;

namespace Rebar.Config {

	/// <summary>
	/// A game configuration: the inventory, store and expirable item databases and a table of named
	/// values. A value is a number, a truth value or a string holding an expression, which is
	/// evaluated with the caller's context on every read.
	/// </summary>
	public abstract class ConfigurationFile {

		public static ConfigurationFile Instance { get; set; }

		public InventoryItemDatabase Inventory { get; private set; }
		public StoreItemDatabase Store { get; private set; }
		public ItemDatabase<ExpirableItem> Expirables { get; private set; }

		Dictionary<string, object> values = new Dictionary<string, object>();

		protected ConfigurationFile() {
		}

		protected ConfigurationFile(Dictionary<string, object> root) {
			Load(root);
		}

		protected virtual void Load(Dictionary<string, object> root) {
			Inventory = new InventoryItemDatabase(root.GetList("inventory"), this);
			Expirables = new ItemDatabase<ExpirableItem>(root.GetList("expirables"), this);
			Store = new StoreItemDatabase(root.GetList("store"), this);
			values = root.GetChildDictionary("values") ?? new Dictionary<string, object>();
		}

		public virtual void Unload() {
			Inventory.Unload();
			Expirables.Unload();
			Store.Unload();
		}

		/// <summary>
		/// An unknown key, or an expression that does not parse, gives defaultValue.
		/// </summary>
		public double GetValue(string key, EvaluatorVariables context = null, double defaultValue = 0) {
			object value;
			if (key == null || !values.TryGetValue(key, out value) || value == null) {
				return defaultValue;
			}
			if (value is string) {
				IEvaluatorExpression<double> expression = ExpressionParser.ParseInfixToExpression<double>((string)value, true);
				return expression == null ? defaultValue : expression.GetValue(context);
			}
			if (value is bool) {
				return (bool)value ? 1 : 0;
			}
			return Convert.ToDouble(value, CultureInfo.InvariantCulture);
		}

		public int GetIntValue(string key, EvaluatorVariables context = null, int defaultValue = 0) {
			return (int)Math.Round(GetValue(key, context, defaultValue));
		}

		public bool GetBoolValue(string key, EvaluatorVariables context = null, bool defaultValue = false) {
			return GetValue(key, context, defaultValue ? 1 : 0).IsNonZero();
		}

		/// <summary>
		/// The stored text as it is (not evaluated); a number reads in invariant culture.
		/// </summary>
		public string GetStringValue(string key, EvaluatorVariables context = null, string defaultValue = null) {
			object value;
			if (key == null || !values.TryGetValue(key, out value) || value == null) {
				return defaultValue;
			}
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}
	}
}
