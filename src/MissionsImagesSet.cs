/*
 * Serializable group of four sprites, one for each of the Tutorial, Taxi, Police and FireFight
 * mission types, set in the inspector as a field of a component. GetMissionImage returns the
 * sprite for those four types and null for any other type, which callers use to hide an image.
 */
using UnityEngine;

[System.Serializable]
public class MissionsImagesSet
{
    #pragma warning disable 649
    [SerializeField]
    private Sprite _tutorialMission;
    [SerializeField]
    private Sprite _taxiMission;
    [SerializeField]
    private Sprite _policeMission;
    [SerializeField]
    private Sprite _firerescueMission;
    #pragma warning restore 649
    
    public Sprite GetMissionImage(MissionType typeOfMission)
    {
        Sprite missionImage = null;
        
        switch(typeOfMission)
        {
            case MissionType.Taxi:
                missionImage = _taxiMission;
                break;
            case MissionType.Police:
                missionImage = _policeMission;
                break;
            case MissionType.FireFight:
                missionImage = _firerescueMission;
                break;     
            case MissionType.Tutorial:
                missionImage = _tutorialMission;
                break;          
        }

        return missionImage;
    }
}
