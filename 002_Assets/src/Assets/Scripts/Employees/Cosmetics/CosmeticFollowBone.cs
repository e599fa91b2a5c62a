using UnityEngine;

public class CosmeticFollowBone : MonoBehaviour
{
    public Transform boneToFollow;
    public CosmeticEquipmentizer mainEquipmentizer;

    Vector3 localPosition;
    Quaternion localRotation;
    Vector3 localScale;

    /// <summary>
    /// The local pose is saved before any reparenting, so the same offset can be reapplied relative
    /// to the bone.
    /// </summary>
    void Awake()
    {
        //Save transform from child
        localPosition = transform.localPosition;
        localRotation = transform.localRotation;
        localScale = transform.localScale;

        //When the mainEquipmentizer is equiped, link to the right bone    
        mainEquipmentizer.OnEquipped += (Transform target) =>
        {
            //Get the transform of the bones
            SkinnedMeshRenderer skinnedMeshRenderer = mainEquipmentizer.GetComponent<SkinnedMeshRenderer>();

            // Bones are matched by name only and the first match wins. With no match, the object
            // keeps its current parent.
            for (int i = 0; i < skinnedMeshRenderer.bones.Length; i++)
            {
                if (skinnedMeshRenderer.bones[i].name.Equals(boneToFollow.name))
                {
                    //Make child of the bone
                    transform.SetParent(skinnedMeshRenderer.bones[i]);

                    // Reapplied after SetParent, which by default keeps the world pose and so
                    // changes these local values.
                    transform.localPosition = localPosition;
                    transform.localRotation = localRotation;
                    transform.localScale = localScale;

                    break;
                }
            }
        };

        //When the mainEquipmentizer is destroyed, destroy the child
        mainEquipmentizer.OnDestroyedEquipment += () =>
        {
            Destroy(gameObject);
        };

        //When the mainEquipmentizer is disabled, disable the child as well
        mainEquipmentizer.OnStateChange += (bool state) =>
        {
            // The child's active state mirrors the state reported by mainEquipmentizer.
            gameObject.SetActive(state);
        };

    }
}
