using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// The Unity player's part: startup in Unity's order, scene builders, the frame loop and the
// commands read one a line from stdin or a script.
public static class Program
{
	public const string FirstScene = "MainMenu";
	/// Where web requests go (--web); null serves stubs/Web on 127.0.0.1.
	public static string WebUrl;

	static readonly Dictionary<OBTAVEL.Scenes, Action> builders = new Dictionary<OBTAVEL.Scenes, Action>
	{
		{ OBTAVEL.Scenes.MainMenu, MainMenuScene.Build },
		{ OBTAVEL.Scenes.Game, GameScene.Build },
		{ OBTAVEL.Scenes.HomeADSBox, HomeADSBoxScene.Build },
		{ OBTAVEL.Scenes.RateMeScene, RateMeScene.Build },
	};

	public static int Main(string[] args)
	{
		string data = Environment.GetEnvironmentVariable("UNITY_DATA") ?? "data";
		string script = null;
		RuntimePlatform platform = RuntimePlatform.Android;
		bool editor = false;
		for(int i = 0; i < args.Length; i++)
		{
			switch(args[i])
			{
				case "--platform": platform = (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), args[++i]); break;
				case "--editor": editor = true; break;
				case "--data": data = args[++i]; break;
				case "--script": script = args[++i]; break;
				case "--web": WebUrl = args[++i]; break;
				case "--no-fill": AdSdk.StandInAds.NoFill.UnionWith(args[++i].Split(',')); break;
				default: Console.Error.WriteLine("unknown argument " + args[i]); return 2;
			}
		}
		Start(data, platform, editor);
		TextReader input = script != null ? File.OpenText(script) : Console.In;
		string line;
		while(!Player.QuitRequested && (line = input.ReadLine()) != null)
		{
			if(!Run(line))
				break;
		}
		return 0;
	}

	/// Startup as the player does it: BeforeSceneLoad methods, the first scene, AfterSceneLoad methods.
	public static void Start(string data, RuntimePlatform platform, bool editor)
	{
		Player.Configure(Path.GetFullPath(data), platform, editor);
		Web.WebServer.Use(WebUrl);
		foreach(var scene in builders)
			SceneManager.RegisterScene(scene.Key.ToString(), (int)scene.Key, scene.Value);
		WarningPanelPrefab.Register();
		RunInitializers(RuntimeInitializeLoadType.BeforeSceneLoad);
		SceneManager.LoadScene(FirstScene);
		Console.WriteLine("Scene loaded: " + SceneManager.GetActiveScene().name);
		RunInitializers(RuntimeInitializeLoadType.AfterSceneLoad);
	}

	static void RunInitializers(RuntimeInitializeLoadType when)
	{
		foreach(Type type in typeof(GameSettings).Assembly.GetTypes())
			foreach(MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				var attribute = method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
				if(attribute != null && attribute.loadType == when)
				{
					// As in Unity, a failing initializer is logged and the rest still run.
					try { method.Invoke(null, null); }
					catch(TargetInvocationException e) { Debug.LogException(e.InnerException); }
				}
			}
	}

	/// Runs one command; false ends the session.
	public static bool Run(string line)
	{
		string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
		if(words.Length == 0 || words[0].StartsWith("#"))
			return true;
		string arg = words.Length > 1 ? words[1].Trim() : "";
		switch(words[0])
		{
			case "wait": Player.RunSeconds(float.Parse(arg, CultureInfo.InvariantCulture)); ShowTime(); break;
			case "frames": Player.RunFrames(int.Parse(arg)); ShowTime(); break;
			case "key": Player.KeyDown((KeyCode)Enum.Parse(typeof(KeyCode), arg, true)); Player.Frame(); break;
			case "click": Click(arg); break;
			case "touch": Finger(true, arg); break;
			case "drag": Finger(true, arg); break;
			case "release": Finger(false, null); break;
			case "tap": Tap(arg); break;
			case "menu": Menu(arg); break;
			case "show": Show(arg); break;
			case "scene": ShowScene(); break;
			case "prefs":
				Console.WriteLine("PlayerPrefs:");
				foreach(var pref in PlayerPrefs.All().OrderBy(p => p.Key))
					Console.WriteLine("  " + pref.Key + " = " + pref.Value);
				break;
			case "network": Network(arg); break;
			case "store": Web.StorePage.Version = arg; Console.WriteLine("store holds version " + arg); break;
			case "switch": OBTAVEL.SceneManagement.SceneLoaderBase.SwitchToScene(arg); Player.Frame(); break;
			case "buffer": Buffer(arg); break;
			case "close": CloseAd(); break;
			case "gui": TapGUI(arg); break;
			case "type": TypeText(arg); break;
			case "slide": Slide(arg); break;
			case "targetad": TargetAd(arg); break;
			case "quit": return false;
			default: Console.WriteLine("unknown command: " + words[0]); break;
		}
		return true;
	}

	/// The device's network: none, mobile (carrier data) or wifi.
	static void Network(string arg)
	{
		Application.internetReachability = arg == "none" ? NetworkReachability.NotReachable
			: arg == "mobile" ? NetworkReachability.ReachableViaCarrierDataNetwork : NetworkReachability.ReachableViaLocalAreaNetwork;
		Console.WriteLine("network " + Application.internetReachability);
	}

	/// A value the game keeps in BufferManager for the session, set ("buffer SuccessfulMissionsCount 2") or printed.
	static void Buffer(string arg)
	{
		string[] nameValue = arg.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
		if(nameValue.Length > 1)
			OBTAVEL.BufferManager.SetVar(nameValue[0], int.Parse(nameValue[1]));
		Console.WriteLine("buffer " + nameValue[0] + " = " + OBTAVEL.BufferManager.GetVar<int>(nameValue[0]));
	}

	/// Closes the full-screen ad an ad SDK stand-in shows, as the player's close button would.
	static void CloseAd()
	{
		if(!AdSdk.StandInAds.CloseShown())
			Console.WriteLine("close: no ad on screen");
		Player.Frame();
	}

	/// The native side of the promoted-app ads: asks for an interstitial, rewarded video or banner (with
	/// server params JSON, else the ad unit's), shows or destroys the interstitial, clicks the banner.
	static void TargetAd(string arg)
	{
		string[] words = arg.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
		string command = words.Length > 0 ? words[0] : "", json = words.Length > 1 ? words[1] : JavaStandIns.TargetAdAdapter.ServerParams;
		bool done;
		switch(command)
		{
			case "interstitial": case "rewarded": done = JavaStandIns.TargetAdAdapter.RequestInterstitial(json, command == "rewarded") != null; break;
			case "banner": done = JavaStandIns.TargetAdAdapter.RequestBanner(json) != null; break;
			case "show": done = JavaStandIns.TargetAdAdapter.Show(); break;
			case "destroy": done = JavaStandIns.TargetAdAdapter.Destroy(); break;
			case "click": done = JavaStandIns.TargetAdAdapter.ClickBanner(); break;
			default: Console.WriteLine("targetad: interstitial|rewarded|banner [params] | show | destroy | click"); return;
		}
		if(!done)
			Console.WriteLine("targetad " + command + ": no " + (command == "click" ? "banner" : command == "show" ? "loaded interstitial" : command == "destroy" ? "interstitial" : "ad factory"));
		Player.Frame();
	}

	/// Taps the immediate-mode GUI (OnGUI) at X Y, pixels from the top left; with no X Y, prints what it draws.
	static void TapGUI(string arg)
	{
		if(arg == "")
		{
			List<string> texts = GUIInput.Draw();
			Console.WriteLine(texts.Count == 0 ? "gui: nothing drawn" : string.Join("\n", texts.Select(t => "gui \"" + t + "\"")));
			return;
		}
		float[] xy = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
		if(!GUIInput.Tap(xy[0], xy[1]))
			Console.WriteLine("gui: no button at " + arg);
		Player.Frame();
	}

	/// Types TEXT into the input field NAME and ends the edit, as the keyboard's Done does ("type NAME TEXT").
	static void TypeText(string arg)
	{
		string[] nameText = arg.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
		GameObject target = nameText.Length > 0 ? Find(nameText[0]) : null;
		InputField input = target ? target.GetComponent<InputField>() : null;
		if(input == null || !target.activeInHierarchy)
		{
			Console.WriteLine("type: no active input field " + arg);
			return;
		}
		input.ActivateInputField();
		input.text = nameText.Length > 1 ? nameText[1] : "";
		input.DeactivateInputField();
		Player.Frame();
	}

	/// Moves the slider NAME to VALUE as a drag does, which fires its onValueChanged ("slide NAME VALUE").
	static void Slide(string arg)
	{
		int space = arg.LastIndexOf(' ');
		GameObject target = space > 0 ? Find(arg.Substring(0, space)) : null;
		Slider slider = target ? target.GetComponent<Slider>() : null;
		if(slider == null || !target.activeInHierarchy || !slider.IsInteractable())
		{
			Console.WriteLine("slide: no active slider " + arg);
			return;
		}
		slider.value = float.Parse(arg.Substring(space + 1), CultureInfo.InvariantCulture);
		Player.Frame();
	}

	static void ShowTime()
	{
		Console.WriteLine("time " + Time.time.ToString("0.00", CultureInfo.InvariantCulture) + " s, frame " + Time.frameCount);
	}

	/// An object by name or by path ("Canvas/Play"), active ones first.
	public static GameObject Find(string name)
	{
		return Player.AllObjects()
			.Where(o => o.name == name || PathOf(o) == name || PathOf(o).EndsWith("/" + name))
			.OrderBy(o => o.activeInHierarchy ? 0 : 1).FirstOrDefault();
	}

	static string PathOf(GameObject o)
	{
		return o.transform.parent == null ? o.name : PathOf(o.transform.parent.gameObject) + "/" + o.name;
	}

	static void Click(string name)
	{
		GameObject target = Find(name);
		Selectable selectable = target ? target.GetComponent<Selectable>() : null;
		if(target == null || !target.activeInHierarchy)
			Console.WriteLine("click: no active object " + name);
		else if(selectable != null && !selectable.IsInteractable())
			Console.WriteLine("click: " + name + " is not interactable");
		else
		{
			Player.Click(target);
			Player.Frame();
		}
	}

	static Vector2 finger;

	/// A finger put down or moved to "X Y" in screen pixels, or lifted; one frame runs.
	static void Finger(bool down, string position)
	{
		if(position != null)
		{
			string[] xy = position.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			finger = new Vector2(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture));
		}
		Player.SetTouch(down, finger);
		Player.Frame();
	}

	/// A tap on a world object: OnMouseDown if it has a collider, then the pointer click; one frame runs.
	static void Tap(string name)
	{
		GameObject target = Find(name);
		if(target == null || !target.activeInHierarchy)
		{
			Console.WriteLine("tap: no active object " + name);
			return;
		}
		if(target.GetComponent<Collider>() != null)
			target.SendMessage("OnMouseDown", SendMessageOptions.DontRequireReceiver);
		Player.Click(target);
		Player.Frame();
	}

	/// The editor's part: runs the [ContextMenu(ITEM)] method of a component on NAME ("NAME ITEM").
	static void Menu(string arg)
	{
		foreach(GameObject target in Player.AllObjects().Where(o => arg.StartsWith(o.name + " ")).OrderByDescending(o => o.name.Length))
			foreach(Component c in target.GetComponents<Component>())
			{
				string item = arg.Substring(target.name.Length + 1).Trim();
				MethodInfo method = c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
					.FirstOrDefault(m => m.GetParameters().Length == 0 && m.GetCustomAttributes<ContextMenu>().Any(a => a.menuItem == item));
				if(method == null)
					continue;
				// As in the editor, an item that throws is logged and the session goes on.
				try { method.Invoke(c, null); }
				catch(TargetInvocationException e) { Debug.LogException(e.InnerException); }
				Player.Frame();
				return;
			}
		Console.WriteLine("menu: no item " + arg);
	}

	static void ShowScene()
	{
		Console.WriteLine("scene " + SceneManager.GetActiveScene().name);
		foreach(GameObject root in Player.AllObjects().Where(o => o.transform.parent == null))
			Console.WriteLine("  " + root.name + (root.activeSelf ? "" : " (inactive)"));
	}

	static void Show(string name)
	{
		GameObject target = Find(name);
		if(target == null)
		{
			Console.WriteLine("show: no object " + name);
			return;
		}
		Console.WriteLine(PathOf(target) + (target.activeInHierarchy ? " active" : " inactive"));
		foreach(Component c in target.GetComponents<Component>())
			Console.WriteLine("  " + c.GetType().Name + Describe(c));
	}

	static string Describe(Component c)
	{
		switch(c)
		{
			case RectTransform r: return " anchoredPosition " + r.anchoredPosition + " size " + r.sizeDelta;
			case Transform t: return " position " + t.position + " rotation " + t.eulerAngles;
			case Light l: return " color " + l.color;
			case Text t: return " \"" + t.text + "\"";
			case Slider s: return " value " + s.value;
			case Toggle t: return " isOn " + t.isOn;
			case Image i: return " sprite " + (i.sprite ? i.sprite.name : "none") + " color " + i.color;
			case Selectable s: return " interactable " + s.interactable;
			case ParticleSystem p: return " startSize " + p.startSize + " startColor " + p.startColor + " playing " + p.isPlaying;
			case AudioSource a: return " clip " + (a.clip ? a.clip.name : "none") + " playing " + a.isPlaying + " mute " + a.mute + " volume " + a.volume;
		}
		if(c.GetType().Assembly != typeof(GameSettings).Assembly)
			return "";
		return string.Concat(c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public)
			.Where(f => f.DeclaringType.Assembly == typeof(GameSettings).Assembly).Select(f => " " + f.Name + "=" + Format(f.GetValue(c))))
			+ string.Concat(c.GetType().GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.DeclaredOnly)
			.Where(f => !f.IsLiteral && !f.IsInitOnly && f.FieldType != c.GetType()).Select(f => " " + f.Name + "=" + Format(f.GetValue(null))))
			+ string.Concat(c.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public)
			.Where(p => p.DeclaringType.Assembly == typeof(GameSettings).Assembly && p.CanRead && p.GetIndexParameters().Length == 0)
			.Select(p => " " + p.Name + "=" + Property(p, c)));
	}

	static string Property(PropertyInfo property, Component c)
	{
		try
		{
			return Format(property.GetValue(c));
		}
		catch(TargetInvocationException)
		{
			return "?";
		}
	}

	static string Format(object value)
	{
		if(value is UnityEngine.Object o)
			return o ? o.name : "null";
		if(value is IEnumerable list && !(value is string))
			return "[" + string.Join(", ", list.Cast<object>().Select(Format)) + "]";
		return value == null ? "null" : value.ToString();
	}
}
