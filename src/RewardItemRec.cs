/*
 * Holds one weighted reward entry with a resource type, item or character info and a quantity
 * range. It draws a random quantity snapped to a round step, picks an entry from an array by
 * weight, and copies entries member by member.
 */
using UnityEngine;

[System.Serializable]
public class RewardItemRec : System.ICloneable {
  public Inventory.QuantityResourceEnum resourceType;
  public InvItemInfo itemInfo;
  public CharBaseInfo charBaseInfo;
  public int qtyMin;
  public int qtyMax;
  public int probability;

  public RewardItemRec() {
  }

  public int qtyRandom() {
    if (qtyMin >= qtyMax) {
      return qtyMin;
    }
    // The rough step is a fifteenth of the range; e.g. 0 to 1000 gives 66.
    int step = (qtyMax - qtyMin) / 15;
    if (step <= 1) {
      // The integer Random.Range excludes its upper bound, hence the +1.
      return Random.Range(qtyMin, qtyMax + 1);
    }
    
    // Pick a round number for the rounding unit
    float logNumSteps = Mathf.Log10(step);
    float logLower10 = Mathf.Floor(logNumSteps);
    float diffLog = logNumSteps - logLower10;
    // Snaps to 1, 2 or 5 times a power of ten: 66 has log fraction 0.82, above log 3.5, so the
    // step becomes 50.
    if (diffLog <= Mathf.Log10(1.5f)) {
      step = Mathf.RoundToInt(Mathf.Pow(10, logLower10));
    }
    else if (diffLog <= Mathf.Log10(3.5f)) {
      step = Mathf.RoundToInt(Mathf.Pow(10, logLower10) * 2);
    }
    else {
      step = Mathf.RoundToInt(Mathf.Pow(10, logLower10) * 5);
    }

    // This is the ceiling of qtyMin/step, so the result stays within qtyMin..qtyMax.
    int numStepLower = (qtyMin + step - 1) / step;
    int numStepUpper = qtyMax / step;
    return Random.Range(numStepLower, numStepUpper + 1) * step;
  }

  public static RewardItemRec randomRewardItem(RewardItemRec[] itemList) {
    int totalProbability = 0;
    foreach (RewardItemRec rewardInfo in itemList) {
      totalProbability += rewardInfo.probability;
    }
    if (totalProbability <= 0) {
      return null;
    }
    // rand lies in 0..total-1, so each entry wins with chance probability/total.
    int rand = Random.Range(0, totalProbability);
    int indx;
    for (indx = itemList.Length - 1; indx >= 0; indx--) {
      rand -= itemList[indx].probability;
      if (rand < 0) {
        return itemList[indx];
      }
    }
    return null;
  }

  public object Clone() {
    // A shallow copy, so reference-type fields stay shared with the source.
    return this.MemberwiseClone();
  }

  public static RewardItemRec[] CloneArray(RewardItemRec[] src) {
    RewardItemRec[] values = new RewardItemRec[src.Length];
    for (int indx = 0; indx < src.Length; indx++) {
      values[indx] = (RewardItemRec)src[indx].Clone();
    }
    return values;
  }
}
