using System;
using System.IO;
using UnityEngine;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;

/// <summary>
/// Keeps the active collar and every viewer avatar in gamesave.save under persistentDataPath. It
/// loads on Start and saves on quit.
/// </summary>
public class SaveManager : MonoBehaviour
{
    public static SaveManager Instance;

    // Boolean to ensure the correct data is saved
    bool isSaveAllowed = false;

    [SerializeField]
    PlayerController player;

    void Awake()
	{
        Instance = this;
	}

    void Start()
    {
        // as soon as the game starts, the file has a chance to get created and is set to save
        LoadGameState();
    }

    void OnApplicationQuit()
    {
        // quick save on quit
        SaveGameState();
    }

    SaveGame CreateSaveGameObject()
    {
        // get a list of the active goat count
        int activeObjectCount = ViewerAvatars.Instance.activeViewerAvatars.Count;

        // create temporary placeholders
        int[] viewerAvatarIndexArrayTemp = new int[activeObjectCount];
        string[] viewerUserNamesArrayTemp = new string[activeObjectCount];
        DateTime[] viewerAvatarCreatedArrayTemp = new DateTime[activeObjectCount];

        Vector3[] viewerAvatarPositionArrayTemp = new Vector3[activeObjectCount];
        Quaternion[] viewerAvatarRotationArrayTemp = new Quaternion[activeObjectCount];

        // The arrays are parallel. Entry i of each one belongs to the same avatar, and
        // LoadGameState reads them back by the same index.
        for (int i = 0; i < activeObjectCount; i++)
        {
            Avatar viewerAvatar = ViewerAvatars.Instance.activeViewerAvatars[i];
            viewerUserNamesArrayTemp[i] = viewerAvatar.userName;
            viewerAvatarCreatedArrayTemp[i] = viewerAvatar.avatarCreated;
            viewerAvatarIndexArrayTemp[i] = viewerAvatar.avatarIndex;

            // save their position and rotation!
            viewerAvatarPositionArrayTemp[i] = viewerAvatar.transform.position;
            viewerAvatarRotationArrayTemp[i] = viewerAvatar.transform.rotation;
        }

        // Return your new populated game save object
        return new SaveGame()
        {
            playerActiveCollar = player.activeCollar,
            viewerAvatarIndex = viewerAvatarIndexArrayTemp,
            viewerUserNames = viewerUserNamesArrayTemp,
            viewerAvatarCreated = viewerAvatarCreatedArrayTemp,
            viewerAvatarPosition = viewerAvatarPositionArrayTemp,
            viewerAvatarRotation = viewerAvatarRotationArrayTemp
        };
    }

    // Completely overwrite the existing game file with a new one
    public void SaveGameState()
    {
        // Check if we are allowed to save
        if (!isSaveAllowed)
        {
            Debug.Log("save wasn't allowed due to errors, cancel out and lets fix these errors!");
            return;
        }

        SaveGame sg = CreateSaveGameObject();

        BinaryFormatter bf = GetBinaryFormatterWithSurogates();

        //Application.persistentDataPath is a string, so if you wanted you can put that into debug.log if you want to know where save games are located
        FileStream file = File.Create(Application.persistentDataPath + "/gamesave.save");
        bf.Serialize(file, sg);
        file.Close();
    }

    /// <summary>
    /// If reading or spawning throws, isSaveAllowed stays false. The file that failed to load is
    /// then not overwritten on quit.
    /// </summary>
    public void LoadGameState()
    {
        // If there is no game save file yet, allow saving a new one
        if (!File.Exists(Application.persistentDataPath + "/gamesave.save"))
        {
            Debug.Log("No savegame exists!");
            isSaveAllowed = true;
            return;
        }

        // Get the saved data
        BinaryFormatter bf = GetBinaryFormatterWithSurogates();
        // The binder limits which types the file may name. See SaveGameBinder.
        bf.Binder = new SaveGameBinder();

        SaveGame sg;
        using (FileStream file = File.Open(Application.persistentDataPath + "/gamesave.save", FileMode.Open))
        {
            sg = (SaveGame)bf.Deserialize(file);
        }

        player.SetActiveCollar(sg.playerActiveCollar);

        // The user-name array sets the count. Every other array must be at least this long.
        for (int i = 0; i < sg.viewerUserNames.Length; i++)
        {
            ViewerAvatars.Instance.SpawnAvatar(sg.viewerAvatarIndex[i], sg.viewerAvatarPosition[i], sg.viewerAvatarRotation[i], sg.viewerUserNames[i], sg.viewerAvatarCreated[i]);
        }
        // Good load, allow saving
        isSaveAllowed = true;
    }

    /// <summary>
    /// Save and load both build their formatter here, so the same surrogates write and read Vector3
    /// and Quaternion values.
    /// </summary>
    BinaryFormatter GetBinaryFormatterWithSurogates()
    {
        BinaryFormatter bf = new BinaryFormatter();

        SurrogateSelector ss = new SurrogateSelector();

        ss.AddSurrogate(typeof(Vector3), new StreamingContext(StreamingContextStates.All), new Vector3SerializationSurrogate());
        ss.AddSurrogate(typeof(Quaternion), new StreamingContext(StreamingContextStates.All), new QuaternionSerializationSurrogate());

        bf.SurrogateSelector = ss;

        return bf;
    }

    // Only lets the savegame load the game's own types and the few engine and system types it stores
    sealed class SaveGameBinder : SerializationBinder
    {
        /// <summary>
        /// A new engine or system type stored in SaveGame must be added here, or every load of it
        /// throws.
        /// </summary>
        static readonly Type[] allowedExternalTypes =
        {
            typeof(Vector3), typeof(Vector3[]),
            typeof(Quaternion), typeof(Quaternion[]),
            typeof(DateTime), typeof(DateTime[])
        };

        /// <summary>
        /// Types from the game's own assembly bind by full name whatever assemblyName says.
        /// Anything else must match allowedExternalTypes or loading stops with an exception.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = typeof(SaveGame).Assembly.GetType(typeName);
            if (type != null) return type;

            foreach (Type allowed in allowedExternalTypes)
            {
                if (allowed.FullName == typeName) return allowed;
            }
            throw new SerializationException("Unexpected type in savegame: " + typeName);
        }
    }
}
