/*
 * Runs the versus-target screen: it pages through one of three server-supplied opponent lists,
 * draws the rows together with reward and penalty previews, and starts a PvP match against the
 * selected row. init builds per-mode paging state and requests page 0 of the close-level list.
 * enterState subscribes to connection callbacks (online mode only), requests character status and
 * applies the current mode; leaveState unsubscribes. Server callbacks cache each list by mode and
 * call changeMode, which swaps the shown list and resets the selection to its first row. taoFa
 * checks the player's resources and daily counts before sending the start command, and
 * startVersusPVPResult either loads the versus scene or shows an error popup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GUITaoFaStateHandler : GUIStateHandler , PopupHandler
{	
	/// <summary>
	/// Horizontal shear per vertical pixel used to slant the list background in
	/// onDummyDrawComponent.
	/// </summary>
	private const float _listBgSlope = -0.14f;
	public GUIMain.GUIComponentGroup _targetScrollList = null;	
	public GUIMain.GUIComponentGroup _taoFaA = null;
	public GUIMain.GUIComponent _btnChange = null;
	
	public Mode _selectedMode = Mode.CLOSE_LEVEL;
	public GUICharIconHandler _charIconHandler = null;
	public GuiTextureFont _textureFont = null;
	/// <summary>
	/// Which of the four head-icon slots is highlighted; set when a slot is clicked.
	/// </summary>
	private int _selectedCardIndex = 0;
	/// <summary>
	/// Sum of _spMax over every character-status entry from the server, shown as "totalSoldier".
	/// </summary>
	public int _totalSpMax = 0;
	/// <summary>
	/// Per card slot (0..2) soldier maximum, matched by character unique id in
	/// loadVersusCharStatusResult.
	/// </summary>
	public int[] _spMax = null;
	
	/// <summary>
	/// Paging state per Mode, indexed by the enum's int value (0..2).
	/// </summary>
	public SelectionInfo[] _selectionInfo = null;
	
	/// <summary>
	/// Row highlighted in the list and the target of taoFa; null when the shown list is empty.
	/// </summary>
	public GameVersusTargetData.Data _selectedVersusTarget = null;
	public List<GameVersusCharStatusData.Data> _versusCharStatusDataList = null;
	public List<GameVersusTargetData.Data> _versusTargetList = null;
	
	/// <summary>
	/// Last list received for each mode; changeMode points _versusTargetList at one of these.
	/// </summary>
	public List<GameVersusTargetData.Data> _closeLevelList = null;	
	public List<GameVersusTargetData.Data> _versusLoserList = null;	
	public List<GameVersusTargetData.Data> _versusWinnerList = null;
	
	public override void init()
	{
		base.init();
		
		// Both arrays have three entries, one per card slot or per Mode value.
		_spMax = new int[3];
		_selectionInfo = new SelectionInfo[3];
		_selectionInfo[0] = new SelectionInfo();
		// A max of -1 lets btnChange page forward without limit; the wrap back to page 0 happens
		// in loadVersusTargetResult when a later page comes back empty.
		_selectionInfo[0]._maxStartIndex = -1;
		
		_selectionInfo[1] = new SelectionInfo();
		// VERSUS_LOSER cycles between pages 0 and 1.
		_selectionInfo[1]._maxStartIndex = 1;
		
		_selectionInfo[2] = new SelectionInfo();
		// VERSUS_WINNER always stays on page 0; its btnChange is also hidden by changeMode.
		_selectionInfo[2]._maxStartIndex = 0;
		
		_textureFont = GUIMainEventHandler.Instance.getGUITextureFont( "fontCardNum" );
		_charIconHandler = attachComponentTo<GUICharIconHandler>( gameObject );
		_targetScrollList = GUIMain.Instance.getGUIComponentGroup( "taoFaScrollList" );
		_taoFaA = GUIMain.Instance.getGUIComponentGroup( "taoFaA" );
		_btnChange = GUIMain.Instance.getGUIComponent( _taoFaA , "btnChange" );
		_selectedMode = Mode.CLOSE_LEVEL;
		
		// Requests page 0 of the close-level list; the reply reaches loadVersusTargetResult only
		// through the events subscribed in enterState.
		loadVersusTarget( Mode.CLOSE_LEVEL , 0 );
	}
	
	private void setGameConnectionEventHandler( bool flag )
	{
		// Offline, no callbacks are attached, so loaded lists and match results never reach this
		// handler.
		if( !GameConfig.OnlineMode ) return;
		
		if( flag )
		{
			GameConnection.loadVersusTargetEvent += new GameConnection.OnLoadVersusTargetDelegate( loadVersusTargetResult );
			GameConnection.loadVersusCharStatusEvent += new GameConnection.OnLoadVersusCharStatusDelegate( loadVersusCharStatusResult );
			
			if ( GameConnectionEvent.Instance != null )
				GameConnectionEvent.Instance.startVersusPVPEvent += new GameConnectionEvent.OnStartVersusPVPDelegate( startVersusPVPResult );
		}
		else
		{			
			GameConnection.loadVersusTargetEvent -= new GameConnection.OnLoadVersusTargetDelegate( loadVersusTargetResult );
			GameConnection.loadVersusCharStatusEvent -= new GameConnection.OnLoadVersusCharStatusDelegate( loadVersusCharStatusResult );
			GameConnection.startVersusPVPEvent -= new GameConnection.OnStartVersusPVPDelegate( startVersusPVPResult );
			
			if ( GameConnectionEvent.Instance != null )
				GameConnectionEvent.Instance.startVersusPVPEvent -= new GameConnectionEvent.OnStartVersusPVPDelegate( startVersusPVPResult );
		}
	}
	
	//---- State Machine functions ------------------------------
	public override string getName() { return "TaoFa"; }
	
	/// <summary>
	/// Subscribes before requesting character status so the reply can be handled, then reapplies
	/// the current mode from whatever lists are already cached.
	/// </summary>
	public override void enterState( EnterStateParam param )
	{
		_charIconHandler.enterState( param );
		
		setGameConnectionEventHandler( true );
		
		loadVersusCharStatus();		
		
		changeMode( _selectedMode );
		
	}
	
	/// <summary>
	/// Detaches the callbacks so replies arriving after the screen is left are not handled here.
	/// </summary>
	public override void leaveState()
	{
		setGameConnectionEventHandler( false );
	}
	
	public override bool onListItemPressed( GUIMain.GUIComponentGroup componentGroup , int listItemIndex , GUIMain.GUIComponent component )
	{
		string groupName = componentGroup._groupName;
		
		if( groupName == "taoFaScrollList" )
		{
			// Clicks on rows beyond the loaded data are consumed without changing the selection.
			if( _versusTargetList == null || listItemIndex >= _versusTargetList.Count ) return true;
			
            _selectedVersusTarget = _versusTargetList[listItemIndex];
		}
		else
		{
			// Any other group returns false.
			return false;
		}
		
		return true;
	}
	
	public override bool onButtonPressed( GUIMain.GUIComponentGroup componentGroup , int listItemIndex , GUIMain.GUIComponent component )
	{		
		string groupName = componentGroup._groupName;
		
		string componentName = component._name;
		
		if( groupName == "taoFaA" )
		{
			if( componentName == "btnBack" )
			{
				// Back switches to the main-menu state handler attached to the same GameObject.
				GUIStateHandler guiStateHandler = (GUIStateHandler) attachComponentTo<GUIMainStateHandler>( gameObject );
	
				if( guiStateHandler != null ) GUIMainEventHandler.Instance.updateState( guiStateHandler , null );
				
				return true;
			}
			
			else if( componentName == "btnChange" )
			{
				// Advances the current mode's page or wraps it to 0; e.g. for VERSUS_LOSER (max 1)
				// presses go 0→1→0, while CLOSE_LEVEL (max -1) keeps counting up.
				int modeIndex = (int) _selectedMode;
				
				if( _selectionInfo[modeIndex]._maxStartIndex == -1 || 
					_selectionInfo[modeIndex]._curStartIndex < _selectionInfo[modeIndex]._maxStartIndex )
				{
					_selectionInfo[modeIndex]._curStartIndex ++; 
				}
				else 
				{
					_selectionInfo[modeIndex]._curStartIndex = 0; 
				}
				
				// The page number is converted to a row offset inside loadVersusTarget.
				loadVersusTarget( _selectedMode , _selectionInfo[modeIndex]._curStartIndex );
				
				return true;
			}
			
			else if( componentName == "btnTaoFa" )
			{
				taoFa();
				return true;
			}
			
			else if( componentName == "radTaoFaList1" )
			{
				changeMode( Mode.CLOSE_LEVEL );
				
				// changeMode has just set _selectedMode, so this index is the new mode's; it shows
				// the cached list at once and then reloads that mode's current page.
				int modeIndex = (int) _selectedMode;
				
				loadVersusTarget( Mode.CLOSE_LEVEL , _selectionInfo[modeIndex]._curStartIndex );
				
				return true;
			}
			
			else if( componentName == "radTaoFaList2" )
			{
				changeMode( Mode.VERSUS_LOSER );				
				int modeIndex = (int) _selectedMode;
				
				loadVersusTarget( Mode.VERSUS_LOSER , _selectionInfo[modeIndex]._curStartIndex );
				
				return true;
			}
			else if( componentName == "radTaoFaList3" )
			{
				changeMode( Mode.VERSUS_WINNER );
				int modeIndex = (int) _selectedMode;
				
				loadVersusTarget( Mode.VERSUS_WINNER , _selectionInfo[modeIndex]._curStartIndex );
				
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Custom drawing for list rows and panel widgets; returns true for each component it draws
	/// itself.
	/// </summary>
	public override bool onDummyDrawComponent( GUIMain.GUIComponentGroup componentGroup , int listItemIndex , GUIMain.GUIComponent component )
	{
		string groupName = componentGroup._groupName;		
		string componentName = component._name;
		Rect componentRect = component._rect;
		
		if( componentGroup._listItemGroup && groupName == "taoFaScrollList" )
		{			
			if( _versusTargetList == null || listItemIndex >= _versusTargetList.Count ) return true;
			
			GameVersusTargetData.Data versusTarget = _versusTargetList[listItemIndex];
			// Shifts the template rect to this row's position, e.g. row 2 moves by twice the
			// per-item delta.
			componentRect.x += listItemIndex * componentGroup._listItemDetail._nextItemDeltaX;
			componentRect.y += listItemIndex * componentGroup._listItemDetail._nextItemDeltaY;
			
			if( componentName == "select1" ||
				componentName == "select2" )
			{
				// Selection is by reference, so the highlight disappears when a reload replaces
				// the list objects, until changeMode reselects row 0.
				if( versusTarget == _selectedVersusTarget )
					GUI.DrawTexture( componentRect, component._texture2DList[0] );
				return true;
			}
			else if( componentName ==  "index" )
			{
				// Rows are numbered from 1 on screen.
				GUI.Label( componentRect, ( listItemIndex + 1 ).ToString() );
				return true;
			}
			else if( componentName ==  "level" )
			{
				GUI.Label( componentRect, "LV" + versusTarget._kingLevel );
				return true;
			}
			else if( componentName ==  "name" )
			{
				GUI.Label( componentRect, versusTarget._nickName , GUIMain._middleCenterLabel );
				return true;
			}
			else if( componentName ==  "stage" )
			{
				GUI.Label( componentRect, TextResLang.get( GameConfig.TextResGroupEnum.Rank , versusTarget._rank ) );
				return true;
			}
			else if( componentName ==  "power" )
			{
				GUI.Label( componentRect, versusTarget._totalZhanLi.ToString() );
				return true;
			}
		}
		else if( groupName == "taoFaA" )
		{			
			if( componentName ==  "taoFaListBg" )
			{
				// Shears the background: x' = x + slope·y − slope·rect.y, so the rect's top edge
				// stays in place and a point 100 px lower moves 14 px left.
				Matrix4x4 oldMatrix = GUI.matrix;
				Matrix4x4 delta = Matrix4x4.identity;
				delta[0 , 1] = _listBgSlope;
				delta[0 , 3] = _listBgSlope * -1.0f * component._rect.y; 
				
				GUI.matrix = oldMatrix * delta;
				
				GUI.DrawTexture( component._rect, component._texture2DList[1] );
				
				// Restores the matrix so later components are drawn unsheared.
				GUI.matrix = oldMatrix;
				
				return true;
			}
			else if( componentName == "taoFaTime" )
			{
				TimeSpan timeSpan = Inventory.mainInstance.nextAvailableGenVersusEnergyTime();
				
				// TimeSpan.Hours is 0–23, so any whole days in the span are not shown.
				string timeString = string.Format( "{0:00}:{1:00}:{2:00}" ,
					timeSpan.Hours , timeSpan.Minutes , timeSpan.Seconds );
				
				GUI.Label( componentRect , timeString , GUIMain._middleCenterLabel );
				
				return true;
			}
			else if( componentName == "totalPower" )
			{
				GUI.Label( componentRect , Inventory.mainInstance.totalZhanLi.ToString() , GUIMain._middleCenterLabel );
				
				return true;
			}
			else if( componentName == "totalSoldier" )
			{
				GUI.Label( componentRect , _totalSpMax.ToString() , GUIMain._middleCenterLabel );
				
				return true;
			}
			else if( componentName == "headIcon1" )
			{					
				// Draws four card slots 80 px apart: frame, head icon, selection overlay and an
				// invisible button that selects the slot and opens its card popup.
				Rect tempRect = componentRect;
				for( int cardIndex = 0; cardIndex < 4 ; ++cardIndex )
				{
					GUI.DrawTexture( tempRect , component._texture2DList[0] );
					
					// The component's rect is moved to the current slot for drawHeadIcon and put
					// back right after, so the stored layout is unchanged.
					component._rect.x = tempRect.x;
					_charIconHandler.drawHeadIcon( component, cardIndex );
					component._rect.x = componentRect.x;
				
					if( _selectedCardIndex == cardIndex )
						GUI.DrawTexture( tempRect , component._texture2DList[1] );
						
					if( GUIMain.Instance.drawDummyButton( tempRect ) )
					{
						_selectedCardIndex = cardIndex;
						GUIPopupCardStateHandler.Instance.display( _charIconHandler.getCharCardInfoList( cardIndex ) , false );
					}
					
					tempRect.x += 80.0f;									
				}
				
				return true;
			}
			else if( componentName == "soldier1" )
			{
				if( _textureFont != null )
				{
					_textureFont.drawString( componentRect , _spMax[0].ToString() , 1.0f , 1.0f , TextAnchor.MiddleCenter);
				}
				
				return true;
			}
			else if( componentName == "soldier2" )
			{
				if( _textureFont != null )
				{
					_textureFont.drawString( componentRect , _spMax[1].ToString() , 1.0f , 1.0f , TextAnchor.MiddleCenter);
				}
				
				return true;
			}
			else if( componentName == "soldier3" )
			{
				if( _textureFont != null )
				{
					_textureFont.drawString( componentRect , _spMax[2].ToString() , 1.0f , 1.0f , TextAnchor.MiddleCenter);
				}
				
				return true;
			}
			else if( componentName == "win" )
			{
				// Win preview: fame = (playerRank+1)·2 + (targetRank+1)·3 + winFame, e.g. ranks 4
				// and 2 with winFame 10 give 10+9+10 = 29; cash = playerLevel·10 + targetLevel·15
				// + winCash; exp = playerLevel·5 + winExp. All show 0 with no target selected.
				string win = string.Format( "{0}{1} {2}{3}\n{4}{5}" ,
					TextResLang.get( GameConfig.TextResGroupEnum.Attribute , (int)Attribute.FAME ) ,
					_selectedVersusTarget == null ? 0 : ( Inventory.mainInstance.rank + 1 ) * 2 + ( _selectedVersusTarget._rank + 1 ) * 3 + _selectedVersusTarget._winFame ,
					TextResLang.get( GameConfig.TextResGroupEnum.Attribute , (int)Attribute.CASH ) ,
					_selectedVersusTarget == null ? 0 : Inventory.mainInstance.kingLevel * 10 + _selectedVersusTarget._kingLevel * 15 + _selectedVersusTarget._winCash ,
					TextResLang.get( GameConfig.TextResGroupEnum.Attribute , (int)Attribute.EXP ) ,
					_selectedVersusTarget == null ? 0 : Inventory.mainInstance.kingLevel * 5 + _selectedVersusTarget._winExp ) ;
					
				GUI.Label( componentRect , win , GUIMain._middleCenterLabel );
				
				return true;
			}
			else if( componentName == "lose" )
			{
				// Loss preview uses the same formulas as taoFa: fame = min((rank+1)·50,
				// fame·0.001) truncated, e.g. rank 2 with 100000 fame gives min(150, 100) = 100;
				// cash = min(level·50, cash·0.01); exp = level·10.
				int fame = _selectedVersusTarget == null ? 0 : (int) Mathf.Min( ( Inventory.mainInstance.rank + 1 ) * 50 , Inventory.mainInstance.fame * 0.001f );
				int cash = _selectedVersusTarget == null ? 0 : (int) Mathf.Min( Inventory.mainInstance.kingLevel * 50 , Inventory.mainInstance.cash * 0.01f );
				int exp = _selectedVersusTarget == null ? 0 : Inventory.mainInstance.kingLevel * 10;
				
				string lose = string.Empty;
				int res = 0;
				if( fame > 0 ) 
				{
					lose += string.Format( "{0}{1}" , 
						TextResLang.get( GameConfig.TextResGroupEnum.Attribute , (int)Attribute.FAME ) , fame );
					res ++;
				}
				
				if( cash > 0 ) 
				{
					// Only nonzero penalties are listed; a second item follows a space.
					if( res == 1 ) lose += " ";
					lose += string.Format( "{0}{1}" , 
						TextResLang.get( GameConfig.TextResGroupEnum.Attribute , (int)Attribute.CASH ) , cash );
					res ++;
				}
				
				if( exp > 0 ) 
				{
					// The third item goes after a space if it is the second one shown, or on a new
					// line if two items precede it.
					if( res == 1 ) lose += " ";
					else if( res == 2 ) lose += "\n";
					
					lose += string.Format( "{0}{1}" , 
						TextResLang.get( GameConfig.TextResGroupEnum.Attribute , (int)Attribute.EXP ) , exp );
					res ++;
				}
				
				GUI.Label( componentRect , lose , GUIMain._middleCenterLabel );
				
				return true;
			}
			else if( componentName == "energyBarNum" )
			{
				GUI.Label( componentRect , 
					Inventory.mainInstance.versusEnergy.ToString() + "/" + Inventory.mainInstance.VersusEnergyMax.ToString() );
				return true;
			}
			else if( componentName == "energyBar" )
			{
				// Scales the bar's width by energy/max, e.g. 3 of 10 on a 200 px bar draws 60 px.
				componentRect.width = GuiProgressBar.safeDiv( Inventory.mainInstance.versusEnergy , Inventory.mainInstance.VersusEnergyMax ) * componentRect.width;
				GUI.DrawTexture( componentRect , component._texture2DList[0] );
				return true;
			}
		}
				
		return false;
	}
	
	
	/// <summary>
	/// Requests one page of five targets for the mode; the Mode value is sent as the server's mode
	/// number.
	/// </summary>
	public void loadVersusTarget( Mode mode , int startIndex )
	{
		GameLoadVersusTargetCmd cmd = new GameLoadVersusTargetCmd();
		cmd._mode = (int) mode;
		// Page 2, for example, becomes offset 10.
		cmd._startIndex = startIndex * 5;	//can not be changed;
		cmd._limitCount = 5;				//can not be changed;
		
		GameConnectionEvent.Instance.excuteCmd( cmd );
	}
	
	public void loadVersusCharStatus()
	{
		GameLoadVersusCharStatusCmd cmd = new GameLoadVersusCharStatusCmd();
		
		GameConnectionEvent.Instance.excuteCmd( cmd );
	}
	
	/// <summary>
	/// Stores the list under the mode in the reply, whichever mode is currently shown.
	/// </summary>
	public void loadVersusTargetResult( bool result , int mode , int startIndex , int limitCount , GameVersusTargetData versusTargetData)
	{				
		if( result ) 
		{
			if( mode == (int) Mode.CLOSE_LEVEL ) 
				_closeLevelList = versusTargetData._dataList;
			else if( mode == (int) Mode.VERSUS_LOSER ) 
				_versusLoserList = versusTargetData._dataList;
			else if( mode == (int) Mode.VERSUS_WINNER ) 
				_versusWinnerList = versusTargetData._dataList;
			
			// A non-first page that comes back empty resets the currently selected mode to page 0
			// and requests it again; this is how unlimited paging wraps.
			if( startIndex > 0 )
			{
				if( versusTargetData._dataList == null ||
					versusTargetData._dataList.Count == 0 )
				{
					_selectionInfo[(int)_selectedMode]._curStartIndex = 0;
					loadVersusTarget( _selectedMode , 0 );
				}
			}
			
			// Refreshes the shown list, which also resets scroll and selects the first row.
			changeMode( _selectedMode );
		}
	}
	
	public void loadVersusCharStatusResult( bool result , GameVersusCharStatusData versusCharStatusData )
	{
		if( result )
		{
			_versusCharStatusDataList = versusCharStatusData._dataList;
			_totalSpMax = 0;
			
			// Each status entry adds to the total and, if its id matches the card in one of slots
			// 0..2, sets that slot's value.
			for( int i = 0; i < _versusCharStatusDataList.Count ; ++i )
			{
				_totalSpMax += _versusCharStatusDataList[i]._spMax;
				
				for( int j = 0 ; j < 3 ; ++j )
				{
					ItemCharSupporterInfo charSupProInfo = _charIconHandler.getCharCardInfoList( j );
					
					if( charSupProInfo != null  )
					{
						if( charSupProInfo.CharAttrib.charUniqueId == _versusCharStatusDataList[i]._id )
						{
							_spMax[j] = _versusCharStatusDataList[i]._spMax;
							break;
						}
					}
					else
					{
						// An empty slot is zeroed; a filled slot with no matching entry keeps its
						// previous value.
						_spMax[j] = 0;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Shows a cached list without contacting the server; callers that need fresh data call
	/// loadVersusTarget as well.
	/// </summary>
	public void changeMode( Mode mode )
	{
		GUIMain.Instance.resetScrollPos( _targetScrollList );
		
		if( mode == Mode.CLOSE_LEVEL )
		{
			_versusTargetList = _closeLevelList;
			_btnChange._visible = true;
		}
		else if( mode == Mode.VERSUS_LOSER )
		{
			_versusTargetList = _versusLoserList;
			_btnChange._visible = true;
		}
		else if( mode == Mode.VERSUS_WINNER )
		{			
			_versusTargetList = _versusWinnerList;
			_btnChange._visible = false;
		}
		
		// An empty or unloaded list clears the row count and selection, which disables taoFa.
		if( _versusTargetList == null || _versusTargetList.Count == 0 )
		{
			_targetScrollList._listItemDetail._curItemCount = 0;
			_selectedVersusTarget = null;
		}
		else
		{
			_targetScrollList._listItemDetail._curItemCount = _versusTargetList.Count;
			_selectedVersusTarget = _versusTargetList[0];
		}
		
		// Set last so callers can read the new mode's index from _selectedMode right after the
		// call.
		_selectedMode = mode;
	}
	
	/// <summary>
	/// Checks, in this order, fame, cash and exp against the loss penalty, then energy, then the
	/// target's daily counts, stopping at the first failure with a popup.
	/// </summary>
	public void taoFa()
	{
		if( _selectedVersusTarget == null ) return;
		
		int fame = (int) Mathf.Min( ( Inventory.mainInstance.rank + 1 ) * 50 , Inventory.mainInstance.fame * 0.001f );
		int cash = (int) Mathf.Min( Inventory.mainInstance.kingLevel * 50 , Inventory.mainInstance.cash * 0.01f );
		int exp = Inventory.mainInstance.kingLevel * 10;
		
		// The penalty values here are the same ones shown in the "lose" preview.
		if( Inventory.mainInstance.fame < fame )
		{
			poupUpState( -1 );
			return;
		}
		else if( Inventory.mainInstance.cash < cash )
		{
			poupUpState( -2 );
			return;
		}
		else if( Inventory.mainInstance.exp < exp )
		{
			poupUpState( -3 );
			return;
		}
		else if( Inventory.mainInstance.versusEnergy < 1 )
		{			
			// No energy: an OK/Cancel popup whose OK, handled in onPopupButtonPressed, opens the
			// shop state.
			PopupInfo popupInfo = PopupInfo.Create( this , "chargeEnergy" ,
				TextResLang.get( GameConfig.TextResGroupEnum.Popup , 77 ) ,
				PopupType.MANUAL_CANCEL , PopupButtonType.OK , PopupButtonType.CANCEL , 1.0f );
				
			GUIPopupStateHandler.Instance.addPopup( popupInfo );				
			return;
		}
		else if( _selectedVersusTarget._curDayMaxVsCount > 0 && _selectedVersusTarget._curDayVsCount >= _selectedVersusTarget._curDayMaxVsCount )
		{
			// A daily maximum of 0 here means no limit applies.
			poupUpState( -42 );
			return;
		}
		else if( _selectedVersusTarget._curDayVsByCount >= _selectedVersusTarget._curDayMaxVsByCount )
		{
			// This check has no zero guard, so it blocks whenever the count has reached the
			// maximum, including a maximum of 0.
			poupUpState( -44 );
			return;
		}
		
		// A full bag asks for confirmation; OK sends the start command from onPopupButtonPressed.
		if( Inventory.mainInstance.isInvBagSizeFull() )
			{
				PopupInfo popupInfo = PopupInfo.Create( this , "invSizeFull" ,
					TextResLang.get( GameConfig.TextResGroupEnum.Popup , 62 ) + "\n" + TextResLang.get( GameConfig.TextResGroupEnum.Popup , 93 ) ,
					PopupType.MANUAL_CANCEL , PopupButtonType.OK , PopupButtonType.CANCEL , 1.0f );
					
				GUIPopupStateHandler.Instance.addPopup( popupInfo );				
			}
		else
		{
			// The reply arrives in startVersusPVPResult.
			GameStartVersusPVPCmd cmd = new GameStartVersusPVPCmd();
			cmd._targetPlayerId = _selectedVersusTarget._id;
			cmd._mode = (int) _selectedMode;
			
			GameConnectionEvent.Instance.excuteCmd( cmd );
		}
	}
	
	/// <summary>
	/// Maps a local or server state code to a popup text and shows it as an auto-dismissing popup
	/// with no handler.
	/// </summary>
	public void poupUpState( int state )
	{
		string errorMessage = null;
		switch( state )
		{
		// Unlisted codes, such as -99 and -46 passed from startVersusPVPResult, share -5's text.
		default:
		case  -5:
			errorMessage = TextResLang.get( GameConfig.TextResGroupEnum.Popup , 82 );
			break;
		case  -1:
			errorMessage = TextResLang.get( GameConfig.TextResGroupEnum.Popup , 75 );
			break;
		case  -2:
			errorMessage = TextResLang.get( GameConfig.TextResGroupEnum.Popup , 83 );
			break;
		case  -3:
			errorMessage = TextResLang.get( GameConfig.TextResGroupEnum.Popup , 76 );
			break;
		case  -4:
			errorMessage = TextResLang.get( GameConfig.TextResGroupEnum.Popup , 77 );
			break;
		case  -42:
			errorMessage = TextResLang.get( GameConfig.TextResGroupEnum.Popup , 78 );
			break;
		case  -43:
			errorMessage = TextResLang.get( GameConfig.TextResGroupEnum.Popup , 80 );
			break;
		case  -44:
			errorMessage = TextResLang.get( GameConfig.TextResGroupEnum.Popup , 79 );
			break;
		case  -45:
			errorMessage = TextResLang.get( GameConfig.TextResGroupEnum.Popup , 81 );
			break;
		}
		
		if( errorMessage != null)
		{
			PopupInfo popupInfo = PopupInfo.Create( null , "error" ,errorMessage		
				,  PopupType.AUTO_DISMISS , PopupButtonType.NONE , PopupButtonType.NONE , 1.0f );
				
			GUIPopupStateHandler.Instance.addPopup( popupInfo );				
		}
	}
	
	public void startVersusPVPResult( bool result , int stateCode , Dictionary<string , GameConnectionData> versusDataList)
	{
		if( result )
		{
			// Shows a popup with no buttons before the scene change.
			PopupInfo popupInfo = PopupInfo.Create( null , "ok" ,TextResLang.get( GameConfig.TextResGroupEnum.Popup , 11 )
				,  PopupType.MANUAL_CANCEL , PopupButtonType.NONE , PopupButtonType.NONE , 1.0f );
				
			GUIPopupStateHandler.Instance.addPopup( popupInfo );			
			
			// "TaoFa" matches getName, the name this state reports.
			GUIMainEventHandler.DefaultState( "TaoFa" );
			
			// Scene name set before leaving; it is stored on the inventory for use after the
			// battle.
			Inventory.mainInstance.battleEndLevelName = "Rfo_chi_camp";
			
			// Without the loading-scene option the versus scene is loaded directly; otherwise
			// through the loading page helper.
			if( !GameConfig.EnableLoadingScene )
			{
				Application.LoadLevel( "Rfo_chi_versus" );
			}
			else
			{
				GUILoadindPageEventHandler.helpLoadLevel( "Rfo_chi_versus" );
			}
		}
		else
		{
			switch( stateCode )
			{
			// These codes are passed through; -46 has no case of its own in poupUpState and shows
			// the default text.
			case -46:
			case -45:
			case -44:
			case -42:
				poupUpState( stateCode );
				break;
			default:
				// Every other failure code shows the default text.
				poupUpState( -99 );
				break;
			}
		}
	}
	
	//PopupHandler
	public bool onPopupButtonPressed( string popupId , PopupButtonType buttonType )
	{
		// Handles both confirmation popups from taoFa; Cancel only closes them, and every popup id
		// returns true.
		if( popupId == "chargeEnergy" )
		{
			if( buttonType == PopupButtonType.OK )
			{
				// The popup id is passed to the shop state as its string parameter.
				GUIStateHandler guiStateHandler = (GUIStateHandler) attachComponentTo<GUIShangChengStateHandler>( gameObject );
				EnterStateStringParam param = new EnterStateStringParam();
				param._stringParam = popupId;
				GUIMainEventHandler.Instance.updateState( guiStateHandler , param );
			}
			return true;
		}
		else if( popupId == "invSizeFull" )
		{
			if( buttonType == PopupButtonType.OK )
			{
				// Sends the same start command as taoFa, for whichever target is selected when OK
				// is pressed.
				GameStartVersusPVPCmd cmd = new GameStartVersusPVPCmd();
				cmd._targetPlayerId = _selectedVersusTarget._id;
				cmd._mode = (int) _selectedMode;
				
				GameConnectionEvent.Instance.excuteCmd( cmd );
			}
			return true;
		}
		
		return true;
	}
	
	/// <summary>
	/// The int values 0..2 index _selectionInfo and are sent to the server as the mode number.
	/// </summary>
	public enum Mode
	{
		CLOSE_LEVEL,
		VERSUS_LOSER,
		VERSUS_WINNER
	}
	
	/// <summary>
	/// Current page and highest page for one mode; a max of -1 means unlimited.
	/// </summary>
	public class SelectionInfo
	{
		public int _curStartIndex = 0;
		public int _maxStartIndex = 0;
	}
}
