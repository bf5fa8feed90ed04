/*
 * Declares the serializable enumerations shared across the program: game states, screens, input
 * buttons, modifiers, audio clips, text and display options, regions and network modes. Each is an
 * int-backed list with implicit values counted from zero in declaration order. The first member of
 * each is therefore also the default value of an unset field.
 */
using System;
using TMPro;
[System.Serializable]
public enum BoundsType {
 /// <summary>
 /// None is 0, so a BoundsType field that was never assigned reads as None.
 /// </summary>
 None,
 Constrain,
 Stretch,
 Fit
}

[System.Serializable]
public enum BreakOptions {
 None,
 NoLines,
 NoSpaces,
 NoLinesOrSpaces,
 WebLineBreak,
 PathFile
}

[System.Serializable]
public enum Capitalization {
 None,
 Upper,
 Lower,
 TitleCase,
 SentenceCase,
}

[System.Serializable]
public enum ControllerMode {
 Lanes,
 LanesReverse,
 OSC,
 OSCReverse,
 Bluetooth,
 Custom
}

[System.Serializable]
public enum LoadScreenType {
 Loading,
 Multiplayer,
 ComingSoon
}

[System.Serializable]
public enum Localization {
 English,
 Korean,
 Chinese,
 Japanese,
 German,
 French,
 Spanish,
 Russian,
 Italian,
 Arabic,
 Indonesian,
 Thai,
}

[System.Serializable]
public enum LogMode {
 NewLine,
 Replace,
 Append
}

 [System.Serializable]
 public enum Model{
  Unite,
  Welvovia,
  Mobile,
  Alrovel,
  Andamiro
 }

[System.Serializable]
public enum NetworkMode{
 offline,
 wired,
 wireless
}

[System.Serializable]
public enum NoteDistance{
 front,
 fronttop,
 // Not a step of its own: the middle of the range (frames show out to it), so the steps keep their numbers.
 midrange = fronttop,
 /// <summary>
 /// Because midrange reuses fronttop's value and adds no step, reartop stays 2 and rear stays 3.
 /// </summary>
 reartop,
 rear
}

[System.Serializable]
public enum NotesOnScreenLevel {
 Low,
 Medium,
 High
}
[System.Serializable]
public enum Region{
 none,
 usa,
 korea,
 uk,
 all
}

[System.Serializable]
public enum SongSortOrder {
 CategoryOrder,
 PopularityOrder,
 DifficultyOrder,
 AlphabeticalOrder
}

[System.Serializable]
public enum TextType
{
        UI_Text,
        Text_Mesh,
        Text_Mesh_Pro,
        Text_Mesh_Pro_Mesh
}

[System.Serializable]
public enum TrackMode{
 none,
 hit,
 perfect,
 caution,
 miss
}

[System.Serializable]
public enum button{
 none,
 b1,
 b2,
 b3,
 b4,
 b5,
 coin,
 up,
 down,
 back,
 enter,
 service,
 freecoin,
 botharrows
}
[System.Serializable]
public enum mod{
 pro,
 triple,
 mini,
 sudden,
 hidden, 
 noTwoHits,
 noThreeHits,
 unlockAllSongs
}
[System.Serializable]
public enum moveMethod{
 smoothdelta,
 fixedtime,
 absolutetime,
 samples,
 absoluteAndSamples
 }

[System.Serializable]
public enum musicclip {
 songselect,
 service,
 redemption
}

 [System.Serializable]
 public enum noteform {
  note,
  hold,
  connector
 }
 
[System.Serializable]
public enum screen {
 startup,
 options,
 gameplay,
 songselect,
 other
}

[System.Serializable]
public enum sfxclip{
 coin,
 wheel,
 prizewheel,
 prizewin,
 jackpotwin,
 selectitem,
 cancelitem,
 codeentry,
 failexplode,
 levelup,
 trackStart
}

/// <summary>
/// Values follow declaration order, from startup 0 through calibration 8. Unity stores serialized
/// enum fields as their integers, so inserting or reordering a member changes what already saved
/// values map to.
/// </summary>
[System.Serializable]
public enum state {
 startup,
 service,
 songselect,
 difficultyselect,
 netlobby,
 singlegame,
 netgame,
 redemption,
 calibration
}
