/*
 * Draws the post-match result screen for versus play on top of the EndStageMenu base, adding a row
 * of up to three reward boxes and a paid box, each with a timed item roulette. When the base has
 * not been set up through init, OnEnable copies the current team's character data from VersusMain.
 * OnGUI letterboxes a fixed-size virtual canvas and draws the rewards, boxes and back button, then
 * forwards clicks and roulette time-outs to VersusMain. VersusMain drives each box back through
 * startVersusBoxRoulette, stopVersusBoxRoulette and setVersusBoxRewardItem. Dialog types 120 to
 * 122 are routed to the enlarged chest-box dialog of the matching box.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;



/// <summary>
/// アリーナシーン終了後表示メニュー
/// </summary>
[AddComponentMenu("versus/EndVersusMenu")]
public class EndVersusMenu : EndStageMenu
{

	/// <summary>
	/// OnGUI uses this field for button and time-out callbacks, while OnEnable looks up its own
	/// local instance through VersusMain.findInstance.
	/// </summary>
	public VersusMain versusMain;
	
	public GUIStyle versusBoxBgStyle;
	public Texture2D versusBoxLabel1Tex;
	public GUIStyle versusBoxButtonStyle;
	
	/// <summary>
	/// Rects are in virtual-canvas units. versusBoxGroupRect is the first box's group, and each
	/// later box is shifted right by the group width of 92, so the boxes start at x = 477, 569 and
	/// 661.
	/// </summary>
	Rect versusBoxBgRect = new Rect(468, 83, 292, 132);
	Rect versusBoxGroupRect = new Rect(477, 125, 92, 86);
	Rect versusBoxButtonRect = new Rect(1, 1, 90, 83);
	Rect versusItemReceviedRect = new Rect(9, 7, 72, 70);

	/// <summary>
	/// The paid-box rects after this one are relative to the group this rect opens. The 115-wide
	/// cost group moves right by its width after each cost that is shown.
	/// </summary>
	Rect vitemGroupBgRect = new Rect(772, 83, 145, 132);
	Rect vpaidBoxCostGroupRect = new Rect(30, 15, 115, 26);
	Rect vpaidBoxCashIconRect = new Rect(0, 2, 24, 24);
	Rect vpaidBoxCashValueRect = new Rect(27, 0, 65, 26);
	Rect vpaidBoxGoldCoinIconRect = new Rect(5, 2, 31, 24);
	Rect vpaidBoxGoldCoinValueRect = new Rect(44, 0, 48, 26);
	Rect vpayItemButtonRect = new Rect(30, 46, 82, 78);
	Rect vpaidBoxItemReceivedRect = new Rect(35, 50, 72, 70);
	
	const int VERSUS_CHEST_MAX = 3;

	/// <summary>
	/// Holds one state per reward box. OnGUI draws the box row only when element 0 is enabled, and
	/// each box's dialog type is derived from its index.
	/// </summary>
	public ChestBoxState[] versusBoxes = new ChestBoxState[VERSUS_CHEST_MAX];



	/// <summary>
	/// Hides the base class field of the same name. While this time lies in the past, as the
	/// initial value does, each OnGUI pass with no dialog open calls onReportMenuClick.
	/// </summary>
	private new float autoNextStepTime = -100000f;
	/// <summary>
	/// Box n uses dialog type 120 + n, so types 120 to 122 are taken by the three roulettes.
	/// </summary>
	protected const int DIALOGTYPE_VERSUS_ROULETTE = 120;



	public void init(bool isWin, IEnumerable<CharAttrib> charAttribs, SupporterAttrib teamSupporter,
		int fame, int exp, int cash,
		bool backButtonOn, OnButtonDelegate funcBackButton)
	{
		base.init(isWin, charAttribs, teamSupporter,
				fame, exp, cash,
				backButtonOn, funcBackButton);
	}

	void OnEnable()
	{
		// Team data is pulled from VersusMain only when the base menu was not already filled in
		// through init.
		if (!isInited) {
			if (Inventory.mainInstance != null) {
			}
			
			VersusMain versusMain = VersusMain.findInstance;
			if (versusMain != null && versusMain.MyTeam != null) {
				CharAttrib[] tmpCharAttribs = new CharAttrib[versusMain.MyTeam.Count];
				// Levels are recorded before rewards are applied, and charLvUpStartTime gets one
				// slot per character to match.
				charAttribBeforeLevels = new int[versusMain.MyTeam.Count];
				int i = 0;
				foreach (SoldierGroup sg in versusMain.MyTeam) {
					tmpCharAttribs[i] = sg.charAttrib;
					charAttribBeforeLevels[i] = tmpCharAttribs[i].level;
					++i;
				}
				charAttribArray = tmpCharAttribs;
				charLvUpStartTime = new float[charAttribBeforeLevels.Length];
				
				supporterAttrib = versusMain.MyTeam.teamSupporter;
			}
				
			updateInventoryState();
		}

		if (textResInstance == null) {
			textResInstance = VersusMain.textResInstance;
		}

		lastMouseDownButtonFlag = 0;
	}
	
	void OnDisable()
	{
		// Dropping these arrays when not initialized makes the next OnEnable rebuild them from the
		// team as it is then.
		if (!isInited) {
			charAttribArray = null;
			charAttribBeforeLevels = null;
			charLvUpStartTime = null;
		}
	}
	
	void Start()
	{
		// Turns off the layout event pass for this OnGUI, since every control here is placed with
		// an explicit rect.
		useGUILayout = false;
	}
	
	void OnGUI()
	{
		beginFixMouseDrag();

		Matrix4x4 matOrg = GUI.matrix;
		Vector3 guiScaleVector = Vector3.one;
		Vector3 guiTransVector = Vector3.zero;
		// Compares aspect ratios by cross-multiplying. A screen relatively taller than the canvas
		// is scaled to fit its width and centered with black bars above and below; otherwise it
		// fits the height, with bars left and right. For a screen twice the canvas width and 2.5
		// times its height, the scale is 2 and the vertical offset is 0.25 canvas heights.
		if (Screen.height * BASE_GUI_WIDTH >= Screen.width * BASE_GUI_HEIGHT) {
			guiScaleVector.x = guiScaleVector.y = 1.0f * Screen.width / BASE_GUI_WIDTH;
			guiTransVector.y = (Screen.height - BASE_GUI_HEIGHT * guiScaleVector.y) / 2;
			GUI.DrawTexture(new Rect(0, 0, Screen.width, Mathf.CeilToInt(guiTransVector.y)), fillBlackTex);
			GUI.DrawTexture(new Rect(0, Screen.height - guiTransVector.y, Screen.width, guiTransVector.y), fillBlackTex);
		} else {
			guiScaleVector.x = guiScaleVector.y = 1.0f * Screen.height / BASE_GUI_HEIGHT;
			guiTransVector.x = (Screen.width - BASE_GUI_WIDTH * guiScaleVector.x) / 2;
			GUI.DrawTexture(new Rect(0, 0, Mathf.CeilToInt(guiTransVector.x), Screen.height), fillBlackTex);
			GUI.DrawTexture(new Rect(Screen.width - guiTransVector.x, 0, guiTransVector.x, Screen.height), fillBlackTex);
		}
		// Every later rect is in canvas units, and matOrg is restored at the end.
		GUI.matrix = Matrix4x4.TRS(guiTransVector, Quaternion.identity, guiScaleVector);

		
		Color orgColor = GUI.color;
		if (isDialogOpen()) {
			// Dims the menu while a dialog is open. orgColor is restored before the dialogs are
			// drawn, so they appear at full color.
			GUI.color = orgColor * Color.gray;
		}
		Color baseColor = GUI.color;
		
		// 白背景
		GUI.DrawTexture(bgRect, bgTex);

		// 上部横線
		GUI.DrawTexture(upLineRect, upLineTex);


		// インベントリ
		drawInventoryMain(inventoryState);

		
		// 報酬背景
		GUI.DrawTexture(bonusBgRect, bonusBgTex);
		string strToAdd;
		strToAdd = fameToAdd.ToString(toAddNumFormat);
		fontSmallNum.drawString(fameToAddRect, strToAdd, 1, 1, TextAnchor.MiddleRight);
		strToAdd = expToAdd.ToString(toAddNumFormat);
		fontSmallNum.drawString(expToAddRect, strToAdd, 1, 1, TextAnchor.MiddleRight);
		strToAdd = cashToAdd.ToString(toAddNumFormat);
		fontSmallNum.drawString(cashToAddRect, strToAdd, 1, 1, TextAnchor.MiddleRight);

		
		drawCharCards();
		
		
		if (versusBoxes[0].enabled) {
			GUI.Box(versusBoxBgRect, versusBoxLabel1Tex, versusBoxBgStyle);
			Rect tmpRect = versusBoxGroupRect;
			for (int i = 0; i < versusBoxes.Length; ++i) {
				GUI.BeginGroup(tmpRect);
				// A box can be clicked only while its open button is shown and no dialog is open.
				// Otherwise the button is painted as a static image and the box shows its roulette
				// or its received item.
				if (versusBoxes[i].showOpenButton && !isDialogOpen()) {
					if (GUI.Button(versusBoxButtonRect, string.Empty, versusBoxButtonStyle) && !isDialogOpen()) {
						versusMain.onVersusBoxButton(i);
					}
				} else {
					if (Event.current.type == EventType.Repaint) {
						versusBoxButtonStyle.Draw(versusBoxButtonRect, false, true, false, false);
					}

					if (versusBoxes[i].rouletteOn) {
						GUI.DrawTexture(versusItemReceviedRect, itemReceivedTex);
	
						// ランダム処理
						if (!versusBoxes[i].dialogOn && versusBoxes[i].rouletteItemList.Length > 0) {
							// Seeding Random with the box's stored seed plus the tick makes its
							// output repeat within one tick. The old seed is restored afterwards,
							// so other users of Random keep their sequence.
							int oldRandom = Random.seed;
							// Counts tenths of a second since the roulette started, so the item
							// shown changes every 0.1 s.
							int randseed = (int)(Mathf.FloorToInt((Time.realtimeSinceStartup - versusBoxes[i].rouletteStartTime) * 10.0f));
							Random.seed = versusBoxes[i].rouletteRandomSeed + randseed;
							Random.Range(0, 10);
							Random.Range(0, 10);
							// The item fades up from black to full brightness over 3 s; at 1.5 s,
							// alp is 0.5.
							float alp = Mathf.Clamp((Time.realtimeSinceStartup - versusBoxes[i].rouletteStartTime) / 3.0f, 0f, 1f);
							GUI.color = baseColor * new Color(alp, alp, alp, 1.0f);
							// Unsigned arithmetic wraps instead of going negative. With tick 3 and
							// seed 5, randv = 9 + 15 = 24, which picks index 0 of a four-item
							// list.
							uint randv = (uint)randseed * (uint)randseed + (uint)randseed * (uint)versusBoxes[i].rouletteRandomSeed;
							RewardItemRec iw = versusBoxes[i].rouletteItemList[randv % versusBoxes[i].rouletteItemList.Length];
							drawRewardItem(versusItemReceviedRect, iw, iw.qtyRandom());
							GUI.color = baseColor;
							Random.seed = oldRandom;
						}
						
						// Once 3 s have passed, VersusMain is notified on every OnGUI pass for as
						// long as rouletteOn stays true.
						if ((Time.realtimeSinceStartup - versusBoxes[i].rouletteStartTime) >= 3.0f) {
							versusMain.onVersusBoxRouletteTimeup(i);
						}
					} else if (versusBoxes[i].hasRewardItem) {
						if (Event.current.type == EventType.Repaint) {
							versusBoxButtonStyle.Draw(versusBoxButtonRect, false, true, false, false);
						}
						
						GUI.DrawTexture(versusItemReceviedRect, itemReceivedTex);
						drawRewardItem(versusItemReceviedRect, versusBoxes[i].rewardItem, versusBoxes[i].rewardItemQty);
						
						// 選択ボタン
						if (!isDialogOpen() && GUI.Button(versusItemReceviedRect, string.Empty, transparentStyle)) {
							startCardViewDialog(versusBoxes[i].itemReceived);
						}
					}
				}
				GUI.EndGroup();
				// Moves the next box group one group width to the right.
				tmpRect.x += tmpRect.width;
			}
		}
		
		// 有料宝箱
		if (paidBox.enabled) {
			// アイテム購入ちょっとまってノート風GUI
			GUI.Label(vitemGroupBgRect, string.Empty, itemGroupBgFrame);

			GUI.BeginGroup(vitemGroupBgRect);
			
			// 宝箱のコストはいるかないか上で分かれているようだ
			Rect paidBoxCostRect = vpaidBoxCostGroupRect;
			// Only nonzero costs are shown. When both are shown, the gold coin cost sits 115 units
			// to the right of the cash cost.
			if (paidBox.costCash != 0) {
				GUI.BeginGroup(paidBoxCostRect);
				GUI.DrawTexture(vpaidBoxCashIconRect, cashIconTex);
				GUI.Box(vpaidBoxCashValueRect, paidBox.costCash.ToString(), moneyStyle);
				
				paidBoxCostRect.x += paidBoxCostRect.width;
				GUI.EndGroup();
			}
			if (paidBox.costGoldCoin != 0) {
				GUI.BeginGroup(paidBoxCostRect);
				GUI.DrawTexture(vpaidBoxGoldCoinIconRect, goldCoinIconTex);
				GUI.Box(vpaidBoxGoldCoinValueRect, paidBox.costGoldCoin.ToString(), moneyStyle);
				
				paidBoxCostRect.x += paidBoxCostRect.width;
				GUI.EndGroup();
			}
			
			if (paidBox.showOpenButton && !isDialogOpen()) {
				if (GUI.Button(vpayItemButtonRect, string.Empty, payItemButtonStyle)) {
					// The checks run in order: first a missing inventory or a full bag, then not
					// enough cash or gold coin. Only when both pass does the type 104 confirmation
					// dialog open with paidBoxButtonCallback.
					if (Inventory.mainInstance == null || Inventory.mainInstance.isInvBagSizeFull()) {
						openDialog(null, 1, textResInstance.defLang[16][64], null, null);
					} else {
						// && binds tighter than ||, so each currency is compared only when its
						// cost is above zero.
						if (paidBox.costCash > 0 && Inventory.mainInstance.cash < paidBox.costCash
							|| paidBox.costGoldCoin > 0 && Inventory.mainInstance.goldcoin < paidBox.costGoldCoin)
						{
							openDialog(null, 1, textResInstance.defLang[15][8], null, null);
						} else {
							openDialog(null, 104, textResInstance.defLang[15][7], paidBoxButtonCallback, null);
						}
					}
				}
			} else {
				if (Event.current.type == EventType.Repaint) {
					payItemButtonStyle.Draw(vpayItemButtonRect, string.Empty, false, false, false, false);
				}
				
				// Draws the same roulette as the reward boxes, but uses the paid box's seed and
				// start time and reports the time-out through onPaidBoxRouletteTimeup.
				if (paidBox.rouletteOn) {
					GUI.DrawTexture(vpaidBoxItemReceivedRect, itemReceivedTex);

					// ランダム処理
					if (!paidBox.dialogOn && paidBox.rouletteItemList.Length > 0) {
						int oldRandom = Random.seed;
						int randseed = (int)(Mathf.FloorToInt((Time.realtimeSinceStartup - paidBox.rouletteStartTime) * 10.0f));
						Random.seed = paidBox.rouletteRandomSeed + randseed;
						Random.Range(0, 10);
						Random.Range(0, 10);
						float alp = Mathf.Clamp((Time.realtimeSinceStartup - paidBox.rouletteStartTime) / 3.0f, 0f, 1f);
						GUI.color = baseColor * new Color(alp, alp, alp, 1.0f);
						uint randv = (uint)randseed * (uint)randseed + (uint)randseed * (uint)paidBox.rouletteRandomSeed;
						RewardItemRec iw = paidBox.rouletteItemList[randv % paidBox.rouletteItemList.Length];
						drawRewardItem(vpaidBoxItemReceivedRect, iw, iw.qtyRandom());
						GUI.color = baseColor;
						Random.seed = oldRandom;
					}
					
					if ((Time.realtimeSinceStartup - paidBox.rouletteStartTime) >= 3.0f) {
						versusMain.onPaidBoxRouletteTimeup();
					}
				} else if (paidBox.hasRewardItem) {
					GUI.DrawTexture(vpaidBoxItemReceivedRect, itemReceivedTex);
					drawRewardItem(vpaidBoxItemReceivedRect, paidBox.rewardItem, paidBox.rewardItemQty);
					
					// 選択ボタン
					if (!isDialogOpen() && GUI.Button(vpaidBoxItemReceivedRect, string.Empty, transparentStyle)) {
						startCardViewDialog(paidBox.itemReceived);
					}
				}
			}
	
			GUI.EndGroup();
		}

		// 戻るボタン
		if (showBackButton) {
			// On a loss, the advice dialog drawn here can trigger the back callback by itself.
			if (!isWinReport && !isDialogOpen() && drawLoseAdviceDialog()) {	// パーティの生命が全滅した時のワンクッション
				if (backButtonCallback != null) {
					backButtonCallback();
				}
			}
			// While a dialog is open, the back button is only painted, so it cannot be pressed.
			if (!isDialogOpen()) {
				if (GUI.Button(backButtonRect, string.Empty, backButtonStyle)) {	// 戻る
					if (backButtonCallback != null) {
						backButtonCallback();
					}
				}
			} else {
				if (Event.current.type == EventType.Repaint) {
					backButtonStyle.Draw(backButtonRect, false, false, false, false);
				}
			}
		}
		
		GUI.color = orgColor;

		if (isDialogOpen()) {
			drawDialogs();
		} else {
			// With no dialog open, either a mouse press or reaching autoNextStepTime advances the
			// report through VersusMain and sets the timer back to the past value.
			if (Event.current.type == EventType.MouseDown || Time.realtimeSinceStartup >= autoNextStepTime) {
				if (versusMain != null) {
					autoNextStepTime = -100000f;
					versusMain.onReportMenuClick();
				}
			}
		}

		GUI.matrix = matOrg;
		
		endFixMouseDrag();
	}
	
	/// <summary>
	/// 子クラスで抽象報酬アイテムが使用されていた場合は現在のアイテムボーナス値の変化に応じた量に翻訳しとく
	/// </summary>
	/// <param name='baseRect'>Base rect.</param>
	/// <param name='randomItem'>Random item.</param>
	/// <param name='qty'>Qty.</param>
	protected override void drawRewardItem(Rect baseRect, RewardItemRec randomItem, int qty)
	{
		// Quantities are translated before drawing, so resource rewards appear at their scaled
		// amount.
		base.drawRewardItem(baseRect, randomItem, translateRewardQty(randomItem, qty));
	}
	/// <summary>
	/// 子クラスで抽象報酬アイテムが使用されていた場合
	/// </summary>
	/// <param name='randomItem'>Random item.</param>
	/// <param name='qty'>Qty.</param>
	/// <param name='drawStatusLine'>Draw status line.</param>
	protected override void drawChestBoxDialogItem(RewardItemRec randomItem, int qty, bool drawStatusLine)
	{
		// Applies the same translation in the enlarged dialog, so its amount matches the one drawn
		// in the box.
		base.drawChestBoxDialogItem(randomItem, translateRewardQty(randomItem, qty), drawStatusLine);
	}

	public void startVersusBoxRoulette(int versusBoxId, OnButtonDelegate closeDialogCallback)
	{
		// Marks the box as spinning and opens its roulette dialog of type 120 + versusBoxId,
		// reusing the stored handle. The start time and Random seed recorded next drive the
		// animation in OnGUI and in the dialog.
		versusBoxes[versusBoxId].rouletteOn = true;
		versusBoxes[versusBoxId].dialogHandle = openDialog(versusBoxes[versusBoxId].dialogHandle,
				DIALOGTYPE_VERSUS_ROULETTE + versusBoxId, null, versusBoxes[versusBoxId].onRouletteDialogOk, null);
		versusBoxes[versusBoxId].closeDialogCallback = closeDialogCallback;
		versusBoxes[versusBoxId].rouletteStartTime = Time.realtimeSinceStartup;
		versusBoxes[versusBoxId].rouletteRandomSeed = Random.seed;
		
		// The start sound is assigned even when effects are off, but it is played only when they
		// are enabled.
		audio.clip = rouletteStartSound;
		if (GameConfig.EnableSoundEffect) {
			audio.Play();
		}
	}

	public void stopVersusBoxRoulette(int versusBoxId)
	{
		// Once rouletteOn is off, OnGUI draws the received item, provided hasRewardItem was set
		// through setVersusBoxRewardItem.
		versusBoxes[versusBoxId].rouletteOn = false;
		
		audio.Stop();
		if (GameConfig.EnableSoundEffect) {
			audio.PlayOneShot(rouletteStopSound);
		}
	}

	public void setVersusBoxRewardItem(int versusBoxId, RewardItemReceived rewardItem)
	{
		versusBoxes[versusBoxId].itemReceived = rewardItem;
		versusBoxes[versusBoxId].hasRewardItem = true;
	}
	
	/// <summary>
	/// 報酬アイテムの数量を報酬値に応じて換算する
	/// </summary>
	/// <returns>
	/// The translated quantity.
	/// </returns>
	/// <param name='rewardItemRec'>
	/// Reward item rec.
	/// </param>
	/// <param name='randomQty'>
	/// Random qty.
	/// </param>
	public int translateRewardQty(RewardItemRec rewardItemRec, int randomQty)
	{
		// For cash, fame and exp, randomQty is treated as a percentage of the size of this match's
		// matching reward, truncated by integer division. For cashToAdd = -250 and randomQty = 40,
		// the result is 100. Every other resource type keeps randomQty unchanged.
		switch (rewardItemRec.resourceType) {
		case Inventory.QuantityResourceEnum.CASH:
			return Mathf.Abs(cashToAdd) * randomQty / 100;
		case Inventory.QuantityResourceEnum.FAME:
			return Mathf.Abs(fameToAdd) * randomQty / 100;
		case Inventory.QuantityResourceEnum.EXP:
			return Mathf.Abs(expToAdd) * randomQty / 100;
		default:
			break;
		}
		return randomQty;
	}

	public void setAutoNextStep(float realTime)
	{
		// Takes a Time.realtimeSinceStartup value; OnGUI advances on its own once that time is
		// reached.
		autoNextStepTime = realTime;
	}

	protected override int drawDialog(DialogHandle dialog)
	{
		int act = 0;
		
		// ルーレットを拡大モードで置き換える
		if (dialog.dialogType >= DIALOGTYPE_VERSUS_ROULETTE && dialog.dialogType < DIALOGTYPE_VERSUS_ROULETTE + VERSUS_CHEST_MAX) {
			act = drawChestBoxDialog(versusBoxes[dialog.dialogType - DIALOGTYPE_VERSUS_ROULETTE]) ? 1 : 0;
		} else {
			act = base.drawDialog(dialog);
		}
		
		return act;
	}
}
