/*
 * Draws a ribbon trail behind a moving object. While isTakingSample is set, each frame records the
 * world positions of two local points as a sample, and samples older than fadeOutTime are dropped.
 * Before each render, the remaining samples become a strip of quads in this object's local space,
 * with colour and UV x fading by age. Removed sample objects are kept in a cache list for reuse.
 * Drawing needs a MeshFilter on the same object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

class TrailSample
{
	public Vector3 outwardPoint;
	public Vector3 inwardPoint;
	public float pointTime;
}

public class Trail3D : MonoBehaviour
{
	public Vector3 outwardLocalPos;
	public Color outwardStartColor;
	public Color outwardEndColor;
	public Vector3 inwardLocalPos;
	public Color inwardStartColor;
	public Color inwardEndColor;
	public float fadeOutTime;
	
	/// <summary>
	/// Caps both the number of live samples and the cache size; Update raises it to at least 2.
	/// </summary>
	public int sampleSize;
	
	Queue<TrailSample> sampleQueue;
	List<TrailSample> sampleQueueCache;
	
	public bool isTakingSample; 
	
	// Use this for initialization
	void Start () {
		
		sampleQueue = new Queue<TrailSample>(sampleSize);
		sampleQueueCache = new List<TrailSample>(sampleSize);
		
		buildMesh();
	}

	void Update()
	{
		sampleSize = Mathf.Max(sampleSize, 2);
	
		// Frames with zero deltaTime add no sample, so a paused game does not stack points at one
		// time.
		if( isTakingSample && Time.deltaTime != 0 )
			takeSample();

		trimSamples();
	}

	public void clearSamples()
	{
		MeshFilter meshFilter = GetComponent<MeshFilter>();
		if( meshFilter != null )
		{
			Mesh mesh = meshFilter.mesh;
			if( mesh != null )
				mesh.Clear();
		}
		
		// Cleared samples go to the cache for reuse; only trimSamples limits the cache to
		// sampleSize.
		sampleQueueCache.AddRange(sampleQueue);
		sampleQueue.Clear();
	}
	
	void OnWillRenderObject()
	{
		buildMesh();
	}

	void takeSample()
	{
		TrailSample sample;
		// A full queue recycles its oldest sample, so the trail never holds more than sampleSize
		// points; otherwise a cached object or a new one is used.
		if( sampleQueue.Count >= sampleSize )
		{
			sample = sampleQueue.Dequeue();
		}
		else if( sampleQueueCache.Count > 0 )
		{
			sample = sampleQueueCache[sampleQueueCache.Count-1];
			sampleQueueCache.RemoveAt(sampleQueueCache.Count-1);
		}
		else
		{
			sample = new TrailSample();
		}
		
		// World positions are stored so the trail stays where the object has been; buildMesh
		// converts them back into the object's current local space.
		sample.outwardPoint = transform.TransformPoint(outwardLocalPos);
		sample.inwardPoint = transform.TransformPoint(inwardLocalPos);
		sample.pointTime = Time.time;
		
		sampleQueue.Enqueue(sample);
	}
	
	void trimSamples()
	{
		float timeLimit = Time.time - fadeOutTime;
		// The queue is in time order, so trimming stops at the first sample still younger than
		// fadeOutTime.
		while( sampleQueue.Count > 0 && sampleQueue.Peek().pointTime < timeLimit )
		{
			if( sampleQueueCache.Count < sampleSize )
			{
				sampleQueueCache.Add(sampleQueue.Dequeue());
			}
			else
			{
				sampleQueue.Dequeue();
			}
		}
	}

	void buildMesh()
	{
		MeshFilter meshFilter = GetComponent<MeshFilter>();
		if( meshFilter == null )
			return;

		Mesh mesh = meshFilter.mesh;
		if( mesh == null )
		{
			meshFilter.mesh = mesh = new Mesh();
		}
		else
		{
			mesh.Clear();
		}
		
		float curTime = Time.time;
		
		// Flooring fadeOutTime at 0.01 keeps the alpha division below from dividing by zero.
		fadeOutTime = Mathf.Max(fadeOutTime, 0.01f);
		
		if(sampleQueue.Count >= 2)
		{
			Vector3[] vertices = new Vector3[sampleQueue.Count * 2];
			Vector2[] uv_map = new Vector2[sampleQueue.Count * 2];
			Color[] colors = new Color[sampleQueue.Count * 2];
			int h = 0;
			foreach( TrailSample sample in sampleQueue )
			{
				vertices[h] = transform.InverseTransformPoint(sample.outwardPoint);
				vertices[h + 1] = transform.InverseTransformPoint(sample.inwardPoint);
				
				// Age over fadeOutTime: with fadeOutTime 0.5, a sample 0.25 s old gets 0.5,
				// halfway between the start and end colours.
				float alpha = (curTime - sample.pointTime) / fadeOutTime; 
				
				uv_map[h].x = alpha;
				uv_map[h].y = 1;
				
				uv_map[h + 1].x = alpha;
				uv_map[h + 1].y = 0;
				
				colors[h] = Color.Lerp(outwardStartColor, outwardEndColor, alpha);
				colors[h + 1] = Color.Lerp(inwardStartColor, inwardEndColor, alpha);
				
				h += 2;
			}

			// Each pair of neighbouring samples forms a quad of two triangles. For h = 0 these are
			// vertices 0,1,2 and 2,1,3, where even indices are outward points and odd ones inward.
			int[] triangles = new int[(sampleQueue.Count - 1) * 6];
			
			int index = 0;
			h = 0;
			for(int i = 1; i < sampleQueue.Count ; i++)
			{
				triangles[index] = h + 0;
				triangles[index + 1] = h + 1;
				triangles[index + 2] = h + 2;
				
				triangles[index + 3] = h + 2;
				triangles[index + 4] = h + 1;
				triangles[index + 5] = h + 3;

				index += 6;
				h += 2;
			}
			
			mesh.vertices = vertices;
			mesh.uv = uv_map;

			mesh.colors = colors;
			mesh.triangles = triangles;
			mesh.RecalculateBounds();
		}
		else
		{
			// With fewer than two samples the mesh stays empty and its bounds shrink to a point.
			mesh.bounds = new Bounds(Vector3.zero, Vector3.zero);
		}
	}

}
