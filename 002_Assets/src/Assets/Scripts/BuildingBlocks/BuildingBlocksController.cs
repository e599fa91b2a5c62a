using System.Collections.Generic;
using UnityEngine;

// The building blocks toy: the blocks, the camera they are dragged with, the building plane they are
// stacked on (a ring of buildingPlaneRadius around the camera) and Miffy watching and reacting.
public class BuildingBlocksController : MonoBehaviour
{
	public static BuildingBlocksController Instance;
	public static int successfullStackCoroutineID;

	public Camera buildingBlocksCamera;
	public Collider buildingPlnaneCollider;
	public float dragDistance = 3;
	public float buildingPlaneRadius = 6;
	public List<BuildingBlock> buildingBlocks = new List<BuildingBlock>();
	public LayerMask buldingBlocksLayerMask;
	public LookAtOverride lookAtOverride;
	public Animator miffyAnimator;
	public Material[] blockMaterials;
	public Material transparentMaterial;

	private int materialIndex;

	void Awake()
	{
		Instance = this;
	}

	void Update()
	{
		// the building plane is only there for the blocks being dragged
		if (buildingPlnaneCollider.enabled && NoBlocksDragging())
		{
			buildingPlnaneCollider.enabled = false;
		}
	}

	public Material GetNextMaterial()
	{
		Material material = blockMaterials[materialIndex % blockMaterials.Length];
		materialIndex++;
		return material;
	}

	public Material GetTransparentMaterial()
	{
		return transparentMaterial;
	}

	public void MiffyPositiveReaction()
	{
		miffyAnimator.SetTrigger("Cheer");
	}

	public void MiffyNegativeReaction()
	{
		miffyAnimator.SetTrigger("Shrug");
	}

	public void MakeMiffyLookAt(Transform target)
	{
		lookAtOverride.LookAt(target);
	}

	public void OnSuccessfullStack()
	{
		if (NoBlocksDragging())
		{
			lookAtOverride.Stop();
		}
	}

	public void BlockWanderedOffScreen(BuildingBlock block)
	{
		buildingBlocks.Remove(block);
		Destroy(block.gameObject);
	}

	public void WakeUpRigidbodies()
	{
		for (int i = 0; i < buildingBlocks.Count; i++)
		{
			if (buildingBlocks[i].rgdBody != null)
			{
				buildingBlocks[i].rgdBody.WakeUp();
			}
		}
	}

	public bool NoBlocksDragging()
	{
		for (int i = 0; i < buildingBlocks.Count; i++)
		{
			if (buildingBlocks[i].HasActiveInteraction())
			{
				return false;
			}
		}
		return true;
	}

	// The ray seen from distance back towards its origin.
	public static Ray InvertRay(Ray ray, int distance)
	{
		return new Ray(ray.GetPoint(distance), -ray.direction);
	}

	// Where the ray enters the collider; below the floor when it misses.
	public static Vector3 GetIntersectionWithCollider(Ray ray, Collider collider)
	{
		RaycastHit hit;
		if (collider.Raycast(ray, out hit, Mathf.Infinity))
		{
			return hit.point;
		}
		return Vector3.down;
	}
}
