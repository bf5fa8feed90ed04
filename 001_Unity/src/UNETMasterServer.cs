/*
 * Declares a serializable Unity component whose only method, Main, does nothing.
 */
using UnityEngine;
using UnityEngine.Networking;

[System.Serializable]
public class UNETMasterServer : MonoBehaviour {

    public void  Main(){
    }
}
