/*
 * Result of a product-list request: the error constructor marks failure and leaves Products null,
 * and the list constructor marks success and leaves Error null.
 */
using System;
using System.Collections.Generic;
using Prime31;

namespace Rebar {
	
	public class IAPProductListReceivedEventArgs : EventArgs {
		
		public IAPProductListReceivedEventArgs( string error ) {
			Success = false;
			Error = error;
		}
		
		public IAPProductListReceivedEventArgs( List<IAPProduct> products ) {
			Success = true;
			Products = products;
		}
		
		public bool Success { get; private set; }
		public List<IAPProduct> Products { get; private set; }
		public string Error { get; private set; }
		
	}
	
}
