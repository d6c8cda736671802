/*
 * Checks a Google Play purchase by verifying its original JSON against its signature with the
 * public key from InAppPurchaseDatabase. The outcome goes to optional callbacks. At most one of
 * them runs, synchronously, and failures carry a short reason.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Rebar.Config;
using Rebar.Util;

namespace Rebar {
	
	public static class SignatureVerificator {
		
		public static void VerifyPurchase( IAPPurchase purchase, Action onSuccess, Action<string> onFailure ) {
			// Only the GooglePurchase constructor of IAPPurchase sets these two values.
			var purchaseData = purchase.GoogleOriginalJSON;
			var signature = purchase.GoogleSignature;
			var data = Encoding.UTF8.GetBytes( purchaseData );

			// 1. Decode the Base64 encoded public key from the Google Console
			byte[] encodedKey = Convert.FromBase64String(InAppPurchaseDatabase.PublicKey);
			
			byte[] encodedSignature;
			try{
				// Malformed Base64 in the signature ends in onFailure instead of an exception.
				encodedSignature = Convert.FromBase64String( signature );
			} catch (FormatException ) {
				if (onFailure != null)
					onFailure("Could not verify purchase from corrupt signature");
				return;
			}
			
			// Receipt must be a minimum lenth
			if (purchase.Receipt.Length <100) {
				if (onFailure != null) {
					onFailure("Could not verify purchase from receipt");
				}
				return;
			}
			
			
			// 3. Verify the Signature ("SHA1withRSA")
			bool encodedVerify = EncryptionUtil.VerifyGPGIABSignature(data, encodedSignature, encodedKey);
			if ( !encodedVerify ) {
				if (onFailure != null) {
					onFailure("Could not verify purchase from signature");
				}
				return;
			}
			
			if (onSuccess != null)
				onSuccess();
		}
		
	}

}
