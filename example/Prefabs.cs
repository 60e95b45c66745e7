using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using GAF.Core;

/// <summary>
/// 预制体: what the project's prefab and art files held, built in code with blank placeholder art.
/// The builders make objects in the current mode (Host.assetMode: a prefab; else a scene object);
/// register() makes every prefab and asset the code loads from Resources.
/// </summary>
public static class Prefabs
{
	public const string partsPath = "Prefabs/Parts/";

	// The goods of the game's scenes: prefab name, partId, partName (its action class button), the
	// actions it offers (tests/Tables/Action.tsv), seats.
	public static readonly object[][] goods = {
		new object[] { "Bed", 20001, "床", new[] { 101 }, 1 },
		new object[] { "DiningTable", 20002, "餐桌", new[] { 201, 202, 203 }, 2 },
		new object[] { "TV", 20003, "电视", new[] { 301, 302 }, 2 },
		new object[] { "Toys", 20004, "玩具", new[] { 401, 402 }, 1 },
		new object[] { "Slide", 20005, "滑梯", new[] { 501 }, 1 },
		new object[] { "Bench", 20006, "长椅", new[] { 601 }, 2 },
	};

	// Face sprites on hand: the prefabs' default (0), the player's two (by gender) and the NPC's.
	public static readonly int[] faceIds = { 0, 101, 201, 301 };

	public static void register()
	{
		Host.assetMode = true;
		Resources.Register("LightSprite", new Material("LightSprite"));
		Resources.Register("Prefabs/Character/Player", character<Player>("Player", null, false).gameObject);
		Resources.Register("Prefabs/Tools/PathsViewer", obj("PathsViewer", null, typeof(PathsViewer)));
		Resources.Register("Prefabs/Scenes/BaseGameScene", obj("BaseGameScene", null, typeof(BoxCollider2D), typeof(GameScene)));

		part<Gateway>("Gateway", "出口", 1, 2);
		part<Gate>("Gate", "通道", 1, 2);
		part<Road>("Road", "路", 1, 0.2f);
		part<Stair>("Stair", "楼梯", 1, 1);
		Door door = part<Door>("Door", "门", 1, 2.4f);
		door.posOffset = new Vector2(0, 1.2f);
		door.width = 1;
		part<Place>("Place", "位置", 1, 1);
		part<Background>("Background", "背景", 1, 1);
		foreach (object[] g in goods)
		{
			Goods gd = part<Goods>((string)g[0], (string)g[2], 1.5f, 1.5f);
			gd.partId = (int)g[1];
			gd.actionIDList = (int[])g[3];
			gd.maxSeats = (int)g[4];
		}
		// 电视: a sound while used and a glow that lights while used
		Goods tv = Resources.Load<Goods>(partsPath + "TV");
		clips(tv.gameObject.AddComponent<AudioPlayer>(), 2, "tv_on", "tv_off");
		obj("TVLight", tv.transform, typeof(Light)).GetComponent<Light>().intensity = 1.2f;

		// 字幕: the event caption (one text, pages given by the caller) and the season caption
		Resources.Register("Prefabs/GameElement/GameAside", aside("GameAside", 1).gameObject);
		Resources.Register("Prefabs/Aside/TimeUpdateAside", aside("TimeUpdateAside", 4, new string[4]).gameObject);

		foreach (int id in faceIds)
		{
			for (int age = 0; age < 2; age++)
			{
				foreach (string side in new[] { "Front", "Back" })
				{
					string n = id + "_" + age + "_" + side;
					Resources.Register("Prefabs/Sprites/Face/" + n, sprite(n));
				}
			}
		}
		// 想法图标: one per Icon the actions name
		TableDataManager<TBL_Action> actions = new TableDataManager<TBL_Action>();
		if (actions.load(Application.streamingAssetsPath + "/Tbls/", "Action.tbl"))
		{
			foreach (TBL_Action a in actions.tbls.Values)
			{
				if (a.Icon != string.Empty)
				{
					GameObject go = obj(a.Icon, null, typeof(SpriteRenderer));
					go.GetComponent<SpriteRenderer>().sprite = sprite(a.Icon);
					Resources.Register("Prefabs/Sprites/Think/" + a.Icon, go);
				}
			}
		}
		Host.assetMode = false;
	}

	public static GameObject obj(string name, Transform parent, params Type[] components)
	{
		GameObject go = new GameObject(name, components);
		if (parent != null)
		{
			go.transform.SetParent(parent, false);
		}
		return go;
	}

	// blank placeholder art
	public static Sprite sprite(string name, float w = 64, float h = 64)
	{
		Sprite s = Sprite.Create(new Texture2D((int)w, (int)h), new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f));
		s.name = name;
		return s;
	}

	// clips of the given length in seconds, in the callers' order (see AudioPlayer)
	public static void clips(AudioPlayer player, float length, params string[] names)
	{
		player.clips = new AudioClip[names.Length];
		for (int i = 0; i < names.Length; i++)
		{
			player.clips[i] = AudioClip.Create(names[i], (int)(length * 1000), 1, 1000, false);
		}
	}

	// A part prefab: pivot at its foot, a sprite, a collider the touch and the road/stair lines use.
	static T part<T>(string name, string partName, float w, float h) where T : Part
	{
		GameObject go = obj(name, null, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(T));
		go.GetComponent<SpriteRenderer>().sprite = sprite(name);
		BoxCollider2D bc = go.GetComponent<BoxCollider2D>();
		bc.size = new Vector2(w, h);
		T p = go.GetComponent<T>();
		p.partName = partName;
		Resources.Register(partsPath + name, go);
		return p;
	}

	/// <summary>
	/// A character: the body (touch box, sprite, path movement, sounds), the animator with one
	/// inactive AnimState child per state (CharacterAnimator's layout), and its canvas: the speech
	/// frame, the three attribute-up icons and the thinker's bubble.
	/// </summary>
	public static T character<T>(string name, Transform parent, bool sounds) where T : Character
	{
		GameObject go = obj(name, parent, typeof(BoxCollider2D), typeof(SpriteRenderer), typeof(T));
		BoxCollider2D bc = go.GetComponent<BoxCollider2D>();
		bc.size = new Vector2(1, 2);
		bc.offset = new Vector2(0, 1);
		go.GetComponent<SpriteRenderer>().sprite = sprite(name);
		PathMovementController movement = go.GetComponent<PathMovementController>();
		movement.maxSpeed = 5;
		movement.minSpeed = 1;
		if (sounds)
		{
			clips(go.AddComponent<AudioPlayer>(), 1, "run", "speak", "sit", "sleep");
		}

		Transform anim = obj("Animator", go.transform, typeof(CharacterAnimator)).transform;
		Dictionary<string, AnimState> states = new Dictionary<string, AnimState>();
		foreach (string s in Enum.GetNames(typeof(CharacterAnimator.State)))
		{
			GameObject st = obj(s, anim, typeof(GAFMovieClip), typeof(AnimState));
			st.SetActive(false);
			AnimState a = st.GetComponent<AnimState>();
			a.stateName = s;
			a.faceType = s.EndsWith("Back") ? CharacterAnimator.FaceType.Back : CharacterAnimator.FaceType.Front;
			a.headSprite = obj("Head", st.transform, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
			states[s] = a;
		}
		// the one-shot poses run half a second into their held pose
		foreach (string[] pair in new[] { new[] { "Sit_Front", "Sitting_Front" }, new[] { "Sit_Back", "Sitting_Back" }, new[] { "Sleep", "Sleeping" } })
		{
			states[pair[0]].nextState = states[pair[1]];
			GAFMovieClip clip = states[pair[0]].GetComponent<GAFMovieClip>();
			clip.loop = false;
			clip.length = 0.5f;
		}

		T c = go.GetComponent<T>();
		c.uiCanvas = rect("Canvas", go.transform, 200, 100);
		c.uiCanvas.localPosition = new Vector3(0, 2.4f, 0);
		c.uiSpeakFrame = image("SpeakFrame", c.uiCanvas, 200, 60).rectTransform;
		c.uiSpeakText = text("SpeakText", c.uiSpeakFrame, "");
		c.uiSpeakFrame.gameObject.SetActive(false);
		c.uiConUp = icon("ConUp", c.uiCanvas);
		c.uiWisUp = icon("WisUp", c.uiCanvas);
		c.uiCharmUp = icon("CharmUp", c.uiCanvas);
		c.thinker = obj("Thinker", c.uiCanvas, typeof(RectTransform), typeof(Thinker)).GetComponent<Thinker>();
		c.thinker.thinkBox = image("ThinkBox", c.thinker.transform, 80, 80).rectTransform;
		c.thinker.thinkImage = image("ThinkImage", c.thinker.thinkBox, 64, 64);
		c.thinker.thinkBox.gameObject.SetActive(false);
		return c;
	}

	static RectTransform icon(string name, Transform parent)
	{
		RectTransform r = image(name, parent, 32, 32, sprite(name, 32, 32)).rectTransform;
		r.gameObject.SetActive(false);
		return r;
	}

	// 字幕: one Text per slot; pages as given
	public static GameAside aside(string name, int slots, params string[][] pages)
	{
		RectTransform r = rect(name, null, 1280, 720);
		GameAside a = r.gameObject.AddComponent<GameAside>();
		a.uiTexts = new Text[slots];
		for (int i = 0; i < slots; i++)
		{
			a.uiTexts[i] = text("Text" + i, r, "");
		}
		foreach (string[] page in pages)
		{
			a.asideCurtainDataList.Add(new GameAside.AsideCurtainData { texts = page });
		}
		return a;
	}

	//---------------- UI ----------------
	public static RectTransform rect(string name, Transform parent, float w, float h)
	{
		RectTransform r = (RectTransform)obj(name, parent, typeof(RectTransform)).transform;
		r.sizeDelta = new Vector2(w, h);
		return r;
	}

	public static Text text(string name, Transform parent, string s, float w = 200, float h = 30)
	{
		Text t = rect(name, parent, w, h).gameObject.AddComponent<Text>();
		t.text = s;
		return t;
	}

	public static Image image(string name, Transform parent, float w, float h, Sprite sp = null)
	{
		Image i = rect(name, parent, w, h).gameObject.AddComponent<Image>();
		i.sprite = sp;
		return i;
	}

	public static Button button(string name, Transform parent, string label, UnityAction onClick = null)
	{
		Image img = image(name, parent, 160, 40);
		Button b = img.gameObject.AddComponent<Button>();
		b.image = img;
		text("Text", img.transform, label);
		if (onClick != null)
		{
			b.onClick.AddListener(onClick);
		}
		return b;
	}

	// a slider with its fill image
	public static Slider slider(string name, Transform parent, float max, out Image fill)
	{
		Slider s = rect(name, parent, 200, 20).gameObject.AddComponent<Slider>();
		s.maxValue = max;
		fill = image("Fill", s.transform, 200, 20);
		return s;
	}

	// a grid the game fills with buttons
	public static RectTransform grid(string name, Transform parent, float w, float h, Vector2 cell)
	{
		RectTransform r = rect(name, parent, w, h);
		r.gameObject.AddComponent<GridLayoutGroup>().cellSize = cell;
		return r;
	}
}
