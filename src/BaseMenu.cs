/*
 * Base for menus that show and hide by toggling their GameObject and restore controller-style
 * selection on show. Show activates the object and starts a coroutine that waits one frame,
 * selects, then runs OnDidShow and the callback. Hide deactivates the object, remembers the
 * selection if it lies under this menu, then runs OnDidHide and the callback. m_Selection links
 * the two, so with PersistentSelection a reopened menu returns to where the user left it.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class BaseMenu : MonoBehaviour
{
    public GameObject StartSelectedObj;
    public Transform FallbackSelectionSearchRoot;
    public bool PersistentSelection = true;
    private GameObject m_Selection;
    public virtual void Show(Dictionary<String, object> payload = null, Action onComplete = null)
    {
        if(FallbackSelectionSearchRoot == null && StartSelectedObj != null)
        {
            // Defaults the fallback search to the start object's parent, so its siblings are
            // searched.
            FallbackSelectionSearchRoot = StartSelectedObj.transform.parent;
        }
        gameObject.SetActive(true);
        // Falls back to StartSelectedObj when nothing is remembered, persistence is off, or the
        // remembered object is itself inactive.
        if(m_Selection == null || !PersistentSelection || (m_Selection != null && !m_Selection.activeSelf))
        {
            m_Selection = StartSelectedObj;
        }
        // Started after SetActive(true) because an inactive object cannot run coroutines; a Hide
        // during the one-frame wait deactivates the object and stops the sequence, so onComplete
        // then never runs.
        StartCoroutine(_showSequence(onComplete));
    }

    public virtual void OnDidShow()
    {

    }

    IEnumerator _showSequence(Action onComplete)
    {
        yield return null;
        RefreshSelection();
        OnDidShow();
        if (onComplete != null)
        {
            onComplete();
        }
    }

    public virtual void Hide(Action onComplete = null, bool isInstant = false)
    {
        gameObject.SetActive(false);
        if (PersistentSelection && EventSystem.current != null)
        {
            GameObject currentSelected = EventSystem.current.currentSelectedGameObject;
            if(currentSelected != null)
            {
                bool isParented = false;
                // Starts at the parent, so only descendants of this menu count, not the menu
                // object itself.
                Transform temp = currentSelected.transform.parent;
                while(temp != null)
                {
                    if(temp == transform)
                    {
                        isParented = true;
                        break;
                    }
                    temp = temp.parent;
                }
                if (isParented)
                {
                    m_Selection = currentSelected;
                }
            }
        }
        OnDidHide();
        if (onComplete != null)
        {
            onComplete();
        }
    }

    public virtual void OnDidHide()
    {

    }

    public virtual bool IsShowing
    {
        get
        {
            return gameObject.activeSelf;
        }
    }

    public virtual void OnBackPressed()
    {

    }



    /// <summary>
    /// Selects the remembered object and calls its ISelectHandler directly; if it has none, the
    /// first active ISelectHandler under FallbackSelectionSearchRoot (the root included) gets
    /// OnSelect without changing the EventSystem's selection.
    /// </summary>
    public void RefreshSelection()
    {
        bool selectionFoundAndSelected = false;
        if (m_Selection != null)
        {
            EventSystem.current.SetSelectedGameObject(m_Selection);
            ISelectHandler sh = m_Selection.GetComponent<ISelectHandler>();
            if(sh != null)
            {
                selectionFoundAndSelected = true;
                sh.OnSelect(null);
            }
        }
        if (!selectionFoundAndSelected)
        {
            if(FallbackSelectionSearchRoot != null)
            {
                ISelectHandler[] potentials = FallbackSelectionSearchRoot.GetComponentsInChildren<ISelectHandler>();
                if (potentials != null && potentials.Length > 0)
                {
                    potentials[0].OnSelect(null);
                }
            }
        }
    }
}
