using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Scene 3, gameplay: RenderOptions with its world (wheel, sky, scene lights, flower lights, track lanes, note
/// holders) and the main camera (tagged "MainCamera") with its six image effects; the chart reader TranslateSM on
/// "Gameplay Settings"; the loading screen, GameplayGUI and EvaluationGUI on a canvas; Lights, Track and the touch
/// lanes (InputTouchLane). The note prefabs (Note, and the NoteDisplay that the pools lend it) and the receptor
/// prefab are the root's (Assets, NoteObjectPools), given the first time this scene is built.
/// </summary>
public static partial class Scenes
{
	public static RenderOptions renderOptions;
	public static GameplayGUI gameplayGUI;
	public static EvaluationGUI evaluationGUI;
	/// <summary>The touch lanes of the five-lane and the three-lane layouts.</summary>
	public static InputTouchLane[] touchLanes5, touchLanes3;
	/// <summary>The enter button shown over the results (neon button 9).</summary>
	public static InputTouchLane touchSelect;

	static void BuildGameplay()
	{
		NotePrefabs();

		Camera camera = Create("Main Camera", null, typeof(Camera), typeof(Animation), typeof(AllalorGlitch), typeof(Pixatron),
			typeof(GratuitousDubstep), typeof(FullScreenFastSepiaGray), typeof(FullScreenWaterfall), typeof(FullScreenWarpy)).GetComponent<Camera>();
		camera.tag = "MainCamera";
		Create("Gameplay Settings", null, typeof(TranslateSM));
		Create("Notes", null);
		Create("NoteRoller", null);

		renderOptions = Create<RenderOptions>("RenderOptions", null);
		RenderOptions r = renderOptions;
		Transform t = r.transform;
		r.mainCameraTransform = camera.transform;
		r.mainCamAnim = camera.GetComponent<Animation>();
		r.glitchEffect = camera.GetComponent<AllalorGlitch>();
		r.pixelateEffect = camera.GetComponent<Pixatron>();
		r.dubstepEffect = camera.GetComponent<GratuitousDubstep>();
		r.sepiaGrayEffect = camera.GetComponent<FullScreenFastSepiaGray>();
		r.waterfallEffect = camera.GetComponent<FullScreenWaterfall>();
		r.warpEffect = camera.GetComponent<FullScreenWarpy>();
		r.guiCamOffset = Create("GUI Camera", null, typeof(Camera), typeof(CameraOffsetPerspective)).GetComponent<CameraOffsetPerspective>();
		r.videoMaterials = Blanks<Material>("videoMaterial", 2);
		// Scene light 5 is the wheel's turn light and 4 the wheel's own; 3 gives the default intensity of the effects.
		r.sceneLights = Parts<Light>("sceneLight", r.lightsGameObject, 6);
		foreach (Light light in r.sceneLights)
		{
			light.color = Color.white;
			light.intensity = 1;
		}
		Painted(r.skyboxRenderer = Create("Skybox", t, typeof(MeshRenderer)).GetComponent<Renderer>());
		Painted(r.worldWheelRenderer = Create("WorldWheel", t, typeof(MeshRenderer)).GetComponent<Renderer>());
		r.skyboxColorInitial = new Color(1, 1, 1, 0.25f);
		r.world = Parts<Transform>("world", r.worldMaster, 2);
		// The lanes of the track: element 0 is the track, 1 to 5 the lanes.
		r.trackLanes5 = TrackLanes("trackLane5_", r.trackObject.transform);
		r.trackLanes3 = TrackLanes("trackLane3_", r.trackObject.transform);
		r.chartLines.AddComponent<LineRenderer>();
		// The life chart and the progress bar run over x 0..10 with the song; the chart's y is the life, 0..1.
		r.chartBounds = new Vector4(0, 10, 0, 1);
		r.flowerLights = Parts<Transform>("flowerLight", r.flowerMasterLight.transform, 4);
		r.flowerLightLights = new Light[r.flowerLights.Length];
		for (int i = 0; i < r.flowerLights.Length; i++)
			r.flowerLightLights[i] = r.flowerLights[i].gameObject.AddComponent<Light>();
		r.waterfallTextures = Blanks<Texture2D>("waterfall", 6);
		r.noteMeshAngle = new Vector3(20, 60, 120);
		r.noteLODAngle = new Vector3(30, 90, 180);
		r.polysMax = 100000;
		touchLanes5 = TouchLanes(r.touchInput5key.transform, 0, 1, 2, 3, 4);
		touchLanes3 = TouchLanes(r.touchInput3key.transform, 0, 2, 4);
		touchSelect = TouchLanes(r.touchInputSelect.transform, 9)[0];

		Track track = Create<Track>("Track", null);
		track.trackRenderers = new Renderer[] { r.trackObject.AddComponent<MeshRenderer>() };
		Painted(track.trackRenderers[0]);
		Create<Lights>("Lights", null);

		Transform ui = Create("Canvas", null, typeof(RectTransform), typeof(Canvas)).transform;
		gameplayGUI = CreateUI<GameplayGUI>("GameplayGUI", ui);
		GameplayGUI g = gameplayGUI;
		g.colorPalette = new Color[] { Color.white, Color.yellow, Color.cyan, Color.red };
		g.evalText = Parts<TextMeshProUGUI>("evalText", g.transform, 4);
		g.loadingText = Parts<TextMeshProUGUI>("loadingText", g.loadingScreen, 3);
		g.loadingProgress = Parts<Slider>("loadingProgress", g.loadingScreen, 3);
		g.loadingImage = Parts<Image>("loadingImage", g.loadingScreen, 2);
		g.onScreenController.AddComponent<Canvas>();
		g.onScreenControllerImages = Parts<Image>("onScreenControllerImage", g.onScreenController.transform, 5);
		g.onScreenControllerFills = Parts<Image>("onScreenControllerFill", g.onScreenController.transform, 5);
		g.multiLobbyRanks = Parts<TextMeshProUGUI>("multiLobbyRank", g.multiLobby, 8);
		g.multiLobbyPlayers = Parts<TextMeshProUGUI>("multiLobbyPlayer", g.multiLobby, 8);
		g.multiRankPlayers = Parts<TextMeshProUGUI>("multiRankPlayer", g.multiObjects, 8);
		g.multiRankScores = Parts<TextMeshProUGUI>("multiRankScore", g.multiObjects, 8);
		g.multiLobbyObjects = Parts("multiLobbyObject", g.multiLobby, 8);
		// The loading screen shown while the song loads: the song's banner and texts, three bars, an error text.
		EngineHost.FillSerializedFields(g.loadingScreen.gameObject.AddComponent<LoadingScreenController>());
		Painted(g.timingNeedle.gameObject.AddComponent<MeshRenderer>());

		evaluationGUI = CreateUI<EvaluationGUI>("EvaluationGUI", ui);
		EvaluationGUI e = evaluationGUI;
		e.multiEntries = 8;
		e.multiResultsScaler.gameObject.AddComponent<Canvas>();
		e.qrText.transform.SetParent(e.qrBubble.transform, false);
		Transform moreInfoPanel = Create("MoreInfoPanel", e.transform, typeof(RectTransform)).transform;
		e.moreInfo.transform.SetParent(moreInfoPanel, false);
	}

	/// <summary>The track's element 0 and its five lanes, each drawn with its own material.</summary>
	static Transform[] TrackLanes(string name, Transform track)
	{
		Transform[] lanes = new Transform[Notefield.notePanels + 1];
		for (int i = 0; i < lanes.Length; i++)
		{
			lanes[i] = Create(name + i, track, typeof(MeshRenderer)).transform;
			Painted(lanes[i].GetComponent<Renderer>());
		}
		return lanes;
	}

	/// <summary>The touch lanes of a layout, pressing these buttons.</summary>
	static InputTouchLane[] TouchLanes(Transform layout, params int[] buttons)
	{
		InputTouchLane[] lanes = new InputTouchLane[buttons.Length];
		for (int i = 0; i < buttons.Length; i++)
		{
			lanes[i] = Create("TouchLane" + buttons[i], layout, typeof(RectTransform), typeof(UIEmptyGraphic), typeof(InputTouchLane)).GetComponent<InputTouchLane>();
			lanes[i].neonButton = buttons[i];
		}
		return lanes;
	}

	/// <summary>The root's note and receptor prefabs (Assets) and the displays that its pools lend (NoteObjectPools).</summary>
	static void NotePrefabs()
	{
		Assets assets = root.GetComponent<Assets>();
		// The root's empty prefab fields hold blank objects until this is done once.
		if (assets.notePrefab.GetComponent<Note>())
			return;
		assets.notePrefab = NotePrefab("Note", false, false);
		assets.noteHoldPrefab = NotePrefab("Hold", true, false);
		assets.noteHoldConnectorPrefab = NotePrefab("Connector", false, true);
		// The receptor bursts through its own particle system when a note is hit.
		assets.receptorPrefab = Prefab("Receptor", typeof(ReceptorDisplay), typeof(ParticleSystem));
		Painted(assets.receptorPrefab.GetComponent<ReceptorDisplay>().ring);

		NoteObjectPools pools = root.GetComponent<NoteObjectPools>();
		pools.notePrefab = pools.notePrefabNoRigidBody = pools.notePrefab2DSpin = pools.notePrefab2DSpinNoRigidBody =
			pools.notePrefab2DSolid = pools.notePrefab2DSolidNoRigidBody = DisplayPrefab("NoteDisplay", false, false);
		pools.holdPrefab = pools.holdPrefabNoRigidBody = pools.holdPrefab2D = pools.holdPrefab2DNoRigidBody = DisplayPrefab("HoldDisplay", true, false);
		pools.connectorPrefab = pools.connectorPrefab2D = DisplayPrefab("ConnectorDisplay", false, true);
	}

	static GameObject NotePrefab(string name, bool hold, bool connector)
	{
		GameObject prefab = Prefab(name, typeof(Note));
		Note note = prefab.GetComponent<Note>();
		note.holdNote = hold;
		note.holdConnector = connector;
		return prefab;
	}

	static GameObject DisplayPrefab(string name, bool hold, bool connector)
	{
		GameObject prefab = Prefab(name, typeof(NoteDisplay));
		NoteDisplay display = prefab.GetComponent<NoteDisplay>();
		display.holdNote = hold;
		display.holdConnector = connector;
		return prefab;
	}
}
