using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// Upserts the #DIFFICULTIES and #DIFFSELECTIONS header lines of a song's .sm file under
/// Application.dataPath/SongAssets, and rewrites the file only when one of them changed.
/// </summary>
public class CaptureSongDifficultyInfo {
    private static StringBuilder pathToSongFile = new StringBuilder(60);
    private static StringBuilder difficultiesLine = new StringBuilder(60);
    private static StringBuilder diffSelectionLine = new StringBuilder(60);

    // we should call this from song select scene navigation only, so in HasBeenSelected()
    public static void WriteDifficultyInfoToSongFile(string newSMFileName, List<int> difficultyBanners, List<int> noteDiffSelections) {
        Debug.Log("sm.txt file path: " + newSMFileName);

        // fixing File.Exists failed to find file, potential solution is two lines below for finding the .sm file
        pathToSongFile.Length = 0;
        pathToSongFile.Append(Application.dataPath);
        pathToSongFile.Append('/');
        pathToSongFile.Append("SongAssets/");

        // The name is searched without its last four characters, e.g. "song.sm.txt" becomes
        // "song.sm*"; names shorter than four characters throw here.
        string[] l_originalFilePath = Directory.GetFiles(pathToSongFile.ToString(), Path.GetFileName(newSMFileName.Remove(newSMFileName.Length - 4)) + "*", SearchOption.AllDirectories);
        string l_smFilePath = string.Empty;

        if(l_originalFilePath.Length > 0) {
            for(int l_fileIndex = 0; l_fileIndex < l_originalFilePath.Length; ++l_fileIndex) {
                if(Path.GetFileNameWithoutExtension(l_originalFilePath[l_fileIndex]) == Path.GetFileNameWithoutExtension(newSMFileName) && Path.GetExtension(l_originalFilePath[l_fileIndex]) == ".sm") {
                    l_smFilePath = l_originalFilePath[l_fileIndex];
                }
            }
            if(string.IsNullOrEmpty(l_smFilePath)) {
                // If no exact match is found, the only .sm file under the first match's folder is
                // used instead; if there is not exactly one, nothing is written.
                string[] l_folderSmFiles = Directory.GetFiles(Path.GetDirectoryName(l_originalFilePath[0]), "*.sm", SearchOption.AllDirectories);
                if(l_folderSmFiles.Length != 1) {
                    return;
                }
                l_smFilePath = l_folderSmFiles[0];
            }
        }
        Debug.Log("sm file path: " + l_smFilePath);

        // start writing new difficultiesLine
        difficultiesLine.Length = 0;
        difficultiesLine.Append("#DIFFICULTIES:");
        // An empty list writes a bare "#DIFFICULTIES:" with no closing ';'.
        for(int l_bannerIndex = 0; l_bannerIndex < difficultyBanners.Count; ++l_bannerIndex) {
            difficultiesLine.Append(difficultyBanners[l_bannerIndex]);
            if(l_bannerIndex != difficultyBanners.Count - 1) {
                difficultiesLine.Append(',');
            } else {
                difficultiesLine.Append(';');
            }
        }
        Debug.Log("read difficulties data: '" + difficultiesLine.ToString() + "'");

        // start writing new diffSelectionLine
        diffSelectionLine.Length = 0;
        diffSelectionLine.Append("#DIFFSELECTIONS:");
        for(int l_diffIndex = 0; l_diffIndex < noteDiffSelections.Count; ++l_diffIndex) {
            diffSelectionLine.Append(noteDiffSelections[l_diffIndex]);
            if(l_diffIndex != noteDiffSelections.Count - 1) {
                diffSelectionLine.Append(',');
            } else {
                diffSelectionLine.Append(';');
            }
        }
        Debug.Log("read diffselections data: '" + diffSelectionLine.ToString() + "'");

        // get file lines
        List<string> originalFileLines = new List<string>();

        // If no file was found, l_smFilePath is empty and ReadAllLines throws.
        foreach(string line in File.ReadAllLines(l_smFilePath)) {
            originalFileLines.Add(line);
        }

        // check lines and write in/replace #DIFFICULTIES and #DIFFSELECTIONS lines
        bool l_writeToFile = false;
        bool l_difficultiesFound = false;
        bool l_diffSelectionsFound = false;
        bool l_notesFound = false;
        int l_offset = 0;
        int l_diffSelectionLinePosition = 0;

        // loop to find where to insert difficulty data
        for(int l_lineIndex = 0; l_lineIndex < originalFileLines.Count; ++l_lineIndex) {
            if(originalFileLines[l_lineIndex].Contains("#NOTES") && !l_difficultiesFound && !l_notesFound) {
                // Without an existing tag, the new line goes two lines above the first #NOTES; a
                // #NOTES on line 0 or 1 gives a negative index, and Insert throws.
                l_offset = l_lineIndex - 2;
                l_notesFound = true;
            }

            if(originalFileLines[l_lineIndex].Contains("#DIFFICULTIES")) {
                l_offset = l_lineIndex;

                // we found difficulties so write at this line
                l_difficultiesFound = true;
            }

            if(originalFileLines[l_lineIndex].Contains("#DIFFSELECTIONS")) {
                l_diffSelectionLinePosition = l_lineIndex;
                l_diffSelectionsFound = true;
            }
        }

        // insert where we found it in the loop above
        if(!l_difficultiesFound) {
            Debug.Log("inserting '" + difficultiesLine.ToString() + "' at " + l_offset);
            originalFileLines.Insert(l_offset, difficultiesLine.ToString());
            l_writeToFile = true;
        }
        // if they are different, overwrite it
        else if(originalFileLines[l_offset] != difficultiesLine.ToString()) {
            Debug.Log("replacing old info '" + originalFileLines[l_offset] + "' with '" + difficultiesLine.ToString() + "' at " + l_offset);
            originalFileLines[l_offset] = difficultiesLine.ToString();
            l_writeToFile = true;
        }
        // do nothing, because they are the same
        else {
            Debug.Log("difficulties data in file is the same as read data, no changes made.");
        }

        // write diffSelections here too, using offset from the loop above
        if(!l_diffSelectionsFound) {
            // Inserted at the same index, this line ends up above the freshly inserted
            // difficulties line. An existing difficulties line would not be shifted, since
            // l_offset already points at it.
            l_diffSelectionLinePosition = l_offset; // diffSelections goes in the same place as difficulties
            Debug.Log("inserting '" + diffSelectionLine.ToString() + "' at " + l_diffSelectionLinePosition);
            originalFileLines.Insert(l_diffSelectionLinePosition, diffSelectionLine.ToString());
            l_writeToFile = true;
        }
        // if they are different, overwrite it
        else if(originalFileLines[l_diffSelectionLinePosition] != diffSelectionLine.ToString()) {
            Debug.Log("replacing line with '" + diffSelectionLine.ToString() + "' at " + l_diffSelectionLinePosition);
            originalFileLines[l_diffSelectionLinePosition] = diffSelectionLine.ToString();
            l_writeToFile = true;
        }
        // do nothing, because they are the same
        else {
            Debug.Log("diffselections data in file is the same as read data, no changes made.");
        }

        // write lines to file
        if(l_writeToFile) {
            File.WriteAllLines(l_smFilePath, originalFileLines.ToArray());

            Debug.Log("new difficulty info has been written into the file successfully.");
        } else {
            Debug.Log("no difficulty changes detected, no need to rewrite info.");
        }
    }
}
