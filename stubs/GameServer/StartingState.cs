// A new player's starting state.
using System.Collections.Generic;

namespace GameServer
{
    public static class StartingState
    {
        public static readonly string[] CharColumns = { "id", "charInfoId", "kingdomNameId", "quality", "level", "exp", "str", "vit", "dex", "lead",
            "hpMax", "mpMax", "spMax", "phyAtk", "phyDef", "critical", "atkSpeed", "moveSpeed", "orderSpeed",
            "equipUID1", "equipUID2", "equipUID3", "equipUID4", "equipUID5" };
        public static readonly string[] SupporterColumns = { "id", "charInfoId", "kingdomNameId", "quality", "equipUID1", "equipUID2" };
        public static readonly string[] ItemColumns = { "id", "itemInfoId", "qty", "quality", "minLevel", "rare", "modExp", "modLevel", "slotCount",
            "embedItemId1", "embedItemId2", "embedItemId3" };
        public static readonly string[] StageProgressColumns = { "id", "stageInfoId", "playCount", "quickPlayCount", "winCount", "bestClearTime",
            "bestKoCount", "bestChainCount", "resetStageAvailableTime" };

        public static Player NewPlayer(string id, string username, string nickname, int bypassId)
        {
            var p = new Player { Id = id, BypassId = bypassId };
            p.Info = new Dictionary<string, object>
            {
                ["id"] = id, ["username"] = username, ["nickname"] = nickname, ["newCreatePlayer"] = "1", ["kingdomNameId"] = "0",
                ["fame"] = "0", ["rank"] = "0", ["kingLevel"] = "1", ["exp"] = "0", ["cash"] = "1000", ["goldCoin"] = "0",
                ["battleEnergy"] = "30", ["maxBattleEnergy"] = "30", ["versusEnergy"] = "10", ["maxVersusEnergy"] = "10",
                ["salaryTaken"] = "0", ["takeSalaryAvailableTime"] = "0", ["lastGenBattleEnergyTime"] = "0", ["lastGenVersusEnergyTime"] = "0",
                ["charGetCount"] = "0", ["maxCharLevel"] = "1", ["battleWinCount"] = "0", ["totalKoCount"] = "0", ["maxChainCount"] = "0",
                ["maxDamage"] = "0", ["battleCharUID1"] = "0", ["battleCharUID2"] = "0", ["battleCharUID3"] = "0", ["battleSupportCharUID1"] = "0",
                ["battleItemID1"] = "0", ["battleItemID2"] = "0", ["battleItemID3"] = "0", ["versusCharUID1"] = "0", ["versusCharUID2"] = "0",
                ["versusCharUID3"] = "0", ["versusSupportCharUID1"] = "0", ["tutorFlag"] = "0", ["invSize"] = "50", ["totalZhanLi"] = "0",
                ["msgFlag"] = "0", ["totalVersusCount"] = "0", ["totalVersusWinCount"] = "0", ["totalVersusWinCash"] = "0",
                ["totalVersusWinFame"] = "0", ["totalVersusByCount"] = "0", ["totalVersusByWinCount"] = "0", ["totalVersusByLoseCash"] = "0",
                ["totalVersusByLoseFame"] = "0", ["canGotDayLoginGiftFlag"] = "1", ["dayLoginStartDate"] = System.DateTime.UtcNow.ToString("yyyy-MM-dd"),
                ["gotDayLoginGiftCount"] = "0", ["canGotPayDayLoginGiftFlag"] = "0", ["gotPayDayLoginGiftCount"] = "0",
                ["totalAchievementPoint"] = "0", ["allyPoint"] = "0", ["lastBackingAllyCount"] = "0", ["lastBackingNonAllyCount"] = "0",
                ["lastBackingAllyPoint"] = "0",
            };
            return p;
        }
    }
}
