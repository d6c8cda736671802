/*
 * Unity component that asks an Android Java class to register app lifecycle callbacks.
 */
using UnityEngine;

public class ChartboostUnityAdMobMediationEventForwarder : MonoBehaviour {
	private void DoInitialization() {
		// The using block releases the Java class reference after the static call.
		using ( AndroidJavaClass jc = new AndroidJavaClass( "com.valdarel.chartboost.ChartboostUnityAdMobMediationEventForwarder" ) ) {
			jc.CallStatic( "registerAppLifecycleCallbacks" );
		}
	}
}
