/*
 * Runs a two-week daily login gift screen with a free track and a paid track, and lets the player
 * claim the next day's reward on either one. init fills one reward list per track, either through
 * a server command or through the offline loader's callback, and both lists are filled by
 * getGiftListResult. enterState subscribes the network, validation and item mall event handlers,
 * and leaveState removes them. While the state is active, onDummyDrawComponent draws a 14-cell
 * grid from whichever list changeMode has made current. Claim buttons send a request for day
 * "claimed count + 1", and the reply handlers show the outcome as popups. Update retries a failed
 * paid-order validation after a delay and shows a waiting popup while the item mall reports a
 * pending purchase.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GUIGiftStateHandler : GUIStateHandler, PopupHandler {
    /// <summary>
    /// Selects which track is shown. It decides the list the grid reads, the Inventory counters
    /// that the ticks, arrows and buttons compare against, and which claim request getGift sends.
    /// </summary>
    public enum Mode {
        DAY_LOGIN_GIFT,
        PAY_DAY_LOGIN_GIFT,
    }

    /// <summary>
    /// The gold coin cost of one paid-track claim. getPayDayLoginGift checks the balance against
    /// it, and the "price" component draws it as the label, so both stay in step.
    /// </summary>
    public const int PAY_GOLDCOIN = 15;

    /// <summary>
    /// The first and last day of the 14-day window, together with the display string built from
    /// them in init.
    /// </summary>
    private DateTime _startDate;
    private DateTime _endDate;
    private string _formatedDayLoginDate;

    /// <summary>
    /// The 1-based grid day that is currently highlighted (1..14). A value of 0 highlights no cell,
    /// which happens when both the claimed count and the claim flag are 0.
    /// </summary>
    private int _selectDay;
    /// <summary>
    /// Holds the same object as either _dayLoginGiftList or _payDayLoginGiftList, and is never a
    /// copy. A reply that clears and refills the current list therefore shows up in the grid
    /// without another changeMode call.
    /// </summary>
    private List<ListItemCharSupporterResourceInfo> _displayDayLoginGiftList;
    private List<ListItemCharSupporterResourceInfo> _dayLoginGiftList;
    private List<ListItemCharSupporterResourceInfo> _payDayLoginGiftList;

    private GuiTextureFont _guiTextureFont;
    private Mode _selectedMode;
    private ItemMallManager _itemmallManager;

    /// <summary>
    /// Set while the waiting popup is on screen, so Update adds that popup once per pending
    /// purchase and removes it once.
    /// </summary>
    private bool _purchasing;
    /// <summary>
    /// The order GUID of a validation that is waiting to be retried. Null means no retry is
    /// scheduled. _retryValidateTime holds the realtimeSinceStartup value after which Update sends
    /// the retry.
    /// </summary>
    private string _retryValidateOrderGuid;
    private int _validateCount;
    private float _retryValidateTime;

    private GUIMain.GUIComponentGroup _giftOptionBtnGroup;
    private GUIMain.GUIComponent _radLogin;
    private GUIMain.GUIComponent _radCharge;

    /// <summary>
    /// Caps the number of retries after a failed validation. With 2, a validation is sent up to
    /// three times in all: the first request plus two retries.
    /// </summary>
    private int MAX_VALIDATE_COUNT = 2;
    private float RETRY_VALIDATE_DELAY_TIME = 5.0f;

    /// <summary>
    /// One day's reward as the grid and popups use it. getGiftListResult sets at most one of _cash,
    /// _fame, _goldcoin or _exp to _qty. For an item, char or supporter it sets
    /// _itemCharSupporterInfo instead.
    /// </summary>
    public class ListItemCharSupporterResourceInfo {
        public int _day;
        public int _fame;
        public int _exp;
        public int _goldcoin;
        public int _cash;
        public int _qty;
        public ItemCharSupporterInfo _itemCharSupporterInfo;
    }

    /// <summary>
    /// Must run before enterState. It creates both lists and the date text, fetches both reward
    /// lists, and looks up the radio buttons that enterState and the draw code use.
    /// </summary>
    public override void init() {
        _itemmallManager = ItemMallManager.Instance;

        _dayLoginGiftList = new List<ListItemCharSupporterResourceInfo>();
        _payDayLoginGiftList = new List<ListItemCharSupporterResourceInfo>();

        // Offline, the start date is reset first, so the value read on the next line is the one
        // OfflineManager just wrote.
        if( ! GameConfig.OnlineMode ){
            OfflineManager.Instance.resetDayLoginStartDate();
        }
        _startDate = Convert.ToDateTime(Inventory.mainInstance.dayLoginStartDate);
        // Adding 13 days gives a 14-day inclusive window. For example, a start on a Monday gives
        // an end on the Sunday of the following week.
        _endDate = _startDate.AddDays( 13 );

        // The weekday names come from Extra text entries 60 + DayOfWeek, where Sunday is 0 and
        // Saturday is 6, so entries 60..66 are used. Entry 58 is the format string that takes the
        // start date, the start weekday, the end date and the end weekday, in that order.
        _formatedDayLoginDate = string.Format( TextResLang.get(GameConfig.TextResGroupEnum.Extra, 58), _startDate.ToString("yyyy-MM-dd"), TextResLang.get(GameConfig.TextResGroupEnum.Extra, 60 + (int)_startDate.DayOfWeek), _endDate.ToString("yyyy-MM-dd"), TextResLang.get(GameConfig.TextResGroupEnum.Extra, 60 + (int)_endDate.DayOfWeek) );
        _guiTextureFont = GUIMainEventHandler.Instance.getGUITextureFont("fontCardNum");

        // The free track is the default when enterState gets no parameter.
        _selectedMode = Mode.DAY_LOGIN_GIFT;

        // Online, these calls only send commands. The lists stay empty until the reply events
        // arrive, and those are subscribed only in enterState. Offline, the loader calls the
        // result methods directly.
        getDayLoginGiftList();
        getPayDayLoginGiftList();

        _giftOptionBtnGroup = GUIMain.Instance.getGUIComponentGroup( "giftOptionBtn" );
        _radLogin = GUIMain.Instance.getGUIComponent( _giftOptionBtnGroup, "radLogin" );
        _radCharge = GUIMain.Instance.getGUIComponent( _giftOptionBtnGroup, "radCharge" );
    }

    public override string getName() {
        return "Gift"; 
    }

    /// <summary>
    /// Adds the handlers when flag is true and removes the same set when it is false. enterState
    /// and leaveState must stay paired, or handlers pile up and each reply is handled more than
    /// once. Offline it does nothing, because offline results arrive through the callbacks passed
    /// to OfflineManager.
    /// </summary>
    private void setGameConnectionEventHandler( bool flag ) {
        if ( ! GameConfig.OnlineMode ) {
            return;    
        }

        if ( flag ) {
            GameConnection.getDayLoginGiftListEvent += getDayLoginGiftListResult;
            GameConnection.getPayDayLoginGiftListEvent += getPayDayLoginGiftListResult;
            GameConnection.order360PayDayLoginGiftEvent += order360PayDayLoginGiftResult;

            // The GameConnectionEvent handlers are attached or detached only when that singleton
            // exists. The static GameConnection and ItemMallManager events are always handled.
            if ( GameConnectionEvent.Instance != null ) {
                GameConnectionEvent.Instance.getDayLoginGiftEvent += getDayLoginGiftResult;
                GameConnectionEvent.Instance.getPayDayLoginGiftEvent += getPayDayLoginGiftResult;
                GameConnectionEvent.Instance.validatePayDayLoginGiftEvent += validate36OrderProductResult;
            }

            ItemMallManager.requestOrderProductEvent += requestOrderProduct;
            ItemMallManager.requestValidateOrderProductEvent += requestValidateOrderProduct;
        } else {
            GameConnection.getDayLoginGiftListEvent -= getDayLoginGiftListResult;
            GameConnection.getPayDayLoginGiftListEvent -= getPayDayLoginGiftListResult;
            GameConnection.order360PayDayLoginGiftEvent -= order360PayDayLoginGiftResult;

            if ( GameConnectionEvent.Instance != null ) {
                GameConnectionEvent.Instance.getDayLoginGiftEvent -= getDayLoginGiftResult;
                GameConnectionEvent.Instance.getPayDayLoginGiftEvent -= getPayDayLoginGiftResult;
                GameConnectionEvent.Instance.validatePayDayLoginGiftEvent -= validate36OrderProductResult;
            }

            ItemMallManager.requestOrderProductEvent -= requestOrderProduct;
            ItemMallManager.requestValidateOrderProductEvent -= requestValidateOrderProduct;
        }
    }

    /// <summary>
    /// Event handlers are attached before changeMode, so replies to requests sent from here on are
    /// received.
    /// </summary>
    public override void enterState(EnterStateParam param) {
        setGameConnectionEventHandler( true );

        // The string parameter fixes the track. "DayLogin" shows only the free radio and selects
        // it. "PayDayLogin" shows only the paid radio. Any other string hides both radios and
        // falls to the paid track. A null parameter keeps the current mode and radio visibility.
        if ( param != null ) {
            EnterStateStringParam tParam = (EnterStateStringParam)param;
            _radLogin._visible = ( tParam._stringParam == "DayLogin" );
            _radCharge._visible = ( tParam._stringParam == "PayDayLogin" );
            _selectedMode = ( _radLogin._visible ) ? Mode.DAY_LOGIN_GIFT : Mode.PAY_DAY_LOGIN_GIFT;
            _giftOptionBtnGroup._selectedComponentIndex = ( _radLogin._visible ) ? 0 : 1;
        }
        changeMode( _selectedMode );
    }

    public override void leaveState() {
        setGameConnectionEventHandler( false );
    }
	
	/// <summary>
	/// Every popup reports as handled. Only OK on the "chargeGoldcoin" popup, raised when the
	/// balance is below PAY_GOLDCOIN, acts: it switches to the shop state and tells it to open on
	/// "chargeGoldcoin".
	/// </summary>
	public bool onPopupButtonPressed(string popupId, PopupButtonType buttonType) {
        if ( popupId == "chargeGoldcoin" ) {
            if ( buttonType == PopupButtonType.OK ) {
                GUIStateHandler nextState = GUIStateHandler.attachComponentTo<GUIShangChengStateHandler>( this.gameObject );
                EnterStateStringParam param = new EnterStateStringParam();
                param._stringParam = "chargeGoldcoin";
                GUIMainEventHandler.Instance.updateState( nextState, param );
            }
            return true;
        }
        return true;
    }

    /// <summary>
    /// Returns true for the components it acts on and false otherwise. Both claim buttons go
    /// through getGift, which sends the request that matches the current mode.
    /// </summary>
    public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component) {
        string groupName = componentGroup._groupName;
        string name = component._name;

        if ( groupName == "giftOptionBtn" ) {
            if ( name == "radLogin" ) {
                changeMode( Mode.DAY_LOGIN_GIFT );
                return true;
            } else if ( name == "radCharge" ) {
                changeMode( Mode.PAY_DAY_LOGIN_GIFT );
                return true;
            }
        } else if ( groupName == "giftLogin" ) {
            if ( name == "btnBack" ) {
                GUIStateHandler nextState = GUIStateHandler.attachComponentTo<GUIMainStateHandler>( this.gameObject );
                GUIMainEventHandler.Instance.updateState( nextState, null );
                return true;
            } else if ( name == "btnGetGift" || name == "btnPayGift" ) {
                getGift();
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Draws the custom parts of the gift screen. Every grid loop uses the same layout: 2 rows of 7
    /// cells, 106 px apart across and 140 px apart down. Day = row * 7 + col + 1, so row 0, col 0
    /// is day 1 and row 1, col 6 is day 14. Returning true marks a component as drawn here.
    /// </summary>
    public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component) {
        string groupName = componentGroup._groupName;
        string name = component._name;

        Rect rect = component._rect;

        if ( groupName == "giftLogin" ) {
            if ( name == "startDate" ) {
                GUI.Label( rect, _formatedDayLoginDate, GUIMain._middleCenterLabel );
                return true;
            } else if ( name == "day" ) {
                Rect labelRect = rect;
                for ( int row = 0; row < 2; row ++ ) {
                    for ( int col = 0; col < 7; col ++ ) {
                        // Extra text entry 59 is a format string for the day number of each cell.
                        GUI.Label( labelRect, string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Extra,59), row * 7 + ( col + 1 )), GUIMain._middleCenterLabel );
                        labelRect.x += 106;
                    }
                    labelRect.x = rect.x;
                    labelRect.y += 140;
                }
                return true;
            } else if ( name == "icon" ) {
                Rect accessRect = rect;

                for ( int row = 0; row < 2; row ++ ) {
                    for ( int col = 0; col < 7; col ++ ) {
                        int day = row * 7 + ( col + 1 );
                        
                        // The first click on a cell selects that day. A second click on the
                        // already selected day opens the card popup, but only when the reward is
                        // an item, char or supporter and the list has an entry at that position.
                        if ( GUIMain.Instance.drawDummyButton( accessRect ) ) {
                            if ( _selectDay == day ) {
                                // The list is read by position (day - 1), not by the entry's _day.
                                // The Count check skips days the list doesn't reach, which
                                // includes the whole grid before the list reply has arrived.
                                if ( _displayDayLoginGiftList.Count >= day && _displayDayLoginGiftList[day-1]._itemCharSupporterInfo != null ) {
                                    GUIPopupCardStateHandler.Instance.display( _displayDayLoginGiftList[day-1]._itemCharSupporterInfo, false );
                                }
                            } else {
                                _selectDay = day;
                            }
                        }
   
                        GUI.DrawTexture( accessRect, component._texture2DList[0] );
                        if ( _displayDayLoginGiftList.Count >= day ) {
                            // BeginGroup makes the rects below relative to the cell's top-left
                            // corner. That is why they use small fixed offsets, and why EndGroup
                            // must follow before the next cell.
                            GUI.BeginGroup( accessRect );

                            Rect giftIconRect = accessRect;
                            giftIconRect.x = 2.0f;
                            giftIconRect.y = 2.0f;
                            giftIconRect.width = 62;
                            giftIconRect.height = 62;

                            ListItemCharSupporterResourceInfo listItemInfo = _displayDayLoginGiftList[day-1];
                            if ( listItemInfo._itemCharSupporterInfo != null ) {
                                GUI.DrawTexture( giftIconRect, listItemInfo._itemCharSupporterInfo.getDisplayIcon() );

                                Rect qualityRareRect = giftIconRect;
                                if ( listItemInfo._itemCharSupporterInfo.canDisplayQuality() ) {
                                    qualityRareRect.x = 0;
                                    qualityRareRect.y = 47;
                                    qualityRareRect.width = 27;
                                    qualityRareRect.height = 24;
                                    // The loop bound is inclusive, so getQuality() + 1 marks are
                                    // drawn, each 11 px apart. For example, quality 2 draws marks
                                    // at x = 0, 11 and 22.
                                    for ( int q=0; q <= listItemInfo._itemCharSupporterInfo.getQuality(); q++ ) {
                                        qualityRareRect.x = q * 11;
                                        GUI.DrawTexture( qualityRareRect, component._texture2DList[6] );
                                    }
                                }
                                if ( listItemInfo._itemCharSupporterInfo.canDisplayRare() ) {
                                    qualityRareRect.x = 25;
                                    qualityRareRect.y = 0;
                                    qualityRareRect.width = 48;
                                    qualityRareRect.height = 28;
                                    int rare = listItemInfo._itemCharSupporterInfo.getRare();
                                    // Rarity textures start at index 7, so rare value r uses
                                    // texture 7 + r.
                                    GUI.DrawTexture( qualityRareRect, component._texture2DList[7+rare] );
                                }
                            } else if ( listItemInfo._cash > 0 ) {
                                giftIconRect.x = 22;
                                giftIconRect.y = 14;
                                giftIconRect.width = 24;
                                giftIconRect.height = 24;
                                GUI.DrawTexture( giftIconRect, component._texture2DList[3] );
                            } else if ( listItemInfo._fame > 0 ) {
                                giftIconRect.x = 8;
                                giftIconRect.y = 11;
                                giftIconRect.width = 52;
                                giftIconRect.height = 30;
                                GUI.DrawTexture( giftIconRect, component._texture2DList[5] );
                            } else if ( listItemInfo._goldcoin > 0 ) {
                                giftIconRect.x = 19;
                                giftIconRect.y = 15;
                                giftIconRect.width = 31;
                                giftIconRect.height = 22;
                                GUI.DrawTexture( giftIconRect, component._texture2DList[2] );
                            } else if ( listItemInfo._exp > 0 ) {
                                giftIconRect.x = 8;
                                giftIconRect.y = 11;
                                giftIconRect.width = 52;
                                giftIconRect.height = 35;
                                GUI.DrawTexture( giftIconRect, component._texture2DList[4] );
                            }

                            // The count is drawn only for quantities above 1, using the texture
                            // font loaded in init.
                            if ( listItemInfo._qty > 1 ) {
                                giftIconRect.x = 0;
                                giftIconRect.y = 44;
                                giftIconRect.width = 65;
                                giftIconRect.height = 26;
                                _guiTextureFont.drawString( giftIconRect, listItemInfo._qty.ToString(), 1.0f, 1.0f, TextAnchor.MiddleCenter );
                            }

                            GUI.EndGroup();
                        }
 
                        // The highlight is drawn last, so it sits on top of the cell and its icon.
                        if ( day == _selectDay ) {
                            GUI.DrawTexture( accessRect, component._texture2DList[1] );
                        }

                        accessRect.x += 106;
                    }
                    accessRect.x = rect.x;
                    accessRect.y += 140;
                }

                return true;
            } else if ( name == "arrow" ) {
                Rect tickRect = rect;
                bool breakLoop = false;
                for ( int row = 0; row < 2; row ++ ) {
                    for ( int col = 0; col < 6; col ++ ) {
                        int day = row * 7 + ( col + 1 );
                        if ( _selectedMode == Mode.DAY_LOGIN_GIFT ) {
                            if ( day < Inventory.mainInstance.gotDayLoginGiftCount + Inventory.mainInstance.canGotDayLoginGiftFlag ) {
                                GUI.DrawTexture( tickRect, component._texture2DList[1] );
                            } else {
                                breakLoop = true;
                                break;
                            }
                        } else if ( _selectedMode == Mode.PAY_DAY_LOGIN_GIFT ) {
                            if ( day < Inventory.mainInstance.gotPayDayLoginGiftCount + Inventory.mainInstance.canGotPayDayLoginGiftFlag ) {
                                GUI.DrawTexture( tickRect, component._texture2DList[1] );
                            } else {
                                breakLoop = true;
                                break;
                            }
                        }
                        tickRect.x += 106;
                    }
                    if ( breakLoop ) {
                        break;
                    }

                    tickRect.x = rect.x;
                    tickRect.y += 140;
                }
                return true;
            } else if ( name == "tick" ) {
                Rect tickRect = rect;
                bool breakLoop = false;
                for ( int row = 0; row < 2; row ++ ) {
                    for ( int col = 0; col < 7; col ++ ) {
                        int day = row * 7 + ( col + 1 );
                        if ( _selectedMode == Mode.DAY_LOGIN_GIFT ) {
                            if ( day <= Inventory.mainInstance.gotDayLoginGiftCount ) {
                                GUI.DrawTexture( tickRect, component._texture2DList[1] );
                            } else {
                                breakLoop = true;
                                break;
                            }
                        } else if ( _selectedMode == Mode.PAY_DAY_LOGIN_GIFT ) {
                            if ( day <= Inventory.mainInstance.gotPayDayLoginGiftCount ) {
                                GUI.DrawTexture( tickRect, component._texture2DList[1] );
                            } else {
                                breakLoop = true;
                                break;
                            }
                        }
                        tickRect.x += 106;
                    }
                    if ( breakLoop ) {
                        break;
                    }
                    tickRect.x = rect.x;
                    tickRect.y += 140;
                }
                return true;
            } else if ( name == "gotGift" ) {
                if ( _selectedMode == Mode.DAY_LOGIN_GIFT ) {
                    if ( _selectDay <= Inventory.mainInstance.gotDayLoginGiftCount ) {
                        GUI.DrawTexture( rect, component._texture2DList[0] );
                    }
                } else if ( _selectedMode == Mode.PAY_DAY_LOGIN_GIFT ) {
                    if ( _selectDay <= Inventory.mainInstance.gotPayDayLoginGiftCount ) {
                        GUI.DrawTexture( rect, component._texture2DList[0] );
                    }
                }
                return true;
            } else if ( name == "btnGetGift" ) {
                if ( _selectedMode == Mode.DAY_LOGIN_GIFT ) {
                    if ( _selectDay == Inventory.mainInstance.gotDayLoginGiftCount + 1 && Inventory.mainInstance.canGotDayLoginGiftFlag > 0 ) {
                        GUIMain.Instance.drawNormalButton( componentGroup, listItemIndex, component );
                    }
                } 
                return true;
            } else if ( name == "btnPayGift" ) {
                if( _selectedMode == Mode.PAY_DAY_LOGIN_GIFT ) {
                    if ( _selectDay == Inventory.mainInstance.gotPayDayLoginGiftCount + 1 && Inventory.mainInstance.canGotPayDayLoginGiftFlag > 0 ) {
                        GUIMain.Instance.drawNormalButton( componentGroup, listItemIndex, component );
                    }
                } 
                return true;
            } else if ( name == "price" ) {
                if( _selectedMode == Mode.PAY_DAY_LOGIN_GIFT ) {

                    GUIMain.Instance.drawScaleTexture( rect, component._texture2DList[1] );  
                    rect.x += 5;
                    rect.x += 30;
                    GUI.Label( rect, PAY_GOLDCOIN.ToString(), GUIMain._middleCenterLabel );
                    rect.x -= 20;
                    rect.y += 25;
                    rect.width = component._texture2DList[3].width;
                    rect.height = component._texture2DList[3].height;
                    GUI.DrawTexture( rect, component._texture2DList[3] ); 
                }
                return true;
            }
        } else if ( groupName == "shangChengLogMsg" ) {

            // Item mall messages are drawn only on the paid track. Every component of this group
            // reports as drawn, so nothing else in it is drawn elsewhere.
            if ( name == "bg" ) {      
                if (_selectedMode == Mode.PAY_DAY_LOGIN_GIFT && _itemmallManager != null) {
                    Texture2D backgroundTexture = component._texture2DList[1];
                    _itemmallManager.DrawGUI(rect, backgroundTexture);
                }
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Online, the reply arrives later on getDayLoginGiftListEvent. Offline, the loader is handed
    /// getDayLoginGiftListResult as its callback.
    /// </summary>
    private void getDayLoginGiftList() {
        if ( GameConfig.OnlineMode ) {
            GameGetDayLoginGiftListCmd cmd = new GameGetDayLoginGiftListCmd();

            GameConnectionEvent.Instance.excuteCmd( cmd );
        } else {
            OfflineManager.Instance.ResourceLoader.getDayLoginGiftList( getDayLoginGiftListResult );
        }
    }

    private void getPayDayLoginGiftList() {
        if ( GameConfig.OnlineMode ) {
            GameGetPayDayLoginGiftListCmd cmd = new GameGetPayDayLoginGiftListCmd();

            GameConnectionEvent.Instance.excuteCmd( cmd );
        } else {
            OfflineManager.Instance.ResourceLoader.getPayDayLoginGiftList( getPayDayLoginGiftListResult );
        }
    }

    /// <summary>
    /// Sends the claim request for the current mode. The request always names the next day, not the
    /// selected one.
    /// </summary>
    private void getGift() {
        switch ( _selectedMode ) {
        case Mode.DAY_LOGIN_GIFT:
            getDayLoginGift();
            break;
        case Mode.PAY_DAY_LOGIN_GIFT:
            getPayDayLoginGift();
            break;
        }
    }

    private void getDayLoginGift() {
        if ( GameConfig.OnlineMode ) {
            GameGetDayLoginGiftCmd cmd = new GameGetDayLoginGiftCmd();

            // The server is asked for the day after the last claimed one. A claimed count of 0
            // therefore requests day 1.
            cmd._day = Inventory.mainInstance.gotDayLoginGiftCount + 1;

            GameConnectionEvent.Instance.excuteCmd( cmd );
        } else {
            OfflineManager.Instance.getDayLoginGift( Inventory.mainInstance.gotDayLoginGiftCount + 1, _dayLoginGiftList, getDayLoginGiftResult );
        }
    }

    private void getPayDayLoginGift() {
        // A balance below PAY_GOLDCOIN sends no request. Instead it opens the "chargeGoldcoin"
        // popup, whose OK leads to the shop through onPopupButtonPressed.
        if ( Inventory.mainInstance.goldcoin < PAY_GOLDCOIN ) {
            PopupInfo popProceedFailInfo = PopupInfo.Create( this, "chargeGoldcoin", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 44), 
                                                             PopupType.MANUAL_CANCEL,
                                                             PopupButtonType.OK,
                                                             PopupButtonType.CANCEL, 1.0f );
            GUIPopupStateHandler.Instance.addPopup( popProceedFailInfo );
            return;
        }

        if ( GameConfig.OnlineMode ) {
            GameGetPayDayLoginGiftCmd cmd = new GameGetPayDayLoginGiftCmd();

            cmd._day = Inventory.mainInstance.gotPayDayLoginGiftCount + 1;

            GameConnectionEvent.Instance.excuteCmd( cmd );
        } else {
            // Offline, the paid list is passed in so OfflineManager can pick the reward for that
            // day, and it reports back through getPayDayLoginGiftResult.
            OfflineManager.Instance.getPayDayLoginGift( Inventory.mainInstance.gotPayDayLoginGiftCount + 1, _payDayLoginGiftList, getPayDayLoginGiftResult );
        }
    }

    private void order360PayDayLoginGift() {
        if ( ! ItemMallManager.requestProductIdentifiers.Contains( Inventory.mainInstance.payDayLoginGiftProductIdentifier ) ) {
            ItemMallManager.requestProductTitle.Add( "paydaylogin" );
            ItemMallManager.requestProductIdentifiers.Add( Inventory.mainInstance.payDayLoginGiftProductIdentifier );
            ItemMallManager.requestProductIsConsumable.Add( false );
        }

        _itemmallManager.MsgRequestPurchase( Inventory.mainInstance.payDayLoginGiftProductIdentifier );
    }

    /// <summary>
    /// Rebuilds the given list in place. It is cleared first, so a failed reply leaves the list
    /// empty and the grid blank. Each data row becomes one entry. The resource type string chooses
    /// which field gets _qty, or builds an item, char or supporter view from its ID and quality.
    /// </summary>
    private void getGiftListResult( bool result, GameDayLoginGiftListData dayLoginGiftListData, List<ListItemCharSupporterResourceInfo> list ) {
        list.Clear();

        if ( result ) {
            foreach ( GameDayLoginGiftListData.Data tData in dayLoginGiftListData._dataList ) {
                ListItemCharSupporterResourceInfo listItemInfo = new ListItemCharSupporterResourceInfo();
                listItemInfo._day = tData._day;
                listItemInfo._qty = tData._qty;

                if ( tData._resourceType == "cash" ) {
                    listItemInfo._cash = tData._qty;
                } else if ( tData._resourceType == "fame" ) {
                    listItemInfo._fame = tData._qty;
                } else if ( tData._resourceType == "goldcoin" ) {
                    listItemInfo._goldcoin = tData._qty;
                } else if ( tData._resourceType == "exp" ) {
                    listItemInfo._exp = tData._qty;
                } else if ( tData._resourceType == "item" ) {
                    InvItemInfo itemInfo = Inventory.mainInstance.invItemInfoRes.getItemInfo( tData._itemOrCharInfoId );
                    // A reward whose ID isn't found is skipped. Because the grid reads entries by
                    // position, every later reward then moves one cell earlier.
                    if ( itemInfo == null ) {
                        continue;
                    }

                    InvItemData itemData = InvItemData.createItemData( itemInfo, tData._qty, tData._quality );
                    listItemInfo._itemCharSupporterInfo = new ItemCharSupporterInfo();
                    listItemInfo._itemCharSupporterInfo.ItemData = itemData;

                } else if ( tData._resourceType == "char" ) {
                    CharInfo charInfo = Inventory.mainInstance.charInfoRes.getCharInfo( tData._itemOrCharInfoId );
                    if ( charInfo == null ) {
                        continue;
                    }

                    CharAttrib charAttrib = CharAttrib.createCharAttrib( charInfo, tData._quality );
                    listItemInfo._itemCharSupporterInfo = new ItemCharSupporterInfo();
                    listItemInfo._itemCharSupporterInfo.CharAttrib = charAttrib;

                } else if ( tData._resourceType == "supporter" ) {
                    SupporterInfo supporterInfo = Inventory.mainInstance.supporterInfoRes.getSupporterInfo( tData._itemOrCharInfoId );
                    if ( supporterInfo == null ) {
                        continue;
                    }

                    SupporterAttrib supporterAttrib = SupporterAttrib.createSupporterAttrib( supporterInfo, tData._quality );
                    listItemInfo._itemCharSupporterInfo = new ItemCharSupporterInfo();
                    listItemInfo._itemCharSupporterInfo.SupporterAttrib = supporterAttrib;
                }

                // A type that matches none of the strings is still added, with only _day and _qty
                // set. Its cell shows just the quantity, and only when that is above 1.
                list.Add( listItemInfo );
            }
        }
    }

    // RESPONSES

    private void getDayLoginGiftListResult( bool result, GameDayLoginGiftListData dayLoginGiftListData ) {
        getGiftListResult( result, dayLoginGiftListData, _dayLoginGiftList );
    }

    private void getPayDayLoginGiftListResult( bool result, GameDayLoginGiftListData dayLoginGiftListData ) {
        getGiftListResult( result, dayLoginGiftListData, _payDayLoginGiftList );
    }

    /// <summary>
    /// Shared by the free and paid claim replies. On failure, status "-5" maps to Popup text 119,
    /// "-6" maps to 61, and anything else, including null, maps to 108. The result is shown as a
    /// popup that closes by itself.
    /// </summary>
    private void getDayLoginGiftResult( bool result, string statusCode, GameDayLoginGiftData dayLoginGiftData ) {
        if ( result ) {
            getGiftResult( result, dayLoginGiftData );
        } else {
            int errorCode = 108;
            if ( statusCode == "-5" ) {
                errorCode = 119;
            } else if ( statusCode == "-6" ) {
                errorCode = 61;
            }
            PopupInfo info = PopupInfo.Create( null, "error", TextResLang.get(GameConfig.TextResGroupEnum.Popup, errorCode),
                                               PopupType.AUTO_DISMISS,
                                               PopupButtonType.NONE,
                                               PopupButtonType.NONE, 1.0f );
            GUIPopupStateHandler.Instance.addPopup( info );    
        }
    }

    private void getPayDayLoginGiftResult( bool result, string statusCode, GameDayLoginGiftData dayLoginGiftData ) {
        getDayLoginGiftResult( result, statusCode, dayLoginGiftData );
    }

    /// <summary>
    /// The item mall manager always gets the result first. The error popup appears only on failure
    /// with a non-null status: "-5" maps to Popup text 120, and anything else to 113.
    /// </summary>
    private void order360PayDayLoginGiftResult( bool result, string statusCode, string payMethod, string productIdentifier, GameOrder360Data order360Data ) {
        if ( _itemmallManager != null ) {
            _itemmallManager.order360ProductResult( result, payMethod, productIdentifier, order360Data );
        }

        if (!result && statusCode != null) {
            int errorCode = 113;
            if ( statusCode == "-5" ) {
                errorCode = 120;
            }
			PopupInfo popProceedFailInfo = PopupInfo.Create(null, "error", TextResLang.get(GameConfig.TextResGroupEnum.Popup, errorCode),
                                                             PopupType.AUTO_DISMISS,
                                                             PopupButtonType.NONE,
                                                             PopupButtonType.NONE, 1.0f );
            GUIPopupStateHandler.Instance.addPopup( popProceedFailInfo );   
        }
    }

    /// <summary>
    /// Builds the success popup for a claimed day. The reward's name and quantity come from the
    /// current list at position day - 1. If the list doesn't reach that day, only the general
    /// success text (Popup 109) is shown. Nothing is shown when result is false.
    /// </summary>
    private void getGiftResult( bool result, GameDayLoginGiftData dayLoginGiftData ) {
        PopupInfo popInfo = null;

        if ( result ) {
            int day = dayLoginGiftData._data._day;
            if ( _displayDayLoginGiftList.Count >= day ) {
                string name = string.Empty;
                ListItemCharSupporterResourceInfo listItemInfo = _displayDayLoginGiftList[day-1];
                // The name lookup checks resource fields in the order cash, fame, exp, goldcoin.
                // This differs from the drawing order, but since one field at most is set, the
                // outcome is the same.
                if ( listItemInfo._itemCharSupporterInfo != null ) {
                    name = listItemInfo._itemCharSupporterInfo.getDisplayName( TextResLang.textResInstance );
                } else if ( listItemInfo._cash > 0 ) {
                    name = TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 8);
                } else if ( listItemInfo._fame > 0 ) {
                    name = TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 4);
                } else if ( listItemInfo._exp > 0 ) {
                    name = TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 7);
                } else if ( listItemInfo._goldcoin > 0 ) {
                    name = TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 9);
                }
                popInfo = PopupInfo.Create( null, "dayLoginGift", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 109) + "\n" + string.Format( TextResLang.get(GameConfig.TextResGroupEnum.Popup, 51), name, listItemInfo._qty ),
                                               PopupType.MANUAL_CANCEL,
                                               PopupButtonType.OK,
                                               PopupButtonType.NONE,
                                               1.0f );
            } else {
                popInfo = PopupInfo.Create( null, "dayLoginGift", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 109),
                                               PopupType.MANUAL_CANCEL,
                                               PopupButtonType.OK,
                                               PopupButtonType.NONE,
                                               1.0f );
            }
            GUIPopupStateHandler.Instance.addPopup( popInfo );
        } 
    }

    /// <summary>
    /// Makes the chosen track's list current and moves the highlight to claimed count + flag. For
    /// example, with 4 claimed and a flag of 1 the highlight goes to day 5, the claimable day. With
    /// a flag of 0 it goes to day 4, the last claimed day.
    /// </summary>
    private void changeMode( Mode mode ) {
        switch ( mode ) {
        case Mode.DAY_LOGIN_GIFT:
            _displayDayLoginGiftList = _dayLoginGiftList;
            _selectDay = Inventory.mainInstance.gotDayLoginGiftCount + Inventory.mainInstance.canGotDayLoginGiftFlag;
            break;
        case Mode.PAY_DAY_LOGIN_GIFT:
            _displayDayLoginGiftList = _payDayLoginGiftList;
            _selectDay = Inventory.mainInstance.gotPayDayLoginGiftCount + Inventory.mainInstance.canGotPayDayLoginGiftFlag;
            break;
        }
        _selectedMode = mode;
    }

    /// <summary>
    /// Handles only the "360Pay" method and ignores every other method. extraFlag is sent as the
    /// authorization code, and the order is tied to the next paid day (claimed count + 1).
    /// </summary>
    private void requestOrderProduct( string payMethod, string productIdentifier, string extraFlag ) {
        if ( payMethod == "360Pay" ) {

            GameOrder360PayDayLoginGiftCmd cmd = new GameOrder360PayDayLoginGiftCmd();

            cmd._authorCode = extraFlag;
            cmd._payMethod = payMethod;
            cmd._productIdentifier = productIdentifier;
            cmd._day = Inventory.mainInstance.gotPayDayLoginGiftCount + 1;

            GameConnectionEvent.Instance.excuteCmd( cmd );
        }
    }

    private void requestValidateOrderProduct( string orderGuid ) {
        GameValidateOrder360PayDayLoginGiftCmd cmd = new GameValidateOrder360PayDayLoginGiftCmd();
        cmd._orderGuid = orderGuid;

        GameConnectionEvent.Instance.excuteCmd( cmd );
    }

    /// <summary>
    /// A failure while retries remain only schedules a retry RETRY_VALIDATE_DELAY_TIME seconds
    /// later and returns, so neither the item mall manager nor the player hears about it yet.
    /// Update raises _validateCount on each retry. With the limit of 2, the third failure resets
    /// the state and shows Popup text 74.
    /// </summary>
    public void validate36OrderProductResult( bool result, string orderGuid, GameDayLoginGiftData dayLoginGiftData ) {
        if ( ! result && _validateCount < MAX_VALIDATE_COUNT ) {
            _retryValidateOrderGuid = orderGuid;
            _retryValidateTime = Time.realtimeSinceStartup + RETRY_VALIDATE_DELAY_TIME;
            return;
        }
        
        // The retry state is reset before the final result is reported, so the next order starts
        // again from zero retries.
        _validateCount = 0;
        _retryValidateOrderGuid = null;

        if ( _itemmallManager != null ) {
            _itemmallManager.validateOrderProductResult( result, Inventory.mainInstance.payDayLoginGiftProductIdentifier );
        }
        
        if ( result ) {
            getGiftResult( result, dayLoginGiftData );
        } else {
            PopupInfo popProceedFailInfo = PopupInfo.Create( null, "validateOrderProduct", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 74), 
                                                             PopupType.MANUAL_CANCEL, PopupButtonType.OK,
                                                             PopupButtonType.NONE, 1.0f );
            GUIPopupStateHandler.Instance.addPopup( popProceedFailInfo );   
        }
    }
	
	/// <summary>
	/// Runs every frame, but only once the item mall manager is set. A scheduled validation is sent
	/// once its time has passed, and the GUID is cleared so it is sent only once.
	/// </summary>
	void Update() {
        if ( _itemmallManager != null ) {
            if ( _retryValidateOrderGuid != null && _retryValidateTime < Time.realtimeSinceStartup ) {
                _validateCount++;
                _itemmallManager.LogMessage( TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 2) );
                requestValidateOrderProduct( _retryValidateOrderGuid );
                _retryValidateOrderGuid = null;
            }

            // Shows the "waitPurchasing" popup when the item mall starts waiting for a purchase
            // and removes it when the wait ends. The _purchasing flag stops the popup from being
            // added again on every frame.
            if ( _itemmallManager.IsWaitingPurchase() ) {
                if ( ! _purchasing ) {
                    PopupInfo tPopupInfo = PopupInfo.Create( null, "waitPurchasing", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 58), 
                                                         PopupType.MANUAL_CANCEL, PopupButtonType.NONE, PopupButtonType.NONE, 1.0f ); 
                    GUIPopupStateHandler.Instance.addPopup( tPopupInfo );
                    _purchasing = true;
                }
            } else {
                if ( _purchasing ) {
                    _purchasing = false;
                    GUIPopupStateHandler.Instance.removePopup( "waitPurchasing" );
                }
            }
        }
	}
}
