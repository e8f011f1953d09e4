/*
 * Holds the player's coin count in a JSON-serializable object, and loads it from or writes it to
 * Save.dat in the persistent data folder.
 */
using System;
using System.IO;

using UnityEngine;
using UnityEngine.SceneManagement;
using OBTAVEL.Audio;

[Serializable]
public class GameSave
{
    [SerializeField]
    private int coinsAmount;

    public GameSave()
    {
        //Constructor for default values of data
        coinsAmount = 0;
    }

    public int coins
    {
        get { return coinsAmount; }
        set
        {
            // Negative values are stored as 0, so setting -5 leaves 0 coins.
            coinsAmount = value;
            if( coinsAmount < 0 )
            {
                coinsAmount = 0;
            }
        }
    }

    public static GameSave Load()
    {
        // A missing file, a null parse result or an ArgumentException during parsing all fall back
        // to a fresh save with 0 coins. Other exceptions are not caught here.
        if( File.Exists( Application.persistentDataPath + "/Save.dat" ) )
        {
            try
            {
                string json = File.ReadAllText( Application.persistentDataPath + "/Save.dat" );
                GameSave loadedData = JsonUtility.FromJson<GameSave>( json );

                if( loadedData != null )
                {
                    return loadedData;
                }
            }
            catch( ArgumentException )
            {
            }
        }
        return new GameSave();
    }

    public static void Save( GameSave objectWithSaveData )
    {
        File.WriteAllText( Application.persistentDataPath + "/Save.dat", JsonUtility.ToJson( objectWithSaveData ) );
    }
}
