/*
 * Attribute component for NPC units, driven by an NPCInfo record. onStart finds the name displays
 * before the base start runs, then equips the default weapon and replacement body parts. It shows
 * either a name graphic or a localized text name, and destroys any name display left hidden. It
 * also fills the base attributes from the record, gives experience to the killer and lowers Int
 * for low-level NPCs when offline under a configuration flag.
 */
using UnityEngine;

[AddComponentMenu("unit/NPCAttribCPN")]
public class NPCAttribCPN : UnitAttribCPN {
	public NPCInfo npcInfo;
	
	public override CharInfo getCharInfo() {
		return this.npcInfo;
	}
	
	public override void onStart() {
		TextMesh nameTextMesh;
		Renderer nameHMeshRenderer;
		Transform nameHMeshTrans;
		UnitHeadHpBar headHpBar;
		bool nameHGraphShown;
		
		nameTextMesh = GetComponentInChildren<TextMesh>();
		nameHMeshRenderer = null;
		nameHMeshTrans = transform.Find("NameHMeshParent/NameHMesh");
		if(nameHMeshTrans != null) {
			nameHMeshRenderer = nameHMeshTrans.renderer;
		}
		headHpBar = GetComponentInChildren<UnitHeadHpBar>();
		
		base.onStart();
		
		if(unitComponent != null && npcInfo.defaultWeaponPrefab != null) {
			unitComponent.changeMeleeWeapon(npcInfo.defaultWeaponPrefab, null, 0);			
		}
		// Each array index is cast to BodyPartEnum, so the slots must follow that enum's order; a
		// null slot keeps the existing part.
		for(int index0 = 0; index0 < npcInfo.changePartPrefabs.Length; ++index0) {
			if(npcInfo.changePartPrefabs[index0] != null) {
				unitComponent.partChangerComponent.replacePart((BodyPartEnum)index0, npcInfo.changePartPrefabs[index0]);
			}
		}
		nameHGraphShown = false;
		if(nameHMeshRenderer != null) {
			Texture2D nameHGraph;
			
			if((nameHGraph = npcInfo.nameHGraph) != null) {
				Vector3 temp;
				
				nameHMeshRenderer.material.mainTexture = nameHGraph;
				nameHMeshRenderer.enabled = true;
				temp = nameHMeshTrans.localScale;
				// Matches the texture's aspect ratio: a 256x64 graphic with y scale 0.5 gives x 2.
				temp.x = temp.y * (float)(nameHGraph.width) / (float)(nameHGraph.height);
				nameHMeshTrans.localScale = temp;
				temp = nameHMeshTrans.parent.localPosition;
				// Lifts the name by bodyHeight minus 2.4; for example, bodyHeight 3 raises it by
				// 0.6.
				temp.y += npcInfo.bodyHeight - 2.4f;
				nameHMeshTrans.parent.localPosition = temp;
				nameHGraphShown = true;
			}
		}
		// The text name is only a fallback, used when no graphic was shown and a name id is set.
		if(!nameHGraphShown && nameTextMesh != null && npcInfo.charUniqueNameId != 0) {
			Vector3 temp;
			
			nameTextMesh.text = BattleMain.textResInstance.defLang[(int)Language.LanguageId.TactyicsName][npcInfo.charUniqueNameId];
			nameTextMesh.renderer.enabled = true;
			temp = nameTextMesh.transform.localPosition;
			temp.y += npcInfo.bodyHeight - 2.4f;
			nameTextMesh.transform.localPosition = temp;
		}
		
		if(nameHMeshRenderer != null && !nameHMeshRenderer.enabled) {
			Destroy(nameHMeshTrans.parent.gameObject);
		}
		if(nameTextMesh != null && !nameTextMesh.renderer.enabled) {
			Destroy(nameTextMesh.gameObject);
		}
		
		if(headHpBar != null && npcInfo.charUniqueNameId == 0) {
			Destroy(headHpBar.transform.parent.gameObject);
		}
		
		RadarObjectHost radarObjectHost;
		
		radarObjectHost = GetComponent<RadarObjectHost>();
		if(radarObjectHost != null && npcInfo.radarObjectPrefab != null) {
			radarObjectHost.radarObjectPrefab = npcInfo.radarObjectPrefab;
		}
	}
	
	public override void recalcBaseAttrib() {
		if(npcInfo == null) {
			baseAttrib.resetSafeValue();
		} else {
			baseAttrib.copyValues(npcInfo.initUnitAttrib);
		}
		baseAttribUpToDate = true;
	}
	
	public override void setDead(IAttacker attacker) {
		if(IsDead) {
			return;
		}
		base.setDead(attacker);
		if(attacker != null) {
			// The IsDead check above means experience is granted only once.
			attacker.UnitAttribComponent.gainExp(npcInfo.exp, true);
		}
	}
	
	protected override void postToModifierVector() {
		base.postToModifierVector();
		if(GameConfig.OnlineMode == false && GameConfig.EnableChapterOneLowAbility) {
			if(npcInfo.initLevel >= 1 && npcInfo.initLevel <= 13) {
				// For example, initLevel 10 subtracts (14 - 10) * 6 = 24, and level 13 subtracts
				// 6.
				modifierVector[(int)AttribType.Int] -= (14 - npcInfo.initLevel) * 6;
			}
		}
	}
}
