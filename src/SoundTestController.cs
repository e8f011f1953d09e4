/*
 * A developer panel for triggering taxi and police cutscenes by hand. TestButton shows the panel,
 * and every cutscene button first hides it through BackButton. The two taxi buttons place the
 * mission character at the car's current road, move the car to that road's parking spot and then
 * start the taxi cutscene, with a flag and a character type that differ between the two. The
 * police buttons pass a mission type to the police cutscene controller; the finish variants run as
 * coroutines with a second argument of 0f.
 */
using Game;
using Game.UI;
using UnityEngine;

public class SoundTestController : MonoBehaviour
{
   public GameObject panel;

   /// <summary>
   /// Assigned in the inspector and used only by the police buttons; the taxi buttons reach their
   /// controllers through static instances instead.
   /// </summary>
   public PoliceCutsceneController policeCutscene;
   public void TestButton()
   {
      panel.SetActive(true);
   }
   
   public void BackButton()
   {
      panel.SetActive(false);
   }

   public void TaxiStart1()
   {
      BackButton();
      MissionsController.instance.PlaceMissioncharacterAtCity(CarController.instance.currentRoad.coordinates);
      // The car is moved to the parking position for its current road and moving direction, with
      // its height fixed at 0.27, before the cutscene begins.
      CarController.instance.transformRef.position = NavigationController.GetParkingPosition(CarController.instance.currentRoad, CarController.instance.movingDirection).SetY(0.27f);
      TaxiCutsceneController.instance.DevStartCutscene(true, TaxiCharacter.CharacterType.Normal);
   }
   
   public void TaxiFinish3()
   {
      BackButton();
      MissionsController.instance.PlaceMissioncharacterAtCity(CarController.instance.currentRoad.coordinates);
      CarController.instance.transformRef.position = NavigationController.GetParkingPosition(CarController.instance.currentRoad, CarController.instance.movingDirection).SetY(0.27f);
      TaxiCutsceneController.instance.DevStartCutscene(false, TaxiCharacter.CharacterType.Traveler);
   }
   
   public void PoliceStart1()
   {
      BackButton();
      policeCutscene.PlayStartCutScene(MissionsController.PoliceMissionType.CarStealing);
   }
   
   public void PoliceStart2()
   {
      BackButton();
      policeCutscene.PlayStartCutScene(MissionsController.PoliceMissionType.CriminalsCatch);
   }
   public void PoliceStart3()
   {
      BackButton();
      policeCutscene.PlayStartCutScene(MissionsController.PoliceMissionType.MoneyGathering);
   }
   
   
   public void PoliceFinish1()
   {
      BackButton();
      // PlayFinishCutScene returns an enumerator, so it only advances when started as a coroutine;
      // because this component hosts it, deactivating this GameObject stops the cutscene partway.
      StartCoroutine(policeCutscene.PlayFinishCutScene(MissionsController.PoliceMissionType.CarStealing, 0f));
   }
   
   public void PoliceFinish2()
   {
      BackButton();
      StartCoroutine(policeCutscene.PlayFinishCutScene(MissionsController.PoliceMissionType.CriminalsCatch, 0f));
   }
   
   public void PoliceFinish3()
   {
      BackButton();
      StartCoroutine(policeCutscene.PlayFinishCutScene(MissionsController.PoliceMissionType.MoneyGathering, 0f));
   }
}
