// The start: plays the host's part that Unity and its scenes would play. It builds the objects
// the scripts find by name, with the values a scene's inspector would hold, then runs the frame
// loop with commands from standard input (see README.md).
//   --integration None|TallaRex|OpenEd|RaldeRa   --save Server_Local|Server_GL|Server_BP
//   --server URL   the platform server (stubs/Server); default: none
//   --screenshotMode true|false   Game.screenshotMode (the S key saves a screenshot); default: false
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Host;
using Spine;

public static class Program
{
	static Game.IntegrationState integration = Game.IntegrationState.None;
	static Persistence.SaveOption save = Persistence.SaveOption.Server_Local;
	static string server = "";
	static bool screenshotMode = false;

	public static int Main(string[] args)
	{
		for (int i = 0; i + 1 < args.Length; i += 2) {
			switch (args[i]) {
				case "--integration": integration = (Game.IntegrationState)Enum.Parse(typeof(Game.IntegrationState), args[i + 1]); break;
				case "--save": save = (Persistence.SaveOption)Enum.Parse(typeof(Persistence.SaveOption), args[i + 1]); break;
				case "--server": server = args[i + 1].TrimEnd('/'); break;
				case "--screenshotMode": screenshotMode = bool.Parse(args[i + 1]); break;
				default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
			}
		}
		Player.SceneLoader = BuildScene;
		Player.LoadScene("start");
		Commands.Run(Console.In, Console.Out);
		return 0;
	}

	// Each scene holds its cameras; the start scene also holds everything that lives on.
	static void BuildScene(string scene)
	{
		new GameObject("Main Camera", typeof(Camera));
		if (scene == "game") {
			new GameObject("Wuzzit Camera", typeof(Camera));
			new GameObject("Wuzzit WinScreen Camera", typeof(Camera));
			new GameObject("Win Particles Camera", typeof(Camera));
		}
		if (scene != "start")
			return;

		new GameObject("EventSystem");
		GameObject ui = new GameObject("UIManager", typeof(RectTransform), typeof(Canvas));
		UIManager uiManager = ui.AddComponent<UIManager>();
		uiManager.mainmenuPrefab = Prefab("mainmenu", typeof(MainMenu), "background", "starburst@0,60", "green_wuzzit@-400,-40", "orange_wuzzit@400,-40", "settings_button:button@-480,-270", "trophy_button:button@480,-270", "play_button:button@0,-220");
		uiManager.trophymenuPrefab = Prefab("trophymenu", typeof(TrophyMenu), "background", "card_scrollview:scroll", "card_scrollview/scrollview_node");
		uiManager.stageselectmenuPrefab = Prefab("stageselectmenu", typeof(StageSelectMenu), "card_scrollview:scroll", "card_scrollview/scrollview_node@-570,0");
		// the cards are laid out from the content's left edge, which sits at the view's left edge
		((RectTransform)uiManager.stageselectmenuPrefab.transform.Find("card_scrollview/scrollview_node")).pivot = new Vector2(0f, 0.5f);
		uiManager.levelselectmenuPrefab = Prefab("levelselectmenu", typeof(LevelSelectMenu));
		uiManager.gearuiPrefab = Prefab("gearui", typeof(GearUI));
		uiManager.equalSansFontPrefab = new Font { name = "EqualSans" };
		uiManager.obelixProFontPrefab = new Font { name = "ObelixPro" };
		uiManager.helveticaFontPrefab = new Font { name = "Helvetica" };
		uiManager.playFlashMat = new Material { name = "PlayFlash" };
		uiManager.grayScaleMat = new Material { name = "GrayScale" };

		GameObject game = new GameObject("Game");
		game.AddComponent<AssetManager>().loadType = AssetManager.LoadType.Local;
		game.GetComponent<AssetManager>().lowResMode = false;
		game.AddComponent<Persistence>().saveOption = save;
		Wuzzit wuzzit = game.AddComponent<Wuzzit>();
		wuzzit.atlasAsset = new AtlasAsset();
		wuzzit.skeletonAsset = new SkeletonDataAsset();
		wuzzit.materials = new Material[5];
		for (int i = 0; i < wuzzit.materials.Length; i++)
			wuzzit.materials[i] = new Material { name = "wuzzit" + i };
		wuzzit.puzzleRenderTexture = new RenderTexture(512, 512, 0);
		wuzzit.winscreenRenderTexture = new RenderTexture(512, 512, 0);
		ParticleFactory particles = game.AddComponent<ParticleFactory>();
		particles.celebrateParticlePrefab = Prefab("particle_celebration", null);
		particles.celebrateKeyGetPrefab = Prefab("particle_key_get", null);
		particles.tapPrefab = Prefab("particle_tap", null);
		particles.ftueOnePrefab = Prefab("particle_ftue_1", null);
		particles.ftueTwoPrefab = Prefab("particle_ftue_2", null);
		ServerConfig config = game.AddComponent<ServerConfig>();
		config.bqAPIEndPoint = server + "/";
		game.AddComponent<BQInput>();
		SKUProfile sku = game.AddComponent<SKUProfile>();
		sku.gameDataURI = "Data/puzzledata.json";
		sku.titleTextureURI = "MainMenu/mainmenu_title.png";
		Game g = game.AddComponent<Game>();
		g.baseCanvasWidth = 1140;
		g.baseCanvasHeight = 720;
		g.integrationState = integration;
		g.screenshotMode = screenshotMode;

		new GameObject("GLJSClient").AddComponent<GLJSClient>().loggingOn = true;
		new GameObject("OpenEdClient").AddComponent<OpenEdClient>().clientID = "app_1";
		GameObject bp = new GameObject("RaldeRaClient", typeof(REST));
		RaldeRaClient bpClient = bp.AddComponent<RaldeRaClient>();
		bpClient.endpoint = server;
		bpClient.gameID = "game_1";
		new GameObject("BQServer", typeof(REST)).AddComponent<BQServer>();
		new GameObject("GAv3").AddComponent<GoogleAnalyticsV3>();
	}

	// A prefab (an inactive object that outlives scene loads, as an asset does): a root with RectTransform and the screen's component, anchored at the
	// centre, and the named children (Image and UIComponent; ":button" adds a Button,
	// ":scroll" a ScrollRect, whose content is its child; "@x,y" places it) that the screen looks up.
	static GameObject Prefab(string name, Type screen, params string[] children)
	{
		GameObject root = new GameObject(name, typeof(RectTransform));
		root.SetActive(false);
		UnityEngine.Object.DontDestroyOnLoad(root); // an asset, not a scene object
		if (screen != null) {
			UIComponent c = root.AddComponent(screen) as UIComponent;
			c.xAnchor = "center";
			c.yAnchor = "center";
		}
		var made = new System.Collections.Generic.Dictionary<string, Transform>();
		foreach (string spec in children) {
			string[] at = spec.Split('@');
			string[] parts = at[0].Split(':');
			int slash = parts[0].LastIndexOf('/');
			GameObject child = new GameObject(parts[0].Substring(slash + 1), typeof(RectTransform), typeof(Image), typeof(UIComponent));
			child.transform.SetParent(slash >= 0 ? made[parts[0].Substring(0, slash)] : root.transform);
			made[parts[0]] = child.transform;
			if (child.transform.parent.GetComponent<ScrollRect>() != null)
				child.transform.parent.GetComponent<ScrollRect>().content = child.transform as RectTransform;
			if (at.Length > 1) {
				string[] xy = at[1].Split(',');
				child.transform.localPosition = new Vector3(float.Parse(xy[0]), float.Parse(xy[1]), 0);
			}
			if (parts.Length > 1 && parts[1] == "button")
				child.AddComponent<Button>();
			if (parts.Length > 1 && parts[1] == "scroll")
				child.AddComponent<ScrollRect>();
		}
		return root;
	}
}
