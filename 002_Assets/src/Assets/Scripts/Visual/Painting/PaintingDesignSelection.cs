using UnityEngine;

// Prefab of one design in the painting room's design list (PaintingActivityManager's designSelectionPrefab).
public class PaintingDesignSelection : MonoBehaviour
{
}
