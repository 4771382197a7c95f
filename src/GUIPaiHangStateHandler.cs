/*
 * Runs a leaderboard screen with five tabs: level, junJie, zhanLi, chengJiu and taoFa.
 * loadRanking(string) sends a server request for one ranking type. The reply comes back through
 * GameConnection.loadRankingEvent and is stored in one cache field per type. displayRanking copies
 * the cache for the chosen tab into a display field and finds the player's own rank in it. The
 * draw callback then fills the "paiHangA" row from the local Inventory and fills the
 * "paiHangScroll" rows from the server list, skipping its first element.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GUIPaiHangStateHandler : GUIStateHandler
{
    /// <summary>
    /// List shown on the taoFa tab (index 4); null while another tab is selected or before its data
    /// has arrived.
    /// </summary>
    private GameLoadRankingTaoFaInfoData _displayRankingTaoFaData;
    /// <summary>
    /// List shown on tabs 0 to 3; displayRanking sets it to null before copying the selected cache
    /// in.
    /// </summary>
    private GameLoadRankingInfoData _displayRankingData;
    private GUIMain.GUIComponentGroup _scrollGroup;
    /// <summary>
    /// Tab index written at the end of displayRanking: 0 level, 1 junJie, 2 zhanLi, 3 chengJiu, 4
    /// taoFa; index 4 switches both the own-rank row and the list rows to the taoFa columns.
    /// </summary>
    private int _selectedIndex;
    /// <summary>
    /// Holds GUI.color from the start of each draw call so the black label colour can be undone
    /// afterwards.
    /// </summary>
    private Color _oldColor;
    /// <summary>
    /// Player's own entry in the shown list; while it is null, the own-rank label shows a text
    /// resource instead of a number.
    /// </summary>
    private GameLoadRankingInfoData.Data _myRankingData;
    private GameLoadRankingTaoFaInfoData.Data _myRankingTaoFaData;
    /// <summary>
    /// Own rank number: either the non-zero _id of the list's first element, or the index of the
    /// row whose _id matches the player's unique id.
    /// </summary>
    private int _rankingNum;
    /// <summary>
    /// Per-type caches written by the server callback; a null cache makes the matching tab button
    /// request that type again.
    /// </summary>
    private GameLoadRankingInfoData _loadRankingLevelData;
    private GameLoadRankingInfoData _loadRankingJunJieData;
    private GameLoadRankingInfoData _loadRankingZhanLiData;
    private GameLoadRankingInfoData _loadRankingChengJiuData;
    private GameLoadRankingTaoFaInfoData _loadRankingTaoFaData;

    /// <summary>
    /// Requests the zhanLi list and shows that tab first; the tab stays empty until the reply is
    /// handled by loadRanking(bool, ...), which redisplays the selected tab.
    /// </summary>
    public override void init()
    {
        _scrollGroup = GUIMain.Instance.getGUIComponentGroup("paiHangScroll");
        //load sever pai hang
        loadRanking("zhanLi");
        //diaplay 战力
        displayRanking(2);
    }

    public override void enterState(EnterStateParam param)
    {
        // The reply handler is attached only while the state is active, so replies that arrive
        // after leaveState do not reach the caches.
        GameConnection.loadRankingEvent += loadRanking;
    }

    public override void leaveState()
    {
        GameConnection.loadRankingEvent -= loadRanking;
    }

    public override string getName()
    {
        return "PaiHang";
    }

    public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        // The tab is chosen by the component's name, even though the variable is called groupName.
        string groupName = component._name;
        if (groupName == "radLevel")
        {
            // The tab is shown at once even while its cache is null, giving an empty list; when
            // the requested data arrives, the callback redraws the selected tab with it.
            if (_loadRankingLevelData == null) loadRanking("level");
            displayRanking(0);
        }
        else if (groupName == "radJunJie")
        {
            if (_loadRankingJunJieData == null) loadRanking("junJie");
            displayRanking(1);
        }
        else if (groupName == "radZhanLi")
        {
            if (_loadRankingZhanLiData == null) loadRanking("zhanLi");
            displayRanking(2);
        }
        else if (groupName == "radChengJiu")
        {
            if (_loadRankingChengJiuData == null) loadRanking("chengJiu");
            displayRanking(3);
        }
        else if (groupName == "radTaoFa")
        {
            if (_loadRankingTaoFaData == null) loadRanking("taoFa");
            displayRanking(4);
        }
        return false;
    }

    public override bool onListItemPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        return false;
    }

    public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        string groupName = componentGroup._groupName;
        string compName = component._name;
        Rect rect = component._rect;
        // GUI.color is global Unity state, so it is saved here and restored after the black labels
        // are drawn.
        _oldColor = GUI.color;
        if (groupName == "paiHangA")
        {
            if (compName == "upBg")
            {
                Texture2D t2d;
                // The taoFa tab uses the second header texture and every other tab uses the first.
                if (_selectedIndex == 4) t2d = component._texture2DList[1];
                else t2d = component._texture2DList[0];
                GUI.DrawTexture(rect, t2d);
                return true;
            }
            else if (compName == "downBg")
            {
                Texture2D t2d;
                if (_selectedIndex == 4) t2d = component._texture2DList[1];
                else t2d = component._texture2DList[0];
                GUI.DrawTexture(rect, t2d);
                return true;
            }

            // The player's own row is read from the local Inventory, not from the server list, so
            // it is filled even when the player is not in the list.
            GUI.color = Color.black;
            Inventory inventory = Inventory.mainInstance;
            if (_selectedIndex == 4)
            {
                //用户自己的排名
                if (compName == "num")
                {
                    // Shows _rankingNum only when the player's entry was found; otherwise it shows
                    // text resource 49 of the Extra group.
                    GUI.Label(rect, _myRankingTaoFaData != null ? _rankingNum.ToString() : TextResLang.get(GameConfig.TextResGroupEnum.Extra, 49));
                }
                else if (compName == "charName")
                {
                    // The taoFa list rows apply the same 30-pixel shift to charName.
                    rect.x += 30;
                    GUI.Label(rect, inventory.playerName);
                }
                else if (compName == "winPercent")
                {
                    int sumVersusCount = inventory.totalVersusCount + inventory.totalVersusByCount;
                    // Integer percentage over battles counted in both directions; for example, 7
                    // wins out of 9 gives 700 / 9 = 77%, and zero battles gives 0% without
                    // dividing.
                    int winPercent = sumVersusCount > 0 ? (inventory.totalVersusWinCount + inventory.totalVersusByWinCount) * 100 / sumVersusCount : 0;
                    GUI.Label(rect, winPercent.ToString() + "%");
                }
                else if (compName == "sumVersusCount")
                {
                    int sumVeresusCount = inventory.totalVersusCount + inventory.totalVersusByCount;
                    GUI.Label(rect, sumVeresusCount.ToString());
                }
                else if (compName == "zhanLi")
                {
                    // The taoFa list rows apply the same 10-pixel left shift to the zhanLi column.
                    rect.x -= 10;
                    GUI.Label(rect, inventory.totalZhanLi.ToString());
                }
            }
            else
            {
                //用户自己的排名
                if (compName == "num")
                {
                    GUI.Label(rect, _myRankingData != null ? _rankingNum.ToString() : TextResLang.get(GameConfig.TextResGroupEnum.Extra, 49));
                }
                else if (compName == "charName")
                {
                    GUI.Label(rect, inventory.playerName);
                }
                else if (compName == "level")
                {
                    GUI.Label(rect, inventory.kingLevel.ToString());
                }
                else if (compName == "junJie")
                {
                    GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.Rank, inventory.rank));
                }
                else if (compName == "chengJiu")
                {
                    GUI.Label(rect, inventory.totalAchievementPoint.ToString());
                }
                else if (compName == "zhanLi")
                {
                    GUI.Label(rect, inventory.totalZhanLi.ToString());
                }
            }
            GUI.color = _oldColor;
            return true;
        }
        else if (_selectedIndex == 4)
        {
            //道法战绩 服务器Pai Hang设定
            if (_displayRankingTaoFaData == null || _displayRankingTaoFaData._dataList.Count <= 1) return false;
            // Element 0 is never drawn as a row, so a list with one entry or fewer has nothing to
            // show and the method returns false.
            List<GameLoadRankingTaoFaInfoData.Data> list = _displayRankingTaoFaData._dataList;
            // The scroll row count is set again on every draw to one row per entry after element
            // 0.
            _scrollGroup._listItemDetail._curItemCount = list.Count - 1;
            // Row listItemIndex draws entry listItemIndex + 1; with 11 entries, rows 0 to 9 draw
            // entries 1 to 10, numbered 1 to 10.
            GameLoadRankingTaoFaInfoData.Data data = list[listItemIndex + 1];
            if (groupName == "paiHangScroll")
            {
                // Each row's rectangle is moved by its index times the group's per-item step.
                rect.x += listItemIndex * componentGroup._listItemDetail._nextItemDeltaX;
                rect.y += listItemIndex * componentGroup._listItemDetail._nextItemDeltaY;
                if (compName == "bgHasNextItem")
                {
                    // The connector background goes under every row but the last; with 11 entries,
                    // rows 0 to 8 get it and row 9 gets bgFinalItem instead.
                    if (listItemIndex < list.Count - 2)
                        GUIMain.Instance.drawScaleTexture(rect, component._texture2DList[1]);
                    return true;
                }
                else if (compName == "bgFinalItem")
                {
                    if (listItemIndex == list.Count - 2)
                        GUIMain.Instance.drawScaleTexture(rect, component._texture2DList[1]);
                    return true;
                }

                GUI.color = Color.black;
                if (compName == "num")
                {
                    GUI.Label(rect, (listItemIndex + 1).ToString());
                }
                else if (compName == "charName")
                {
                    rect.x += 30;
                    GUI.Label(rect, data._nickname);
                }
                else if (compName == "winPercent")
                {
                    // Same integer percentage as the own row, computed from the server entry's
                    // counts, with 0% when _sumVersusCount is zero.
                    GUI.Label(rect, (data._sumVersusCount > 0 ? (data._totalVersusWinCount + data._totalVersusByWinCount) * 100 / data._sumVersusCount : 0).ToString() + "%");
                }
                else if (compName == "sumVersusCount")
                {
                    GUI.Label(rect, data._sumVersusCount.ToString());
                }
                else if (compName == "zhanLi")
                {
                    rect.x -= 10;
                    GUI.Label(rect, data._totalZhanLi.ToString());
                }
                GUI.color = _oldColor;
                return true;
            }
        }
        else
        {
            //其它(level, 战力, 称号, 成就) 服务器Pai Hang设定
            if (_displayRankingData == null || _displayRankingData._dataList.Count <= 1) return false;
            // Same layout rules as the taoFa branch: element 0 is skipped, and row i draws entry i
            // + 1.
            List<GameLoadRankingInfoData.Data> list = _displayRankingData._dataList;
            _scrollGroup._listItemDetail._curItemCount = list.Count - 1;
            GameLoadRankingInfoData.Data data = list[listItemIndex + 1];
            if (groupName == "paiHangScroll")
            {
                rect.x += listItemIndex * componentGroup._listItemDetail._nextItemDeltaX;
                rect.y += listItemIndex * componentGroup._listItemDetail._nextItemDeltaY;
                if (compName == "bgHasNextItem")
                {
                    if (listItemIndex < list.Count - 2)
                        GUIMain.Instance.drawScaleTexture(rect, component._texture2DList[1]);
                    return true;
                }
                else if (compName == "bgFinalItem")
                {
                    if (listItemIndex == list.Count - 2)
                        GUIMain.Instance.drawScaleTexture(rect, component._texture2DList[1]);
                    return true;
                }

                GUI.color = Color.black;
                if (compName == "num")
                {
                    GUI.Label(rect, (listItemIndex + 1).ToString());
                }
                else if (compName == "charName")
                {
                    GUI.Label(rect, data._nickname);
                }
                else if (compName == "level")
                {
                    GUI.Label(rect, data._kingLevel.ToString());
                }
                else if (compName == "junJie")
                {
                    // The rank value is used as an index into the Rank text resource group to get
                    // its display name.
                    GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.Rank, data._rank));
                }
                else if (compName == "chengJiu")
                {
                    GUI.Label(rect, data._totalAchievementPoint.ToString());
                }
                else if (compName == "zhanLi")
                {
                    GUI.Label(rect, data._totalZhanLi.ToString());
                }
                GUI.color = _oldColor;
                return true;
            }
        }
        return false;
    }

    private void loadRanking(string rankingType)
    {
        // In offline mode no request is sent, so the caches stay null and every tab shows an empty
        // list.
        if (!GameConfig.OnlineMode) return;

        GameLoadRankingCmd cmd = new GameLoadRankingCmd();
        cmd._rankingType = rankingType;
        GameConnectionEvent.Instance.excuteCmd(cmd);
    }

    /// <summary>
    /// Stores the reply in the cache for its type, and an unknown type stores nothing; the selected
    /// tab is then redisplayed, which picks up the new data only if it belongs to that tab.
    /// </summary>
    private void loadRanking(bool result, string rankingType, GameLoadRankingInfoData rankingData, GameLoadRankingTaoFaInfoData rankingTaoFaData)
    {
        if (rankingType == "level") _loadRankingLevelData = rankingData;
        else if (rankingType == "junJie") _loadRankingJunJieData = rankingData;
        else if (rankingType == "zhanLi") _loadRankingZhanLiData = rankingData;
        else if (rankingType == "chengJiu") _loadRankingChengJiuData = rankingData;
        else if (rankingType == "taoFa") _loadRankingTaoFaData = rankingTaoFaData;

        displayRanking(_selectedIndex);
    }

    /// <summary>
    /// Resets the scroll position, points the display field for the given index at its cache, sets
    /// the row count and looks up the player's rank; index values outside 0 to 4 leave both display
    /// fields null.
    /// </summary>
    private void displayRanking(int index)
    {
        GUIMain.Instance.resetScrollPos(_scrollGroup);
        _displayRankingData = null;
        _displayRankingTaoFaData = null;
        switch (index)
        {
            case 0:
                _displayRankingData = _loadRankingLevelData;
                break;
            case 1:
                _displayRankingData = _loadRankingJunJieData;
                break;
            case 2:
                _displayRankingData = _loadRankingZhanLiData;
                break;
            case 3:
                _displayRankingData = _loadRankingChengJiuData;
                break;
            case 4:
                _displayRankingTaoFaData = _loadRankingTaoFaData;
                break;
            default:
                _displayRankingData = null;
                _displayRankingTaoFaData = null;
                break;
        }
        // Row count and own-rank state are cleared first, so a null cache leaves an empty list and
        // the fallback own-rank text.
        _scrollGroup._listItemDetail._curItemCount = 0;
        _myRankingData = null;
        _myRankingTaoFaData = null;
        _rankingNum = 0;
        if (_displayRankingData != null)
        {
            List<GameLoadRankingInfoData.Data> list = _displayRankingData._dataList;
            _scrollGroup._listItemDetail._curItemCount = list.Count - 1;
            for (int i = 0; i < list.Count; i++)
            {
                GameLoadRankingInfoData.Data data = list[i];
                // Element 0 is a header: a non-zero _id there is taken directly as the player's
                // rank, but the scan goes on and a later matching row overrides it.
                if (i == 0)
                {
                    if (data._id != 0)
                    {
                        _myRankingData = data;
                        _rankingNum = data._id;
                    }
                }
                else
                {
                    // Ids are compared as strings with Inventory.playerUniqueId; a match at index
                    // 3 gives rank 3, the same number the scroll list prints for that row.
                    if (data._id.ToString() == Inventory.mainInstance.playerUniqueId)
                    {
                        _myRankingData = data;
                        _rankingNum = i;
                        break;
                    }
                }
            }
        }
        else if (_displayRankingTaoFaData != null)
        {
            List<GameLoadRankingTaoFaInfoData.Data> list = _displayRankingTaoFaData._dataList;
            _scrollGroup._listItemDetail._curItemCount = list.Count - 1;
            for (int i = 0; i < list.Count; i++)
            {
                GameLoadRankingTaoFaInfoData.Data data = list[i];
                if (i == 0)
                {
                    if (data._id != 0)
                    {
                        _myRankingTaoFaData = data;
                        _rankingNum = data._id;
                    }
                }
                else
                {
                    if (data._id.ToString() == Inventory.mainInstance.playerUniqueId)
                    {
                        _myRankingTaoFaData = data;
                        _rankingNum = i;
                        break;
                    }
                }
            }
        }
        _selectedIndex = index;
    }
}
