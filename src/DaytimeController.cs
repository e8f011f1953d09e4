/*
 * Runs a looping day cycle that blends the light, camera background, ambient and fog colours
 * between ordered presets on a 0–1 day timeline. Start derives the tick length and per-tick time
 * step, picks the two presets around the start hour and launches TimeCoroutine. Each tick advances
 * a state value from 0 to 1 across the current preset pair, moving to the next pair once it
 * reaches 1. It also starts a short UpdateState coroutine that eases the colours toward the new
 * state. Heading into a preset named NightPreset or DayPreset toggles windowsLights and raises
 * OnPresetSet.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;


public class DaytimeController : MonoBehaviour
{
	public static DaytimeController instance;

	[Header("Settings")]
	public float realSecondsInHour; //Время в реальных секундах за игровой час суток
	public int startHour;
	public int updatesDeltaInRealMinutes = 30; //Время, с которым обновляется цвет в час суток +++

	public float persentOfStateDeltaTimeWithLerp = 0.3f; //Процент времени интерполяции цвета в моменте обновления время суток

	[Header("References")]
	public Light directionalLight;
	public Camera mainCamera;
	public GameObject windowsLights;

	public List<HippoDaytimePreset> presets;
	public List<HippoDaytimePreset> Presets { get { return presets; } set { presets = value; } }

	private HippoDaytimePreset prevPreset; //Из какого пресета интерполировать. +++
	private HippoDaytimePreset nextPreset; //В какой пресет интерполировать. +++

	private bool active; //Цикл времени суток активен? +++

	private double currentTime; //Текущее время от начала суток до конца (от 0 до 1) +++

	private double currentState; // Текущий процент "пройденности" и между соседними пресетами (от 0 до 1) +++

	private float updatesDelay; //Время в секундах между обновлениями состояния. +++
	private double timeUpdateDelta; //На какую дельту изменится текущее время за одну итерацию. +++
	private double stateUpdateDelta; //На какую дельту изменится текущее состояние за одну итерацию. +++

	public System.Action<bool> OnPresetSet;


	private void Awake()
	{
		instance = this;
	}

	void Start()
	{
		this.active = true;

		this.currentTime = this.startHour / 24f;
		// Example: realSecondsInHour 10 and updatesDeltaInRealMinutes 30 give a 240-second day, a
		// tick every 240*30/1440 = 5 seconds, and a time step of 5/240 ≈ 0.0208 per tick.
		this.updatesDelay = 24 * realSecondsInHour * (updatesDeltaInRealMinutes / 1440f);
		this.timeUpdateDelta = this.updatesDelay / (24 * realSecondsInHour);

		this.InitNewState(firstInit: true);
		this.StartCoroutine(this.TimeCoroutine());
	}

	private IEnumerator TimeCoroutine()
	{
		while (this.active)
		{
			// Switching pair first means UpdateState never blends from a state already at or past
			// 1.
			if (this.currentState >= 1)
			{
				InitNewState();
			}

			StartCoroutine(UpdateState());
			this.currentTime += this.timeUpdateDelta;

			if (this.currentTime > 1)
			{
				this.currentTime--;
			}

			yield return new WaitForSeconds(updatesDelay);
		}
	}

	private void InitNewState(bool firstInit = false)
	{
		if (firstInit)
		{
			// The last preset at or before the time and the first one after it form the
			// surrounding pair only when presets are ordered by rising timelinePosition; a -1
			// result wraps to the other end of the list.
			int prevIndex = this.presets.FindLastIndex(x => x.timelinePosition <= this.currentTime);
			if (prevIndex == -1)
			{
				prevIndex = this.presets.Count - 1;
			}
			this.prevPreset = this.presets[prevIndex];

			int nextIndex = this.presets.FindIndex(x => x.timelinePosition > this.currentTime);
			if (nextIndex == -1)
			{
				nextIndex = 0;
			}
			this.nextPreset = this.presets[nextIndex];
		}
		else
		{
			this.prevPreset = this.nextPreset;
			int nextPresetIndex = this.presets.FindIndex(x => x.timelinePosition == this.nextPreset.timelinePosition) + 1;
			if (nextPresetIndex >= this.presets.Count)
			{
				nextPresetIndex = 0;
			}
			this.nextPreset = this.presets[nextPresetIndex];
			// Snapping time to the preset's position makes the new state start at exactly 0.
			this.currentTime = this.prevPreset.timelinePosition;
		}

		double intervalProgress, intervalLength;

		if (this.nextPreset.timelinePosition > this.prevPreset.timelinePosition)
		{
			intervalProgress = this.currentTime - this.prevPreset.timelinePosition;
			intervalLength = this.nextPreset.timelinePosition - this.prevPreset.timelinePosition;
		}
		else
		{
			if (this.currentTime >= this.prevPreset.timelinePosition)
			{
				intervalProgress = this.currentTime - this.prevPreset.timelinePosition;
			}
			else
			{
				// Pair spans midnight: with prev 0.75, next 0.25 and time 0.1, progress is 1.1 -
				// 0.75 = 0.35 of a 0.5 length, so state is 0.7.
				intervalProgress = (this.currentTime + 1) - this.prevPreset.timelinePosition;
			}
			intervalLength = (1 - this.prevPreset.timelinePosition) + this.nextPreset.timelinePosition;
		}

		this.currentState = intervalProgress / intervalLength;
		// Equals updatesDelay divided by the pair's length in real seconds: a 0.25 interval of a
		// 240-second day with 5-second ticks gives 1/12, so twelve ticks cross it.
		this.stateUpdateDelta = 1f / (intervalLength * 24f * this.realSecondsInHour / this.updatesDelay);

		if (nextPreset.name.Equals("NightPreset"))
		{
			windowsLights.SetActive(true);
			OnPresetSet?.Invoke(true);
		}
		else if (nextPreset.name.Equals("DayPreset"))
		{
			windowsLights.SetActive(false);
			OnPresetSet?.Invoke(false);
		}
	}

	private IEnumerator UpdateState()
	{
		var startState = this.currentState;
		this.currentState += this.stateUpdateDelta;

		// Colours ease over only this share of the tick, then hold until the next tick.
		float transitionLength = this.updatesDelay * persentOfStateDeltaTimeWithLerp;
		float timer = 0f;

		while (timer < transitionLength)
		{
			directionalLight.color = Color.Lerp(this.prevPreset.lightColor, this.nextPreset.lightColor, (float)MathUtils.Lerp(startState, this.currentState, timer / transitionLength));
			mainCamera.backgroundColor = Color.Lerp(this.prevPreset.cameraColor, this.nextPreset.cameraColor, (float)MathUtils.Lerp(startState, this.currentState, timer / transitionLength));
			RenderSettings.ambientSkyColor = Color.Lerp(this.prevPreset.ambientColor, this.nextPreset.ambientColor, (float)MathUtils.Lerp(startState, this.currentState, timer / transitionLength));
			RenderSettings.fogColor = Color.Lerp(this.prevPreset.fogColor, this.nextPreset.fogColor, (float)MathUtils.Lerp(startState, this.currentState, timer / transitionLength));

			timer += Time.deltaTime;
			yield return null;
		}
	}

	public static class MathUtils
	{
		public static double Lerp(double a, double b, float t)
		{
			// Not clamped, so t outside 0–1 extrapolates.
			return a + ((b - a) * t);
		}
	}

	private void SetPreset(HippoDaytimePreset preset)
	{
		directionalLight.color = preset.lightColor;
		mainCamera.backgroundColor = preset.cameraColor;
		RenderSettings.ambientSkyColor = preset.ambientColor;
		RenderSettings.fogColor = preset.fogColor;
	}

	public static Color GetCurrentCameraColor()
	{
		// Needs Start to have run so prevPreset is set.
		return instance.prevPreset.cameraColor;
	}

	[ContextMenu("SetNightPreset")]
	public void SetNightPreset()
	{
		// Applies the first preset instantly, without blending, from the component's context menu.
		SetPreset(presets[0]);
	}
}
