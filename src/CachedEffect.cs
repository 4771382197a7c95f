/*
 * Plays a short effect whenever the object is enabled: it reactivates the children captured in
 * Awake, plays any audio, and lets particle emitters emit for duration seconds. After that, Update
 * keeps emitters off and destroys the object once no live particles remain. Awake also starts
 * every emitter switched off.
 */
using UnityEngine;



public class CachedEffect : MonoBehaviour {
	
	public float duration = 0.2f;	
	float startTime;

	ParticleEmitter[] cEmitters;			
	GameObject[] childs;
	
	void Awake()
	{
		childs = new GameObject[transform.GetChildCount()];
		for (int i = 0; i < transform.GetChildCount(); ++i) {
			childs[i] = transform.GetChild(i).gameObject;
		}
		cEmitters = gameObject.transform.GetComponentsInChildren<ParticleEmitter>();
		foreach (ParticleEmitter emitter in cEmitters)
		{
			emitter.emit = false;
		}
	}
	
	void Update()
	{
		if (startTime + duration < Time.time) {
			int totalParticle = 0;
			foreach (ParticleEmitter emitter in cEmitters)
			{
				emitter.emit = false;
				totalParticle += emitter.particleCount;
			}
			if (totalParticle <= 0)
				Object.Destroy(gameObject);			
		}
	}
	
	void OnEnable ()
	{
		startTime = Time.time;
		foreach (GameObject child in childs) {
			child.active = true;
		}
		
		if (audio) audio.Play();
		
		foreach (ParticleEmitter emitter in cEmitters)
		{
			emitter.emit = true;
		}
	}

	
	void OnDisable ()
	{
		foreach (ParticleEmitter emitter in cEmitters)
		{
			if (emitter) emitter.emit = false;
		}
	}
}
