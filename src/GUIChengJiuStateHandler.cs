using System.Collections.Generic;
using UnityEngine;

public class GUIChengJiuStateHandler : GUIStateHandler
{
	public class ListAchievementQuestData
	{
		public GameAchievementQuestData.Data _questData;
		public ItemCharSupporterInfo _itemCharSupporterInfo;
	}

	public override string getName()
	{
		return "ChengJiu";
	}
}
