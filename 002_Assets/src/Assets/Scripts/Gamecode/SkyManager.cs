/*
 * Cross-fades stacked sky renderers and the sky camera colour to match TimeController's current
 * period, using one renderer and one colour per period in Morning to Night order. m_index
 * remembers the period currently shown. AdvancePeriod fades that renderer out while UpdateSky
 * fades the new one in. Handlers are removed again in OnDestroy.
 */
using UnityEngine;

public class SkyManager : MonoBehaviour
{
    [SerializeField] private Renderer[] m_skyRenderers;
    [SerializeField] private Camera m_skyCamera;
    public Color m_skyColorMorning;
    public Color m_skyColorAfternoon;
    public Color m_skyColorEvening;
    public Color m_skyColorNight;

    int m_index;

    private Color[] m_skyColors = new Color[4];

    void Start()
    {
        m_skyColors[0] = m_skyColorMorning;
        m_skyColors[1] = m_skyColorAfternoon;
        m_skyColors[2] = m_skyColorEvening;
        m_skyColors[3] = m_skyColorNight;
        
        // Here m_index equals the new period, so UpdateSky pushes every other renderer to depth
        // 11.
        m_index = (int)Singleton<TimeController>.Instance.CurrentTimePeriod;
        UpdateSky(Singleton<TimeController>.Instance.CurrentTimePeriod);

        Singleton<TimeController>.Instance.OnTimePeriodChange += AdvancePeriod;
        Singleton<TimeController>.Instance.OnDayStarted += DayStarted;
    }

    void OnDestroy() {
        Singleton<TimeController>.Instance.OnTimePeriodChange -= AdvancePeriod;
        Singleton<TimeController>.Instance.OnDayStarted -= DayStarted;
    }
    
    private void DayStarted(int day) {
        m_index = (int)Singleton<TimeController>.Instance.CurrentTimePeriod;
        UpdateSky(Singleton<TimeController>.Instance.CurrentTimePeriod);
    }

    public void AdvancePeriod(TimeController.TimePeriod period)
    {
        Tweens.PlayTweenColor(m_skyRenderers[m_index],new Color(1, 1, 1, 0),2,2, Tweens.EasingMode.outQuad);
        UpdateSky(period);

        // Updated after UpdateSky because UpdateSky treats m_index as the outgoing renderer and
        // leaves its depth untouched while it fades out.
        m_index = (int)period;
    }
    
    private void UpdateSky(TimeController.TimePeriod period)
    {
    	int newIndex = (int)period;
    	
        // The incoming renderer goes to local z 10, and every other one except the outgoing
        // renderer goes to 11; the array needs one renderer per period.
        for (int i = 0; i < m_skyRenderers.Length; i++)
        {
            if (i == newIndex)
            {
                m_skyRenderers[i].transform.localPosition = new Vector3(m_skyRenderers[i].transform.localPosition.x, m_skyRenderers[i].transform.localPosition.y, 10);
            }
            else if (i != m_index)
            {
                m_skyRenderers[i].transform.localPosition = new Vector3(m_skyRenderers[i].transform.localPosition.x, m_skyRenderers[i].transform.localPosition.y, 11);
            }
        }
        
        // Reset to transparent first so it always fades in from alpha 0 up to white.
        m_skyRenderers[newIndex].material.color = new Color(1, 1, 1, 0);
        Tweens.PlayTweenColor(m_skyRenderers[newIndex],Color.white,0,2,Tweens.EasingMode.outQuad);
        
        Tweens.PlayTweenColor(m_skyCamera, m_skyColors[newIndex], 2,Tweens.EasingMode.outQuad);
    }
}
