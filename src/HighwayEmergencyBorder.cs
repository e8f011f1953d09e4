/*
 * Resets cars that hit the highway's emergency border. When the player hits it, the car is put
 * back on the highway start point with identity rotation, plays its invulnerable animation, and
 * gets the highway animator and drive mode again. A collider tagged Car whose name contains
 * CriminalsCar is placed 20 units ahead of the start point and restarted in highway drive mode.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms.Impl;

public class HighwayEmergencyBorder : MonoBehaviour{

    void OnTriggerEnter (Collider coll)
    {
        
        if(coll.tag.Equals("Player")){

            // Player self crashed

            CarController.instance.transformRef.position = HighwayController.instance.highwayPlayerStartPositionTransform.position;
            CarController.instance.transformRef.rotation = Quaternion.identity;
            CarController.instance.PlayInvulnerableAnimation();
            CarController.instance.animator.runtimeAnimatorController = HighwayController.instance.highwayCarAnimatorController;
            CarController.instance.CurrentDriveMode = CarController.DriveMode.Highway;
            CarController.instance.OnHighwayEntered();
            

            // In a police mission, criminals behind the reset player are moved 20 units ahead of
            // the player; criminals already ahead keep their place.
            if (MissionsController.CurrentMission == MissionType.Police)
            {
                if (CriminalsAutopilot.instance.transform.position.z < CarController.instance.transformRef.position.z)
                {
                    CriminalsAutopilot.instance.transform.position = CarController.instance.transformRef.position.AddToZ(20);
                    CriminalsAutopilot.instance.transform.rotation = Quaternion.identity;
                }
            }
        }else if (coll.tag.Equals("Car") && coll.name.Contains("CriminalsCar"))
        {
            // Criminals self crashed
            
            CriminalsAutopilot.instance.transform.position = HighwayController.instance.highwayPlayerStartPositionTransform.position.AddToZ(20);
            CriminalsAutopilot.instance.transform.rotation = Quaternion.identity;
            CriminalsAutopilot.instance.state = CriminalsAutopilot.State.MovingHighway;
            CriminalsAutopilot.instance.InitializeHighwayDriveMode();
        }
        
    }
}
