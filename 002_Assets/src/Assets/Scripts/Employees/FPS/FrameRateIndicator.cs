/*
 * Shows frames per second averaged over the most recent five frame times, refreshed every half
 * second; five frames of 0.02 s each display 50.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class FrameRateIndicator : MonoBehaviour
{
    [SerializeField] private Text m_text = null;
    
    private List<float> m_frameDeltas = new List<float>();
    private int m_framesUsedForAverage = 5;

    private WaitForSeconds delay = new WaitForSeconds(0.5f);

	void Start()
	{
        StartCoroutine(UpdateText());
	}	

	void Update()
	{
        m_frameDeltas.Add(Time.deltaTime);
        // Dropping the oldest entry keeps at most m_framesUsedForAverage deltas in the list.
        if (m_frameDeltas.Count > m_framesUsedForAverage)
        {
            m_frameDeltas.RemoveAt(0);
        }
	}

    private IEnumerator UpdateText()
    {
        while (true)
        {
            yield return delay;

            float sum = 0f;
            for (int i = 0; i < m_frameDeltas.Count; ++i)
            {
                sum += m_frameDeltas[i];
            }

            m_text.text = (1f / ((sum / m_frameDeltas.Count))).ToString();
        }        
    }
}
