/*
 * A node of a waypoint graph. It caches the distance to each adjacency point, and it holds the
 * per-search A* state that PathwayRoot writes and reads through one reusable linked-list node: the
 * search stamp, the closed flag, the parent and the three costs.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("battle field/PathwayPoint")]
public class PathwayPoint : MonoBehaviour
{
	public PathwayPoint[] adjacency;
	public PathwayPoint[] walkablePoints;
	[System.NonSerialized]
	public float[] adjacencyDist;
	[System.NonSerialized]
	public Vector3[] boundNeighbourPosArray;
	[System.NonSerialized]
	public PathwayPoint[] boundNeighbourArray;
	public LinkedListNode<PathwayPoint> linkedListNode;

	/// <summary>
	/// This is the search stamp. The point counts as explored only while the stamp equals the
	/// current search number, so costs left over from earlier searches never need a clearing pass.
	/// </summary>
	uint searchNum;
	[System.NonSerialized]
	public bool closed;
	[System.NonSerialized]
	public PathwayPoint pathParent;
	[System.NonSerialized]
	public float fdist;
	[System.NonSerialized]
	public float hdist;
	[System.NonSerialized]
	public float gdist;

	void Awake()
	{
		adjacencyDist = new float[adjacency.Length];
		// Index i here matches adjacency[i], and the search relies on that pairing.
		for(int i = 0; i < adjacency.Length; ++i){
			adjacencyDist[i] = Vector3.Distance(adjacency[i].transform.position, transform.position);
		}
		linkedListNode = new LinkedListNode<PathwayPoint>(this);
	}

	void OnDestroy()
	{
		linkedListNode = null;
		pathParent = null;
	}

	//PathwayPoint search
	public bool isExplored(uint searchNum){
		return this.searchNum == searchNum;
	}

	public void initSearch(uint searchNum, PathwayPoint pathParent){
		this.searchNum = searchNum;
		closed = false;
		this.pathParent = pathParent;
		fdist = 0f;
		hdist = 0f;
		gdist = 0f;
		linkedListNode.Value = this;
	}

	public void resetSearchNum()
	{
		searchNum = 0;
	}

}

[System.Serializable]
public class NearestPathwayPoint
{
	internal PathwayPoint firstNearPoint;
	
}
