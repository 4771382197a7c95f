/*
 * Measures how fast this object's local position and rotation change. On each frame where
 * Time.time has advanced, it records a sample into a history of at most four. It then derives a
 * short-term speed from the last two samples and a smoother one from the oldest sample to the
 * newest.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpeedMeter : MonoBehaviour {

	public class PosHist
	{
		public float t;
		public Vector3 pos;
		public Quaternion rot;
	}

	const int SAMPLE_MAX_COUNT = 4;

	public Vector3 velocity1;
	public Vector3 velocity2;
	public float speed1;
	public float speed2;
	public float angularSpeed1;
	public float angularSpeed2;

	List<PosHist> posHists = new List<PosHist>();

	// Update is called once per frame
	void Update () {
		// Sampling only once Time.time has passed the last sample keeps every dt in CalcSpeed
		// above zero, for instance while time is paused.
		if( posHists.Count <= 0 || Time.time > posHists[posHists.Count-1].t )
		{
			TakeSample();
			CalcSpeed();
		}
	}

	void TakeSample()
	{
		PosHist posHist = null;
		// At four samples the oldest entry is removed and reused for the new one, so the list
		// never grows past SAMPLE_MAX_COUNT.
		if( posHists.Count >= SAMPLE_MAX_COUNT )
		{
			posHist = posHists[0];
			posHists.RemoveAt(0);
		}
		else
		{
			posHist = new PosHist();
		}
		
		posHist.t = Time.time;
		posHist.pos = transform.localPosition;
		posHist.rot = transform.localRotation;
		
		posHists.Add(posHist);
	}

	void CalcSpeed()
	{
		if( posHists.Count >= 2 )
		{
			PosHist firstPosHist = posHists[posHists.Count-2];
			PosHist lastPosHist = posHists[posHists.Count-1];
			float dt = lastPosHist.t - firstPosHist.t;
			velocity1 = (lastPosHist.pos - firstPosHist.pos)/dt;
			speed1 = velocity1.magnitude;
			// Quaternion.Angle returns degrees, so both angular speeds are in degrees per second.
			angularSpeed1 = Quaternion.Angle(lastPosHist.rot, firstPosHist.rot) / dt;
			
			firstPosHist = posHists[0];
			dt = lastPosHist.t - firstPosHist.t;
			velocity2 = (lastPosHist.pos - firstPosHist.pos)/dt;
			speed2 = velocity2.magnitude;
			angularSpeed2 = Quaternion.Angle(lastPosHist.rot, firstPosHist.rot) / dt;
		}
	}

}
