using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs the GameConnection commands one after another: GameConnection makes one request at a time.
/// </summary>
public class GameConnectionEventBase : MonoBehaviour
{
    /// <summary>
    /// A command as some screens hand it over; it runs as the command it wraps.
    /// </summary>
    public class CombatEvent
    {
        public GameConnectionCmd _cmd;

        public static explicit operator CombatEvent(GameConnectionCmd cmd)
        {
            CombatEvent combatEvent = new CombatEvent();
            combatEvent._cmd = cmd;
            return combatEvent;
        }

        public static implicit operator GameConnectionCmd(CombatEvent combatEvent)
        {
            return combatEvent._cmd;
        }
    }

    protected List<GameConnectionCmd> _cmdList = new List<GameConnectionCmd>();
    protected GameConnectionCmd _curCmd;
    protected GameConnectionCmd _lastCmd;

    public void excuteCmd(GameConnectionCmd cmd)
    {
        _cmdList.Add(cmd);
        excuteNextCmd();
    }

    public bool isExcutingCmd()
    {
        return _curCmd != null || _cmdList.Count > 0;
    }

    protected virtual void Update()
    {
        excuteNextCmd();
    }

    protected void excuteNextCmd()
    {
        GameConnection connection = GameConnection.instance();
        if (connection == null || connection.isBusy())
        {
            return;
        }

        // the running command is over once its request is answered
        _curCmd = null;

        while (_cmdList.Count > 0 && !connection.isBusy())
        {
            GameConnectionCmd cmd = _cmdList[0];
            _cmdList.RemoveAt(0);
            _lastCmd = cmd;
            cmd.excute();
            if (connection.isBusy())
            {
                _curCmd = cmd;
            }
        }
    }

    // the commands not yet sent are dropped (the player has to log in again)
    protected void clearCmd()
    {
        _cmdList.Clear();
    }

    // sends the last command again, after a network error
    public void reconnect()
    {
        if (_lastCmd != null)
        {
            _cmdList.Insert(0, _lastCmd);
        }
        excuteNextCmd();
    }
}
