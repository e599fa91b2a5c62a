/*
 * Sets facial expressions by firing one Animator trigger per expression and stores the last one in
 * the public expression field. The timed overloads run one coroutine at a time. It waits, shows an
 * expression, waits again, then switches to a final expression. That final expression falls back
 * to the stored default if none is given. SetDefaultExpression changes that fallback and applies
 * it at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CharacterExpressions : MonoBehaviour
{
    public enum Expressions { PokerFace, Sleeping, Smiling, Smiling_EyesClosed, Sad, HeavyEffort, Mad, Eating, Waking, Yawn, OhNoes };

    [SerializeField] Animator m_animator = null;
    public Expressions expression = Expressions.PokerFace;

    Expressions m_defaultExpression = Expressions.PokerFace;

    Coroutine m_expressionRoutine;

    private void Awake()
    {
    }
    
    public void SetExpression(Expressions expression)
    {
        switch (expression)
        {
            case Expressions.PokerFace:
                m_animator.SetTrigger("Expression_PokerFace");
                break;
            case Expressions.Sleeping:
                m_animator.SetTrigger("Expression_Sleeping");
                break;
            case Expressions.Waking:
                m_animator.SetTrigger("Expression_Waking");
                break;
            case Expressions.Yawn:
                m_animator.SetTrigger("Expression_Yawn");
                break;
            case Expressions.Smiling:
                m_animator.SetTrigger("Expression_Smiling");
                break;
            case Expressions.Smiling_EyesClosed:
                m_animator.SetTrigger("Expression_Smiling_EyesClosed");
                break;
            case Expressions.Sad:
                m_animator.SetTrigger("Expression_Sad");
                break;
            case Expressions.HeavyEffort:
                m_animator.SetTrigger("Expression_HeavyEffort");
                break;
            case Expressions.Mad:
                m_animator.SetTrigger("Expression_Mad");
                break;
            case Expressions.Eating:
                // Eating is the one value whose trigger name differs from its enum name: it fires
                // the chew trigger.
                m_animator.SetTrigger("Expression_Chew");
                break;
            case Expressions.OhNoes:
                m_animator.SetTrigger("Expression_OhNoes");
                break;
            default:
                break;
        }
        // This is stored after the trigger fires, so the field always holds the latest request,
        // including the ones the coroutine makes.
        this.expression = expression;
    }

    public void SetExpression(float delay, Expressions expression, float duration, Expressions finalExpression)
    {
        // A newer call cancels the running sequence before that sequence applies its final
        // expression, so only the latest sequence finishes.
        if(m_expressionRoutine != null)
        {
            StopCoroutine(m_expressionRoutine);
        }
        m_expressionRoutine = StartCoroutine(SetExpressionRoutine(delay, expression, duration, finalExpression));
    }

    public void SetExpression(float delay, Expressions expression, float duration)
    {
        if (m_expressionRoutine != null)
        {
            StopCoroutine(m_expressionRoutine);
        }
        // m_defaultExpression is read when this call is made, so a later SetDefaultExpression does
        // not change the ending of a sequence that is already running.
        m_expressionRoutine = StartCoroutine(SetExpressionRoutine(delay, expression, duration, m_defaultExpression));
    }

    public void SetDefaultExpression(Expressions expression)
    {
        m_defaultExpression = expression;
        SetExpression(expression);
    }

    /// <summary>
    /// With delay 1 and duration 2, the expression appears at 1 second and the final one at 3
    /// seconds, counted in scaled time.
    /// </summary>
    IEnumerator SetExpressionRoutine(float delay, Expressions expression, float duration, Expressions finalExpression)
    {
        yield return new WaitForSeconds(delay);
        SetExpression(expression);
        yield return new WaitForSeconds(duration);
        SetExpression(finalExpression);
    }
}
