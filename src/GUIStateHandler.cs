/*
 * Defines the state machine behind these GUI pages. Each GUIStateHandler is a MonoBehaviour that
 * can be a state and can also hold a current child state in _curStateHandler, passing button, list
 * and draw events down to it. updateState switches that child: it leaves the old one, shows the
 * new one's component group by name, and enters it with an optional EnterStateParam subclass
 * carrying data. attachComponentTo creates handlers on demand and runs init only when it first
 * creates one.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base for the data passed into enterState. Receivers cast it to the subclass they expect, and it
/// is null when updateState gets no param.
/// </summary>
public abstract class EnterStateParam
{
    protected EnterStateParam()
    {
    }
}

public class EnterStateStringParam : EnterStateParam
{
    public string _stringParam;
}

public class EnterStateInvItemDataParam : EnterStateParam
{
    public InvItemData _invItemData;
}

public class EnterStateCharAttribParam : EnterStateParam
{
    public CharAttrib _charAttrib;
}

public class EnterStateSupporterAttribParam : EnterStateParam
{
    public SupporterAttrib _supporterAttrib;
}

public class EnterStateItemCharSupporterInfoParam : EnterStateParam
{
    public ItemCharSupporterInfo _itemCharSupporterInfo;
}

public class EnterStateZhuangBeiParam : EnterStateParam
{
    public ItemCharSupporterInfo _selectedItemCharSupporterInfo;
    public string _action;
}

public class EnterStateFilterQiangFaParam : EnterStateParam
{
    public string _stringParam;
    public bool _isFilterUpQuality;
    public bool _isFilterUpLevel;
    public bool _isFilterXiangQian;
    public bool _isFilterBaoZhu;
    public InvItemSubClass _isFilterApplyItemSubClass;
}

public class EnterStateJiSiParam : EnterStateParam
{
    public bool _filterByUpQuality;
    public bool _filterByEmbed;
    public int _requireJiSiCardCount;
    public ItemCharSupporterInfo _itemCharSupporterInfo;
    public List<ItemCharSupporterInfo> _jiSiSelectedList;
}

public class EnterFromGUIStateParam : EnterStateParam
{
    public GUIStateHandler _stateHandler;
}

public class EnterStateEggPoolListParam : EnterStateParam
{
    public string _backToStateHandler;
    public GUIShangChengStateHandler.ItemmallSlot _itemmallSlot;
    public List<ItemCharSupporterInfo> _eggPoolList;
    public GameConnectionEvent.OnBuyItemmallDelegate _buyItemmallResultCallBack;
    public GUIPopupEggListStateHandler.BuyItemmallDelegate _buyItemmallDegate;
}

public class EnterStateBoxGroupListParam : EnterStateParam
{
    public string _backToStateHandler;
    public GUIShangChengStateHandler.ItemmallSlot _itemmallSlot;
    public List<ItemCharSupporterInfo> _boxGroupList;
    public GameConnectionEvent.OnBuyItemmallDelegate _buyItemmallResultCallBack;
    public GUIPopupEggListStateHandler.BuyItemmallDelegate _buyItemmallDegate;
}

public class GUIStateHandler : MonoBehaviour
{
    protected GUIStateHandler _curStateHandler;

    public GUIStateHandler CurStateHandler
    {
        get { return _curStateHandler; }
    }

    public virtual void init()
    {
    }

    public virtual string getName()
    {
        return "Default";
    }

    public virtual void enterState(EnterStateParam param)
    {
    }

    public virtual void leaveState()
    {
    }

    public virtual bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        // Without a current child this returns false. With one, it returns whatever the child
        // returns, and the child may pass the event further down in turn.
        if (_curStateHandler != null && _curStateHandler.onButtonPressed(componentGroup, listItemIndex, component) == true)
        {
            return true;
        }

        return false;
    }

    public virtual bool onListItemPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        if (_curStateHandler != null && _curStateHandler.onListItemPressed(componentGroup, listItemIndex, component) == true)
        {
            return true;
        }

        return false;
    }

    public virtual bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
    {
        if (_curStateHandler != null && _curStateHandler.onDummyDrawComponent(componentGroup, listItemIndex, component) == true)
        {
            return true;
        }

        return false;
    }

    public virtual void updateState(GUIStateHandler stateHandler, EnterStateParam param = null)
    {
        // A null target is ignored; the current state is neither left nor replaced.
        if (stateHandler == null)
        {
            return;
        }

        // Passing the handler that is already current makes it leave and then re-enter.
        if (_curStateHandler != null)
        {
            _curStateHandler.leaveState();
        }

        // The new handler becomes current before enterState runs. So a handler that calls
        // updateState again from its own enterState, as the start page does, leaves itself rather
        // than the previous state.
        _curStateHandler = stateHandler;

        // getName picks which component group becomes visible, which ties each handler to its
        // layout group by name.
        GUIMain.Instance.setVisibleComponentGroup(_curStateHandler.getName());

        _curStateHandler.enterState(param);
    }

    public void initGUIStateHandler()
    {
        // GetComponentsInChildren returns this GameObject's own handlers as well as those on
        // active children. The loop inits them in the reverse of the returned order.
        GUIStateHandler[] handlerList = gameObject.GetComponentsInChildren<GUIStateHandler>();
        for (int i = handlerList.Length - 1; i >= 0; --i)
        {
            GUIStateHandler currChild = handlerList[i] as GUIStateHandler;
            currChild.init();
        }
    }

    public static T attachComponentTo<T>(GameObject gameObject) where T : Component
    {
        if (gameObject != null)
        {
            // An existing component is returned without init, so each handler gets init here only
            // once, when it is created. Handlers that were already present get it from
            // initGUIStateHandler instead.
            T component = gameObject.GetComponent<T>();
            if (component != null)
            {
                return component;
            }

            component = gameObject.AddComponent<T>();

            if (component is GUIStateHandler)
            {
                (component as GUIStateHandler).init();
            }

            return component;
        }

        // A null GameObject yields null, and updateState ignores a null handler.
        return null;
    }
}
