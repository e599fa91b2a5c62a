/*
 * A baking tin whose fill color is the product of ingredient colors, with a drop target that
 * starts disabled and is switched on and off by EnableFill.
 */
using System.Collections.Generic;
using UnityEngine;

public class BakingTin : MonoBehaviour
{
    [SerializeField]
    private Animator m_animator;
    [SerializeField]
    private Renderer m_mixRenderer;
    [SerializeField]
    private Recipient m_recipient;
    [SerializeField]
    private Collider m_recipientCollider;

    private void Start()
    {
        EnableFill(false);
    }

    public void FillTin(List<Ingredient> ingredients)
    {
        Color color = Color.white;

        for (int i = 0; i < ingredients.Count; i++)
        {
            // Component-wise multiply starting from white: (1,0.5,0.5,1) then (0.5,1,1,1) gives
            // (0.5,0.5,0.5,1); an empty list leaves the fill white.
            color *= ingredients[i].mixingColor;
        }

        m_mixRenderer.material.color = color;
        m_animator.Play("Fill");
    }

    public void EnableFill(bool enable)
    {
        m_recipient.enabled = enable;
        m_recipientCollider.enabled = enable;
    }

    public void RegisterDropEvent(Recipient.DraggableDropHandler action)
    {
        m_recipient.OnHoverEnter += action;
    }
}
