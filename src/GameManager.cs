/*
 * Sets up the game scene. It keeps the first instance as the shared one, loads the save and clears
 * the buffered successful-missions count. It then starts audio, refreshes the coin panel, and
 * begins either missions or the tutorial depending on the saved tutorial flag.
 */
using OBTAVEL;
using UnityEngine;

public class GameManager : MonoBehaviour
{
    public static GameManager instance;
    public CoinsManager coinsManager;

    GameSave gameSave;

    int gameSceneIndex;
    int menuSceneIndex;

    private void Awake()
    {
        if(instance == null)
        {
            instance = this;
        }
        else
        {
            // A later copy disables itself, so its Start does not run while disabled, but the rest
            // of Awake still runs for it.
            Debug.Log("Disable: " + gameObject.name);
            enabled = false;
        }

        gameSave = GameSave.Load();
        BufferManager.SetVar(BufferedData.SuccessfulMissionsCount.ToString(), 0);
    }

    private void Start()
    {
        AnalyticsManager.LogEvent(GameEvents.GameState.ToString(), "GameSceneLoaded");

        Game.AudioHandler.PlayBackgroundMusic();
        Game.AudioHandler.PlayCityAmbient();
        CoinsManager.instance.UpdateCoinsOnPanel();

        if (GameSettings.IsTutorialComplete())
        {
            NormalStart();
        }
        else
        {
            TutorialStart();
        }
    }

    void NormalStart()
    {
        MissionsController.instance.StartMissionController();
        UIManager.instance.ShowMissionsIndicatorsPanel();
    }

    void TutorialStart()
    {
        UIManager.instance.HideMissionsIndicatorsPanel();
        UIManager.instance.HideSpeedometer();
        TutorialController.instance.StartTutorial();
    }

    public void OnTutorialCompleted()
    {

    }
}
