/*
 * Runs the loading page and level loads. The static helpers store a target level and an optional
 * battle wave, then load the loading scene, or first the prologue scene for a player whose
 * prologue flag is unset. In the loading scene, the first Update with no level load in progress
 * starts a coroutine. That coroutine unloads unused assets, collects garbage, loads the stored
 * level and adds the wave on top. Only one instance is kept, and any duplicate destroys its
 * GameObject.
 */
using UnityEngine;
using System.Collections;

public class GUILoadindPageEventHandler : GUIStateHandler
{
    bool _loading = false;
    /// <summary>
    /// These are static so the target survives the scene change between the helper call and the
    /// loading page.
    /// </summary>
    private static string _levelName;
    private static string _battleWaveName;

	private static GUILoadindPageEventHandler _instance;
	public static GUILoadindPageEventHandler Instance
	{
		get
		{
			return _instance;
		}
	}

	void Awake()
	{
		// A later duplicate destroys its own GameObject and leaves the existing instance in place.
		if (_instance != null)
		{
			Destroy(gameObject);
			return;
		}
		_instance = this;
	}

	void OnDestroy()
	{
		if (_instance == this)
		{
			if (_curStateHandler != null) _curStateHandler.leaveState();
			_instance = null;
		}
	}

    void Start()
    {
        initGUIStateHandler();
    }

    void Update()
    {
        // The flag makes sure the load coroutine starts only once per loading page.
        if (!_loading && !Application.isLoadingLevel)
        {
            _loading = true;
            StartCoroutine(loadLevel());
        }
    }

    IEnumerator loadLevel()
    {
        AsyncOperation unloadOperation = Resources.UnloadUnusedAssets();
        while (!unloadOperation.isDone)
        {
            yield return unloadOperation;
        }

        System.GC.Collect();

        _loading = true;
        if (_levelName != null)
        {
            Application.LoadLevel(_levelName);
        }
        // The wave is loaded additively, so it joins the level loaded just before it.
        if (_battleWaveName != null)
        {
            Application.LoadLevelAdditive(_battleWaveName);
        }

    }

    public static void helpLoadZhengTaoLevel(string levelName, string battleWaveName)
    {
        _levelName = levelName;
        _battleWaveName = battleWaveName;
        if (Inventory.mainInstance.tutorFlags[(int)Inventory.TutorLesson.PROLOGUE])
        {
            Application.LoadLevel("Rfo_chi_loading");
        }
        else
        {
            // a new player sees the prologue first: its end loads the stage
            CutSceneProgramme.cutSceneEndEvent += endPrologue;
            Application.LoadLevel("Rfo_chi_prologue");
        }
    }

    static void endPrologue()
    {
        // The handler removes itself before anything else, although OnCutSceneEnd also drops all
        // handlers after firing. The stored level and wave are still set, so the loading page
        // picks them up.
        CutSceneProgramme.cutSceneEndEvent -= endPrologue;
        Inventory.mainInstance.tutorFlags[(int)Inventory.TutorLesson.PROLOGUE] = true;
        // Online, the flag is sent to the server as a command. Offline, it is saved locally.
        if (GameConfig.OnlineMode)
        {
            GameSetTutorFlagCmd gameCmd = new GameSetTutorFlagCmd();
            gameCmd._tutorLesson = Inventory.TutorLesson.PROLOGUE;
            GameConnectionEvent.Instance.excuteCmd(gameCmd);
        }
        else
        {
            Inventory.mainInstance.saveGame();
        }
        Application.LoadLevel("Rfo_chi_loading");
    }

    public static void helpLoadLevel(string levelName)
    {
        _levelName = levelName;
        // Clears any wave left from an earlier helpLoadZhengTaoLevel call.
        _battleWaveName = null;
        Application.LoadLevel("Rfo_chi_loading");
    }
}
