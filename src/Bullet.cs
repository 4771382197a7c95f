/*
 * A pooled projectile: init launches it with a source attacker and skill event and schedules
 * onLifeEnd after lifeTime. Contacts in onHit only record acceptable targets or an obstacle and
 * switch the component on, so the next FixedUpdate applies the skill event to what was gathered
 * and then ends the bullet or lets it fly on. Applying the event dispatches on its type to damage,
 * heal, buff or buff cleaning, either on the one touched target met first or on all touched and
 * area targets. Instances are taken from and returned to a static per-prefab pool when caching is
 * on, and per-flight state is reset on return.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[AddComponentMenu("weapon bullet/Bullet")]
public class Bullet : MonoBehaviour
{
	/// <summary>
	/// Velocity in the bullet's own axes, applied once as a velocity change in init; a non-zero
	/// override passed to init replaces it, and pooled reuse restores the prefab's value.
	/// </summary>
	public Vector3 initLocalVelocity;
	
	public float lifeTime;
	
	/// <summary>
	/// When false, the first FixedUpdate that has collected targets ends the bullet.
	/// </summary>
	public bool penetrateUnit;
	
	public bool penetrateObstacle = false;
	
	IAttacker sourceAttacker = null;
	
	int sourceSideId = 0;
	
	public IAttacker SourceAttacker {
		get {
			return sourceAttacker;
		}
	}

	SkillInfo sourceSkillInfo = null;
	
	public SkillInfo SourceSkillInfo {
		get {
			return sourceSkillInfo;
		}
	}

	SkillEvent bulletEvent = null;
	
	public SkillEvent BulletEvent {
		get {
			return bulletEvent;
		}
	}
	
	/// <summary>
	/// Attacker stats captured at init and passed to sufferAttackDamage on every damage this bullet
	/// deals.
	/// </summary>
	UnitBattleAttrib attackerBattleAttrib = null;
	
	
	
	/*speicif perrty value restored at destory*/
	
	private Dictionary<IAttacked, bool> unitCollided = null;
		
	/// <summary>
	/// Instance ids already handled this flight: true for units hit and passed through, false for
	/// units rejected by the target-type test; both are skipped by later contacts and area
	/// searches.
	/// </summary>
	private Dictionary<int, bool> unitHittedIds = null;
		
	/// <summary>
	/// Set by any solid contact that is not an attackable unit; read in FixedUpdate.
	/// </summary>
	private bool hitObstacle = false;
		
	/*speicif perrty value fixed from prefab, no need to restore value at destory*/
	
	private static int collideLayerMask = 0;
	
	/// <summary>
	/// Built once from the physics collision matrix: it starts with all bits set (-1) and clears
	/// bit i for each layer i that the Bullets layer ignores, so if only layer 8 is ignored the
	/// mask is ~(1 &lt;&lt; 8). Zero marks a mask not yet computed.
	/// </summary>
	public static int CollideLayerMask
	{
		get {
			if (collideLayerMask == 0) {
				int bulletLayerMask = LayerMask.NameToLayer("Bullets");
				collideLayerMask = -1;
				for (int i = 0; i < 32; ++i)
				{
					if (Physics.GetIgnoreLayerCollision(bulletLayerMask, i))
					{
						collideLayerMask &= ~(1 << (i & 0x1F));
					}
				}
			}
			return collideLayerMask;
		}
	}
		
	public Transform explodeParticlePrefab;
	
	
	#region init
	/// <summary>
	/// Precondition: a rigidbody, and a non-null srcSkillInfo, which onHit reads. The component is
	/// disabled right after launch so FixedUpdate runs only after onHit turns it back on. onLifeEnd
	/// is scheduled with Invoke, which still fires while the component is disabled.
	/// </summary>
	public void init(IAttacker srcUnit, SkillInfo srcSkillInfo, SkillEvent srcBulletEvent, UnitBattleAttrib battleAttrib, Vector3 overrideLocalVelocity)
	{
		if (overrideLocalVelocity != Vector3.zero)
			initLocalVelocity = overrideLocalVelocity;
		
		sourceAttacker = srcUnit;
		sourceSideId = (srcUnit != null) ? srcUnit.SideId : 2; //to make no side
		sourceSkillInfo = srcSkillInfo;
		bulletEvent = srcBulletEvent;
		attackerBattleAttrib = battleAttrib;
		
		rigidbody.AddRelativeForce(initLocalVelocity, ForceMode.VelocityChange);
		enabled = false;
		Invoke("onLifeEnd", lifeTime);
	}
	#endregion
	
	#region destroy
	/// <summary>
	/// Expiry path: applies the event to whatever is still collected (area events search even when
	/// nothing was touched), plays the explosion and returns the bullet to the pool.
	/// </summary>
	void onLifeEnd()
	{
		onUnitCollidedCollected();
		playExplodeParticle();
		DestroyToCache(this);
	}
	
	/// <summary>
	/// Cancels the pending expiry so that a pooled instance, once reused, is not ended by an Invoke
	/// left over from its previous flight.
	/// </summary>
	void DestroyBeforeLifeEnd()
	{
		CancelInvoke("onLifeEnd");
		DestroyToCache(this);
	}
	
	#endregion

	#region dictionary operation
	
	/// <summary>
	/// unitCollided maps each target collected since the last FixedUpdate to true if it came from
	/// an area search and false if it came from a contact; both dictionaries are created on first
	/// use. Dictionary.Add throws on a duplicate key, so callers filter with the Contains checks
	/// first.
	/// </summary>
	void unitCollidedAdd(IAttacked target, bool hitByExplode)
	{
		if (unitCollided == null)
			unitCollided = new Dictionary<IAttacked, bool>();
		unitCollided.Add(target, hitByExplode);
	}
	
	bool unitCollidedEmpty()
	{
		return unitCollided == null || unitCollided.Count <= 0;
	}

	bool unitCollidedContains(IAttacked target)
	{
		if (unitCollided == null) 
			return false;
		return unitCollided.ContainsKey(target);
	}
	
	void unitHittedIdsAdd(int unitInstanceId)
	{
		if (unitHittedIds == null)
			unitHittedIds = new Dictionary<int, bool>();
		unitHittedIds.Add(unitInstanceId, true);
	}
	
	/// <summary>
	/// Stores false for a unit that failed the target-type test, so later contacts and searches
	/// skip it without testing again.
	/// </summary>
	void unitHittedIdsAddReject(int unitInstanceId)
	{
		if (unitHittedIds == null)
			unitHittedIds = new Dictionary<int, bool>();
		unitHittedIds.Add(unitInstanceId, false);
	}
		
	bool unitHittedIdsEmpty()
	{
		return unitHittedIds == null || unitHittedIds.Count <= 0;
	}

	bool unitHittedIdsContains(int unitInstanceId)
	{
		if (unitHittedIds == null) 
			return false;
		return unitHittedIds.ContainsKey(unitInstanceId);
	}
	#endregion
	
	#region collide an IAttacked
	void OnTriggerEnter(Collider other)
	{
		onHit(other);
	}
	
	void OnCollisionEnter(Collision collisionInfo)
	{
		onHit(collisionInfo.collider);
	}

	/// <summary>
	/// Only collects; effects are applied in the next FixedUpdate, so all contacts from one physics
	/// step are handled together.
	/// </summary>
	void onHit(Collider other)
	{
		IAttacked hitTarget = IAttackedStatic.getIAttacked(other);
		// A solid collider that is not attackable counts as an obstacle; a trigger that is not
		// attackable is ignored.
		if (hitTarget == null) {
			if (!other.isTrigger) {				
				hitObstacle = true;
				enabled = true; //to be call FixedUpdate
			}
			return;
		}
		
		//pre check
		if (hitTarget.UnitAttribComponent.IsDead != sourceSkillInfo.targetDead || unitHittedIdsContains(hitTarget.GetInstanceID()) || unitCollidedContains(hitTarget))
			return;
		// The line above drops units whose dead state does not match the skill's targetDead, plus
		// units already handled; here a failed type test is remembered.
		if (!hitTarget.isTargetType(sourceAttacker, sourceSideId, sourceSkillInfo.targetMask)) {
			unitHittedIdsAddReject(hitTarget.GetInstanceID());
			return;
		}
		
		unitCollidedAdd(hitTarget, false);
		enabled = true; //to be call FixedUpdate
	}
	#endregion
	
	#region update
	/// <summary>
	/// Turns itself off at once and acts only if something was collected. Ends the bullet if a unit
	/// was hit and it cannot pass units, or if an obstacle was hit and it cannot pass obstacles.
	/// Otherwise it moves collected units into unitHittedIds so they are not affected again; with
	/// penetrateUnit true and two units touched, both take the event, become hit ids, and the
	/// bullet keeps flying.
	/// </summary>
	void FixedUpdate()
	{
		enabled = false;
		if (!unitCollidedEmpty() || hitObstacle) {
			onUnitCollidedCollected(); 
			// Area events may have added targets during the call above, and those count as unit
			// hits here.
			if ((!unitCollidedEmpty() && !penetrateUnit) || (hitObstacle && !penetrateObstacle)) {
				playExplodeParticle();
				DestroyBeforeLifeEnd();
			} else {
				//remove penetrated unit
				if (!unitCollidedEmpty()) {
					foreach (IAttacked target in unitCollided.Keys) {
						unitHittedIdsAdd(target.GetInstanceID());
					}
					unitCollided.Clear();
				}
			}
		}
	}
	#endregion
	
	#region fetch target
	/// <summary>
	/// Single variants act on the one touched target picked by searchSingleTargetInLine and do
	/// nothing if none was touched. Multiple variants act on every touched target, then on every
	/// target the area search yields, adding each to unitCollided. Without an event nothing is
	/// applied.
	/// </summary>
	void onUnitCollidedCollected()
	{
		if (bulletEvent == null) return;
				
		switch (bulletEvent.skillEventType) {
		case SkillEventEnum.DAMAGE_SINGLE:
			if (!unitCollidedEmpty()) {
				damageTarget(searchSingleTargetInLine(unitCollided.Keys), false); 
			}
			break;
		case SkillEventEnum.DAMAGE_MULTIPLE:
			if (unitCollided != null) {
				foreach (IAttacked t in unitCollided.Keys) {					
					damageTarget(t, false); 
				}
			}
			// The search skips units already in unitCollided, so a touched unit is not affected
			// twice.
			foreach (IAttacked t in searchAllTargetInArea(bulletEvent.paraPos, bulletEvent.paraEulerAngles, sourceSkillInfo.targetMask)) {							
				unitCollidedAdd(t, true); 
				damageTarget(t, true); 
			}				
			break;				
		case SkillEventEnum.HEAL_SINGLE:
			if (!unitCollidedEmpty()) {
				searchSingleTargetInLine(unitCollided.Keys).receiveHeal(sourceAttacker, sourceSkillInfo, bulletEvent);	
				// Clearing this makes FixedUpdate end the bullet, so single heal, buff and clean
				// events stop at their first target.
				penetrateUnit = false;
			}
			break;		
		case SkillEventEnum.HEAL_MULTIPLE:
			if (unitCollided != null) {
				foreach (IAttacked t in unitCollided.Keys) {					
					t.receiveHeal(sourceAttacker, sourceSkillInfo, bulletEvent); 
				}
			}
			foreach (IAttacked t in searchAllTargetInArea(bulletEvent.paraPos, bulletEvent.paraEulerAngles, sourceSkillInfo.targetMask)) {							
				unitCollidedAdd(t, true); 
				t.receiveHeal(sourceAttacker, sourceSkillInfo, bulletEvent); 
			}
			break;						
		case SkillEventEnum.BUFF_SINGLE:
			if (!unitCollidedEmpty()) {
				searchSingleTargetInLine(unitCollided.Keys).UnitAttribComponent.addBuff(bulletEvent.paraBuffInfo, true);
				penetrateUnit = false;
			}
			break;		
		case SkillEventEnum.BUFF_MULTIPLE:
			if (unitCollided != null) {
				foreach (IAttacked t in unitCollided.Keys) {					
					t.UnitAttribComponent.addBuff(bulletEvent.paraBuffInfo, true); 
				}
			}
			foreach (IAttacked t in searchAllTargetInArea(bulletEvent.paraPos, bulletEvent.paraEulerAngles, sourceSkillInfo.targetMask)) {							
				unitCollidedAdd(t, true); 
				t.UnitAttribComponent.addBuff(bulletEvent.paraBuffInfo, true);
			}
			break;
		case SkillEventEnum.CLEAN_BUFF_SINGLE:
			if (!unitCollidedEmpty()) {
				searchSingleTargetInLine(unitCollided.Keys).UnitAttribComponent.cleanBuff(bulletEvent.para1, bulletEvent.para2, true);
				penetrateUnit = false;
			}
			break;		
		case SkillEventEnum.CLEAN_BUFF_MULTIPLE:
			if (unitCollided != null) {
				foreach (IAttacked t in unitCollided.Keys) {					
					t.UnitAttribComponent.cleanBuff(bulletEvent.para1, bulletEvent.para2, true); 
				}
			}
			foreach (IAttacked t in searchAllTargetInArea(bulletEvent.paraPos, bulletEvent.paraEulerAngles, sourceSkillInfo.targetMask)) {							
				unitCollidedAdd(t, true); 
				t.UnitAttribComponent.cleanBuff(bulletEvent.para1, bulletEvent.para2, true); 
			}
			break;
		}
	}

	/// <summary>
	/// One candidate is returned directly, and an empty collection gives null. Otherwise it takes
	/// the horizontal flight direction, or (sin yaw, 0, cos yaw) of its facing when horizontal
	/// speed is under 0.001, steps one unit back along it, and picks the candidate whose bounds are
	/// nearest that point. Moving along +z at z=5, the point is z=4, so a unit with bounds at z=4.5
	/// beats one at z=6.
	/// </summary>
	public IAttacked searchSingleTargetInLine(Dictionary<IAttacked, bool>.KeyCollection candidateUnits)
	{
		if (candidateUnits.Count == 1) {				
			foreach (IAttacked t in candidateUnits) {
				return t;
			}
		}
		
		Vector3 selfVelocity = rigidbody.velocity;
		selfVelocity.y = 0;
		if (selfVelocity.sqrMagnitude <= 1e-06f) {
			selfVelocity.x = Mathf.Sin(transform.eulerAngles.y * Mathf.Deg2Rad);
			selfVelocity.z = Mathf.Cos(transform.eulerAngles.y * Mathf.Deg2Rad);
		} else {
			selfVelocity = Vector3.Normalize(selfVelocity);
		}
		Vector3 checkPointStart = transform.position - selfVelocity;
		IAttacked closestUnit = null;
		float closestDistance = float.MaxValue;
		foreach (IAttacked t in candidateUnits) {
			Vector3 foundUnitPosInLine = t.ClosestPointOnBounds(checkPointStart);
			float distance = Vector3.Distance(foundUnitPosInLine, checkPointStart);
			if (closestUnit == null || distance < closestDistance) {
				closestUnit = t;
				closestDistance = distance;				
			}
		}
		return closestUnit;
	}
	
	#endregion
	#region find target 
	/// <summary>
	/// Lazy: each candidate is tested as the caller iterates, so targets the caller adds to
	/// unitCollided and rejections stored here affect later candidates, such as another collider of
	/// the same unit. A sphere at the bullet, with radius the larger of searchEAngles.z and
	/// searchDimension's length, is the broad test; dead, disabled, handled or non-attackable
	/// colliders are dropped, and inUnitSearchArea makes the final shape test.
	/// </summary>
	public IEnumerable<IAttacked> searchAllTargetInArea(Vector3 searchDimension, Vector3 searchEAngles, SkillTargetEnum targetType)
	{
		Vector3 charCenter = transform.position;
		
		Vector3 searchCenter = charCenter;
		float searchSphereRadius = Mathf.Max(searchEAngles.z, searchDimension.magnitude);
		
		// Inverse of a transform built from the bullet's position and a rotation from its Y angle
		// only, so target positions are given relative to the bullet.
		Matrix4x4 toDeltaMatrix = Matrix4x4.TRS(charCenter, Vector3B.EulerYQuaternion(transform.eulerAngles.y), Vector3.one).inverse;						
		foreach (Collider foundCol in Physics.OverlapSphere(searchCenter, searchSphereRadius, IAttackedStatic.allAttackedLayerMask)) {
			if (!foundCol.enabled) continue;
			IAttacked foundTarget = IAttackedStatic.getIAttacked(foundCol);
			if (foundTarget == null) continue;
			
			if (foundTarget.UnitAttribComponent.IsDead || unitHittedIdsContains(foundTarget.GetInstanceID())  || unitCollidedContains(foundTarget)) continue;		
			if (!foundTarget.isTargetType(sourceAttacker, sourceSideId, targetType)) {
				unitHittedIdsAddReject(foundTarget.GetInstanceID());
				continue;
			}
			if (foundTarget.inUnitSearchArea(transform, toDeltaMatrix.MultiplyPoint3x4(foundTarget.transform.position), 0, 0, searchDimension, searchEAngles))
				yield return foundTarget;
		}
	}
	#endregion
	
	#region damage target
	/// <summary>
	/// canSufferDamage is checked again when execBeforeHitEvent returns true, because the hook ran
	/// before the damage. The result is a bit set: HIT brings hit reaction data, knockback, the hit
	/// prefab and onMakeDamage with only the low 24 bits, while KILL brings onKill and suppresses
	/// the reaction data.
	/// </summary>
	public void damageTarget(IAttacked target, bool hitByExplode)
	{
		if (!target.canSufferDamage(sourceAttacker, sourceSideId))
			return;
		if (target.execBeforeHitEvent(sourceAttacker))
			if (!target.canSufferDamage(sourceAttacker, sourceSideId))
				return;
		
		DamageResult result = target.UnitAttribComponent.sufferAttackDamage(sourceAttacker, bulletEvent.paraDamageType, attackerBattleAttrib, bulletEvent.para1, bulletEvent.para2, bulletEvent.para3); 
		if ((result & DamageResult.HIT) != 0) {
			AttackHitData hitData = (((result & DamageResult.KILL) == 0) && bulletEvent.attackHitInfo != null) ? bulletEvent.attackHitInfo.getHitData(target.UnitAttribComponent.CurPainDef) : null;
			target.onSufferDamage(sourceAttacker, result, hitData);
						
			if (bulletEvent.paraVelocity != Vector3.zero) {
				// Knockback is rotated by the bullet's yaw, so paraVelocity is relative to the
				// flight direction.
				target.addImpact(Quaternion.Euler(0, transform.eulerAngles.y, 0) * bulletEvent.paraVelocity);
			}
						
			if (bulletEvent.paraPrefab != null) {
				// The hit prefab appears on the point of the target's bounds nearest the bullet.
				Vector3 closestHitPoint = target.ClosestPointOnBounds(transform.position);
				Object.Instantiate(bulletEvent.paraPrefab, closestHitPoint, Vector3B.EulerYQuaternion(Vector3B.EulerY(transform.position, target.transform.position, transform.eulerAngles.y, 0.00001f)));
			}
			
			if (sourceAttacker != null)
				sourceAttacker.onMakeDamage(target, (int)result & 0xFFFFFF);
		}
		
		if ((result & DamageResult.KILL) != 0) {
			if (sourceAttacker != null)
				sourceAttacker.onKill(target);
		}
	}
	#endregion
	
	#region play particle
	public void playExplodeParticle()
	{
		if (explodeParticlePrefab != null) {			
			Object.Instantiate(explodeParticlePrefab, transform.position, transform.rotation);
		}
	}
	#endregion
	#region trail reflush bug fix
	
	/// <summary>
	/// Runs 0.07 s after a pooled bullet is reused: the trail times zeroed on reuse get back the
	/// time of the same-named child on the template.
	/// </summary>
	void restoreTrailTime()
	{
		if (cacheKey == null)
			return;
			
		foreach (TrailRenderer trail in GetComponentsInChildren<TrailRenderer>()) {
			Transform restoreTrail = cacheKey.transform.Find(trail.gameObject.name);
			if (restoreTrail != null) {				
				TrailRenderer restoreTimeTrail = restoreTrail.GetComponent<TrailRenderer>();
				if (restoreTimeTrail != null)
					trail.time = restoreTimeTrail.time;	
			}
		}
	}
		
	#endregion
	
	#region Cache
	/// <summary>
	/// Keyed by template prefab; each list holds inactive, hidden instances ready for reuse.
	/// </summary>
	private static Dictionary<Bullet, List<Bullet>> bulletCache = null; //no cache if (bulletCache==null)
	
	/// <summary>
	/// Read on the template: the most instances pooled for that prefab; 0 or less destroys returned
	/// bullets.
	/// </summary>
	public int cacheSize = 0;
	
	public static void CacheEnable()
	{
		if (bulletCache == null)		
			bulletCache = new Dictionary<Bullet, List<Bullet>>();
	}
	
	/// <summary>
	/// Destroys every pooled instance before dropping the dictionary.
	/// </summary>
	public static void CacheDisable()
	{
		ClearCache();
		bulletCache = null;
	}
	/// <summary>
	/// Template prefab this instance was spawned from; null on anything not made by
	/// InstantiateFromCache.
	/// </summary>
	private Bullet cacheKey = null;
	/// <summary>
	/// True while in a pool list; OnDestroy uses it to remove the instance from that list.
	/// </summary>
	private bool inCache = false;
	
	/// <summary>
	/// Follows cacheKey links to the root template, so passing a spawned bullet instead of its
	/// prefab still finds the right pool. A pooled instance is reactivated, placed, stopped, and
	/// given the layer and flight settings of the prefab passed in; otherwise a fresh copy is made.
	/// Either way cacheKey becomes the root template.
	/// </summary>
	public static Bullet InstantiateFromCache(Bullet bulletPrefab, Vector3 initPos, Quaternion initRot)
	{
		Bullet bulletTemplate = bulletPrefab;
		while (bulletTemplate.cacheKey != null)
			bulletTemplate = bulletTemplate.cacheKey;
		
		Bullet bulletInstance;
			
		List<Bullet> cacheList;
		if (bulletCache != null && bulletCache.TryGetValue(bulletTemplate, out cacheList) && cacheList.Count > 0) {
			bulletInstance = cacheList[cacheList.Count - 1];
			cacheList.RemoveAt(cacheList.Count - 1);
			bulletInstance.inCache = false;
			bulletInstance.gameObject.SetActiveRecursively(true);
			bulletInstance.gameObject.hideFlags = HideFlags.None;
			bulletInstance.transform.position = initPos;
			bulletInstance.transform.rotation = initRot;
			bulletInstance.gameObject.layer = bulletPrefab.gameObject.layer;
			bulletInstance.rigidbody.velocity = Vector3.zero;
			bulletInstance.rigidbody.angularVelocity = Vector3.zero;
			bool issueTrailFix = false;
			// Trail times are zeroed so no trail carries over from the previous flight;
			// restoreTrailTime puts them back.
			foreach (TrailRenderer trail in bulletInstance.GetComponentsInChildren<TrailRenderer>()) {
				trail.time = 0;
				issueTrailFix = true;
			}
			if (issueTrailFix)
				bulletInstance.Invoke("restoreTrailTime", 0.07f);
			
			//restore settings from prefab
			bulletInstance.initLocalVelocity = bulletPrefab.initLocalVelocity;
			// Resets settings that init or single-target events may have changed.
			bulletInstance.lifeTime = bulletPrefab.lifeTime;
			bulletInstance.penetrateUnit = bulletPrefab.penetrateUnit;
			bulletInstance.penetrateObstacle = bulletPrefab.penetrateObstacle;
		} else {			
			bulletInstance = Object.Instantiate(bulletPrefab, initPos, initRot) as Bullet;
		}
		bulletInstance.cacheKey = bulletTemplate;
		return bulletInstance;
	}
	
	/// <summary>
	/// Destroys outright when the bullet has no template, the template's cacheSize is 0 or less,
	/// caching is off, or the pool is full. Otherwise it clears all per-flight state, deactivates
	/// and hides the object, unparents it and appends it to the template's list. An inactive object
	/// with no template is left untouched.
	/// </summary>
	public static void DestroyToCache(Bullet bulletInstance)
	{
		if (bulletInstance.cacheKey == null && !bulletInstance.gameObject.active) {
			return;
		}

		if (bulletInstance.cacheKey == null || bulletInstance.cacheKey.cacheSize <= 0 || bulletCache == null) {
			Object.Destroy(bulletInstance.gameObject);
			return;
		}
		
		Bullet bulletTemplate = bulletInstance.cacheKey;
		List<Bullet> cacheList;
		if (!bulletCache.TryGetValue(bulletTemplate, out cacheList)) {
			// Capacity is preset to cacheSize, the most the list will hold.
			cacheList = new List<Bullet>(bulletTemplate.cacheSize);
			bulletCache.Add(bulletInstance.cacheKey, cacheList);
		}
		
		if (cacheList.Count >= bulletTemplate.cacheSize) {
			Object.Destroy(bulletInstance.gameObject);
			return;
		}
		
		bulletInstance.sourceAttacker = null;
		bulletInstance.sourceSkillInfo = null;
		bulletInstance.bulletEvent = null;
		bulletInstance.attackerBattleAttrib = null;					
		if (bulletInstance.unitCollided != null)
			bulletInstance.unitCollided.Clear();
		if (bulletInstance.unitHittedIds != null)
			bulletInstance.unitHittedIds.Clear();
		bulletInstance.hitObstacle = false;
				
		bulletInstance.gameObject.SetActiveRecursively(false);
		bulletInstance.gameObject.hideFlags = HideFlags.HideInHierarchy;
		bulletInstance.transform.parent = null;
		// Enabled state is copied from the template so a reused bullet starts like a fresh copy.
		bulletInstance.enabled = bulletTemplate.enabled;
		cacheList.Add(bulletInstance);
		bulletInstance.inCache = true;
	}
	
	public static void ClearCache()
	{
		if (bulletCache == null)
			return;
		
		// inCache is cleared first, so OnDestroy, which runs after the dictionary is cleared, does
		// not look up a pool that is gone.
		foreach (List<Bullet> cacheList in bulletCache.Values) {
			foreach (Bullet bullet in cacheList) {
				bullet.inCache = false;
				Object.Destroy(bullet.gameObject);
			}
			cacheList.Clear();
		}
		bulletCache.Clear();
	}
	
	/// <summary>
	/// Keeps a pool from holding a destroyed instance when a pooled bullet is destroyed elsewhere.
	/// </summary>
	void OnDestroy()
	{
		if (inCache) {
			bulletCache[cacheKey].Remove(this);
			inCache = false;
		}
	}
	#endregion
}
