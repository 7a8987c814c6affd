/*
 * Each frame, scrolls a vertical ScrollRect toward the AddItemSection that holds the currently
 * selected UI object, easing the position with WelleniaMath's damped harmonic step instead of
 * jumping. It does nothing while nothing is selected or the selection is outside any section.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class AddPanelAutoScroll : MonoBehaviour
{
    public ScrollRect ScrollRectRef;
    RectTransform m_ScrollRectRT;
    public RectTransform ContentRef;
    GameObject m_LastSelectedObject;
    public float ScrollSpringFrequency = 50f;
    public float ScrollSpringDamping = 1f;
    private float m_Vel = 0f;

    void Start()
    {
        m_ScrollRectRT = ScrollRectRef.transform as RectTransform;
    }
    void Update()
    {
        GameObject selectedObj = EventSystem.current.currentSelectedGameObject;
        if(selectedObj == null) { return; }
        if(selectedObj != m_LastSelectedObject)
        {
            m_LastSelectedObject = selectedObj;
        }
        AddItemSection selSection = selectedObj.GetComponentInParent<AddItemSection>();
        if(selSection != null)
        {
            RectTransform sectionRT = selSection.GetComponent<RectTransform>();
            //actually we'd better just use the sectionRT height to calculate the normalized position:
            float applicableHeight = ContentRef.rect.height - sectionRT.rect.height;
            // Maps the section's offset to 0..1 over the scrollable range; e.g. content 1000 tall
            // and a section 200 tall at y -400 give 400 / 800 = 0.5.
            float normalizedPos = -sectionRT.anchoredPosition.y / applicableHeight;
            float posval = ScrollRectRef.verticalNormalizedPosition;
            
            // ScrollRect treats 1 as the top, hence 1 - normalizedPos; posval and m_Vel go by ref,
            // so the velocity carries over between frames.
            WelleniaMath.calcDampedSimpleHarmonicMotion(ref posval, ref m_Vel, 1f - normalizedPos, Time.deltaTime, ScrollSpringFrequency, ScrollSpringDamping);
            ScrollRectRef.verticalNormalizedPosition = posval;
        }
    }
}
