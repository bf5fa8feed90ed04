/*
 * At Start, sets the attached TextMesh's text to the inspector string passed through
 * ArabicFixer.Fix with the tashkeel and hinduNumbers flags, both true by default. This runs only
 * once, so later changes to text are not shown.
 */
using System;
using ArabicSupport;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class Fix3dTextJS : MonoBehaviour
{
    public string text;

    public bool tashkeel;

    public bool hinduNumbers;

    public Fix3dTextJS()
    {
        text = string.Empty;
        tashkeel = true;
        hinduNumbers = true;
    }

    public virtual void Start()
    {
        ((TextMesh)gameObject.GetComponent(typeof(TextMesh))).text = ArabicFixer.Fix(text, tashkeel, hinduNumbers);
    }

    public virtual void Update()
    {
    }

    public virtual void Main()
    {
    }
}
