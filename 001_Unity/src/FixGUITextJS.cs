/*
 * At Start, sets the attached GUIText's text to the inspector string passed through
 * ArabicFixer.Fix with the tashkeel and hinduNumbers flags, both true by default. It runs once, so
 * later changes to text are not shown.
 */
using System;
using ArabicSupport;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class FixGUITextJS : MonoBehaviour
{
    public string text;

    public bool tashkeel;

    public bool hinduNumbers;

    public FixGUITextJS()
    {
        text = string.Empty;
        tashkeel = true;
        hinduNumbers = true;
    }

    public virtual void Start()
    {
        gameObject.GetComponent<GUIText>().text = ArabicFixer.Fix(text, tashkeel, hinduNumbers);
    }

    public virtual void Update()
    {
    }

    public virtual void Main()
    {
    }
}
