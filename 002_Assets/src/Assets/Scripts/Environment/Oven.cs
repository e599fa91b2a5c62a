/*
 * Bakes a cake in an oven. SetIngredients tints the mixture from the ingredients, re-arms the oven
 * and shows the tin; the first press after that plays the rising animation and fades the tint
 * toward the baked color over about five seconds before FinishEvent. Later presses do nothing
 * until SetIngredients runs again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Oven : PressableObject
{
    [SerializeField]
    private Animator m_animator = null;
    [SerializeField]
    private new Renderer m_renderer = null;
    [SerializeField]
    public Color m_bakedColor;
    private Color m_mixtureColor;
    private bool m_pressed = false;
    [SerializeField]
    private GameObject m_tin = null;

    public void SetIngredients( List<Ingredient> ingredients )
    {
        m_mixtureColor = Color.white;

        for (int i = 0; i < ingredients.Count; i++) 
        {
            // Multiplies per channel, so ingredients can only keep or darken each channel, e.g.
            // white*(1,0.5,0.5,1)*(0.5,1,1,1) = (0.5,0.5,0.5,1); an empty list leaves white.
            m_mixtureColor *= ingredients [i].mixingColor;
        }

        // Renderer.material gives this renderer its own material copy, so other objects using the
        // same asset keep their color.
        m_renderer.material.color = m_mixtureColor;
        m_pressed = false;

        EnableTin(true);
    }

    void Start()
    {
        if (m_animator == null) 
        {
            m_animator = GetComponent<Animator>();
        }
    }

    public override void Pressed()
    {
        if (m_pressed == false)
        {
            m_animator.Play("OvenCakeRising");
            StartCoroutine(ChangeColor());
            base.Pressed();

            m_pressed = true;
        }
    }

    IEnumerator ChangeColor()
    {
        // The baked color multiplies the mixture, so the cake keeps its ingredient tint.
        Color finalColor = m_bakedColor * m_mixtureColor;
        m_renderer.material.color = m_mixtureColor;
        float progress = 0.0f;

        // progress reaches 1 after about 5 seconds, when Color.Lerp returns the final color and
        // the loop ends.
        while (m_renderer.material.color != finalColor)
        {
            progress += Time.deltaTime / 5.0f;
            m_renderer.material.color = Color.Lerp(m_mixtureColor, finalColor, progress);
            yield return 0;
        }

        FinishEvent();

    }

    public void EnableTin(bool enable)
    {
        m_tin.SetActive(enable);
    }
}
