/*
 * Holds the state of one note in a rhythm-game notefield: its beat and time, its lane (noteType),
 * its hold links, its judgement flags and its autoplay time. Visuals are borrowed: GetNoteDisplay
 * takes a NoteDisplay from NoteObjectPools, and ReturnNoteDisplay or DeactivateNote gives it back.
 * NoteStart runs once per note and sets up the miss window, the triple-lane remap, mini scaling
 * and difficulty filtering. SetTripleLanes reads and writes static per-lane trackers on Notefield,
 * so results depend on the order in which notes run it. AnimateExplosion either deactivates the
 * note at once or schedules DeactivateNote by name through Invoke.
 */
using UnityEngine;

[System.Serializable]
public class Note : MonoBehaviour {
	public int index = 0;
	public int noteType = 0;
	/// <summary>
	/// The lane before any triple remap; SetTripleLanes maps from it and passes noteType minus
	/// wasType to ShiftColor.
	/// </summary>
	public int wasType = 0;
	public bool holdNote = false;
	public bool holdConnector = false;
	public float currentHoldAdjustment = 0.0f;
	/// <summary>
	/// In triple mode, hold pieces copy this parent's noteType and inherit its duplicate status.
	/// </summary>
	public Note holdParent;
	public bool firstHold = false;
	public bool lastHold = false;
	public float connectStep = 0;
	public bool multi = false;
	public int timing = 0;
	public float inaccuracy = 0;
	/// <summary>
	/// Set in NoteStart to existOnSec plus the random autoplayMiss offset.
	/// </summary>
	public float autoplayAt = 0.0f;
	public bool autoplayFired = false;
	/// <summary>
	/// Random offset within plus or minus 3% of missLength; for example, missLength 0.2 gives a
	/// value between -0.006 and 0.006.
	/// </summary>
	public float autoplayMiss = 0;
	public int measure = 0;
	public float existOnBeat = 0;
	public float existOnSec = 0;
	
	public double lastPosition = 0;
	public double newPosition = 0;
	public double halfFrame = 0;

	public Vector3 axisPosition; //Used for speed mods, to keep them lined up with axis
	public float anglePosition;
	public float visibleAngle;
	public Vector3 firstPosition;
	public Quaternion firstRotation;
	
	public float appearsInDifficulty = 0;
	public bool notInDifficulty = false;
	public bool difficultyAssigned = false;
	public bool difficultyChecked = false;
	
	public bool earlyLate = false;
	
	public bool hit = false;
	public bool missed = false;
	public bool exploded = false;
	public bool disabled = false;
	public bool mash = false;

	/// <summary>
	/// Seconds before DeactivateNote runs after an animated explosion; fail notes use the 5 second
	/// value instead.
	/// </summary>
	float explodeDeleteAfter = 1.0f;
	float explodeDeleteAfterFail = 5.0f;
	/// <summary>
	/// Passed to Invoke and CancelInvoke as a string, so it must stay equal to the DeactivateNote
	/// method name.
	/// </summary>
	[System.NonSerialized]
	static string deactiveMethodName = "DeactivateNote";
	
	public bool failNote = false;
	public bool noteChange = false;

	public NoteDistance noteDistance = NoteDistance.rear;
	public int noteskinID;
	public float missLength = 0.0f;

	public bool perfect = false;
	public bool perfectFrame = false;
	public bool passedPerfect = false;
	public bool passedBeat = false;
	public bool holdPassed = false;
	
	public Transform cachedTransform;

	public bool awakeLoaded = false;
	public bool loaded = false;

	public NoteDisplay displayNote;
	
	public bool spinningNotes = true;
	
	public int lodSet;
	
	public string lyrics;

	/// <summary>
	/// Counts calls to CheckIfDrillNote; the method itself never reads it.
	/// </summary>
	public int checkedIfDrillNote = 0;
	public int drillNoteStatus = 0; //0 unassigned, 1 yes, 2 no, 3 unique
	
	/// <summary>
	/// Once set, SetTripleLanes forces noteType to -1 and DifficultyCheck moves the note out of
	/// play.
	/// </summary>
	public bool duplicateNote = false;
	
	/// <summary>
	/// True while this note is in one of RenderOptions' exploded-with-display lists, so
	/// DeactivateNote removes it once only.
	/// </summary>
	bool explodedWithDisplay = false;

    /// <summary>
    /// The awakeLoaded guard makes any repeat call return early. ChangeNote does nothing here
    /// unless a display is already attached, and the object starts inactive.
    /// </summary>
    public virtual void Awake()
	{
		if(awakeLoaded)
			return;

		cachedTransform = transform;
		noteDistance = NoteDistance.rear;
		ChangeNote();
		gameObject.SetActive(false);

		awakeLoaded = true;
	}

    public virtual void DisableNote()
    {
        disabled = true;
    }

	/// <summary>
	/// Resets the display's transform so the pooled object comes back neutral. The pool matches the
	/// kind used in GetNoteDisplay: hold, connector or plain note.
	/// </summary>
	public virtual void ReturnNoteDisplay()
	{
		if(displayNote != null)
		{
			displayNote.cachedTransform.SetParent(null);
			displayNote.gameObject.SetActive(false);
			displayNote.cachedTransform.localScale = Vector3.one;
			displayNote.cachedTransform.position = Vector3.zero;
			displayNote.cachedTransform.rotation = Quaternion.identity;

			bool returned = false;

			if(holdNote)
				returned = NoteObjectPools.ReturnHold(displayNote);
			else if(holdConnector)
				returned = NoteObjectPools.ReturnConnector(displayNote);
			else
				returned = NoteObjectPools.ReturnNote(displayNote);

			// If the pool refuses the display, the reference is kept, and the next GetNoteDisplay
			// reuses it instead of fetching a new one.
			if(returned)
				displayNote = null;
		}
	}

    /// <summary>
    /// Only fetches from a pool when no display is held and the note is not disabled; every held
    /// display, new or kept, is then reset, reskinned and shown.
    /// </summary>
    public virtual void GetNoteDisplay()
    {
        if (displayNote == null && !disabled)
        {
            if (holdNote)
            {
                {
                    // Hold pieces get a display only when they are the first or last hold, so
                    // middle hold pieces stay without one.
                    if (firstHold || lastHold)
                        displayNote = NoteObjectPools.GetHold();
                }
            }
            else if (holdConnector)
                displayNote = NoteObjectPools.GetConnector();
            else
                displayNote = NoteObjectPools.GetNote();

			if(displayNote != null)
			{
				// A freshly fetched display has not exploded yet, so the exploded-list flag starts
				// cleared.
				explodedWithDisplay = false;
				displayNote.cachedTransform.SetParent(cachedTransform);
				if(displayNote.noteText != null)
				{
					displayNote.noteText.gameObject.SetActive(false);
					displayNote.noteText.text = lyrics;
				}
			}
        }

        if (displayNote != null)
        {
            //Transform or new spawn
			displayNote.cachedTransform.localPosition = Vector3.zero;
			displayNote.cachedTransform.localRotation = Quaternion.identity;
			displayNote.cachedTransform.localScale = Vector3.one;

			displayNote.ResetPhysics();
			lodSet = displayNote.GetLODMax();

			// ChangeColors first refreshes noteskinID and the skin, then ChangeNote picks the
			// meshes for noteDistance and exploded, then fixed colours are applied.
			ChangeColors();
			ChangeNote();
			SetFixedColors();

			if(displayNote.noteText != null)
			{
				displayNote.noteText.gameObject.SetActive(false);
				displayNote.noteText.text = lyrics;
			}

			displayNote.gameObject.SetActive(true);
			displayNote.ResetLODInfo();
        }
    }

    /// <summary>
    /// Assumes index is this note's position in Notefield.noteInfo. It scans forward and backward
    /// for the nearest note in the same lane, and counts as a drill if either lies within 0.25
    /// beats. Example: this note at beat 4.0 and the next same-lane note at 4.25 gives a gap of
    /// 0.25, so the status is 1 and the result true.
    /// </summary>
    public virtual bool CheckIfDrillNote()
    {
        checkedIfDrillNote++;

        if (holdNote || holdConnector)
            return false; //Simple hack so only notes can be drill notes
        else
        {
            var n1 = index;
            var p1 = index;
            var finalN = false;
            var finalP = false;

			while (n1 + 1 < Notefield.noteInfo.Count)
			{
				n1++;

				if (Notefield.noteInfo[n1].com.noteType == noteType)
				{
					break;
				}
			}
			
			// If the scan ran off the end without a match, n1 points at a note in another lane, so
			// it is reset to mean no next note.
			if (n1 != index && Notefield.noteInfo[n1].com.noteType != noteType) n1 = index;
			while (p1 > 0)
			{
				p1--;

				if (Notefield.noteInfo[p1].com.noteType == noteType)
				{
					break;
				}
			}
			
            if (p1 != index && Notefield.noteInfo[p1].com.noteType != noteType) p1 = index;
            if (n1 == index) finalN = true; //Check if same index then no next or prev notes
            if (p1 == index) finalP = true;
            // Neither side has a same-lane neighbour, so the note is marked 3 and is not a drill.
            if (finalN && finalP != false)
            {
                drillNoteStatus = 3;
                return false;
            }
            else if ((!finalN && (System.Math.Abs(Notefield.noteInfo[index].com.existOnBeat - Notefield.noteInfo[n1].com.existOnBeat) <= .25f)))
            {
                drillNoteStatus = 1;
                return true; //If notes simul next or final 
            }
            else if ((!finalP && (System.Math.Abs(Notefield.noteInfo[index].com.existOnBeat - Notefield.noteInfo[p1].com.existOnBeat) <= .25f)))
            {
                drillNoteStatus = 1;
                return true; //If notes prev
            }
            else
            {
                if (drillNoteStatus == 1) //Was drill on prev pass of SetTripleLanes?
                    drillNoteStatus = 2;  //Then it's not now as we've changed a lane.
                else
                    drillNoteStatus = 3;
                return false; //If not drill notes
            }
        }
    }

    /// <summary>
    /// Swaps lanes 1 and 3 and leaves every other value unchanged; for example, 1 gives 3, 3 gives
    /// 1 and 2 gives 2.
    /// </summary>
    public virtual int FlipTriple(int wt)
    {
        return wt  != 1 ? wt == 3 ? 1 : wt : 3;
    }

    /// <summary>
    /// In triple mode, a plain note on the same beat and lane as a non-duplicate entry in holdInfo
    /// is marked duplicate, parked under notesDifficulty, and hidden unless it was already missed,
    /// failed or exploded.
    /// </summary>
    public virtual void CullTripleDuplicates()
    {
        if (GlobalVars.instance.tripleMode && !holdNote && !holdConnector && Notefield.holdInfo.Count > 0)
        {
            for (var n = 0; n < Notefield.holdInfo.Count; n++)
                if (existOnBeat == Notefield.holdInfo[n].com.existOnBeat
                    && noteType == Notefield.holdInfo[n].com.noteType
                    && Notefield.holdInfo[n].com.duplicateNote != true)
                {
                    duplicateNote = true;
					noteType = -1;
					notInDifficulty = true;
					gameObject.transform.parent = RenderOptions.instance.notesDifficulty;
					if(!missed && !failNote && !exploded)
						gameObject.SetActive(false);
                }
        }
    }
    /// <summary>
    /// Remaps noteType for triple mode. Hold pieces follow holdParent; plain notes go through
    /// ToTripleType, from wasType and the beat.
    /// </summary>
    public virtual void SetTripleLanes()
    {
        if ((holdNote || holdConnector) && holdParent != null)
        {
            noteType = holdParent.noteType;
        }
        else
        {
            noteType = Notefield.ToTripleType(wasType, existOnBeat, GlobalVars.instance.tripleMode, holdNote);
        }
        if (wasType != noteType)
        {
            if (!holdNote && !holdConnector)
            {
                // Each retry checks drill status against the lane just chosen, and stops once the
                // status reaches 2 or 3. The tries are, in turn: beat plus one, flipped lane,
                // flipped lane with beat plus one, and back to the original mapping.
                if ((drillNoteStatus < 2) && CheckIfDrillNote())
                    noteType = Notefield.ToTripleType(wasType, existOnBeat + 1, GlobalVars.instance.tripleMode, holdNote);
                if ((drillNoteStatus < 2) && CheckIfDrillNote())
                    noteType = Notefield.ToTripleType(FlipTriple(wasType), existOnBeat, GlobalVars.instance.tripleMode, holdNote);
                if ((drillNoteStatus < 2) && CheckIfDrillNote())
                    noteType = Notefield.ToTripleType(FlipTriple(wasType), existOnBeat + 1, GlobalVars.instance.tripleMode, holdNote);
                if ((drillNoteStatus < 2) && CheckIfDrillNote())
                    noteType = Notefield.ToTripleType(wasType, existOnBeat, GlobalVars.instance.tripleMode, holdNote);
            }

			if(holdNote)
			{
				if(holdParent != null)
				{
					//Mark duplicate if parent is duplicate
					if(holdParent.duplicateNote || holdParent.noteType == -1)
					{
						duplicateNote = true;
						noteType = -1;
					}
				}
				else if(Notefield.holdInfo.Count > 0)
				{
					// A hold with no parent is a duplicate if another non-duplicate hold shares
					// its beat and lane; its noteType becomes -1 at the end of the method.
					for (int n = 0; n < Notefield.holdInfo.Count; n++)
					{
						if (Notefield.holdInfo[n].com != this && existOnBeat == Notefield.holdInfo[n].com.existOnBeat && noteType == Notefield.holdInfo[n].com.noteType
						    && Notefield.holdInfo[n].com.duplicateNote != true)
						{
							duplicateNote = true;
						}
					}			
				}
			}
			else if (holdConnector)
			{
				if(holdParent.duplicateNote || holdParent.noteType == -1)
				{
					duplicateNote = true;
					noteType = -1;
				}
			}
            // Passes the lane change to the display; for example, wasType 1 remapped to 3 gives
            // +2.
            ShiftColor(noteType-wasType);
        }
        // Lanes 0, 4 and 2 take their z from beginner panel positions 0, 2 and 1, multiplied by
        // the mini scale in mini mode; other lanes keep their z.
        if (noteType == 0)
            if (GlobalVars.instance.miniMode)
                cachedTransform.position = new Vector3(cachedTransform.position.x, cachedTransform.position.y, Notefield.instance.notePanelPositionBeginner[0].z * Notefield.instance.notePanelScaleMini);
            else
                cachedTransform.position = new Vector3(cachedTransform.position.x, cachedTransform.position.y, Notefield.instance.notePanelPositionBeginner[0].z);
        else if (noteType == 4)
            if (GlobalVars.instance.miniMode)
                cachedTransform.position = new Vector3(cachedTransform.position.x,cachedTransform.position.y,Notefield.instance.notePanelPositionBeginner[2].z * Notefield.instance.notePanelScaleMini);
            else
                cachedTransform.position = new Vector3(cachedTransform.position.x,cachedTransform.position.y,Notefield.instance.notePanelPositionBeginner[2].z);
        else if (noteType == 2)
            if (GlobalVars.instance.miniMode)
                cachedTransform.position = new Vector3(cachedTransform.position.x, cachedTransform.position.y, Notefield.instance.notePanelPositionBeginner[1].z * Notefield.instance.notePanelScaleMini);
            else
                cachedTransform.position = new Vector3(cachedTransform.position.x, cachedTransform.position.y, Notefield.instance.notePanelPositionBeginner[1].z);
        // Multiplies all three scale axes by the beginner scale. NoteStart resets the scale to one
        // first, so the factor applies once per NoteStart.
        cachedTransform.localScale = new Vector3(cachedTransform.localScale.x * Notefield.instance.notePanelScaleBeginner, cachedTransform.localScale.y, cachedTransform.localScale.z);
        cachedTransform.localScale = new Vector3(cachedTransform.localScale.x, cachedTransform.localScale.y * Notefield.instance.notePanelScaleBeginner, cachedTransform.localScale.z);
        cachedTransform.localScale = new Vector3(cachedTransform.localScale.x, cachedTransform.localScale.y, cachedTransform.localScale.z * Notefield.instance.notePanelScaleBeginner);
		

		//Mark duplicate hold connectors and children of marked holds as duplicate
		if(!duplicateNote && noteType != -1)
		{
			if (holdParent != null && holdParent.duplicateNote == true)
			{
				duplicateNote = true;
			}
			else if (holdParent != null && holdParent == Notefield.lastHoldParent[noteType])
			{
				duplicateNote = false;
			}
			else if (holdConnector && !(existOnBeat - Notefield.lastConnectorTime[noteType] >= (Notefield.connectStep / Notefield.instance.numConnectorsPerHoldPair) * .8))
			{
			}
			else if (!holdNote && !holdConnector && Notefield.lastNoteTime[noteType] == existOnBeat)
			{
				duplicateNote = true;
			}
			else if (holdNote && !(existOnBeat - Notefield.lastHoldTime[noteType] >= Notefield.holdStep * .8))
			{
			}
		}
		//Mark last hold, connector, note as this, except for duplicates
		if(!duplicateNote && noteType != -1)
		{
			if(holdConnector)
				Notefield.lastConnectorTime[noteType] = existOnBeat;
			else if(holdNote)
			{
				Notefield.lastHoldTime[noteType] = existOnBeat;
				Notefield.lastHoldParent[noteType] = this;
			}
			else
				Notefield.lastNoteTime[noteType] = existOnBeat;
		}
		// Every duplicate ends up in lane -1, which keeps it out of the lane-indexed trackers on
		// later passes.
		if (duplicateNote == true)
		{
			noteType = -1;
		}
    }


    public virtual void ShiftColor(float direction)
	{
		if(displayNote != null)
			displayNote.ShiftColor(direction);
	}

    public virtual void SetFixedColors()
	{
		if(displayNote != null)
			displayNote.SetFixedColors( noteType, timing );
	}

    public virtual void ChangeColors()
	{
		// Reads the current skin selection even without a display, so noteskinID is kept up to
		// date.
		noteskinID = Assets.instance.noteColorsSelection;
		
		if(displayNote != null)
			displayNote.ChangeNoteSkin( noteskinID, noteType, timing );
	}

    /// <summary>
    /// Runs once per note, guarded by loaded. The scale is reset before SetTripleLanes and the mini
    /// block multiply it, so the factors do not stack across calls.
    /// </summary>
    public virtual void NoteStart()
    {
		if(loaded)
			return;

		//Default values
		if(displayNote != null)
			displayNote.ResetPhysics();

		cachedTransform.localScale = Vector3.one;
		
        SetMissLength();
        // Needs SetMissLength first; holds get a wider spread because they use maxMissHold.
        autoplayMiss = Random.Range(-missLength*.03f, missLength*.03f);
		
		//Set Lanes			    
		if (GlobalVars.instance.tripleMode)
			SetTripleLanes ();

		if (GlobalVars.instance.miniMode)
		{
			cachedTransform.localScale = new Vector3 (cachedTransform.localScale.x * Notefield.instance.notePanelScaleMini, cachedTransform.localScale.y, cachedTransform.localScale.z);
			cachedTransform.localScale = new Vector3 (cachedTransform.localScale.x, cachedTransform.localScale.y * Notefield.instance.notePanelScaleMini, cachedTransform.localScale.z);
			cachedTransform.localScale = new Vector3 (cachedTransform.localScale.x, cachedTransform.localScale.y, cachedTransform.localScale.z * Notefield.instance.notePanelScaleMini);
			// Outside triple mode, the z comes from the panel position for this lane, scaled for
			// mini. firstPosition.z is updated too, so snapToReceptor explosions land in the right
			// place.
			if (!GlobalVars.instance.tripleMode)
			{
				for (int n = 0; n < Notefield.instance.notePanelPosition.Length; n++)
				{
					if (noteType == n)
					{
						cachedTransform.position = new Vector3(cachedTransform.position.x, cachedTransform.position.y,
						                                       Notefield.instance.notePanelPosition [n].z * Notefield.instance.notePanelScaleMini);
						firstPosition.z = cachedTransform.position.z;
					}
				}
			}
		}
		
        // Must come after SetTripleLanes, because that is where duplicates are flagged.
        DifficultyCheck();
		ChangeColors ();

		autoplayAt = existOnSec;
		autoplayAt += autoplayMiss;
			
		loaded = true;
		gameObject.SetActive(false);
    }

    /// <summary>
    /// Duplicates, and notes whose appearsInDifficulty exceeds the current difficulty, are moved
    /// under notesDifficulty. They are hidden only if not already missed, failed or exploded.
    /// </summary>
    public virtual void DifficultyCheck ()
	{
		//Set if note is in difficulty
		if(duplicateNote || appearsInDifficulty > Notefield.currentDifficulty)
		{
			notInDifficulty = true;
			gameObject.transform.parent = RenderOptions.instance.notesDifficulty;
			if(!missed && !failNote && !exploded)
				gameObject.SetActive(false);
		}
	}


    /// <summary>
    /// Runs directly or by name through Invoke. It hides the note, returns its display, and removes
    /// the note from the exploded list it joined.
    /// </summary>
    public virtual void DeactivateNote ()
	{
		gameObject.SetActive(false);
		ReturnNoteDisplay();

		if(explodedWithDisplay)
		{
			explodedWithDisplay = false;
			if(holdNote)
				RenderOptions.instance.explodedHoldsWithDisplays.Remove(this);
			else
				RenderOptions.instance.explodedNotesWithDisplays.Remove(this);
		}
	}
	
    /// <summary>
    /// Holds use maxMissHold and every other note uses maxMiss.
    /// </summary>
    public virtual void SetMissLength ()
    {
        missLength = !holdNote ? InputOptions.instance.maxMiss : InputOptions.instance.maxMissHold;
    }
	
    /// <summary>
    /// Sets exploded before ChangeNote so the display can switch meshes. With physics off, for
    /// connectors, or while the matching without-displays counter is above zero for a note that has
    /// a display, it decrements that counter and deactivates at once. Otherwise it schedules
    /// deactivation and launches the display physics.
    /// </summary>
    public virtual void AnimateExplosion (bool snapToReceptor)
	{
		exploded = true;
		ChangeNote();

		if(!GlobalVars.instance.notePhysics || holdConnector || (displayNote != null && holdNote && RenderOptions.instance.holdsWithoutDisplays > 0)
		   || (displayNote != null && !holdNote && RenderOptions.instance.notesWithoutDisplays > 0))
		{
			if(holdNote)
			{
				if(RenderOptions.instance.holdsWithoutDisplays > 0 && displayNote != null)
					RenderOptions.instance.holdsWithoutDisplays--;
			}
			else if(RenderOptions.instance.notesWithoutDisplays > 0 && displayNote != null)
				RenderOptions.instance.notesWithoutDisplays--;

			DeactivateNote();
		}
		else
		{
			Invoke(deactiveMethodName, !failNote ? explodeDeleteAfter : explodeDeleteAfterFail);
			
			//ANIMATE HERE
			Vector3 explodeVector = RenderOptions.instance.noteExplodeVector;
			// Inaccuracy pushes the explosion along z; for example, 0.02 adds 1.
			explodeVector.z += inaccuracy*50;
			
			// Larger notes are pulled toward the centre along x; for example, localScale.x 1.5 on
			// the positive side takes off 1.5.
			if (explodeVector.x > 0)
			{
				explodeVector.x -= (cachedTransform.localScale.x-1)*3;
				if(GlobalVars.instance.centerNotes)
					explodeVector.x -= GlobalVars.instance.centerNoteExplodeVector;
			}
			else
			{
				explodeVector.x += (cachedTransform.localScale.x-1)*3;
				if(GlobalVars.instance.centerNotes)
					explodeVector.x += GlobalVars.instance.centerNoteExplodeVector;
			}
			if(GlobalVars.instance.miniMode)
				explodeVector.z *= Notefield.instance.notePanelScaleMini;
			
			if(snapToReceptor)
			{
				// A triple-remapped note snaps to the receptor of its new lane rather than its
				// stored first position.
				if(GlobalVars.instance.tripleMode && noteType != wasType)
					firstPosition = Notefield.instance.notePanelPosition[noteType];
				cachedTransform.position = firstPosition;
				cachedTransform.rotation = firstRotation;
			}

			if(displayNote != null)
			{
				displayNote.SetExplosionPhysics(explodeVector);
				explodedWithDisplay = true;
				if(holdNote)
					RenderOptions.instance.explodedHoldsWithDisplays.Add(this);
				else
					RenderOptions.instance.explodedNotesWithDisplays.Add(this);
			}
		}
	}
	
    /// <summary>
    /// Cancels any scheduled DeactivateNote so it cannot run a second time later, then adjusts the
    /// counters the same way as the immediate path in AnimateExplosion.
    /// </summary>
    public virtual void ForceDeactivateNote ()
    {
        CancelInvoke(deactiveMethodName);
		
		if(holdNote)
		{
			if(RenderOptions.instance.holdsWithoutDisplays > 0 && displayNote != null)
				RenderOptions.instance.holdsWithoutDisplays--;
		}
		else if(RenderOptions.instance.notesWithoutDisplays > 0 && displayNote != null)
			RenderOptions.instance.notesWithoutDisplays--;
        
        DeactivateNote();
    }
	
    /// <summary>
    /// Passes the angle to the display; does nothing when no display is attached.
    /// </summary>
    public virtual void UpdateSortOrder (float visibleAngle)
	{
		if(displayNote != null)
			displayNote.UpdateSortOrder(visibleAngle);
	}

    /// <summary>
    /// Refreshes the display's meshes for the current distance and exploded state; does nothing
    /// without a display.
    /// </summary>
    public virtual void ChangeNote ()
	{
		if(displayNote != null)
			displayNote.UpdateVisibleMeshes(noteDistance, exploded);
	}
}
