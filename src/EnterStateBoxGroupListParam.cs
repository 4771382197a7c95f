using System.Collections.Generic;

public class EnterStateBoxGroupListParam : EnterStateParam
{
    public string _backToStateHandler;
    public GUIShangChengStateHandler.ItemmallSlot _itemmallSlot;
    public List<ItemCharSupporterInfo> _boxGroupList;
    public GameConnectionEvent.OnBuyItemmallDelegate _buyItemmallResultCallBack;
    public GUIPopupEggListStateHandler.BuyItemmallDelegate _buyItemmallDegate;
}
