/*
 * Carries a login attempt's outcome as a success flag plus user and error strings.
 */
using System;
using UnityEngine;

/// <summary>
/// Lets Unity serialize the public fields.
/// </summary>
[Serializable]
public struct FBLoginRequestResult
{
    public bool success;
    public string user;
    public string error;

    public FBLoginRequestResult(bool success, string user, string error)
    {
        this.success = success;
        this.user = user;
        this.error = error;
    }
}
