/*
 * Runs the per-frame gameplay loop of a rhythm game, where notes ride around a wheel toward fixed
 * receptor panels. Update scrolls the sky, seeks the music back after long frame stalls, handles
 * credit, respawn and speed changes, pulses lights to the beat, and then calls NoteLogic.
 * NoteLogic scans the note, hold and connector lists every frame to judge misses, fire autoplay
 * hits and place each live object by angle. SlowNoteLogic is a coroutine on a slower interval that
 * handles visibility, skin colours, connector scaling and life chart nodes. The cursors nextNote,
 * nextHold and nextDummy are shared by all of these: CheckNoteMissed only moves them forward, and
 * the loops use them to skip objects already passed.
 */
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Audio;
using System;
using Boo.Lang.Runtime;
using UnityScript.Lang;

public partial class RenderOptions : MonoBehaviour
{
    public virtual void Update()
    {
        // The sky texture offset grows by skyboxMoveSpeed per second of PreciseTime; with speed
        // 0.1 and a 0.016 s frame it gains 0.0016.
        skyboxMoveAmount = (float)(((float)(skyboxMoveAmount + PreciseTime.deltaTime * skyboxMoveSpeed)));
        // Wrapping keeps the offset near the 0 to 1 range, so it never grows large enough to lose
        // float precision; a repeating texture looks the same at 1.05 as at 0.05.
        if (skyboxMoveAmount > 1)
        {
            skyboxMoveAmount -= 1;
        }

        // Writing to sharedMaterial changes every renderer that uses this material, not only this
        // skybox.
        skyboxRenderer.sharedMaterial.mainTextureOffset = new Vector2((float)(0), skyboxMoveAmount);

        // The sky scroll above runs before this guard, so the sky keeps moving while the song is
        // still loading.
        if (!startReady || !ready)
        {
            return;
        }

        // Everything below reads the time, timeSamples or isPlaying of music player slot 1, so the
        // frame is skipped until that player and its clip exist.
        if (SoundManager.instance == null || SoundManager.instance.musicPlayer[1] == null || SoundManager.instance.musicPlayer[1].clip == null)
        {
            return;
        }

        if (!startReady)
        {
            return;
        }

        // Stall guard: when one frame took over a quarter second, more than 3 s after song start
        // and outside edit mode, the music is seeked back to the last good elapsed time and the
        // rest of the frame is skipped.
        if (PreciseTime.deltaTime > 0.25 && PreciseTime.time - timeAtSongStart > 3 && GlobalVars.editMode == false)
        {
            SoundManager.instance.musicPlayer[1].time = (float)(lastGoodTime);
            return;
        }

        // Recorded only on frames that pass the stall guard, so a seek-back always lands on a time
        // from a normal frame.
        lastGoodTime = PreciseTime.time - timeAtSongStart;

        // Credit latch: once time since start passes the free-cancel window plus the first note's
        // second (for example 5 + 2 = 7 s), a game that is not over, aborted or autoplayed counts
        // once toward gamesSinceStartup.
        if (!acceptCredit)
        {
            if (GetTimeSinceGameStart() > GlobalVars.instance.timeToFreeCancel + Notefield.instance.firstNoteSec)
            {
                if (!gameOver && !aborted && !GlobalVars.autoplay)
                {
                    acceptCredit = true;
                    GlobalVars.instance.gamesSinceStartup++;
                    // The new count is copied into the review popup controller's static field so
                    // both places hold the same number.
                    UIReviewPopupController.gamesSinceStartup = GlobalVars.instance.gamesSinceStartup;
                }
            }
        }

        // Latched once combo reaches 50 while the lower-difficulty option is off; this method
        // never clears it.
        if (Evaluation.combo >= 50 && GlobalVars.instance.lowerDifficultyForExperts == false && expertDontLowerDifficulty == false)
        {
            expertDontLowerDifficulty = true;
        }

        if (GlobalVars.editMode)
        {
            EditModeLogic();
        }

        CalcEstimatedTimeSamples();
        // Hold reset time is seconds per beat (60 / bpm) divided by the number of hold ticks per
        // beat, found as holdNotesPerBeat over realHoldNoteEvery.
        holdResetTime = 60 / song.bpm;
        holdResetTime /= (Notefield.instance.holdNotesPerBeat / Notefield.instance.realHoldNoteEvery);

        if (GlobalVars.replay && breakProgressBar == false)
        {
            MoveProgressBar();
        }

        if (respawn)
        {
            // Respawn refills life in a straight line, so a full bar takes lifeRespawnTime
            // seconds; with a maximum of 100 and a 2 s respawn time, life gains 50 per second.
            life = (float)(life + GlobalVars.instance.lifeMaximum / GlobalVars.instance.lifeRespawnTime * PreciseTime.deltaTime);
            if (life >= GlobalVars.instance.lifeMaximum)
            {
                // On reaching the maximum, life is clamped and respawn, firstRespawn and the fail
                // flag are all cleared at once, which ends the respawn state.
                life = GlobalVars.instance.lifeMaximum;
                respawn = false;
                firstRespawn = false;
                Evaluation.fail = false;
            }
        }

        BeatCounter();

        /* DIFFICULTY DOWN TIMER */

        if (difficultyDownTimer > 0)
        {
            // Counts down only while positive, so it can end slightly below zero on the last
            // frame.
            difficultyDownTimer = (float)(difficultyDownTimer - PreciseTime.deltaTime);
        }

        /* VISUALS */

        if (receptorColorID != Assets.instance.noteColorsSelection)
        {
            // Receptor colours are reapplied only when the selected colour set differs from
            // receptorColorID.
            SetReceptorColors();
        }

        // Beat-driven visuals run only once timeSamples is positive; before that, the else branch
        // only decides whether the wheel spins.
        if (timeSamples > 0)
        {
            // The two world layers turn in opposite directions at worldSpinSpeed degrees per beat,
            // scaled by beats per second.
            world[0].Rotate(Vector3.forward, (float)(PreciseTime.deltaTime * (song.bpm / 60) * worldSpinSpeed));
            world[1].Rotate(Vector3.back, (float)(PreciseTime.deltaTime * (song.bpm / 60) * worldSpinSpeed));

            if (Evaluation.score > Evaluation.instance.newHighScore)
            {
                Evaluation.instance.newHighScore = Evaluation.score;
            }

            // Each receptor sinks at receptorPulseSpeed units per second until it reaches
            // receptorRecess below its panel position. The else branch then pins it there, so it
            // never sinks further.
            for (int n = 0; n < Notefield.instance.receptorTransforms.Length; n++)
            {
                if (Notefield.instance.receptorTransforms[n].position.y > Notefield.instance.notePanelPosition[n].y - receptorRecess)
                {
                    double value = Notefield.instance.receptorTransforms[n].position.y - receptorPulseSpeed * PreciseTime.deltaTime;
                    Vector3 tempPos = Notefield.instance.receptorTransforms[n].position;
                    tempPos.y = (float)value;
                    Notefield.instance.receptorTransforms[n].position = tempPos;
                }
                else
                {
                    float value = Notefield.instance.notePanelPosition[n].y - receptorRecess;
                    Vector3 tempPos = Notefield.instance.receptorTransforms[n].position;
                    tempPos.y = value;
                    Notefield.instance.receptorTransforms[n].position = tempPos;
                }
            }

            /* BPMs */

            if (song.bpms.Length > 2)
            {
                // bpms is a two-column table of beat and bpm rows, so Length / 2 is the row count
                // and Length > 2 means at least two rows. A row's tempo is applied on every frame
                // while beatsElapsed lies between its beat minus one and its beat; for a row at
                // beat 32, that is from 31 to 32.
                for (int i = 0; i < song.bpms.Length / 2; i++)
                {
                    if (beatsElapsed + 1 >= song.bpms[i, 0] && !(beatsElapsed + 1 > song.bpms[i, 0] + 1))
                    {
                        ChangeBPM(song.bpms[i, 1]);
                    }
                }
            }

            // testVar makes this a one-shot: waitTimer gains one second the first time the beat
            // count reaches the first note.
            if (testFirstNote && beatsElapsed + 1 >= Notefield.instance.firstNote && !testVar)
            {
                waitTimer++;
                testVar = true;
            }

            /* SPEED CHANGING */

            if (noteSpeedChangeTimeRem > 0)
            {
                // When the countdown reaches zero, the new speed multiplier becomes the last one
                // and the remaining time is pinned at 0.
                noteSpeedChangeTimeRem = (float)(noteSpeedChangeTimeRem - PreciseTime.deltaTime);
                if (noteSpeedChangeTimeRem <= 0)
                {
                    SongOptions.instance.speedLastMultiplier = SongOptions.instance.speedNewMultiplier;
                    noteSpeedChangeTimeRem = 0;
                }
            }

            // SmoothStep clamps its t to 0..1, so t = 1 - remaining eases the current multiplier
            // toward the new one. With 0.5 s left, it moves halfway along the curve; at 0 s left
            // it lands exactly on the new value.
            var speed = Mathf.SmoothStep(SongOptions.instance.speedCurrentMultiplier, SongOptions.instance.speedNewMultiplier, 1 - noteSpeedChangeTimeRem);
            SongOptions.instance.speedCurrentMultiplier = speed;

            if (waitTimer > 0 && beatsElapsed != 0)
            {
                // waitTimer drains only after beats have begun, and it is clamped at zero.
                waitTimer = (float)(waitTimer - PreciseTime.deltaTime);
                if (waitTimer < 0)
                {
                    waitTimer = 0;
                }
            }

            // The fractional part of beatsElapsed fades the receptor colour from on to off over
            // each beat, using the low-quality colour pair when that option is set.
            receptorFrameColor = Color.Lerp(GlobalVars.instance.lowQuality ? receptorOnLowQuality : receptorOn, GlobalVars.instance.lowQuality ? receptorOffLowQuality : receptorOff, (float)(beatsElapsed % 1));

            // When the fractional beat falls below last frame's value (for example 0.95 then
            // 0.02), a beat boundary was crossed. That triggers a tube flash lasting one beat, 1 /
            // (bpm / 60) seconds.
            if (beatsElapsed % 1 < lastBeatsModulo)
            {
                Lights.instance.TubeFlash(Assets.instance.tubeTimingColors[1], 1 / (song.bpm / 60));
            }

            if (!wheelLightsInUse)
            {
                // Unless wheelLightsInUse is set, scene lights 5 and 4 fall from twice to a sixth
                // of their initial intensity over each worldLightPulseRateDefault beats. With a
                // rate of 2 and 3 beats elapsed, 3 % 2 / 2 = 0.5 puts them halfway.
                var intensity1 = Mathf.Lerp(sceneLightsIntensityInitial[5] * 2, sceneLightsIntensityInitial[5] / 6, (float)((beatsElapsed % worldLightPulseRateDefault) / worldLightPulseRateDefault));
                var intensity2 = Mathf.Lerp(sceneLightsIntensityInitial[4] * 2, sceneLightsIntensityInitial[4] / 6, (float)((beatsElapsed % worldLightPulseRateDefault) / worldLightPulseRateDefault));
                sceneLights[5].intensity = intensity1;
                sceneLights[4].intensity = intensity2;

                if (GlobalVars.instance.lowQuality)
                {
                    Color a = sceneLightsColorInitial[5];
                    // In low quality, the wheel material colour carries the pulse instead, fading
                    // from the initial colour to one sixth of the way from black.
                    Color b = Color.Lerp(Color.black, sceneLightsColorInitial[5], 1.0f / 6.0f);
                    worldWheelRenderer.sharedMaterial.color = Color.Lerp(a, b, (float)((beatsElapsed % worldLightPulseRateDefault) / worldLightPulseRateDefault));
                }
            }

            if (!skyLightsInUse)
            {
                float initialA = skyboxColorInitial.a;
                // The skybox alpha pulses from four times to a quarter of its initial alpha over
                // each skyLightPulseRateDefault beats.
                var skyboxColorA = Mathf.Lerp(initialA * 4, initialA / 4, (float)((beatsElapsed % skyLightPulseRateDefault) / skyLightPulseRateDefault));
                float a = skyboxColorA;
                Color c = skyboxRenderer.sharedMaterial.color;
                c.a = a;
                skyboxRenderer.sharedMaterial.color = c;
            }

            if (!videoLightsInUse)
            {
                if (Assets.usingGenericVideo)
                {
                    // A generic video screen dims from its initial colour to 90 percent of the way
                    // toward black over each video pulse period.
                    videoMaterial.color = Color.Lerp(videoScreenColorInitial, Color.Lerp(videoScreenColorInitial, Color.black, 0.9f), (float)((beatsElapsed % videoLightPulseRateDefault) / videoLightPulseRateDefault));
                }
            }

            Notefield.instance.receptorMaterial.color = receptorFrameColor;

            // These values are kept for next frame's comparisons; lastBeatsModulo is what the
            // beat-boundary test above reads.
            lastAngle = angle;
            lastTimeSamples = timeSamples;
            lastBeatsModulo = (float)(beatsElapsed % 1);
        }
        else
        {
            // Before playback has advanced, the wheel is set spinning whenever the music is not
            // playing and the game is not over.
            if (!SoundManager.instance.musicPlayer[1].isPlaying && !gameOver)
            {
                wheelSpin = true;
            }
        }

        if (ready)
        {
            // Once the music has stopped, the game ends if more than 10 s have passed since the
            // start, or at any time after a pro fail; edit mode never ends the game here.
            if (GetTimeSinceGameStart() > 10 || Evaluation.proFail)
            {
                if (!SoundManager.instance.musicPlayer[1].isPlaying && !gameOver && !GlobalVars.editMode)
                {
                    StartCoroutine(GameOver());
                }
            }
        }

        // Quitting waits for the fader to report loaded, and only starts while quitting is false.
        if (gameOver && Fader.instance.loaded == true && quitting == false)
        {
            QuitGame();
        }

        // Note movement and judging run last, after the timing, speed and BPM updates above.
        NoteLogic();
    }

    /// <summary>
    /// In edit mode, while paused, playback is snapped to the nearest quantize step. With
    /// beatSamples 22050 and a step of 0.25, position 12000 gives 12000 / 22050 / 0.25 ≈ 2.18,
    /// which rounds to 2 and becomes 2 × 0.25 × 22050 = 11025 samples.
    /// </summary>
    public virtual void EditModeLogic()
    {
        if (SoundManager.paused)
        {
            double pos = SoundManager.instance.musicPlayer[1].timeSamples;
            SoundManager.instance.musicPlayer[1].timeSamples = (int)((Math.Round((pos / beatSamples) / quantizeTo[quantizeSelection])) * quantizeTo[quantizeSelection] * beatSamples);
        }

        // Logs the audio and beat counters on every edit-mode frame, including while paused.
        Debug.Log("ATS:(" + SoundManager.instance.musicPlayer[1].timeSamples + ")"
            + " ATime:(" + SoundManager.instance.musicPlayer[1].time + ")"
            + " | TS: (" + timeSamples + ")"
            + " | LTS:(" + lastTimeSamples + ")"
            + " | Beats:(" + beatsElapsed + ")"
            + " | Secs:(" + secondsElapsed + ")"
            + " | SecsVis:(" + secondsElapsedVisual + ")"
            + " | IsPlaying:(" + SoundManager.instance.musicPlayer[1].isPlaying + ")");
    }

    /// <summary>
    /// Coroutine that waits slowNoteLogicWait between passes and ends once the component is
    /// disabled. Each pass updates visibility and colours for notes, then holds, then connectors.
    /// It also refreshes the lastNote, lastHold and lastDummy bounds that NoteLogic animates up to.
    /// </summary>
    public virtual IEnumerator SlowNoteLogic()
    {
        while (enabled)
        {
            yield return slowNoteLogicWait;
            if (ready)
            {
                // Passes are skipped under the same condition NoteLogic uses: a pro fail with no
                // life left once the music is past the fail time.
                if (!Evaluation.proFail || life > 0 || SoundManager.instance.musicPlayer[1].time < Evaluation.proFailTime)
                {
                    thisNoteform = noteform.note;
                    // These bounds are taken once per pass, so objects added later are not
                    // animated by NoteLogic until the next pass.
                    lastNote = Notefield.noteInfo.Count - 1;
                    lastHold = Notefield.holdInfo.Count - 1;
                    lastDummy = Notefield.connectInfo.Count - 1;
                    notesWithoutDisplaysInProgress = 0;

                    // Each scan starts one before its cursor, clamped to zero, so the object just
                    // behind the cursor is still checked.
                    noteNum = nextNote - 1;

                    if (noteNum < 0)
                    {
                        noteNum = 0;
                    }

                    // Visibility is checked from the cursor minus one to the end of the list, or
                    // for every entry in edit mode. Colours are refreshed only for active,
                    // unexploded objects in that window whose skin no longer matches the selected
                    // colour set.
                    for (noteNum = noteNum; noteNum < Notefield.noteInfo.Count; noteNum++)
                    {
                        if ((noteNum >= nextNote - 1 && noteNum <= lastNote) || GlobalVars.editMode)
                        {
                            CheckNoteVisibility(thisNoteform, noteNum);
                        }

                        if (noteNum < nextNote - 1) continue;
                        if (noteNum > lastNote) continue;
                        if (!Notefield.noteInfo[noteNum].trans.gameObject.activeSelf) continue;
                        if (Notefield.noteInfo[noteNum].com.exploded) continue;

                        if (Notefield.noteInfo[noteNum].com.noteskinID != Assets.instance.noteColorsSelection)
                        {
                            Notefield.noteInfo[noteNum].com.ChangeColors();
                        }
                    }

                    // The count is published only after the loop, so notesWithoutDisplays never
                    // holds a partly counted value from this pass.
                    notesWithoutDisplays = notesWithoutDisplaysInProgress;
                    holdsWithoutDisplaysInProgress = 0;
                    thisNoteform = noteform.hold;

                    noteNum = nextHold - 1;

                    if (noteNum < 0)
                    {
                        noteNum = 0;
                    }

                    for (noteNum = noteNum; noteNum < Notefield.holdInfo.Count; noteNum++)
                    {
                        if ((noteNum >= nextHold - 1 && noteNum <= lastHold) || GlobalVars.editMode)
                        {
                            CheckNoteVisibility(thisNoteform, noteNum);
                        }

                        if (noteNum < nextHold - 1) continue;
                        if (noteNum > lastHold) continue;
                        if (!Notefield.holdInfo[noteNum].trans.gameObject.activeSelf) continue;
                        if (Notefield.holdInfo[noteNum].com.exploded) continue;

                        if (Notefield.holdInfo[noteNum].com.noteskinID != Assets.instance.noteColorsSelection)
                        {
                            Notefield.holdInfo[noteNum].com.ChangeColors();
                        }
                    }

                    holdsWithoutDisplays = holdsWithoutDisplaysInProgress;
                    thisNoteform = noteform.connector;

                    noteNum = nextDummy - 1;

                    if (noteNum < 0)
                    {
                        noteNum = 0;
                    }

                    for (noteNum = noteNum; noteNum < Notefield.connectInfo.Count; noteNum++)
                    {
                        if ((noteNum >= nextDummy - 1 && noteNum <= lastDummy) || GlobalVars.editMode)
                        {
                            CheckNoteVisibility(thisNoteform, noteNum);
                        }

                        // Connectors get their miss checks here, from the cursor minus one up to
                        // ten past Notefield's nextConnectorID; NoteLogic does not judge
                        // connectors.
                        if (noteNum >= nextDummy - 1 && noteNum <= Notefield.instance.nextConnectorID + 10)
                        {
                            CheckNoteMissed(thisNoteform, noteNum);
                        }

                        if (noteNum < nextDummy - 1) continue;
                        if (noteNum > lastDummy) continue;
                        if (!Notefield.connectInfo[noteNum].trans.gameObject.activeSelf) continue;
                        if (Notefield.connectInfo[noteNum].com.exploded) continue;

                        // Connector length and depth are refreshed before the colour check for
                        // every active, unexploded connector in the window.
                        UpdateConnectorDisplay(noteNum);

                        if (Notefield.connectInfo[noteNum].com.noteskinID != Assets.instance.noteColorsSelection)
                        {
                            Notefield.connectInfo[noteNum].com.ChangeColors();
                        }
                    }

                    // Life chart nodes are recorded only during live play, not in replays.
                    if (!GlobalVars.replay)
                    {
                        AddLifeChartNode();
                    }
                }
            }
        }
    }

    /// <summary>
    /// A connector's length is its step times connectStepMultiplier times the absolute speed
    /// multiplier, divided by holdNotesPerSecond and by the number of connectors per hold pair.
    /// With speed 2, step 0.25 and multiplier 4 that is 2; divided by 8 and then 2 it gives 0.125.
    /// Triple mode also scales it by the beginner panel scale.
    /// </summary>
    public virtual void UpdateConnectorDisplay(int connectorIndex)  //connectorIndex = Notefield.connectInfo[]
    {
        var beatsPerConnector = Notefield.connectInfo[connectorIndex].com.connectStep;
        var newScale = Mathf.Abs(SongOptions.instance.speedCurrentMultiplier * (beatsPerConnector * connectStepMultiplier));
        newScale /= Notefield.instance.holdNotesPerSecond;
        newScale /= Notefield.instance.numConnectorsPerHoldPair;

        if (GlobalVars.instance.tripleMode)
        {
            newScale *= Notefield.instance.notePanelScaleBeginner;
        }

        if (Notefield.connectInfo[connectorIndex].com.displayNote != null)
        {
            // The scale is written only for connectors that have a display note, and only when the
            // value changed.
            if (Notefield.connectInfo[connectorIndex].trans.localScale.y != newScale)
            {
                Vector3 scale = Notefield.connectInfo[connectorIndex].trans.localScale;
                scale.y = newScale;
                Notefield.connectInfo[connectorIndex].trans.localScale = scale;
            }
        }

        var z = GlobalVars.inverseScreen ? 1.0f : -1.0f;
        var zMoveMax = 0.5f;
        var zMove = zMoveMax / 25f;
        // Below an absolute speed of 3.25, connectors sit at their base depth. Above it, they are
        // pushed 0.02 units per unit of speed along z, with the direction set by inverseScreen.
        var zMovement = Mathf.Abs(SongOptions.instance.speedCurrentMultiplier) < 3.25f ? 0 : zMove * z * SongOptions.instance.speedCurrentMultiplier;

        // Only the difference from the stored adjustment is translated, in the connector's local
        // space, so repeated calls never add up. At speed 4 (not inverse), the target is -0.08 and
        // the first call moves -0.08. When speed drops to 3, the target is 0 and the connector
        // moves +0.08 back.
        if (Notefield.connectInfo[connectorIndex].com.currentHoldAdjustment != zMovement)
        {
            Vector3 vect = Vector3.zero;
            vect.z = zMovement - Notefield.connectInfo[connectorIndex].com.currentHoldAdjustment;
            Notefield.connectInfo[connectorIndex].com.currentHoldAdjustment = zMovement;
            Notefield.connectInfo[connectorIndex].trans.Translate(vect);
        }
    }

    /// <summary>
    /// Runs every ready frame, scanning each list from index 0. Miss checks cover the cursor minus
    /// one up to Notefield's next ID, while animation covers the cursor up to the last index taken
    /// in SlowNoteLogic.
    /// </summary>
    public virtual void NoteLogic()
    {
        if (!ready) return;

        if (Evaluation.proFail && life <= 0 && SoundManager.instance.musicPlayer[1].time >= Evaluation.proFailTime)
        {
            return;
        }

        // The polygon counter starts again at zero on each frame.
        polysThisFrame = 0;

        /* NOTES */

        thisNoteform = noteform.note;
        // noteNum and thisNoteform are shared fields that the coroutine also writes, so they are
        // reset before each scan.
        noteNum = 0;

        while (noteNum < Notefield.noteInfo.Count)
        {
            if (noteNum >= nextNote - 1 && noteNum <= Notefield.instance.nextNoteID)
            {
                CheckNoteMissed(thisNoteform, noteNum);
            }

            if (noteNum >= nextNote && noteNum <= lastNote)
            {
                if (Notefield.noteInfo[noteNum].trans.gameObject.activeSelf && !Notefield.noteInfo[noteNum].com.exploded)
                {
                    if (GlobalVars.autoplay)
                    {
                        CheckNoteAutoplay(thisNoteform, noteNum);
                    }

                    // exploded is read again after the autoplay hit call, so a note that the call
                    // leaves exploded is not moved this frame.
                    if (!Notefield.noteInfo[noteNum].com.exploded) AnimateNote(thisNoteform, noteNum);
                }
            }

            noteNum++;
        }

        /* HOLDS */

        thisNoteform = noteform.hold;
        noteNum = 0;

        while (noteNum < Notefield.holdInfo.Count)
        {
            if (noteNum >= nextHold - 1 && noteNum <= Notefield.instance.nextHoldID)
            {
                CheckNoteMissed(thisNoteform, noteNum);
            }

            if (noteNum >= nextHold && noteNum <= lastHold)
            {
                if (Notefield.holdInfo[noteNum].trans.gameObject.activeSelf && !Notefield.holdInfo[noteNum].com.exploded)
                {
                    if (GlobalVars.autoplay)
                    {
                        CheckNoteAutoplay(thisNoteform, noteNum);
                    }

                    if (!Notefield.holdInfo[noteNum].com.exploded) AnimateNote(thisNoteform, noteNum);
                }
            }

            noteNum++;
        }

        /* CONNECTORS */

        thisNoteform = noteform.connector;

        // Connectors are only animated here; their miss checks happen in SlowNoteLogic.
        for (noteNum = 0; noteNum < Notefield.connectInfo.Count; noteNum++)
        {
            if (noteNum >= nextDummy && noteNum <= lastDummy)
            {
                if (Notefield.connectInfo[noteNum].trans.gameObject.activeSelf && !Notefield.connectInfo[noteNum].com.exploded)
                {
                    AnimateNote(thisNoteform, noteNum);
                }
            }
        }
    }

    /// <summary>
    /// Walks forward from nextHold past holds that are missed, hit, failed or exploded, and stops
    /// at the first pending one. It always stops while two entries remain after it: with 10 holds,
    /// it can reach index 7 at most. Any exception during the walk is logged together with the
    /// cursor and count, and the index reached so far is returned.
    /// </summary>
    public virtual int GetNextHold()
    {
        int hnt = nextHold;
        try
        {
            while (hnt + 2 < Notefield.holdInfo.Count && (Notefield.holdInfo[hnt].com.missed || Notefield.holdInfo[hnt].com.hit || Notefield.holdInfo[hnt].com.failNote ||
                    Notefield.holdInfo[hnt].com.exploded))
            {
                hnt++;
            }
        }
        catch (Exception e)
        {
            Debug.Log(e);
            Debug.Log("nextHold: " + nextHold + " nh: " + hnt + " Notefield.holdInfo.Count: " + Notefield.holdInfo.Count);
        }
        return hnt;
    }

    /// <summary>
    /// Same forward walk as GetNextHold, for connectors, without exception handling.
    /// </summary>
    public virtual int GetNextConnector()
    {
        int hnt = nextDummy;
        while (hnt + 2 < Notefield.connectInfo.Count && (Notefield.connectInfo[hnt].com.missed || Notefield.connectInfo[hnt].com.hit || Notefield.connectInfo[hnt].com.failNote ||
                Notefield.connectInfo[hnt].com.exploded))
        {
            hnt++;
        }
        return hnt;
    }

    /// <summary>
    /// Loads the object's component, transform and time into shared fields and sets the timing
    /// windows as maxMiss times each timingWindows entry. Holds and connectors use maxMissHold
    /// instead. lateLength is set, and read, only for plain notes.
    /// </summary>
    public virtual void CheckNoteMissed(noteform nf, int ni)
    {
        if (nf == noteform.note)
        {
            noteComCNM = Notefield.noteInfo[ni].com;
            noteTrans = Notefield.noteInfo[ni].trans;
            noteSecs = Notefield.noteInfo[ni].com.existOnSec;
            missLength = InputOptions.instance.maxMiss * GlobalVars.instance.timingWindows[2];
            lateLength = InputOptions.instance.maxMiss * GlobalVars.instance.timingWindows[1];
            goodLength = InputOptions.instance.maxMiss * GlobalVars.instance.timingWindows[0];
        }
        else if (nf == noteform.hold)
        {
            noteComCNM = Notefield.holdInfo[ni].com;
            noteTrans = Notefield.holdInfo[ni].trans;
            noteSecs = Notefield.holdInfo[ni].com.existOnSec;
            missLength = InputOptions.instance.maxMissHold * GlobalVars.instance.timingWindows[2];
            goodLength = InputOptions.instance.maxMissHold * GlobalVars.instance.timingWindows[0];
        }
        else
        {
            noteComCNM = Notefield.connectInfo[ni].com;
            noteTrans = Notefield.connectInfo[ni].trans;
            noteSecs = Notefield.connectInfo[ni].com.existOnSec;
            missLength = InputOptions.instance.maxMissHold * GlobalVars.instance.timingWindows[2];
        }

        // Objects whose transform or game object is gone are left alone.
        if (noteTrans == null || noteTrans.gameObject == null) return;

        // Anything already missed is finished, unless it is flagged earlyLate.
        if (noteComCNM.missed && !noteComCNM.earlyLate) return;

        // secondsLeft is the note's time minus elapsed song time from the first beat, minus input
        // offset, so negative means late. A note at 10.0 s with 9.7 elapsed and a first beat at
        // 0.2 has 0.1 s left.
        secondsLeft = noteSecs - (secondsElapsed + firstBeatInSeconds) - GlobalVars.instance.inputOffset;

        //Set combo to 0 if late
        if (!GlobalVars.editMode)
        {
            if (nf == noteform.note)
            {
                // A pending note that is past the late window breaks the combo and plays miss
                // sound 1. This test runs on every call, including once the note is also past the
                // miss window.
                if (secondsLeft < -lateLength)
                {
                    if (!noteComCNM.hit && !noteComCNM.notInDifficulty && !noteComCNM.earlyLate && !noteComCNM.missed &&
                        !noteComCNM.disabled && !noteComCNM.failNote && !noteComCNM.exploded)
                    {
                        Evaluation.combo = 0;
                        SoundManager.instance.Miss(1);
                    }
                }
            }
        }

        //Remove note if missed
        if (secondsLeft < -missLength)
        {
            // Past the miss window, a still-pending object is judged as missed, outside edit mode.
            // Cursor, parent and deactivation handling below then runs for every object past the
            // window, whatever its state.
            if (!noteComCNM.hit && !noteComCNM.notInDifficulty && !noteComCNM.earlyLate && !noteComCNM.missed &&
                !noteComCNM.disabled && !noteComCNM.failNote && !noteComCNM.exploded && !GlobalVars.editMode)
            {
                NoteMissed(nf, noteComCNM);
                // Connector misses are judged silently.
                if (nf != noteform.connector)
                    SoundManager.instance.Miss(0);
            }

            // Each cursor moves only when the index is ahead of it, so cursors never move back.
            // Notes jump straight to the index, while holds and connectors rescan past finished
            // entries.
            if (nf == noteform.note && ni > nextNote) nextNote = ni;
            else if (nf == noteform.hold && ni > nextHold) nextHold = GetNextHold();
            else if (nf == noteform.connector && ni > nextDummy) nextDummy = GetNextConnector();

            // Passed objects are regrouped by state in priority order: outside the difficulty
            // first, then missed, then hit without earlyLate.
            if (noteComCNM.notInDifficulty && noteTrans.parent != notesDifficulty)
            {
                noteTrans.parent = notesDifficulty;
            }
            else if (noteComCNM.missed && noteTrans.parent != notesMissed)
            {
                noteTrans.parent = notesMissed;
            }
            else if (noteComCNM.hit && !noteComCNM.earlyLate && noteTrans.parent != notesFired)
            {
                noteTrans.parent = notesFired;
            }

            // Exploded notes and holds are not deactivated here, but connectors always are.
            if (!noteComCNM.exploded || nf == noteform.connector)
            {
                noteComCNM.DeactivateNote();
            }
        }
    }

    /// <summary>
    /// A plain note miss resets the last score display and the combo, bumps the miss and non-hold
    /// totals, and shows evaluation 2. A hold only adds to the hold total, and a connector changes
    /// no counters.
    /// </summary>
    public virtual void NoteMissed(noteform nf, Note nc)
    {
        if (nf == noteform.note)
        {
            GameplayGUI.instance.lastScore = 0;
            Evaluation.combo = 0;
            Evaluation.notesMissed++;
            Evaluation.nonholdsTotal++;
            GameplayGUI.instance.ShowEvaluation(2, InputOptions.instance.maxMiss);
        }
        else if (nf == noteform.hold)
        {
            Evaluation.holdsTotal++;
        }

        // Miss is skipped for exploded or failed objects and during respawn.
        if (!nc.exploded && !nc.failNote && !respawn)
        {
            Miss(nf);
        }

        // missed is set after Miss runs, so Miss still sees the object as unmissed.
        nc.missed = true;
    }

    /// <summary>
    /// Any form other than note is read as a hold; NoteLogic only calls this for notes and holds.
    /// </summary>
    public virtual void CheckNoteAutoplay(noteform nf, int ni)
    {
        if (nf == noteform.note)
        {
            noteComCNA = Notefield.noteInfo[ni].com;
        }
        else
        {
            noteComCNA = Notefield.holdInfo[ni].com;
        }

        // Presses the button for a note's lane once song time reaches the note. Edit mode never
        // sets autoplayFired, so the note can fire again after the playhead moves back.
        if (!noteComCNA.autoplayFired)
        {
            if (noteComCNA.notInDifficulty)
            {
                return;
            }

            // Imperfect timing fires at autoplayAt instead of the exact note time, and passes that
            // time to the press.
            if (GlobalVars.instance.imperfectAutoplayTiming)
            {
                if (secondsElapsed >= noteComCNA.autoplayAt - GlobalVars.instance.videoOffset - firstBeatInSeconds)
                {
                    if (!GlobalVars.editMode) noteComCNA.autoplayFired = true;
                    InputOptions.instance.HitGameplayButton(noteComCNA.noteType, noteComCNA.autoplayAt);
                }
            }
            else
            {
                if (secondsElapsed >= noteComCNA.existOnSec - GlobalVars.instance.videoOffset - firstBeatInSeconds)
                {
                    if (!GlobalVars.editMode) noteComCNA.autoplayFired = true;
                    InputOptions.instance.HitGameplayButton(noteComCNA.noteType, noteComCNA.existOnSec);
                }
            }
        }
    }

    /// <summary>
    /// Places a note, hold or connector on the wheel by angle. The time until the object is
    /// converted to degrees using 360 / secsPerRevolution and the speed multiplier. For a note at
    /// 12 s with 10 s elapsed, an 8 s revolution and speed 1.5: 2 × 45 × 1.5 = 135 degrees.
    /// </summary>
    public virtual void AnimateNote(noteform nf, int ni)
    {
        if (nf == noteform.note)
        {
            noteObjAN = Notefield.noteInfo[ni].trans.gameObject;
            noteTransAN = Notefield.noteInfo[ni].trans;
            noteComAN = Notefield.noteInfo[ni].com;
            noteTypeAN = Notefield.noteInfo[ni].com.noteType;
        }
        else if (nf == noteform.hold)
        {
            noteObjAN = Notefield.holdInfo[ni].trans.gameObject;
            noteTransAN = Notefield.holdInfo[ni].trans;
            noteComAN = Notefield.holdInfo[ni].com;
            noteTypeAN = Notefield.holdInfo[ni].com.noteType;
        }
        else
        {
            noteObjAN = Notefield.connectInfo[ni].trans.gameObject;
            noteTransAN = Notefield.connectInfo[ni].trans;
            noteComAN = Notefield.connectInfo[ni].com;
            noteTypeAN = Notefield.connectInfo[ni].com.noteType;
        }

        switch (nf)
        {
            case noteform.note:
                newPosition = Notefield.noteInfo[ni].com.existOnSec;
                // Spinning only applies while the note's visibleAngle is below noteMeshAngle.y.
                // The 2D setting always uses spin transform 0.
                if (GlobalVars.instance.spinningNotes)
                {
                    if (Notefield.noteInfo[ni].com.visibleAngle < noteMeshAngle.y)
                    {
                        if (Notefield.noteInfo[ni].com.displayNote != null)
                        {
                            int lod;
                            if (GlobalVars.instance.use2dNotes) lod = 0;
                            else lod = Notefield.noteInfo[ni].com.lodSet;

                            // Converts visual elapsed seconds into beats at the song's tempo, so
                            // the spin makes one turn per beat.
                            var timeIn60BPM = secondsElapsedVisual * (song.bpm / 60);

                            if (lod < Notefield.noteInfo[ni].com.displayNote.spinTransforms.Length)
                            {
                                var quat = Notefield.noteInfo[ni].com.displayNote.spinTransforms[lod].localRotation;
                                // Spin is the note's beat fraction plus the current beat fraction,
                                // each as a full turn. A note on beat 3.25 (90 degrees) at half a
                                // beat (180 degrees) faces 270 degrees.
                                quat = Quaternion.Euler(quat.eulerAngles.x, quat.eulerAngles.y, (float)((360 * (Notefield.noteInfo[ni].com.existOnBeat % 1) + 360 * (timeIn60BPM % 1)) % 360));
                                Notefield.noteInfo[ni].com.displayNote.spinTransforms[lod].localRotation = quat;
                            }
                        }
                    }
                }
                break;

            case noteform.hold:
                newPosition = Notefield.holdInfo[ni].com.existOnSec;
                break;

            case noteform.connector:
                newPosition = Notefield.connectInfo[ni].com.existOnSec;
                break;
        }

        // The relative modes count from visual elapsed seconds; fixedtime also subtracts the time
        // since the last fixed step.
        if (GlobalVars.instance.noteMoveMethod != moveMethod.absolutetime && GlobalVars.instance.noteMoveMethod != moveMethod.absoluteAndSamples)
        {
            newPosition -= secondsElapsedVisual;
        }

        if (GlobalVars.instance.noteMoveMethod == moveMethod.fixedtime)
        {
            newPosition -= (timeValue - lastFixedTime);
        }

        // The absolute modes count wall time since song start minus time spent paused in the
        // editor, then add secondsElapsedOffset.
        if (GlobalVars.instance.noteMoveMethod == moveMethod.absolutetime || GlobalVars.instance.noteMoveMethod == moveMethod.absoluteAndSamples)
        {
            newPosition -= timeValue - timeAtSongStart - timeInEditPause;
            newPosition += secondsElapsedOffset;
        }

        // editOffset is in samples, so dividing by musicFrequency turns it into seconds before the
        // offsets are applied.
        newPosition -= editOffset / musicFrequency;
        newPosition -= firstBeatInSeconds;
        newPosition += GlobalVars.instance.videoOffset;
        newPosition *= 360f / Notefield.instance.secsPerRevolution;
        newPosition *= SongOptions.instance.speedCurrentMultiplier;

        // C# % keeps the sign, so late objects get negative angles such as -30, which stay
        // negative.
        newPosition %= 360; // Quick fix for framerate independence.

        noteComAN.newPosition = newPosition;
        lastPosition = noteComAN.lastPosition;
        // transitPosition holds how far the object moved since its last call.
        transitPosition = newPosition - lastPosition;

        // Disabled objects and type -1 keep their transform, but their lastPosition is still
        // updated below.
        if (!noteComAN.disabled && noteTypeAN != -1)
        {
            noteTransAN.position = Notefield.instance.notePanelPosition[noteTypeAN];

            if (GlobalVars.instance.miniMode)
            {
                // Mini mode scales only the panel's z position.
                var z = Notefield.instance.notePanelPosition[noteTypeAN].z * Notefield.instance.notePanelScaleMini;
                Vector3 position = noteTransAN.position;
                position.z = z;
                noteTransAN.position = position;
            }

            noteTransAN.rotation = Quaternion.Euler(Notefield.instance.notePanelRotation);
            // The object is set at its lane's panel with the panel rotation, then swung around
            // axisPosition on the forward axis by its angle.
            noteTransAN.RotateAround(axisPosition, Vector3.forward, (float)(newPosition));
        }

        noteComAN.lastPosition = newPosition;
    }

    /// <summary>
    /// Turns on the first half of flowerLights for the normal screen and the second half for the
    /// inverse screen. For an odd count such as 5, Length / 2 is 2, so indexes 0 and 1 form the
    /// first half and 2 to 4 form the second.
    /// </summary>
    public virtual void SetActiveFlowerLights(bool inverseScreen)
    {
        var n = 0;
        if (!inverseScreen)
        {
            for (n = 0; n < flowerLights.Length; n++)
            {
                if (n >= flowerLights.Length / 2)
                {
                    flowerLights[n].gameObject.SetActive(false);
                }
                else
                {
                    flowerLights[n].gameObject.SetActive(true);
                }
            }
        }
        else
        {
            for (n = 0; n < flowerLights.Length; n++)
            {
                if (n >= flowerLights.Length / 2)
                {
                    flowerLights[n].gameObject.SetActive(true);
                }
                else
                {
                    flowerLights[n].gameObject.SetActive(false);
                }
            }
        }
    }
}
