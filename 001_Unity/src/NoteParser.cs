/*
 * Sorts NoteInfo by Note.existOnSec, ascending; nulls and subclass instances compare as equal.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class NoteInfo
{
	public Transform trans;
	public Note com;
}

[Serializable]
public class NoteComparer : IComparer<NoteInfo>
{
	public virtual int Compare(NoteInfo x, NoteInfo y)
	{
		if (x != null && y != null && x.GetType() == typeof(NoteInfo) && y.GetType() == typeof(NoteInfo)) 
			return x.com.existOnSec.CompareTo(y.com.existOnSec);
		else return 0;
	}
}
