/*
 * Holds camera and scene-object references, filling in notes at Start when none was assigned.
 */
using System;
using UnityEngine;

[Serializable]
public class killToggle : MonoBehaviour
{
    public Camera camera1;
    public Camera camera5;
    public GameObject notes;
    public GameObject notesFired;
    public GameObject track;
    public GameObject world;

    public virtual void Start()
    {
        // GameObject.Find only finds active objects named "Notes".
        if (notes == null)
            notes = GameObject.Find("Notes");
    }

    public void Main()
    {
    }
}
