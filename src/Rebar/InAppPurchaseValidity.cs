/*
 * Whether an in-app purchase was judged valid; Invalid is the default value.
 */
namespace Rebar {
	public enum InAppPurchaseValidity {
		Invalid,
		Valid
	}
}
