/*
 * Finds routes over the PathwayPoint children of this object and turns them into movement targets.
 * Awake gathers the points and gives each one the midpoints to a reduced set of bounding
 * neighbours, which let findNearestPathwayPoint reuse a cached nearest point. findPath resolves
 * the start and end points, and findNodePath runs A* with openNodes kept sorted by gdist. The
 * reversed node chain, plus the destination, becomes a list of positions, and smoothPath and
 * rayCastTest then sphere-cast to skip waypoints that can be reached directly. The open and closed
 * lists and searchNum persist between calls, and each search empties the lists before returning.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("battle field/PathwayRoot")]
public class PathwayRoot : MonoBehaviour
{
	private PathwayPoint[] pathwayPointArray;
	uint searchNum;
	LinkedList<PathwayPoint> openNodes;
	LinkedList<PathwayPoint> closedNodes;

	List<PathwayPoint> pathwayPointPath;

	public int maxSearchCount = 100;

	#region 静态实例

	public static PathwayRoot sceneInstance;

	#endregion

	#region Unity回调

	void Awake()
	{
		pathwayPointArray = GetComponentsInChildren<PathwayPoint>();
		openNodes = new LinkedList<PathwayPoint>();
		closedNodes = new LinkedList<PathwayPoint>();
		pathwayPointPath = new List<PathwayPoint>(16);

		buildBoundNeighbour();
		sceneInstance = this;
	}

	void OnDestroy()
	{
		sceneInstance = null;
		openNodes = null;
		closedNodes = null;
		pathwayPointArray = null;
	}
	#endregion

	#region BoundNeighbour算法
	/// <summary>
	/// For each point, keeps only the neighbours not shadowed by a nearer one. A candidate is
	/// skipped unless it projects short of every kept neighbour along that neighbour's direction,
	/// and once added it evicts kept neighbours at or beyond its own perpendicular plane. Example:
	/// with the source at the origin and a kept neighbour at (4,0,0), a candidate at (6,1,0) gives
	/// dot 24, which is not below 16, so it is skipped.
	/// </summary>
	void buildBoundNeighbour()
	{
		NeighbourPointPair pointPair = new NeighbourPointPair();
		List<PathwayPoint> neighbourList = new List<PathwayPoint>();
		foreach(PathwayPoint srcPoint in pathwayPointArray){
			pointPair.sourcePos = srcPoint.transform.position;
			neighbourList.Clear();
			foreach(PathwayPoint testPoint in pathwayPointArray){
				if(testPoint == srcPoint){
					continue;
				}
				pointPair.candidatePos = testPoint.transform.position;
				//测试候选节点是否在已有节点内部，是则遍历
				if(!neighbourList.TrueForAll(pointPair.candidateInsideNeighbour)){
					continue;
				}
				//否则最后一定在列表末尾插入新候选节点
				neighbourList.RemoveAll(pointPair.neighbourOutsideCandidate);
				neighbourList.Add(testPoint);
			}
			srcPoint.boundNeighbourArray = neighbourList.ToArray();
			srcPoint.boundNeighbourPosArray = new Vector3[neighbourList.Count];
			for(int i = 0; i < neighbourList.Count; ++i){
				// These midpoints lie on the bisecting planes that findNearestPathwayPoint tests
				// against.
				srcPoint.boundNeighbourPosArray[i] = (neighbourList[i].transform.position + pointPair.sourcePos) * 0.5f;
			}
		}
	}
	class NeighbourPointPair
	{
		public Vector3 sourcePos;
		public Vector3 candidatePos;

		public bool candidateInsideNeighbour(PathwayPoint neighbourPoint){
			return Vector3.Dot(candidatePos - sourcePos, neighbourPoint.transform.position - sourcePos) 
				< (neighbourPoint.transform.position - sourcePos).sqrMagnitude;
		}
		/// <summary>
		/// With the neighbour midpoint m, dot(p-s, m-s) &lt;= |m-s|^2 means p lies on the source's
		/// side of the bisector between the two points.
		/// </summary>
		public bool candidateInsideOnNeighbour(Vector3 neighbourPos){
			return Vector3.Dot(candidatePos - sourcePos, neighbourPos - sourcePos)
				<= (neighbourPos - sourcePos).sqrMagnitude;

		}
		public bool neighbourOutsideCandidate(PathwayPoint neighbourPoint){
			return Vector3.Dot(neighbourPoint.transform.position - sourcePos, candidatePos - sourcePos)
				>= (candidatePos - sourcePos).sqrMagnitude;
		}
	}


	#endregion


#region PathwayPoint search algorithm(A*)
	/// <summary>
	/// Reuses prevNear's point while pos stays on its side of every stored bisector. Otherwise it
	/// scans all points by squared distance and stores the winner back into prevNear. Example: with
	/// the cached point at the origin and a midpoint at (2,0,0), pos (1.5,0,3) gives 3 &lt;= 4 and
	/// reuses the point, while pos (2.5,0,0) gives 5 and triggers a rescan.
	/// </summary>
	public PathwayPoint findNearestPathwayPoint(Vector3 pos, NearestPathwayPoint prevNear)
	{
		if(prevNear != null && prevNear.firstNearPoint != null)
		{
			NeighbourPointPair pointPair = new NeighbourPointPair();
			pointPair.sourcePos = prevNear.firstNearPoint.transform.position;
			pointPair.candidatePos = pos;
			//在最小邻域范围内重用
			if(System.Array.TrueForAll(prevNear.firstNearPoint.boundNeighbourPosArray, pointPair.candidateInsideOnNeighbour)){
				return prevNear.firstNearPoint;
			}
		}

		//没有找到或者需要重新寻找时 遍历找出最近的点
		PathwayPoint firstNear = null;
		float   smallestDistSqr = float.MaxValue;
		foreach(PathwayPoint pathPoint in pathwayPointArray)
		{
			float  distSqr = (pos - pathPoint.transform.position).sqrMagnitude;
			if(firstNear == null || distSqr < smallestDistSqr){
				smallestDistSqr = distSqr;
				firstNear = pathPoint;
			}
		}
		if(prevNear != null){
			prevNear.firstNearPoint = firstNear;
		}
		return firstNear;
	}

	public bool findNodePath(List<PathwayPoint> resultPathArray, Vector3 srcPos, Vector3 destPos, 
	                              PathwayPoint srcPathPoint, PathwayPoint destPathPoint)
	{
		//生成新的searchNum
		++ searchNum;
		if(searchNum >= uint.MaxValue){
			foreach(PathwayPoint pathPoint in pathwayPointArray){
				pathPoint.resetSearchNum();
			}
			searchNum = 1;
		}
		
		{
			//取得开始到终点直线距离
			srcPathPoint.initSearch(searchNum, null);
			// fdist is the distance walked so far, starting with srcPos to the start point. hdist
			// is the straight distance to destPos, and gdist is their sum, which is the open
			// list's sort key.
			srcPathPoint.fdist = Vector3.Distance(srcPathPoint.transform.position, srcPos);
			srcPathPoint.hdist = Vector3.Distance(destPos, srcPathPoint.transform.position);
			srcPathPoint.gdist = srcPathPoint.fdist + srcPathPoint.hdist;
			openNodes.AddLast(srcPathPoint.linkedListNode);
		}
		
		int searchCnt = maxSearchCount;
		// At most maxSearchCount points are expanded. If the cap is hit or the open list empties,
		// the fallback below picks a partial path.
		while(-- searchCnt >= 0){
			LinkedListNode<PathwayPoint> curListNode = openNodes.First;
			if(curListNode == null){
				break;
			}
			//从openNodes里移除最近的节点
			openNodes.RemoveFirst();
			
			PathwayPoint curPath = curListNode.Value;
			if(showNextFindPathNode){
				Debug.Log("findNodePath " + curPath.name);
			}
			
			if(curPath == destPathPoint)
			{
				// The parent chain runs from the destination back to the start point; findPath
				// reverses it.
				for(PathwayPoint path = curPath; path != null; path = path.pathParent){
					resultPathArray.Add(path);
				}
				//清除
				clearNodeList(openNodes);
				clearNodeList(closedNodes);
				showNextFindPathNode = false;
				return true;
			}
			int adjacencyLen = curPath.adjacency.Length;
			for(int i = 0; i < adjacencyLen; ++i)
			{
				PathwayPoint adjPath = curPath.adjacency[i];
				if(adjPath == curPath.pathParent){
					continue;
				}
				if(!adjPath.isExplored(searchNum))
				{
					adjPath.initSearch(searchNum, curPath);
					adjPath.fdist = curPath.fdist + curPath.adjacencyDist[i];
					adjPath.hdist = Vector3.Distance(destPos, adjPath.transform.position);
					adjPath.gdist = adjPath.fdist + adjPath.hdist;

					LinkedListNode<PathwayPoint> compNode = openNodes.First;
					// Inserts after all entries with equal or lower gdist, which keeps the list
					// ascending and ties in arrival order.
					while(compNode != null && compNode.Value.gdist <= adjPath.gdist){
						compNode = compNode.Next;
					}
					if(compNode == null)
					{
						openNodes.AddLast(adjPath.linkedListNode);
					}
					else{
						//insert
						openNodes.AddBefore(compNode, adjPath.linkedListNode);
					}
				}
				else
				{
					float newFdist = curPath.fdist + curPath.adjacencyDist[i];
					float newGdist = newFdist + adjPath.hdist;
					// A cheaper route was found to a point already seen. An open point only moves
					// forward and is reinserted when it now beats its predecessor. A closed point
					// is not reopened; instead its lower cost is pushed down to the points it
					// parents.
					if(newGdist < adjPath.gdist){
						adjPath.pathParent = curPath;
						adjPath.fdist = newFdist;
						adjPath.gdist = newGdist;
						
						if(!adjPath.closed){
							//重排序
							LinkedListNode<PathwayPoint> adjPrevNode
								= adjPath.linkedListNode.Previous;
							if(adjPrevNode != null 
							   && adjPath.gdist < adjPrevNode.Value.gdist)
							{
								openNodes.Remove(adjPath.linkedListNode);
								LinkedListNode<PathwayPoint> compNode = openNodes.First;
								while(compNode != null && compNode.Value.gdist <= adjPath.gdist){
									compNode = compNode.Next;
								}
								if(compNode == null)
								{
									openNodes.AddLast(adjPath.linkedListNode);
								}
								else{
									//insert
									openNodes.AddBefore(compNode, adjPath.linkedListNode);
								}
							}
						}
						else{
							//把泡沫传下去
							recurUpdateChildNodes(adjPath);
						}
					}
				}
			}
			
			curPath.closed = true;
			closedNodes.AddLast(curListNode);
		}
		
		//找不到完整路径时这里估评一下， 哪点最好？
		PathwayPoint fullPath = null;
		float fullScore = float.MaxValue;
		foreach(PathwayPoint closedNode in closedNodes){
			// Fallback: the remaining distance weighs four times as much, which favours points
			// near the goal. Example: fdist 10 with hdist 5 scores 30, while fdist 20 with hdist 2
			// scores 28 and wins. With no closed points, nothing is added.
			float score = closedNode.fdist + closedNode.hdist * 4f;
			if(fullPath == null || score < fullScore){
				fullScore = score;
				fullPath = closedNode;
			}
		}
		for(PathwayPoint path = fullPath; path != null; path = path.pathParent){
			resultPathArray.Add(path);
		}
		clearNodeList(openNodes);
		clearNodeList(closedNodes);
		showNextFindPathNode = false;
		return false;
	}

	/// <summary>
	/// Only points stamped in this search whose pathParent is parentPathNode get new costs. Open
	/// ones move forward in the list if needed, and closed ones pass the change on to their own
	/// children.
	/// </summary>
	void recurUpdateChildNodes(PathwayPoint parentPathNode){
		int adjacencyLen = parentPathNode.adjacency.Length;
		for(int i = 0; i < adjacencyLen; ++i){
			PathwayPoint adjacencyPath = parentPathNode.adjacency[i];
			if(!adjacencyPath.isExplored(searchNum) ||
			   adjacencyPath.pathParent != parentPathNode){
				continue;
			}
			//已在过这个节点 且以这个节点为父节点
			adjacencyPath.fdist = parentPathNode.fdist + parentPathNode.adjacencyDist[i];
			adjacencyPath.gdist = adjacencyPath.fdist + adjacencyPath.hdist;
			
			if(!adjacencyPath.closed){
				//重排序
				LinkedListNode<PathwayPoint> adjPrevNode = adjacencyPath.linkedListNode.Previous;
				if(adjPrevNode != null && adjacencyPath.gdist < adjPrevNode.Value.gdist)
				{
					openNodes.Remove(adjacencyPath.linkedListNode);
					LinkedListNode<PathwayPoint> compNode = openNodes.First;
					while(compNode != null && compNode.Value.gdist <= adjacencyPath.gdist){
						compNode = compNode.Next;
					}
					if(compNode == null)
					{
						openNodes.AddLast(adjacencyPath.linkedListNode);
					}
					else{
						//insert
						openNodes.AddBefore(compNode, adjacencyPath.linkedListNode);
					}
				}
			}
			else{
				//标记该节点以下的子节点
				recurUpdateChildNodes(adjacencyPath);
			}
		} 
	}
#endregion


	#region converToWayPoint for Movement
	
	/// <summary>
	/// Appends to resultPoint without clearing it. A null start or end point is filled in by a full
	/// nearest-point scan; if there are no points at all, only destPos is added and false is
	/// returned. Otherwise the waypoint positions run from start to end with destPos last, and the
	/// result is true only when the destination point was reached.
	/// </summary>
	public bool findPath(List<Vector3> resultPoint, 
	                           Vector3 srcPos, Vector3 destPos,
	                           PathwayPoint srcPathPoint, PathwayPoint destPathPoint)
	{
		if(srcPathPoint == null){
			srcPathPoint = findNearestPathwayPoint(srcPos, null);
		}
		if(destPathPoint == null){
			destPathPoint = findNearestPathwayPoint(destPos, null);
		}
		if(srcPathPoint == null || destPathPoint == null)
		{
			resultPoint.Add(destPos);
			return false;
		}

		if(srcPathPoint == destPathPoint)
		{
			resultPoint.Add(srcPathPoint.transform.position);
			resultPoint.Add(destPos);
			return true;
		}
		
		pathwayPointPath.Clear();
		
		bool completePath = findNodePath(pathwayPointPath, srcPos, destPos, srcPathPoint, destPathPoint);
		
		for(int i = pathwayPointPath.Count - 1; i >= 0; --i){
			resultPoint.Add(pathwayPointPath[i].transform.position);
		}
		resultPoint.Add(destPos);
		return completePath;
	}

	public const float RAYCAST_INC_Y = 0.5f; //x,z 水平面寻路点抬高高度

	/// <summary>
	/// Checks the furthest entries first and returns the highest index above minStep that
	/// rayCastTest finds clear from the raised source, letting the mover skip the points before it.
	/// Only the last entry is lifted by RAYCAST_INC_Y. An entry whose Vector3B.HSqrDistance to the
	/// source is at most 0.0001 stops the scan. With no clear entry found, -1 is returned if
	/// testMinStep is set and the minStep entry is blocked; otherwise minStep is returned.
	/// </summary>
	public int smoothPath(float bodyRadius, float bodyHeight, Vector3 srcPos, List<Vector3> resultPoint, 
	                         int minStep, bool testMinStep)
	{
		Vector3 srcPosObsticle = srcPos;
		srcPosObsticle.y += RAYCAST_INC_Y;
		for(int i = resultPoint.Count - 1; i > minStep; --i)
		{
			Vector3 destPosObsticle = resultPoint[i];
			if(i == resultPoint.Count - 1){
				destPosObsticle.y += RAYCAST_INC_Y;
			}
			if(Vector3B.HSqrDistance(resultPoint[i], srcPosObsticle) <= 0.0001f){
				break;
			}
			if(!rayCastTest(bodyRadius, bodyHeight, srcPosObsticle, destPosObsticle)){
				return i;
			}
		}
		if(testMinStep && rayCastTest(bodyRadius, bodyHeight, srcPosObsticle, resultPoint[minStep])){
			return -1;
		}
		return minStep;
	}

	/// <summary>
	/// True means the path is blocked, and a zero-length move counts as clear. The sphere starts
	/// bodyRadius above curPos, so its bottom sits at curPos height.
	/// </summary>
	public bool rayCastTest(float bodyRadius, float bodyHeight, Vector3 curPos, Vector3 targetPos)
	{
		float distance = Vector3.Distance(curPos, targetPos);
		if(distance <= 0.00000001f){
			return false;
		}
		
		Vector3 dir = (targetPos - curPos)/distance;
		Vector3 rayCastPos = new Vector3(curPos.x, curPos.y + bodyRadius, curPos.z);
		if(onewayLayerMask.value == 0){
			RaycastHit hit;
			return Physics.SphereCast(rayCastPos, bodyRadius, dir, out hit, distance, obstacleLayerMask.value);
		}
		else{
			// Hits on the obstacle layer always block. A one-way collider blocks only when moving
			// against its forward axis; for example, dir (0,0,1) against forward (0,0,-1) gives
			// dot -1.
			RaycastHit[] hits = Physics.SphereCastAll(rayCastPos, bodyRadius, dir, distance, obstacleLayerMask.value | onewayLayerMask.value);
			foreach(RaycastHit hit in hits){
				if(((1 << hit.collider.gameObject.layer) & obstacleLayerMask.value) != 0){
					return true;
				}
				if(Vector3.Dot(dir, hit.transform.forward) < 0){ //单面碰撞
					return true;
				}
			}
			return false;
		}
	}

	#endregion


	#region 中间变量回收
	void clearNodeList(LinkedList<PathwayPoint> linkedList)
	{
		while(linkedList.Last != null){
			linkedList.RemoveLast();
		}
	}
	#endregion


	public Collider worldBound;
	public LayerMask obstacleLayerMask;
	public LayerMask onewayLayerMask;
	/// <summary>
	/// When set, findNodePath logs each expanded point's name for one search and then clears the
	/// flag.
	/// </summary>
	public bool showNextFindPathNode;
}
