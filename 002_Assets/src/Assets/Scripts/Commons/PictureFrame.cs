/*
 * Shows one texture from a list on the first material of a mesh renderer, and moves to the next
 * texture on each press, wrapping at the end. When m_randomise is set, the list is reordered by
 * Shuffle once in Awake, before the first texture is shown.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class PictureFrame : PressableObject
{
    private int m_index = 0;
    
    [SerializeField]
    private bool m_randomise = false;
    [SerializeField]
    private List<Texture2D> m_textures = null;
    [SerializeField]
    private MeshRenderer m_meshRenderer = null;

    private void Awake()
    {
        if (m_textures != null && m_randomise)
        {
            m_textures.Shuffle();
        }

        SetTexture (0);
    }

    public override void Pressed()
    {
        SetTexture (m_index + 1);
        base.Pressed();
    }

    private void SetTexture(int index)
    {
        if (m_textures == null || m_textures.Count == 0)
        {
            return;
        }

        if (m_meshRenderer == null)
        {
            return;
        }

        // Wraps past the end, e.g. with three textures and m_index 2, a press asks for 3 and shows
        // index 0.
        if (index > m_textures.Count - 1)
        {
            index = 0;
        }

        Texture2D texture = m_textures [index];

        if (texture != null)
        {
            if (m_meshRenderer.materials [0] != null)
            {
                m_meshRenderer.materials [0].mainTexture = texture;
            }
        }

        // m_index moves on even when the entry is null, so the next press skips past an empty
        // slot.
        m_index = index;
    }
}
