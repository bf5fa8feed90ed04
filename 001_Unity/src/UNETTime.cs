/*
 * Keeps a network-synchronized clock: the two SyncVar fields are replicated from server to
 * clients, and both the client and server start paths register the object as the static instance
 * and keep it across scene loads.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class UNETTime : NetworkBehaviour
{
    [SyncVar]
    public float networkTime;
    [SyncVar]
    public double networkTimePrecise;

    [NonSerialized]
    static UNETTime instance;

    public override void OnStartClient()
    {
        DontDestroyOnLoad(gameObject);
        base.OnStartClient();

        instance = this;
    }

    public override void OnStartServer()
    {
        DontDestroyOnLoad(gameObject);
        base.OnStartServer();

        instance = this;
    }

    public static float GetTime()
    {
        // Returns 0 while no instance has started, or after it was destroyed.
        return instance ? instance.networkTime : 0f;
    }

    public static double GetTimePrecise()
    {
        return instance ? instance.networkTimePrecise : 0;
    }
}
