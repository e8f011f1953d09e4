/*
 * Runs the taxi passenger cutscene. StartCutscene hides the speedometer and coins panel, disables
 * characters, switches the camera and pauses highway traffic, then either starts the enter-car
 * scene after a short delay or the exit scene right away. OnCharacterSat and OnCharacterGetOut
 * undo those changes and show the HUD again, and the drop-off path also shows the Taxi
 * mission-complete panel. SetTaxiCharacter must be called first because every scene method uses
 * the stored character. The static instance is whichever controller last ran Awake.
 */
using UnityEngine;
using DG.Tweening;
using Game;

public class TaxiCutsceneController : MonoBehaviour
{
    #pragma warning disable 649
    [SerializeField]
    private CarController _carController;
    #pragma warning restore 649

    private enum Taxi { CharachterEnter, CharachterExit}
    
    public static TaxiCutsceneController instance;
    TaxiCharacter _taxiCharacter;

    bool _isCutSceneInCity;

    
	
	void Awake()
    {
        instance = this;       
	}

    public void SetTaxiCharacter(TaxiCharacter characterToSet)
    {
        _taxiCharacter = characterToSet;
    }
    public void StartCutscene(bool takeAPassanger)
    {
        UIManager.instance.HideSpeedometer();
        UIManager.instance.HideCoinsPanel();

        CharactersController.instance.DisableCharacters();
        CameraController.instance.CameraMode = CameraMode.TaxiCutscene;

        // Traffic is paused only on the highway; city driving leaves it running.
        if (_carController.CurrentDriveMode == CarController.DriveMode.Highway)
        {
            HighwayTraficControler.instance.SetTraficEnableState(false, true);
        }
        
        if (takeAPassanger)
        {
                // The 0.1 second delay runs in unscaled time, as the third argument asks DOTween
                // to ignore the time scale.
                DOVirtual.DelayedCall(0.1f, GetInCarScene, true);
        }
        else
        {
            GetOutOfCarScene();
        }
      
        
    }

    private void GetInCarScene()
    {
        _taxiCharacter.EnterCar();
    }

    private void GetOutOfCarScene()
    {
        // The character is activated before ExitCar so it can be seen leaving the car.
        _taxiCharacter.gameObject.SetActive(true);
        _taxiCharacter.ExitCar();
    }
  
    public void OnCharacterSat()
    {
        CameraController.instance.ResetToPreviousCameraMode();

        CarController.instance.DeactivateDriverAnimation();

        if (_carController.CurrentDriveMode == CarController.DriveMode.Highway)
        {
            // On the highway the car is also moved 2.7 units along negative x once traffic
            // resumes.
            HighwayTraficControler.instance.SetTraficEnableState(true, false);
            _carController.transformRef.position = _carController.transformRef.position.AddToX(-2.7f);
        }       

        // Characters stay disabled after a pickup; only the drop-off path re-enables them.
        TouchController.Active = true;

        UIManager.instance.ShowSpeedometer();
        UIManager.instance.ShowCoinsPanel();
    }

    public void OnCharacterGetOut()
    {
        // The restore steps are passed as a callback to UIManager.FadeTransition with a duration
        // argument of 1; besides the steps shared with OnCharacterSat, they re-enable the car's
        // animator and the characters and show the Taxi mission-complete panel.
        UIManager.instance.FadeTransition(1f, null, () =>
        { 
            CarController.instance.DeactivateDriverAnimation();
            CameraController.instance.ResetToPreviousCameraMode();

            if (_carController.CurrentDriveMode == CarController.DriveMode.Highway)
            {
                HighwayTraficControler.instance.SetTraficEnableState(true, false);
                _carController.transformRef.position = _carController.transformRef.position.AddToX(-2.7f);              
            }
            _carController.animator.enabled = true;
            CharactersController.instance.EnableCharacters();

            UIManager.instance.ShowSpeedometer();
            UIManager.instance.ShowCoinsPanel();
            UIManager.instance.ShowMissionCompletePanel(MissionType.Taxi);
        });
    }

    /// <summary>
    /// Unlike StartCutscene, this leaves the HUD and highway traffic alone, turns the character
    /// toward the car first and enters with the given character type.
    /// </summary>
    public void DevStartCutscene(bool takeAPassanger, TaxiCharacter.CharacterType type)
    {
        CharactersController.instance.DisableCharacters();
        CameraController.instance.CameraMode = CameraMode.TaxiCutscene;

        if (takeAPassanger)
        {
            // Default facing is 90 degrees on y; in the city it becomes the rotation for the car's
            // right-hand direction, turned by 180 degrees when the car moves E or W.
            Vector3 setAngle = new Vector3(0, 90, 0);

            if (_carController.CurrentDriveMode == CarController.DriveMode.City)
            {
                setAngle = CharactersController.instance.GetRotationForDirection(CarController.GetRightDirection(_carController.movingDirection));

                if (_carController.movingDirection == Direction.E || _carController.movingDirection == Direction.W)
                {
                    setAngle = setAngle.AddToY(-180);
                }
            }

                _taxiCharacter.transform.DORotate(setAngle, 0.5f);

                // The enter call fires 0.1 seconds in, while the 0.5 second turn is still running.
                DOVirtual.DelayedCall(0.1f, () => {

                    DevGetInCarScene(type);
                    
                    }, true);
        }
        else
        {
            GetOutOfCarScene();
        }
    }

    public void DevGetInCarScene(TaxiCharacter.CharacterType type)
    {
        _taxiCharacter.DevEnterCar(type);
    }
}
