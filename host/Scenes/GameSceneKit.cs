/*
 * Builds scene objects entirely in code: each helper creates or extends a GameObject, adds the
 * components it needs, fills their fields and returns the new piece so the caller can wire it
 * further. Obj is the base the other helpers build on. UI elements go through SceneUI's UI, art is
 * tiny generated sprites, meshes carry only bounds, and Spine data is put together from name and
 * duration pairs. Templates hang inactive under the shared prefabs transform for pools to copy.
 */
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static SceneUI;

// Small builders for the Game scene: plain objects, UI elements, colliders, blank art, animator controllers, Spine
// skeletons and pools of inactive templates.
static partial class GameScene
{
	/// <summary>
	/// Parent of every Template; if it is still null when Template runs, Obj skips parenting and
	/// the template ends up at the scene root.
	/// </summary>
	static Transform prefabs;

	static GameObject Obj(string name, Transform parent = null, Vector3 localPosition = default)
	{
		var go = new GameObject(name);
		// Parenting with worldPositionStays false before the position is set makes localPosition
		// relative to the parent; with no parent it is the world position.
		if (parent != null)
			go.transform.SetParent(parent, false);
		go.transform.localPosition = localPosition;
		return go;
	}

	static T Obj<T>(string name, Transform parent = null, Vector3 localPosition = default) where T : Component
	{
		return Obj(name, parent, localPosition).AddComponent<T>();
	}

	static Image ImageUI(Transform parent, string name, Vector2 position, Vector2 size, string sprite = null)
	{
		var image = UI(parent, name, position, size).AddComponent<Image>();
		// The sprite takes the element's name unless a sprite name is passed, so ImageUI(p,
		// "CoinsImage", ...) gets a sprite called CoinsImage.
		image.sprite = Blank(sprite ?? name);
		return image;
	}

	static Text TextUI(Transform parent, string name, Vector2 position, Vector2 size, string text = "")
	{
		var label = UI(parent, name, position, size).AddComponent<Text>();
		label.text = text;
		return label;
	}

	static Button ButtonUI(Transform parent, string name, Vector2 position, UnityAction onClick, string label = null)
	{
		// Every button is 240 by 100, and its optional label fills it from the same centre.
		var image = ImageUI(parent, name, position, new Vector2(240, 100));
		if (label != null)
			TextUI(image.transform, name + "Label", Vector2.zero, new Vector2(240, 100), label);
		var button = image.gameObject.AddComponent<Button>();
		button.targetGraphic = image;
		// A null action leaves the button with no listener, as the failed-mission confirm button
		// is built.
		if (onClick != null)
			button.onClick.AddListener(onClick);
		return button;
	}

	static BoxCollider Box(GameObject go, Vector3 size, bool trigger, string tag = null, Vector3 center = default)
	{
		var box = go.AddComponent<BoxCollider>();
		box.size = size;
		box.center = center;
		box.isTrigger = trigger;
		// The tag is only changed when one is passed, so an existing tag survives.
		if (tag != null)
			go.tag = tag;
		return box;
	}

	static MeshRenderer Mesh(GameObject go, Vector3 size, Vector3 center = default)
	{
		// The mesh holds only a name and bounds of the given size and centre, and the renderer's
		// bounds come from it.
		go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = go.name, bounds = new Bounds(center, size) };
		return go.AddComponent<MeshRenderer>();
	}

	/// A blank placeholder sprite named after what it stands for.
	static Sprite Blank(string name)
	{
		// A 4 by 4 texture used whole, with the pivot in the middle.
		var texture = new Texture2D(4, 4) { name = name };
		return Sprite.Create(texture, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
	}

	static RuntimeAnimatorController Controller(string name, params (string clip, float length)[] clips)
	{
		var controller = new RuntimeAnimatorController { name = name };
		var list = new List<AnimationClip>();
		// Clips keep the order they are passed in, with only their names and lengths set.
		foreach (var (clip, length) in clips)
			list.Add(new AnimationClip { name = clip, length = length });
		controller.animationClips = list.ToArray();
		return controller;
	}

	/// Spine skeleton data with named animations (name, duration in seconds).
	static SkeletonDataAsset Skeleton(string name, params (string animation, float duration)[] animations)
	{
		var data = ScriptableObject.CreateInstance<SkeletonDataAsset>();
		data.name = name;
		// Each pair becomes a Spine animation with that duration; the skeleton data is fetched
		// again on every pass.
		foreach (var (animation, duration) in animations)
			data.GetSkeletonData(true).animations.Add(new Spine.Animation(animation, duration));
		return data;
	}

	static void AddSpineEvents(SkeletonDataAsset data, string animation, params (string name, float time)[] events)
	{
		// One timeline frame per event, in the order passed; the animation is looked up by name,
		// so Skeleton must already have added it.
		var timeline = new Spine.EventTimeline(events.Length);
		for (int i = 0; i < events.Length; i++)
			timeline.SetFrame(i, new Spine.Event(events[i].time, new Spine.EventData(events[i].name)));
		data.GetSkeletonData(true).FindAnimation(animation).timelines.Add(timeline);
	}

	static SkeletonAnimation SpineCharacter(GameObject go, SkeletonDataAsset data)
	{
		var skeleton = go.AddComponent<SkeletonAnimation>();
		skeleton.skeletonDataAsset = data;
		// Bounds 1 wide, 2 tall and 0.2 deep, lifted by 1 so they run from the feet at 0 up to 2.
		Mesh(go, new Vector3(1, 2, 0.2f), new Vector3(0, 1, 0));
		return skeleton;
	}

	/// An inactive template under the scene's "Prefabs" object: pools copy it.
	static GameObject Template(string name)
	{
		var go = Obj(name, prefabs);
		go.SetActive(false);
		return go;
	}

	static Pool MakePool(Transform parent, string poolName, GameObject prefab, int amount, bool canGrow = true)
	{
		// The pool object is named poolName plus "Pool", so "WaterDropUI" gives WaterDropUIPool;
		// canGrow is true unless false is passed.
		var pool = Obj<Pool>(poolName + "Pool", parent);
		pool.poolName = poolName;
		pool.prefab = prefab;
		pool.amount = amount;
		pool.canGrow = canGrow;
		return pool;
	}

	static Transform[] Points(Transform parent, string name, params Vector3[] localPositions)
	{
		var points = new Transform[localPositions.Length];
		// Each point gets its index appended: Points(p, "HippoPath", a, b, c) gives HippoPath0,
		// HippoPath1 and HippoPath2.
		for (int i = 0; i < points.Length; i++)
			points[i] = Obj(name + i, parent, localPositions[i]).transform;
		return points;
	}

	static T Set<T>(T target, string field, object value)
	{
		// Reaches a field by its name through Inspector.Set and returns whatever that call
		// returns.
		return Inspector.Set(target, field, value);
	}
}
