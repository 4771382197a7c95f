/*
 * Turns server message data into lists of display strings. ServerMessage holds the strings, a
 * message type and a colour, and getColorByMsgType picks the colour for a type. Each subclass has
 * a static CreateNew factory that keeps the source data in a private field and fills _msg from its
 * records. System messages are split into separate lines. Versus records give one string each,
 * with an elapsed-time header and an outcome line. Backing records give only the time header.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System;

public class ServerMessage
{
	/// <summary>
	/// Display text, one list entry per item; every CreateNew starts from a fresh empty list.
	/// </summary>
	public List<string> _msg;
	public ServerMsgType _msgType;
	public Color _color;
	public ServerMessage ()
	{

	}

	/// <summary>
	/// The four system types map to red; battle and versus records, and any type not listed, map to
	/// white.
	/// </summary>
	public static Color getColorByMsgType (ServerMsgType msgType)
    {
        switch (msgType) {
        case ServerMsgType.SYSTEM_NOTICE:
        case ServerMsgType.SYSTEM_UPDATE:
        case ServerMsgType.SYSTEM_PROMOTE:
        case ServerMsgType.SYSTEM_MAINTAIN:
            return Color.red;
        case ServerMsgType.BATTLE_RECORD:
        case ServerMsgType.VERSUS_RECORD:
            return Color.white;
        default:
            return Color.white;
        }
    }
}

public class SystemMessage : ServerMessage
{
	private GameSystemMessageData _systemMessageData;

	public SystemMessage ()
	{

	}

	/// <summary>
	/// An empty data list gives an empty _msg; null or empty entries are skipped, and the rest may
	/// each add several lines.
	/// </summary>
	public static SystemMessage CreateNew (GameSystemMessageData data)
	{
		SystemMessage tag = new SystemMessage ();
		tag._systemMessageData = data;
		tag._msg = new List<string> ();
		if (data._dataList.Count > 0) {
			string tempStr = string.Empty;
			for (int i = 0; i < data._dataList.Count; i++) {
				if (data._dataList [i]._msg != null && data._dataList [i]._msg.Length > 0) {
					// Regex.Unescape throws ArgumentException on an escape it does not recognise,
					// which aborts the whole factory.
					tempStr = Regex.Unescape (data._dataList [i]._msg);
					// The doubled-backslash form is replaced first; if the single form went first,
					// a backslash-backslash-n would leave a stray backslash in front of the
					// newline.
					tempStr = tempStr.Replace ("\\\\n", "\n");
					tempStr = tempStr.Replace ("\\n", "\n");
					// Split keeps empty pieces, so "a\n\nb" adds three lines: "a", "" and "b".
					string[] strs = tempStr.Split (new char[]{'\n'});
					for (int j = 0; j < strs.Length; j++) {
						tag._msg.Add (strs [j]);
					}
				}
			}
		}
		return tag;
	}
}

public class VersusMessage : ServerMessage
{
	private GameVersusMessageData _versusMessageData;
	
	public VersusMessage ()
	{
		
	}
	
	public static VersusMessage CreateNew (GameVersusMessageData versusMessageData)
	{
		VersusMessage tag = new VersusMessage ();
		tag._versusMessageData = versusMessageData;
		tag._msg = new List<string> ();
		if (versusMessageData._dataList.Count > 0) {
			string tempStr = string.Empty;
			for (int i = 0; i < versusMessageData._dataList.Count; i++) {
				GameVersusMessageData.Data data = versusMessageData._dataList [i];
				// The header uses the largest nonzero unit of the elapsed seconds. For example,
				// 90000 s (1 d 1 h) shows 1 day, 5400 s shows 1 hour, and 30 s has 0 minutes and
				// is shown as 1 minute through Mathf.Max.
				TimeSpan ts = TimeSpan.FromSeconds (data._versusTimeDelta);
				if (ts.Days > 0) {
					tempStr = string.Format (TextResLang.get (GameConfig.TextResGroupEnum.Extra, 27), ts.Days);
				} else if (ts.Hours > 0) {
					tempStr = string.Format (TextResLang.get (GameConfig.TextResGroupEnum.Extra, 28), ts.Hours);
				} else {
					tempStr = string.Format (TextResLang.get (GameConfig.TextResGroupEnum.Extra, 29), Mathf.Max(1, ts.Minutes));
				}
				tempStr += "\n\n";
				// When the record's _playerId is the local player's id, the text names the target
				// and uses the player-side amounts; otherwise it names the player and uses the
				// target-side amounts.
				if (data._playerId == Inventory.mainInstance.playerUniqueId) {
					// Only _winStatus values 1 and -1 add an outcome line; any other value leaves
					// just the time header.
					if (data._winStatus == 1) {
						tempStr += string.Format (TextResLang.get (GameConfig.TextResGroupEnum.Extra, 33), data._targetNickName);
						tempStr += TextResLang.get (GameConfig.TextResGroupEnum.Extra, 34);
						// This outcome always shows all three amounts in one format, zeros
						// included, unlike the -1 branch below.
						tempStr += string.Format (TextResLang.get (GameConfig.TextResGroupEnum.Extra, 36), data._cashWinLose, data._fameWinLose, data._expWinLose);
						tempStr += "\n";
					} else if (data._winStatus == -1) {
						tempStr += string.Format (TextResLang.get (GameConfig.TextResGroupEnum.Extra, 32), data._targetNickName);
						tempStr += TextResLang.get (GameConfig.TextResGroupEnum.Extra, 35);
						// Builds a space-separated list of label and amount pairs for the nonzero
						// amounts only; tempCount decides whether a separator is needed. Cash 0,
						// fame -5 and exp 10 give "<fame>-5 <exp>10", and all zeros give an empty
						// list.
						string tempSubStr = string.Empty;
						int tempCount = 0;
						if (data._cashWinLose != 0) {
							tempSubStr += string.Format ("{0}{1}", TextResLang.get (GameConfig.TextResGroupEnum.Attribute, 8), data._cashWinLose);
							tempCount++;
						}
						if (data._fameWinLose != 0) {
							if (tempCount > 0)
								tempSubStr += " ";
							tempSubStr += string.Format ("{0}{1}", TextResLang.get (GameConfig.TextResGroupEnum.Attribute, 4), data._fameWinLose);
							tempCount++;
						}
						if (data._expWinLose != 0) {
							if (tempCount > 0)
								tempSubStr += " ";
							tempSubStr += string.Format ("{0}{1}", TextResLang.get (GameConfig.TextResGroupEnum.Attribute, 7), data._expWinLose);
							tempCount++;
						}
						tempStr += tempSubStr;
						tempStr += "\n";
					}
				} else {
					if (data._winStatus == 1) {
						tempStr += string.Format (TextResLang.get (GameConfig.TextResGroupEnum.Extra, 30), data._playerNickName);
						tempStr += TextResLang.get (GameConfig.TextResGroupEnum.Extra, 35);
						string tempSubStr = string.Empty;
						int tempCount = 0;
						if (data._targetCashWinLose != 0) {
							tempSubStr += string.Format ("{0}{1}", TextResLang.get (GameConfig.TextResGroupEnum.Attribute, 8), data._targetCashWinLose);
							tempCount++;
						}
						if (data._targetFameWinLose != 0) {
							if (tempCount > 0)
								tempSubStr += " ";
							tempSubStr += string.Format ("{0}{1}", TextResLang.get (GameConfig.TextResGroupEnum.Attribute, 4), data._targetFameWinLose);
							tempCount++;
						}
						if (data._targetExpWinLose != 0) {
							if (tempCount > 0)
								tempSubStr += " ";
							tempSubStr += string.Format ("{0}{1}", TextResLang.get (GameConfig.TextResGroupEnum.Attribute, 7), data._targetExpWinLose);
							tempCount++;
						}
						tempStr += tempSubStr;
						tempStr += "\n";
					} else if (data._winStatus == -1) {
						tempStr += string.Format (TextResLang.get (GameConfig.TextResGroupEnum.Extra, 31), data._playerNickName);
						tempStr += TextResLang.get (GameConfig.TextResGroupEnum.Extra, 34);
						tempStr += string.Format (TextResLang.get (GameConfig.TextResGroupEnum.Extra, 36), data._targetCashWinLose, data._targetFameWinLose, data._targetExpWinLose);
						tempStr += "\n";
					}
				}
				
				// Each record stays one entry with its newlines embedded; it is not split like
				// system messages.
				tag._msg.Add (tempStr);
			}
		}
		return tag;
	}
}

public class BackingMessage : ServerMessage
{
	private GameBackingMessageData _backingMessageData;
	
	public BackingMessage ()
	{
		
	}
	
	/// <summary>
	/// Uses the same days, hours or minutes header as versus records, with no outcome text.
	/// </summary>
	public static BackingMessage CreateNew (GameBackingMessageData backingMessageData)
	{
		BackingMessage tag = new BackingMessage ();
		tag._backingMessageData = backingMessageData;
		tag._msg = new List<string> ();
		if (backingMessageData._dataList.Count > 0) {
			string tempStr = string.Empty;
			for (int i = 0; i < backingMessageData._dataList.Count; i++) {
				GameBackingMessageData.Data data = backingMessageData._dataList [i];
				TimeSpan ts = TimeSpan.FromSeconds (data._backingTimeDelta);
				if (ts.Days > 0) {
					tempStr = string.Format (TextResLang.get (GameConfig.TextResGroupEnum.Extra, 27), ts.Days);
				} else if (ts.Hours > 0) {
					tempStr = string.Format (TextResLang.get (GameConfig.TextResGroupEnum.Extra, 28), ts.Hours);
				} else {
					tempStr = string.Format (TextResLang.get (GameConfig.TextResGroupEnum.Extra, 29), Mathf.Max(1, ts.Minutes));
				}
				tempStr += "\n\n";
				tag._msg.Add (tempStr);
			}
		}
		return tag;
	}
}
