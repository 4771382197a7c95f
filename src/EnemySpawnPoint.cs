/*
 * Tracks a spawn heat value that decays over time and picks random spawn positions inside this
 * object's transformed unit square.
 */
using UnityEngine;




/// <summary>
/// ゾンビとかを地上からにょきにょきっと生やすための楽屋モジュールです
/// </summary>
[AddComponentMenu("battle field/EnemySpawnPoint")]
public class EnemySpawnPoint : MonoBehaviour 
{
	private float prevSpawnUpdateTime;
	private float prevSpawnHotRate;
	
	private const float COOL_DOWN_RATE = 10.0f; //2^n / sec;
	private const float LOG2 = 0.69314718055f;
	
	
	public float SpawnHotRate
	{
		get
		{
			if (Time.time > prevSpawnUpdateTime)
			{
				// The value decays lazily on read as 2^(-10·dt), halving every 0.1 s: a heat of 8
				// read 0.2 s later becomes 2.
				prevSpawnHotRate *= Mathf.Exp ((prevSpawnUpdateTime - Time.time) * COOL_DOWN_RATE * LOG2);
				prevSpawnUpdateTime = Time.time;
			}
			return prevSpawnHotRate;
		}
		set
		{
			prevSpawnHotRate = value;
			prevSpawnUpdateTime = Time.time;
		}
	}
	
	
	public Vector3 RandomPos ()
	{
		return transform.TransformPoint (new Vector3 (Random.value - 0.5f, 0.05f, Random.value - 0.5f));
	}
}
