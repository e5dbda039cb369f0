/*
 * Draws the aiming preview as a row of dots placed by stepping the projectile's own trajectory
 * function, and keeps the last shot's dots on screen until the next shot replaces them.
 * UpdateTrajectory picks counts per projectile type and rebuilds the dots when the count changes.
 * StoreLastShootLine hands the live dots over to the old set, so the next update creates new ones.
 */
using UnityEngine;

public class BaseTrajectoryLineControl : MonoBehaviour
{
	public GameObject NodeObjectRef;

	public int NodeCount = 20;

	public int SimulationsPerNode = 10;

	public float TimeCount = 2f;

	public float MaxNodeAlpha = 120f;

	public float MinNodeAlpha = 30f;

	public float GravityMultiplier = 0.5f;

	private GameObject[] _nodesTable;

	private GameObject[] _oldNodesTable;

	private Color nodeColors;

	private void Start()
	{
	}

	public void UpdateTrajectory(GameObject Catapult, Vector3 initialPosition, Vector3 initialVelocity, AttributeProjectile projectile)
	{
		// Also sets the catapult's ReleaseForceMultiplier, which the catapult reads on its next
		// velocity calculation.
		if (projectile.projectileType == BaseProjectile.ProjectileType.BOOMERANG)
		{
			Catapult.GetComponent<BaseCatapultControl>().ReleaseForceMultiplier = 35f;
			NodeCount = 50;
			TimeCount = 5f;
		}
		else
		{
			Catapult.GetComponent<BaseCatapultControl>().ReleaseForceMultiplier = 25f;
			NodeCount = 23;
			TimeCount = 2.5f;
		}
		if (_nodesTable == null || _nodesTable.Length != NodeCount)
		{
			InitializeNodes();
		}
		// Step length in seconds: with 2.5 s, 23 nodes and 10 steps per node, dt is about 0.0109,
		// so each dot lies about 0.109 s further along the path.
		float num = TimeCount / (float)(NodeCount * SimulationsPerNode);
		Vector3 position = initialPosition;
		Vector2 initialVelocity2 = VectorExtensions.ToVector2(initialVelocity);
		projectile.InitTrajetory(initialVelocity2);
		for (int i = 0; i < NodeCount; i++)
		{
			for (int j = 0; j < SimulationsPerNode; j++)
			{
				position = projectile.GetNextTrajectoryPosition(position, num);
			}
			_nodesTable[i].transform.position = position;
			// Dots are placed in world space, then flattened to local z 0.
			_nodesTable[i].transform.localPosition = new Vector3(_nodesTable[i].transform.localPosition.x, _nodesTable[i].transform.localPosition.y, 0f);
		}
	}

	public void AddVectorToLocalPosition(Vector3 vectorToAdd)
	{
		vectorToAdd.z = 0f;
		// Needs a built set of at least NodeCount dots, which UpdateTrajectory provides.
		for (int i = 0; i < NodeCount; i++)
		{
			_nodesTable[i].transform.localPosition += vectorToAdd;
		}
	}

	private void InitializeNodes()
	{
		if (_nodesTable != null)
		{
			GameObject[] nodesTable = _nodesTable;
			foreach (GameObject gameObject in nodesTable)
			{
				UnityEngine.Object.Destroy(gameObject);
			}
			_nodesTable = null;
		}
		_nodesTable = new GameObject[NodeCount];
		for (int j = 0; j < NodeCount; j++)
		{
			_nodesTable[j] = UnityEngine.Object.Instantiate(NodeObjectRef);
			_nodesTable[j].transform.parent = base.transform;
			_nodesTable[j].transform.localPosition = default(Vector3);
			// Alpha fades from MaxNodeAlpha/255 at the first dot toward MinNodeAlpha/255; the
			// color is whatever SetNodesColor stored when the dot is created.
			_nodesTable[j].GetComponent<BaseGraphicControl>().SetColor(new Color(nodeColors.r, nodeColors.g, nodeColors.b, Mathf.Lerp(MaxNodeAlpha / 255f, MinNodeAlpha / 255f, (float)j / (float)NodeCount)));
		}
	}

	public void ActivateNodes(bool bActive, bool bStore)
	{
		// With bStore, the live dots move to the old set first, leaving _nodesTable null, so the
		// loop below does not hide them.
		if (!bActive && _nodesTable != null && bStore)
		{
			StoreLastShootLine();
		}
		if (_nodesTable != null)
		{
			GameObject[] nodesTable = _nodesTable;
			foreach (GameObject gameObject in nodesTable)
			{
				if (bActive)
				{
					gameObject.GetComponent<BaseGraphicControl>().Show(0.1f);
				}
				else
				{
					gameObject.GetComponent<BaseGraphicControl>().Hide(0.1f);
				}
			}
		}
	}

	public void SetNodesColor(Color col)
	{
		nodeColors = col;
	}

	public void StoreLastShootLine()
	{
		// The previous shot's dots are hidden and destroyed before the current ones take their
		// place.
		if (_oldNodesTable != null)
		{
			GameObject[] oldNodesTable = _oldNodesTable;
			for (int i = 0; i < oldNodesTable.Length; i++)
			{
				oldNodesTable[i].GetComponent<BaseGraphicControl>().Hide(0.1f);
			}
			oldNodesTable = _oldNodesTable;
			foreach (GameObject gameObject in oldNodesTable)
			{
				UnityEngine.Object.Destroy(gameObject);
			}
		}
		_oldNodesTable = null;
		_oldNodesTable = new GameObject[NodeCount];
		for (int k = 0; k < NodeCount; k++)
		{
			_oldNodesTable[k] = _nodesTable[k];
		}
		_nodesTable = null;
	}
}
