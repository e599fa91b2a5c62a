using System;
using System.Collections.Generic;
using UnityEngine;

// Binds a cosmetic's skinned mesh to the skeleton of the character it is equipped on, and tells the parts
// that follow its bones (CosmeticFollowBone) when it is equipped, shown, hidden or destroyed.
public class CosmeticEquipmentizer : MonoBehaviour
{
    public event Action<Transform> OnEquipped;
    public event Action OnDestroyedEquipment;
    public event Action<bool> OnStateChange;

    // The bones the mesh had before it was bound to a character.
    private Transform[] m_ownBones;
    private Transform m_ownRootBone;

    // Binds the mesh to the bones of the same names under target.
    public void Equip(Transform target)
    {
        SkinnedMeshRenderer skinnedMeshRenderer = GetComponent<SkinnedMeshRenderer>();
        if (skinnedMeshRenderer != null)
        {
            if (m_ownBones == null)
            {
                m_ownBones = skinnedMeshRenderer.bones;
                m_ownRootBone = skinnedMeshRenderer.rootBone;
            }

            Dictionary<string, Transform> targetBones = new Dictionary<string, Transform>();
            Transform[] targetTransforms = target.GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < targetTransforms.Length; i++)
            {
                if (!targetBones.ContainsKey(targetTransforms[i].name))
                {
                    targetBones.Add(targetTransforms[i].name, targetTransforms[i]);
                }
            }

            Transform[] bones = new Transform[m_ownBones.Length];
            for (int i = 0; i < m_ownBones.Length; i++)
            {
                bones[i] = FindBone(targetBones, m_ownBones[i]);
            }
            skinnedMeshRenderer.bones = bones;
            skinnedMeshRenderer.rootBone = FindBone(targetBones, m_ownRootBone);
        }

        if (OnEquipped != null)
        {
            OnEquipped(target);
        }
    }

    // Gives the mesh its own bones back.
    public void Unequip()
    {
        SkinnedMeshRenderer skinnedMeshRenderer = GetComponent<SkinnedMeshRenderer>();
        if (skinnedMeshRenderer != null && m_ownBones != null)
        {
            skinnedMeshRenderer.bones = m_ownBones;
            skinnedMeshRenderer.rootBone = m_ownRootBone;
            m_ownBones = null;
            m_ownRootBone = null;
        }
    }

    void OnEnable()
    {
        if (OnStateChange != null)
        {
            OnStateChange(true);
        }
    }

    void OnDisable()
    {
        if (OnStateChange != null)
        {
            OnStateChange(false);
        }
    }

    void OnDestroy()
    {
        if (OnDestroyedEquipment != null)
        {
            OnDestroyedEquipment();
        }
    }

    private static Transform FindBone(Dictionary<string, Transform> targetBones, Transform bone)
    {
        Transform targetBone;
        if (bone != null && targetBones.TryGetValue(bone.name, out targetBone))
        {
            return targetBone;
        }
        return bone;
    }
}
