// Stand-in for the game-services SDK "GameCenter" (achievements, leaderboards, play points) that guiTest.cs
// drives through GameCenter*Cmd objects. It keeps what is reported in memory, for the local player only, and
// answers the load commands from that: the achievement and leaderboard lists hold what was reported (named
// by their identifiers), a leaderboard holds the best reported score. Purchase points stay 0 (nothing is paid).
// Every command answers at once: its own event, then resultStateEvent(STATE_FINISHED).
using System.Collections.Generic;

public class GameCenter
{
    public enum ResultState
    {
        STATE_LOGIN_REQUIRE = 0,
        STATE_BUSY,
        STATE_NETWORK_ERROR,
        STATE_FINISHED
    }

    public class AchievementInfo
    {
        public string _identifier;
        public string _name;
    }

    public class LeaderboardInfo
    {
        public string _identifier;
        public string _name;
    }

    public delegate void OnResultStateDelegate(ResultState state);
    public delegate void OnReportAchievementDelegate(bool result, float percentage);
    public delegate void OnReportPlayPointDelegate(bool result, int point);
    public delegate void OnLoadAchievementListDelegate(bool result);
    public delegate void OnReportLeaderboardDelegate(string leaderboardIdentifier, bool result, int value);
    public delegate void OnLoadPlayerAchievementListDelegate(bool result);
    public delegate void OnLoadLeaderboardListDelegate(bool result);
    public delegate void OnLoadPlayerLeaderboardListDelegate(string leaderboardIdentifier, bool result);
    public delegate void OnGetGamePointDelegate(bool result, int purchasePoint, int playPoint);

    public static event OnResultStateDelegate resultStateEvent;
    public static event OnReportAchievementDelegate reportAchievementEvent;
    public static event OnReportPlayPointDelegate reportPlayPointEvent;
    public static event OnLoadAchievementListDelegate loadAchievementListEvent;
    public static event OnReportLeaderboardDelegate reportLeaderboardEvent;
    public static event OnLoadPlayerAchievementListDelegate loadPlayerAchievementListEvent;
    public static event OnLoadLeaderboardListDelegate loadLeaderboardListEvent;
    public static event OnLoadPlayerLeaderboardListDelegate loadPlayerLeaderboardListEvent;
    public static event OnGetGamePointDelegate getGamePointEvent;

    private const string LOCAL_PLAYER = "local";

    private static GameCenter _instance;

    public Dictionary<string, AchievementInfo> _achievementList = new Dictionary<string, AchievementInfo>();
    public Dictionary<string, float> _playerAchievementList = new Dictionary<string, float>();
    public Dictionary<string, LeaderboardInfo> _leaderboardList = new Dictionary<string, LeaderboardInfo>();
    public Dictionary<string, long> _playerLeaderboardList = new Dictionary<string, long>();

    private string _gameIdentifier;
    private Dictionary<string, float> _reportedAchievements = new Dictionary<string, float>();
    private Dictionary<string, long> _reportedScores = new Dictionary<string, long>();
    private int _playPoint;

    public static GameCenter instance()
    {
        if (_instance == null)
        {
            _instance = new GameCenter();
        }
        return _instance;
    }

    public bool isBusy()
    {
        return false;
    }

    internal void init(string gameIdentifier)
    {
        if (gameIdentifier != _gameIdentifier)
        {
            _gameIdentifier = gameIdentifier;
            _reportedAchievements.Clear();
            _reportedScores.Clear();
            _playPoint = 0;
        }
        finished();
    }

    internal void reportAchievement(string achievementIdentifier, float percentage)
    {
        float old;
        if (!_reportedAchievements.TryGetValue(achievementIdentifier, out old) || percentage > old)
        {
            _reportedAchievements[achievementIdentifier] = percentage;
        }
        if (reportAchievementEvent != null)
        {
            reportAchievementEvent(true, percentage);
        }
        finished();
    }

    internal void loadAchievementList()
    {
        _achievementList = new Dictionary<string, AchievementInfo>();
        foreach (string identifier in _reportedAchievements.Keys)
        {
            AchievementInfo info = new AchievementInfo();
            info._identifier = identifier;
            info._name = identifier;
            _achievementList[identifier] = info;
        }
        if (loadAchievementListEvent != null)
        {
            loadAchievementListEvent(true);
        }
        finished();
    }

    internal void loadPlayerAchievementList()
    {
        _playerAchievementList = new Dictionary<string, float>(_reportedAchievements);
        if (loadPlayerAchievementListEvent != null)
        {
            loadPlayerAchievementListEvent(true);
        }
        finished();
    }

    internal void reportPlayPoint(string playPointType, int point)
    {
        _playPoint += point;
        if (reportPlayPointEvent != null)
        {
            reportPlayPointEvent(true, point);
        }
        finished();
    }

    internal void getGamePoint()
    {
        if (getGamePointEvent != null)
        {
            getGamePointEvent(true, 0, _playPoint);
        }
        finished();
    }

    internal void reportLeaderboard(string leaderboardIdentifier, int value)
    {
        long old;
        if (!_reportedScores.TryGetValue(leaderboardIdentifier, out old) || value > old)
        {
            _reportedScores[leaderboardIdentifier] = value;
        }
        if (reportLeaderboardEvent != null)
        {
            reportLeaderboardEvent(leaderboardIdentifier, true, value);
        }
        finished();
    }

    internal void loadLeaderboardList()
    {
        _leaderboardList = new Dictionary<string, LeaderboardInfo>();
        foreach (string identifier in _reportedScores.Keys)
        {
            LeaderboardInfo info = new LeaderboardInfo();
            info._identifier = identifier;
            info._name = identifier;
            _leaderboardList[identifier] = info;
        }
        if (loadLeaderboardListEvent != null)
        {
            loadLeaderboardListEvent(true);
        }
        finished();
    }

    internal void loadPlayerLeaderboardList(string leaderboardIdentifier)
    {
        _playerLeaderboardList = new Dictionary<string, long>();
        long score;
        if (leaderboardIdentifier != null && _reportedScores.TryGetValue(leaderboardIdentifier, out score))
        {
            _playerLeaderboardList[LOCAL_PLAYER] = score;
        }
        if (loadPlayerLeaderboardListEvent != null)
        {
            loadPlayerLeaderboardListEvent(leaderboardIdentifier, true);
        }
        finished();
    }

    private void finished()
    {
        if (resultStateEvent != null)
        {
            resultStateEvent(ResultState.STATE_FINISHED);
        }
    }
}

public abstract class GameCenterCmd
{
    public abstract bool excute();
}

public class GameCenterInitCmd : GameCenterCmd
{
    public string _gameIdentifier;

    public override bool excute()
    {
        GameCenter.instance().init(_gameIdentifier);
        return true;
    }
}

public class GameCenterReportAchievementCmd : GameCenterCmd
{
    public string _achievementIdentifier;
    public float _percentage;

    public override bool excute()
    {
        GameCenter.instance().reportAchievement(_achievementIdentifier, _percentage);
        return true;
    }
}

public class GameCenterLoadAchievementListCmd : GameCenterCmd
{
    public override bool excute()
    {
        GameCenter.instance().loadAchievementList();
        return true;
    }
}

public class GameCenterLoadPlayerAchievementListCmd : GameCenterCmd
{
    public override bool excute()
    {
        GameCenter.instance().loadPlayerAchievementList();
        return true;
    }
}

public class GameCenterReportPlayPointCmd : GameCenterCmd
{
    public string _playPointType;
    public int _point;

    public override bool excute()
    {
        GameCenter.instance().reportPlayPoint(_playPointType, _point);
        return true;
    }
}

public class GameCenterGetGamePointCmd : GameCenterCmd
{
    public override bool excute()
    {
        GameCenter.instance().getGamePoint();
        return true;
    }
}

public class GameCenterLoadLeaderboardListCmd : GameCenterCmd
{
    public override bool excute()
    {
        GameCenter.instance().loadLeaderboardList();
        return true;
    }
}

public class GameCenterLoadPlayerLeaderboardListCmd : GameCenterCmd
{
    public string _leaderboardIdentifier;

    public override bool excute()
    {
        GameCenter.instance().loadPlayerLeaderboardList(_leaderboardIdentifier);
        return true;
    }
}

public class GameCenterReportLeaderboardCmd : GameCenterCmd
{
    public string _leaderboardIdentifier;
    public int _value;

    public override bool excute()
    {
        GameCenter.instance().reportLeaderboard(_leaderboardIdentifier, _value);
        return true;
    }
}
