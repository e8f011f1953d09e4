/*
 * Runs the main menu. It picks an initial graphics quality, animates clouds and menu characters,
 * and loops random voice lines, each spoken by the character type mapped to that phrase. The
 * speech loop stops once, when the scene loader obscures the screen. A test toggle shows buttons
 * that reset coins or the tutorial state, and debug keys spawn a pooled sphere or reload the menu.
 */
using OBTAVEL;
using OBTAVEL.Audio;
using OBTAVEL.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Platformer.UI;
using UnityEngine;
using UnityEngine.UI;

public class MainMenuController : MonoBehaviour
{
    #region Menu Speakers

    [SerializeField]
    List<MenuSpeakerPerson> _menuPersons;
    Dictionary<string, MenuSpeakerPerson.MenuPersonType> _personsForSpeech;
    RandomList<string> randomPhrases;
    Coroutine speechCoroutine;

    static List<string> menuPhrases;

    #endregion

    #region Clouds

    [SerializeField]
    List<RepeatableMove> _clouds;

    int _cloudsCount;

    #endregion

    #region UI

    [SerializeField]
    UISettingsSlider _graphicsQualitySlider;
    [SerializeField]
    Button _playButton;
    public Toggle _testModeToogle;
    public Text devText;

    #endregion

    Pool spherePool;

    [SerializeField]
    private GameObject _resetCoinsButton;
    [SerializeField]
    private GameObject _resetTutorialButton;

    private void Awake()
    {
        AnalyticsManager.LogEvent(GameEvents.GameState.ToString(), "MainMenuLoaded");

        _playButton.onClick.AddListener(StartGameHolder);

        int qualityLevel = 0;

        // A stored choice wins. Otherwise quality follows system memory in MB: up to 2048 gives 0,
        // 2049 to 4096 gives 1, and more gives 2, so 3072 MB picks 1.
        if (PlayerPrefs.HasKey(Constants.GraphicsQuality))
        {
            qualityLevel = PlayerPrefs.GetInt(Constants.GraphicsQuality);
        }
        else
        {
            int memoryAmount = SystemInfo.systemMemorySize;

            qualityLevel = 0;

            if (memoryAmount < 2049)
            {
                qualityLevel = 0;
            }
            else if (memoryAmount >= 2049 && memoryAmount < 4097)
            {
                qualityLevel = 1;
            }
            else
            {
                qualityLevel = 2;
            }
        }

        _graphicsQualitySlider.SetSliderValue(qualityLevel);
    }

    void Start()
    {
        // Each phrase key maps to the person type that speaks it; two keys share the taxi driver.
        _personsForSpeech = new Dictionary<string, MenuSpeakerPerson.MenuPersonType>()
        {
            { "hp-41", MenuSpeakerPerson.MenuPersonType.TaxiDriver },
            { "hp-42", MenuSpeakerPerson.MenuPersonType.Policeman },
            { "hp-43", MenuSpeakerPerson.MenuPersonType.TaxiDriver },
            { "hp-44", MenuSpeakerPerson.MenuPersonType.Fireman }
        };

        menuPhrases = new List<string>
        {
            "hp-41",
            "hp-42",
            "hp-43",
            "hp-44"
        };

        randomPhrases = new RandomList<string>(menuPhrases);

        UpdateDevText();

        spherePool = PoolManager.GetPoolByName("Sphere");

        speechCoroutine = StartCoroutine(PhraseCoroutine());
        AudioControllerBase.PlayMusic("Loop 19 song", 1f, true);

        // Subscribed here and removed in the handler, so speech stops only on the first obscuring.
        SceneLoaderBase.OnScreenObscured += StopMenuSpeech;

        InitMenuPersons();

        _cloudsCount = _clouds.Count();

        _testModeToogle.onValueChanged.AddListener(ActivateDevelopersUI);

        // Set after the listener is added. A toggle that starts on fires it and hides the
        // developer buttons; one that is already off fires nothing, and the buttons keep their
        // scene state.
        _testModeToogle.isOn = false;
    }

    void InitMenuPersons()
    {
        float delay = 0;

        // Animation start delays step up by 0.2 to 0.5 s per person and wrap to 0 at 1 s. For
        // example, delays of 0, 0.3 and 0.7 reach 1.1, so the next person starts at 0.
        for (int i = 0; i < _menuPersons.Count; i++)
        {
            _menuPersons[i].InitSpeakerPerson();
            _menuPersons[i].PlayRandomAnimation(delay);

            delay += Random.Range(0.2f, 0.5f);

            if (delay >= 1)
            {
                delay = 0;
            }
        }
    }

    IEnumerator PhraseCoroutine()
    {
        yield return new WaitForSeconds(1);

        while (true)
        {
            string phraseToSpeak = randomPhrases.Get();

            MenuSpeakerPerson.MenuPersonType speakerType = _personsForSpeech[phraseToSpeak];

            // Needs a person of the mapped type in _menuPersons; First throws if none matches.
            MenuSpeakerPerson speaker = _menuPersons.First(s => s.PersonType == speakerType);

            // Yields whatever Speak returns, then pauses 5 to 12 s before the next phrase.
            yield return speaker.Speak(phraseToSpeak);

            yield return new WaitForSeconds(Random.Range(5f, 12f));
        }
    }

    private void StopMenuSpeech()
    {
        SceneLoaderBase.OnScreenObscured -= StopMenuSpeech;

        // Stops the loop and every phrase sound, using the static list filled in Start.
        StopCoroutine(speechCoroutine);
        foreach (string phrase in menuPhrases)
            AudioControllerBase.StopSound(phrase);
    }

    private void UpdateClouds()
    {
        for (int i = 0; i < _cloudsCount; i++)
        {
            _clouds[i].UpdatePosition();
        }
    }
    /// <summary>
    /// Реализация тестового интерфейса
    /// </summary>
    private void UpdateDevText()
    {
        devText.text = "Is tutorial complete: "
        + GameSettings.IsTutorialComplete();
    }
    public void ResetTutorialButton()
    {
        // Clears the tutorial flag, marks the three mission types completed in GameSettings, then
        // refreshes the dev text.
        GameSettings.SetTutorialComplete(false);
        GameSettings.SetMissionCompleted(MissionType.Police);
        GameSettings.SetMissionCompleted(MissionType.Taxi);
        GameSettings.SetMissionCompleted(MissionType.FireFight);
        UpdateDevText();
    }
    void StartGameHolder()
    {
        // The play button's listener only logs an analytics event.
        AnalyticsManager.LogEvent(GameEvents.GameState.ToString(), "PlayButtonClicked");
    }

    private void Update()
    {
        UpdateClouds();

        // Debug keys: M takes one sphere from the pool, and R reloads the main menu through a
        // dark-screen transition.
        if (Input.GetKeyDown(KeyCode.M))
        {
            spherePool.GetPooledObject();
        }
        if (Input.GetKeyDown(KeyCode.R))
        {
            SceneLoader.SwitchToScene(Scenes.MainMenu, TransitionMethod.DarkScreen);
        }
    }

    private void ActivateDevelopersUI(bool toogleValue)
    {
        _resetCoinsButton.SetActive(toogleValue);
        _resetTutorialButton.SetActive(toogleValue);
    }

    public void ResetCoinsButton()
    {
        // Writes zero straight to saved settings, without going through CoinsManager.
        GameSettings.SetCoinsAmount(0);
    }
}
