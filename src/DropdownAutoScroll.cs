using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

/// <summary>
/// Auto-scroll dropdown lists with gamepad input.
/// </summary>
public class DropdownAutoScroll : MonoBehaviour
{
    public TMP_Dropdown DropdownRef;
    public float ScrollSpringFrequency = 50f;
    public float ScrollSpringDamping = 1f;

    GameObject m_LastSelectedObject;
    /// <summary>
    /// Spring velocity persists between frames and between openings of the list.
    /// </summary>
    float m_Vel;

    // Setup
    void Start()
    {
        
    }

    // update
    void Update()
    {

        // Everything below runs only while the list is open. Find relies on the child names
        // "Dropdown List", "Viewport" and "Content"; if one is missing, the next access throws.
        if(!DropdownRef.IsExpanded) return;

        // get the scroll list and content respectively
        Transform listRoot = DropdownRef.transform.Find("Dropdown List");
        ScrollRect scrollRect = listRoot.GetComponent<ScrollRect>();
        Transform listContent = listRoot.Find("Viewport").Find("Content");

        // get the currently selected object
        GameObject selectedObject = EventSystem.current.currentSelectedGameObject;

        // exit early if it's null
        if(selectedObject == null) return;

        // if the selected object was different than last time
        if(selectedObject != m_LastSelectedObject)
        {
            // update the cached last selected object
            m_LastSelectedObject = selectedObject;
        }

        // span the parents of the currently selected object, until:
        Transform tt = selectedObject.transform;
        bool isWithinList = false;
        // The scene root itself is never compared, which is enough because listContent always has
        // a parent.
        while(tt.parent != null)
        {
            // if we reach a transform that matches the list, then the ojbect is within the list
            if(tt == listContent)
            {
                isWithinList = true;
                break;
            }

            // step the transform
            tt = tt.parent;
        }

        // exit early if not within the list of options
        if(!isWithinList) return;

        // search parents again, but now find a toggle - that way, we get a reference to the selected option in the dropdown
        Toggle listOptionRef = selectedObject.GetComponentInParent<Toggle>();
        // Reached only when the selection sits inside the list content, so the toggle found is an
        // option row.
        if(listOptionRef != null)
        {
            // get the rect transform of the toggle
            RectTransform optionRectTransform = listOptionRef.GetComponent<RectTransform>();

            // determine the y normalized position of the toggle
            float normalizedYTopEdgeOfObject = optionRectTransform.anchoredPosition.y - optionRectTransform.rect.height;

            // determine the total extents of the scrollable content
            float normalizedScrollableHeight = (listContent as RectTransform).rect.height - optionRectTransform.rect.height - 16f; // 16 is a magic number - it's padding

            // what is the normalized vertical position within the scrollable area?
            float normalizedVerticalPos = normalizedYTopEdgeOfObject / normalizedScrollableHeight;

            // current scroll position
            float scrollPos = scrollRect.verticalNormalizedPosition;

            // apply a spring motion to the scroll
            WelleniaMath.calcDampedSimpleHarmonicMotion(ref scrollPos,
                ref m_Vel,
                normalizedVerticalPos,
                Time.deltaTime,
                ScrollSpringFrequency,
                ScrollSpringDamping);

            // assign new scroll position
            scrollRect.verticalNormalizedPosition = scrollPos;
        }
    }
}
