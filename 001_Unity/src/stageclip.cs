/// <summary>
/// Scene build indices, as HelperConsts numbers them. editmenu is the transition scene that
/// holds the options objects and is loaded before the target scene.
/// </summary>
[System.Serializable]
public enum stageclip {
	service = HelperConsts.SERVICE_SCENE,
	editmenu = HelperConsts.TRANSITION_SCENE
}
