/*
 * Compares the running Android package's signing certificate against a stored hash and certificate
 * string, and quits the application when they differ. It reaches the PackageManager through
 * Unity's current activity, requests package info with signatures, and decrypts both stored values
 * with HelperMethods before comparing them.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

[System.Serializable]
public class CheckSignature : MonoBehaviour
{
	public static void  CheckSignatures (){
		ObscuredString signedStr= HelperMethods.obsCertSig;
		ObscuredString hashStr=  HelperMethods.obsCertHash;
		// Retrieve the PackageManager and package name:
		AndroidJavaClass jclass =  new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jobject = jclass.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaObject PM = jobject.Call<AndroidJavaObject> ("getPackageManager");
		string packageName = jobject.Call<string> ("getPackageName");

		// Retrieve the package info plus signatures:
		int GET_SIGNATURES = 0x00000040; // PackageManager.GET_SIGNATURES
		// The 0x40 flag is what makes getPackageInfo fill the signatures array used below.
		AndroidJavaObject packageInfo = PM.Call<AndroidJavaObject> ("getPackageInfo",packageName,GET_SIGNATURES);
		AndroidJavaObject[] signatures = packageInfo.Get<AndroidJavaObject[]>("signatures");
		for (int i = 0; i < signatures.Length; i++){ 
			Debug.Log("signature = "+signatures[i].Call<string>("toCharsString")); 
			// The hash is logged as uppercase hex via ToString("X"), the same form the decrypted
			// stored hash must equal.
			Debug.Log("signature hash = "+ signatures[i].Call<int> ("hashCode").ToString("X")); 

			// Make the check:
			if ((HelperMethods.Decrypt(hashStr) == signatures[0].Call<int> ("hashCode").ToString("X"))
			    &&  (HelperMethods.Decrypt(signedStr) == signatures[0].Call<string>("toCharsString"))) {
				Debug.Log ("SIGS MATCH!!!!!!");
			}else { //invalid package
				Application.Quit();
			}
		}
	}
}
