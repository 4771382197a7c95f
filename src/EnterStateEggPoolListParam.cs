using System.Collections.Generic;

public class EnterStateEggPoolListParam : EnterStateParam
{
    public string _backToStateHandler;
    public GUIShangChengStateHandler.ItemmallSlot _itemmallSlot;
    public List<ItemCharSupporterInfo> _eggPoolList;
    public GameConnectionEvent.OnBuyItemmallDelegate _buyItemmallResultCallBack;
    public GUIPopupEggListStateHandler.BuyItemmallDelegate _buyItemmallDegate;
}
