/*
 * Serializable set of NPC behaviour tuning values, with a shared static instance that has the
 * initializer defaults.
 */
using System;

[System.Serializable]
public class NPCAiPara {
	public static NPCAiPara defaultPara = new NPCAiPara();
	public bool disperseMoveDisable;
	public float regularAttackPeriod;
	public float attackInitiative = 0.1f;
	public float[] comboProbArray = new float[]{1f, 0.4f, 0.3f, 0.2f};
	public float skillAttackProb = 0.1f;
	public float wakeupDashProb;
	public bool analyzeAction;
	public float attackingAngularSpeed;
	public float dashOnArrowProb;
}
