/*
 * Runs a Unity IMGUI screen where the player picks material entries from inventory to spend on
 * upgrading, or embedding into, a base item, character or supporter. enterState takes the base
 * entry and mode flags from an EnterStateJiSiParam. updateScrollList then rebuilds
 * _itemCharSupporterInfoList from Inventory.mainInstance using filters for the mode, sorts it, and
 * re-marks entries that were passed in as already chosen. onListItemPressed toggles selection and
 * keeps _selectedCount within the mode's cap, and onDummyDrawComponent draws the rows and the
 * counter from that same list. The back and confirm buttons return the mode and base entry to
 * GUIQiangFaStateHandler; confirm also returns the chosen entries.
 */
using UnityEngine;

public class GUIJiSiStateHandler : GUIStateHandler {
	/// <summary>
	/// Row wrapper for the list. _selected is the checkbox state. _qtyMinusOne is nonzero only on
	/// the stacked row built in reloadItemList, where it holds the stack size minus one, so a stack
	/// of 5 gives 4.
	/// </summary>
	public class ListItemCharSupporterInfo : ItemCharSupporterInfo {
		public int _qtyMinusOne;
		public bool _selected;
	}

	GUIMain.GUIComponentGroup _scrollListGroup;
	
	bool _filterByUpQuality;	// 強化の時だけ使われる
	bool _filterByEmbed;		// 寶石をはめる時だけ使われる
	
	/// <summary>
	/// Picks the comparer in sort: true uses RareAscendingComparer and false uses
	/// RareDecendingComparer.
	/// </summary>
	bool _sortFlag = true;
	
	/// <summary>
	/// The base entry being upgraded or embedded into. updateScrollList branches on its kind, and
	/// every reload leaves it out of the list.
	/// </summary>
	ItemCharSupporterInfo _itemCharSupporterInfo;
	System.Collections.Generic.List<ItemCharSupporterInfo> _itemCharSupporterInfoList;
	/// <summary>
	/// Selection handed in by the caller. Each reload method re-marks matching rows from it once
	/// and then sets it to null, so later reloads start with nothing selected.
	/// </summary>
	System.Collections.Generic.List<ItemCharSupporterInfo> _tmpJiSiSelectedList;
	
	/// <summary>
	/// The count shown in the jiSiA counter. For a stacked row it holds the chosen quantity rather
	/// than one.
	/// </summary>
	int _selectedCount;
	int _requireJiSiCardCount;		// 強化時に必要な寶石の数
	
	public override void init() {
		_scrollListGroup = GUIMain.Instance.getGUIComponentGroup("jiSiScrollList");
		_itemCharSupporterInfoList = new System.Collections.Generic.List<ItemCharSupporterInfo>();
	}
	
	public override string getName() {
		return "JiSi";
	}
	
	/// <summary>
	/// reset runs first and clears the last visit's flags and selection. updateScrollList reads
	/// _itemCharSupporterInfo, so the param is expected to carry the base entry.
	/// </summary>
	public override void enterState(EnterStateParam param) {
		reset();
		
		if(param != null && param is EnterStateJiSiParam) {
			EnterStateJiSiParam p = (EnterStateJiSiParam)param;
			
			_filterByUpQuality = p._filterByUpQuality;
			_filterByEmbed = p._filterByEmbed;
			_requireJiSiCardCount = p._requireJiSiCardCount;

			_itemCharSupporterInfo = p._itemCharSupporterInfo;
			_tmpJiSiSelectedList = p._jiSiSelectedList;
		}
		
		updateScrollList();
	}
		
	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component) {
		string name = component._name;
		
		// Goes back with the same mode and base entry but without setting _jiSiSelectedList, so
		// nothing picked on this screen is passed along.
		if (name == "btnBack") {
			EnterStateJiSiParam p = new EnterStateJiSiParam();
			p._filterByUpQuality = _filterByUpQuality;
			p._filterByEmbed = _filterByEmbed;
			p._requireJiSiCardCount = _requireJiSiCardCount;
			p._itemCharSupporterInfo = _itemCharSupporterInfo;
		
			GUIStateHandler h = GUIStateHandler.attachComponentTo<GUIQiangFaStateHandler>(gameObject);
			GUIMainEventHandler.Instance.updateState(h, p);
			return true;
		}

		if (name == "btnReset") {
			resetSelected();
			return true;
		}
		
		if (name == "btnConfirm") {

				// Confirm sets _jiSiSelectedList only when at least one row is selected. Otherwise
				// the param is sent without a list.
				EnterStateJiSiParam p = new EnterStateJiSiParam();
				p._filterByUpQuality = _filterByUpQuality;
				p._filterByEmbed = _filterByEmbed;
				p._requireJiSiCardCount = _requireJiSiCardCount;
				p._itemCharSupporterInfo = _itemCharSupporterInfo;

				{
					// 1つでも選択中のものがあるか
					bool t = false;
					foreach (ItemCharSupporterInfo ici in _itemCharSupporterInfoList) {
						ListItemCharSupporterInfo lici = (ListItemCharSupporterInfo)ici;
						
						if (lici._selected) {
							t = true;
							break;
						}
					}
					
					if (t) {
						p._jiSiSelectedList = new System.Collections.Generic.List<ItemCharSupporterInfo>();
						
						foreach (ItemCharSupporterInfo ici in _itemCharSupporterInfoList) {
							ListItemCharSupporterInfo lici = (ListItemCharSupporterInfo)ici;
							if (lici._selected) {
								// テクノロジー強化は下から別のテクノロジーを強化する時、複数個一括で強化できるが、
								// 最大数は状況によって変わる
								if (lici._qtyMinusOne > 0) {
									// A selected stack row is added _selectedCount times, giving
									// one entry per unit. For example, a stack of 5 with a
									// required count of 3 gives _selectedCount 3, so the same row
									// is added three times.
									for (int i = 0; i < _selectedCount; ++i) {
										p._jiSiSelectedList.Add(ici);
									}																	
								} else {
									p._jiSiSelectedList.Add(ici);
								}
							}
						}
					}
				}
			
			GUIStateHandler h = GUIStateHandler.attachComponentTo<GUIQiangFaStateHandler>(gameObject);
			GUIMainEventHandler.Instance.updateState(h, p);
			return true;
		}

		if (name == "btnSort") {
			GUIPopupSortStateHandler.FilterMethod filterMethod = GUIPopupSortStateHandler.FilterMethod.CANG_KU_JIANG_FU;
			// Opens the shared sort popup keyed by this handler's hash code. The popup sends the
			// reordered list back through sortDelegate.
			GUIPopupSortStateHandler.Instance.display(filterMethod, GetHashCode(), _itemCharSupporterInfoList, sortDelegate);
			return true;
		}

		return false;
	}
	
	
	public override bool onListItemPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component) {
		string name = component._name;

		// chkBox presses come from the enlarged row button drawn in onDummyDrawComponent, so a
		// press anywhere on a row toggles that row.
		if (name == "chkBox") {
			ListItemCharSupporterInfo lici = (ListItemCharSupporterInfo)_itemCharSupporterInfoList[listItemIndex];

			if (lici._selected == false) {
				bool ok = true;
				
				// Embed mode allows only one pick. Choosing another row clears the old one first,
				// so the list works like radio buttons.
				if (_filterByEmbed) {
					if (_selectedCount >= 1) {	// 嵌入の時は1つだけ
						resetSelected();
					}
				} else if (_filterByUpQuality == false) {
					// Plain upgrade caps picks at GameConfig.UP_LEVEL_JISI_CARD_NUM, and
					// up-quality mode caps them at _requireJiSiCardCount. A pick refused by the
					// cap leaves the row unselected and the count unchanged.
					if (_selectedCount >= GameConfig.UP_LEVEL_JISI_CARD_NUM) {
						ok = false;
					}		
				} else {

					// カードを升級とともに星を増やしたい時、一緒にしたいカードを繰り返し選ぶと、総数が所定の枚数を超える事ができた
					// ので、超えないようにするための処理
						if (_selectedCount >= _requireJiSiCardCount) {
							ok = false;
						}
				}

				lici._selected = ok;
				// A stack row sets the count outright to the smaller of its spare quantity and the
				// required count; for example, 4 spare with 3 required gives 3. A normal row adds
				// one.
				if (lici._qtyMinusOne > 0) {
					// テクノロジー強化は下から別のテクノロジーを強化する時、複数個一括で強化できるが、
					// 最大数は状況によって変わる
					_selectedCount = ok ? Mathf.Min(lici._qtyMinusOne, _requireJiSiCardCount) : 0;
				} else {
					_selectedCount += ok ? 1 : 0;
				}

			} else {
				lici._selected = false;
				// Unselecting a stack row drops the count to zero, because selecting it had set
				// the whole count. A normal row subtracts one.
				if (lici._qtyMinusOne > 0) {
					_selectedCount = 0;
				} else {
					_selectedCount--;
				}
			}
			
			return true;
		}
		
		return false;
	}

	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component) {
		string groupName = componentGroup._groupName;
		
		string componentName = component._name;
		
		Rect rect = component._rect;
		
		// jiSiA draws the selection counter. Its cap follows the same three modes as
		// onListItemPressed: 1 for embed, UP_LEVEL_JISI_CARD_NUM for plain upgrade, and
		// _requireJiSiCardCount otherwise.
		if (groupName == "jiSiA") {
			if (componentName == "desc") {
				string str;
				
				if (_filterByEmbed) {
					str = string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Extra, 50), _selectedCount, 1);//"select {0}/{1}";
				} else if (_filterByUpQuality == false) {
					str = string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Extra, 14), _selectedCount, GameConfig.UP_LEVEL_JISI_CARD_NUM);//"select {0}/{1}";
				} else {
					str = string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Extra, 15), _selectedCount, _requireJiSiCardCount);//"select {0}/{1}";
				}
				GUI.Label(rect, str, GUIMain._middleLeftLabel);
				return true;
			}
		} else if (groupName == "jiSiScrollList") {
			// The list group can ask for more rows than the list holds. Those extra rows draw
			// nothing but are still reported as handled.
			if (listItemIndex >= _itemCharSupporterInfoList.Count) {
				return true;
			}
			
			// Component rects are laid out for row 0, so each row is shifted by its index times
			// the per-item delta.
			rect.x += listItemIndex * componentGroup._listItemDetail._nextItemDeltaX;
			rect.y += listItemIndex * componentGroup._listItemDetail._nextItemDeltaY;
			
			ItemCharSupporterInfo ici = _itemCharSupporterInfoList[listItemIndex];
			
			if (componentName == "icon") {
				GUI.DrawTexture(rect, component._texture2DList[0]);
				// The frame texture is drawn first, then the entry's icon is drawn inset inside
				// it.
				rect.x += 3; rect.y += 3; rect.width = 62; rect.height = 62;
				GUI.DrawTexture(rect, ici.getDisplayIcon());
				return true;
			} else if (componentName == "btnIcon") {
                if(ItemCharSupporterInfo.canDisplayPopupCard(ici)) {
                    if (GUIMain.Instance.drawDummyButton(rect)) {
                        GUIPopupCardStateHandler.Instance.display(ici, false);
                   }
                }
				return true;
			} else if (componentName == "embedIcon") {
				if (ici._isItem) {
					// Draws one slot texture per embed slot, 24 pixels apart, and adds the filled
					// overlay where that slot holds an item.
					InvItemInfo[] iii = ici.getEmbedItemInfo();
					
					if (iii != null) {

						for (int i = 0; i < iii.Length; ++i) {

							GUI.DrawTexture(rect, component._texture2DList[0]);
							
							if (iii[i]!= null) {
								GUI.DrawTexture(rect, component._texture2DList[1]);						
							}

							rect.x += 24;
						}
					}
				}
				return true;
			} else if (componentName == "kingdom") {
				if (ici._isItem == false) {
					// The texture index comes straight from the kingdom id, so the texture list
					// needs an entry for every id. Items skip this.
					GUI.DrawTexture(rect, component._texture2DList[ici.getKingdomNameId()]);
				}
				return true;
			} else if (componentName == "rare") {
				GUI.DrawTexture(rect, component._texture2DList[ici.getRare()]);
				return true;
			} else if (componentName == "star") {
				if (ici.canDisplayQuality()) {
					int maxQuality = ici.getMaxQuality();
					
					// Draws maxQuality + 1 stars and fills those up to the current quality. For
					// example, max 4 with quality 2 gives five stars, the first three filled.
					for (int j = 0; j <= maxQuality; ++j) {
						if (ici.getQuality() >= j) {
							GUI.DrawTexture(rect, component._texture2DList[1]);
						} else {
							GUI.DrawTexture(rect, component._texture2DList[0]);
						}
						rect.x += (component._texture2DList[0]).width;
					}
				}
				return true;
			} else if (componentName == "name") {
				GUI.Label(rect, ici.getDisplayName(TextResLang.textResInstance), GUIMain._middleLeftLabel);
				return true;
			} else if (componentName == "attr") {
				string an;
				string av;
				int pv;
				int at;
				
				Rect nameRect = rect;
				string[] detail = null;
				int detailIndex = 0;

				// Right bound for the attribute columns: the start plus two wide columns of width
				// + 70 each, plus one. A column may still begin exactly two wide steps in, but not
				// beyond that.
				float maxX = rect.x + (rect.width + 70) * 2 + 1;
				
				// Fills up to four attribute slots. Each draws its name on the first line and its
				// value 30 pixels lower.
				for (int s = 0; s < 4; ++s) {
					if(rect.x > maxX) {
						break;
					}
					
					if (ici.getAttr(TextResLang.textResInstance, s, out an, out av, out pv, out at, true)) {

						GUI.Label(rect, an, GUIMain._middleCenterLabel);
						nameRect.x = rect.x;
						nameRect.y = rect.y + 30;
						
						// at chooses the value format: 1 shows pv as a percentage, 2 shows the
						// text av, and any other value shows pv as a plain number.
						if (at == 1) {
							GUI.Label(nameRect, pv.ToString() + "%", GUIMain._middleCenterLabel);
						} else if (at == 2) {
							// Multi-line text is split into at most four lines. The first line is
							// shown here, and for the first such attribute only, the full split is
							// kept in detail so slots with no attribute can show its later lines.
							if (av.IndexOf('\n') >= 0) {
								string[] detailLine = av.Split(new char[]{'\n'}, 4);
								
								if (detail == null) {
									detail = detailLine;
									detailIndex = 1;
								}
								
								av = detailLine[0];
							}

							GUI.Label(nameRect, av, GUIMain._middleCenterLabel);
						} else {
							GUI.Label(nameRect, pv.ToString(), GUIMain._middleCenterLabel);
						}
						
                        // Moves right by one column width, plus 70 after a text value or plus 40
                        // after other types. Type 4 moves by the width alone.
                        rect.x += rect.width;
                        if(at == 2){
                            rect.x += 70;
                        }else if(at != 4){
                            rect.x += 40;
                        }
					} else {
						// 複数行に渡って表示される属性は、最後の属性部が表示される時に一緒に表示する事としました
						if (detail != null && detailIndex < detail.Length) {
							nameRect.x = rect.x;
							nameRect.y = rect.y + 30 + 0;
							GUI.Label(nameRect, detail[detailIndex], GUIMain._middleCenterLabel);
							++detailIndex;

							rect.x += rect.width + 70;		// 間隔を調整して幅を広げた属性を適切な位置で表示するため
						}
					}
				}

				return true;
			} else if (componentName == "level") {
				ListItemCharSupporterInfo ici_ = (ListItemCharSupporterInfo)ici;
                // Stack rows show their spare quantity after a label. Other rows show level or
                // quantity only when getLevelOrQuantity returns true.
                if (ici_._qtyMinusOne > 0) {
					string ls = TextResLang.get(GameConfig.TextResGroupEnum.Extra, 9) + ": " + ici_._qtyMinusOne;
					
					GUI.Label(rect, ls, GUIMain._middleCenterLabel);
				} else {
					string s;
					int v;

					if (ici.getLevelOrQuantity(TextResLang.textResInstance, out s, out v)) {
						GUI.Label(rect, s + v.ToString(), GUIMain._middleCenterLabel);
					}
				}
				return true;
			} else if (componentName == "jisi") {
				GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.Extra, 2), GUIMain._middleCenterLabel);
				return true;
			} else if (componentName == "chkBox") {
				// Clears the backgrounds of GUIMain._defaultStyle so the button is invisible. The
				// button is enlarged and shifted up and left to cover the row, and its press is
				// passed to GUIMain.Instance.onListItemPressed. rect_ keeps the checkbox's own
				// rect for the box and check textures.
				GUIStyle style = GUIMain._defaultStyle;
				style.normal.background = null;
				style.active.background = null;
				
				Rect rect_ = rect;
				rect.x -= 823;
				rect.y -= 53;
				rect.width = 908;
				rect.height = 100;
				
				if (GUI.Button(rect, string.Empty, style)) {
					GUIMain.Instance.onListItemPressed(componentGroup, listItemIndex, component);
				}
				
				GUI.DrawTexture(rect_, component._texture2DList[1]);
				
				ListItemCharSupporterInfo lici = (ListItemCharSupporterInfo)_itemCharSupporterInfoList[listItemIndex];
				
				if (lici._selected) {
					GUI.DrawTexture(rect_, component._texture2DList[2]);
				}

				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Clears the mode flags, base entry, incoming selection and count. _requireJiSiCardCount is
	/// not cleared here and keeps its last value unless a param sets it.
	/// </summary>
	void reset() {
		_filterByUpQuality = false;
		_filterByEmbed = false;
		_itemCharSupporterInfo = null;

		_tmpJiSiSelectedList = null;

		_selectedCount = 0;
	}
	
	void updateScrollList() {

		// Scroll position and row count are zeroed before the rebuild, and each reload method sets
		// the final count. The sort popup's hash code is reset afterwards.
		GUIMain.Instance.resetScrollPos(_scrollListGroup);
		_scrollListGroup._listItemDetail._curItemCount = 0;
		
		if (_itemCharSupporterInfo._isItem) {
			reloadItemList();
		} else if (_itemCharSupporterInfo._isChar){
			reloadCharList();
		} else if (_itemCharSupporterInfo._isSupporter) {
			reloadSupporterList();
		}
		
		GUIPopupSortStateHandler.Instance.resetHashCode();
	}
	
	void reloadItemList() {
		_itemCharSupporterInfoList.Clear();
		
		InvItemData iid = _itemCharSupporterInfo.ItemData;

		// fUHFq means up-quality mode on a SLOT_ITEM base. In this mode the only candidate is the
		// base item's own stack, and only when it holds at least two.
		bool fUHFq = _filterByUpQuality && iid.itemInfo.itemSubClass == InvItemSubClass.SLOT_ITEM;

		int cc = Inventory.mainInstance.invItemDataArray.Count;
		for (int i = 0; i < cc; ++i) {
			InvItemData d = Inventory.mainInstance.invItemDataArray[i];
			
			// テクノロジー強化の下にスタックを追加
			if (fUHFq) {
				// The stacked base row is added here and then reaches the self check below, which
				// skips it. As a result, no other inventory row is listed in this mode.
				if (d == iid && d.qty >= 2) {
					ListItemCharSupporterInfo lici = new ListItemCharSupporterInfo();
					lici.ItemData = d;
					lici._qtyMinusOne = (d.qty - 1);
					_itemCharSupporterInfoList.Add(lici);
				} else {
					continue;
				}
			}
			
			// 自分は表示しない
			if (d == iid || d.itemUniqueId == iid.itemUniqueId) {
				continue;
			}
				
			// Embed mode lists only items of class SLOT_ITEM whose applyItemSubClassMin equals the
			// base item's subclass.
			if (_filterByEmbed) {
				if (d.itemInfo.itemClass != InvItemClass.SLOT_ITEM) {
					continue;
				}
			
				if (d.itemInfo.applyItemSubClassMin != iid.itemInfo.itemSubClass) {		// 同じ種類の映像を嵌入する事はできない
					continue;
				}
								
				ListItemCharSupporterInfo lici = new ListItemCharSupporterInfo();
				lici.ItemData = d;
				_itemCharSupporterInfoList.Add(lici);
			} else {
				// 穿戴中は強化に使用できない
				if (_filterByUpQuality && (d.quality != iid.quality || d.itemInfo.itemId != iid.itemInfo.itemId)) {	// 強化時は同じ品質、レアが追加の条件
					continue;
				}
				
				// The other modes need the same subclass and an item that is not equipped.
				// Up-quality mode also needs matching quality and itemId, checked just above.
				if (d.itemInfo.itemSubClass == iid.itemInfo.itemSubClass && Inventory.mainInstance.isItemEquiped(d) == false) {
					ListItemCharSupporterInfo lici = new ListItemCharSupporterInfo();
					lici.ItemData = d;
					_itemCharSupporterInfoList.Add(lici);
				}
			}
		}
		
		sort();
			
		if (_tmpJiSiSelectedList != null) {
			for (int a = 0; a < _itemCharSupporterInfoList.Count; ++a) {
				for (int b = 0; b < _tmpJiSiSelectedList.Count; ++b) {
					// In fUHFq mode rows are matched against the incoming list as whole entries;
					// otherwise they are matched by ItemData. Each match marks the row and adds
					// one to the count.
					if (fUHFq) {
						// テクノロジー強化は下から別のテクノロジーを強化する時、複数個一括で強化できるが、
						// 最大数は個に変える必要があるのは処理を特別扱いとした
						if (_itemCharSupporterInfoList[a] == _tmpJiSiSelectedList[b]) {
							ListItemCharSupporterInfo lici = (ListItemCharSupporterInfo)_itemCharSupporterInfoList[a];
							
							lici._selected = true;
							++_selectedCount;
							break;
						}
					} else if (_itemCharSupporterInfoList[a].ItemData == _tmpJiSiSelectedList[b].ItemData) {
						ListItemCharSupporterInfo lici = (ListItemCharSupporterInfo)_itemCharSupporterInfoList[a];
						
						lici._selected = true;
						++_selectedCount;
						break;
					}
				}
			}
		
			_tmpJiSiSelectedList = null;
		}
		
		_scrollListGroup._listItemDetail._curItemCount = _itemCharSupporterInfoList.Count;
	}
	
	void reloadCharList() {
		_itemCharSupporterInfoList.Clear();
		
		CharAttrib ca = _itemCharSupporterInfo.CharAttrib;
		
		int cc = Inventory.mainInstance.charAttribArray.Count;
		for (int i = 0; i < cc; ++i) {
			CharAttrib d = Inventory.mainInstance.charAttribArray[i];
			
			// 自分は表示しない
			if (d == ca || d.charUniqueId == ca.charUniqueId) {
				continue;
			}
			
			if (_filterByUpQuality && (d.quality != ca.quality || d.charInfo.charInfoId != ca.charInfo.charInfoId)) {	// 強化時は同じ品質、レアが追加の条件
				continue;
			}

			// 編隊中は強化に使用できない
			if (Inventory.mainInstance.isBattleCharUniqueId(d.charUniqueId) == false) {
				ListItemCharSupporterInfo lici = new ListItemCharSupporterInfo();
				lici.CharAttrib = d;
				_itemCharSupporterInfoList.Add(lici);
			}
		}
		
		// 通常の強化のリスト
		if (_filterByUpQuality == false) {
			// 武将はかける
			cc = Inventory.mainInstance.supporterAttribArray.Count;
			// Plain upgrade also lists supporters not in the battle team, after the characters.
			// Up-quality mode lists only characters with the same charInfoId and quality.
			for (int i = 0; i < cc; ++i) {
				SupporterAttrib d = Inventory.mainInstance.supporterAttribArray[i];
			
				// 編隊中は強化に使用できない
				if (Inventory.mainInstance.isBattleSupporterUniqueId(d.charUniqueId) == false) {
					ListItemCharSupporterInfo lici = new ListItemCharSupporterInfo();
					lici.SupporterAttrib = d;
					_itemCharSupporterInfoList.Add(lici);
				}
			}
		}
		
		sort();
		
		if (_tmpJiSiSelectedList != null) {
			for (int a = 0; a < _itemCharSupporterInfoList.Count; ++a) {
				for (int b = 0; b < _tmpJiSiSelectedList.Count; ++b) {
					// A row matches on whichever of CharAttrib or SupporterAttrib it holds. The
					// null checks stop a row of one kind from matching an incoming entry of the
					// other kind through two nulls.
					if ((_itemCharSupporterInfoList[a].CharAttrib != null && _itemCharSupporterInfoList[a].CharAttrib == _tmpJiSiSelectedList[b].CharAttrib) ||
						(_itemCharSupporterInfoList[a].SupporterAttrib != null && _itemCharSupporterInfoList[a].SupporterAttrib == _tmpJiSiSelectedList[b].SupporterAttrib)) {
						ListItemCharSupporterInfo lici = (ListItemCharSupporterInfo)_itemCharSupporterInfoList[a];
						
						lici._selected = true;
						++_selectedCount;
						break;
					}
				}
			}
		
			_tmpJiSiSelectedList = null;
		}
		

		_scrollListGroup._listItemDetail._curItemCount = _itemCharSupporterInfoList.Count;
	}
	
	/// <summary>
	/// Follows the same flow as reloadCharList for a supporter base, but lists only supporters and
	/// matches on SupporterAttrib.
	/// </summary>
	void reloadSupporterList() {
		_itemCharSupporterInfoList.Clear();
		
		SupporterAttrib sa = _itemCharSupporterInfo.SupporterAttrib;
		
		int cc = Inventory.mainInstance.supporterAttribArray.Count;
		for (int i = 0; i < cc; ++i) {
			SupporterAttrib d = Inventory.mainInstance.supporterAttribArray[i];
			
			// 自分は表示しない
			if (d == sa || d.charUniqueId == sa.charUniqueId) {
				continue;
			}
			
			if (_filterByUpQuality && (d.quality != sa.quality || d.supporterInfo.charInfoId != sa.supporterInfo.charInfoId)) {	// 強化時は同じ品質、レアが追加の条件
				continue;
			}

			// 編隊中は強化に使用できない
			if (Inventory.mainInstance.isBattleSupporterUniqueId(d.charUniqueId) == false) {
				ListItemCharSupporterInfo lici = new ListItemCharSupporterInfo();
				lici.SupporterAttrib = d;
				_itemCharSupporterInfoList.Add(lici);
			}
		}
		
		sort();
		
		if (_tmpJiSiSelectedList != null) {
			for (int a = 0; a < _itemCharSupporterInfoList.Count; ++a) {
				for (int b = 0; b < _tmpJiSiSelectedList.Count; ++b) {
					if (	_itemCharSupporterInfoList[a].SupporterAttrib == _tmpJiSiSelectedList[b].SupporterAttrib) {
						ListItemCharSupporterInfo lici = (ListItemCharSupporterInfo)_itemCharSupporterInfoList[a];
						
						lici._selected = true;
						++_selectedCount;
						break;
					}
				}
			}
		
			_tmpJiSiSelectedList = null;
		}
		
		_scrollListGroup._listItemDetail._curItemCount = _itemCharSupporterInfoList.Count;
	}
	
	void sort() {
		// Lists of zero or one entry are left as they are.
		if (_itemCharSupporterInfoList.Count > 1) {
			if (_sortFlag) {
				ItemCharSupporterInfo.Sort(_itemCharSupporterInfoList, new ItemCharSupporterInfo.RareAscendingComparer());
			} else {
				ItemCharSupporterInfo.Sort(_itemCharSupporterInfoList, new ItemCharSupporterInfo.RareDecendingComparer());
			}
		}
	}
	
	void resetSelected() {
		foreach (ItemCharSupporterInfo ici in _itemCharSupporterInfoList) {
			ListItemCharSupporterInfo lici = (ListItemCharSupporterInfo)ici;
			
			lici._selected = false;
		}	
		
		_selectedCount = 0;
	}
	
//------------------------- popup sorting window -----------------------------
	public void sortDelegate(System.Collections.Generic.List<ItemCharSupporterInfo> sortedItemCharSupporterInfoList) {
		// A null result from the popup keeps the current list. Otherwise the list is replaced in
		// the popup's order, and the scroll position is adjusted to the new row count.
		if (sortedItemCharSupporterInfoList == null) {
			return;
		}
		
		_itemCharSupporterInfoList.Clear();
		
		foreach (ItemCharSupporterInfo i in sortedItemCharSupporterInfoList) {
			_itemCharSupporterInfoList.Add(i);
		}
		
		_scrollListGroup._listItemDetail._curItemCount = _itemCharSupporterInfoList.Count;
		GUIMain.Instance.fixScrollPos(_scrollListGroup, true);
	}
}
