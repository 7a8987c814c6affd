using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;
using Rewired;

/// <summary>
/// Awake's GetComponent depends on this attribute guaranteeing the field exists.
/// </summary>
[RequireComponent(typeof(TMP_InputField))]
public class InputFieldFocusHelper : MonoBehaviour
{
    // field ref
    TMP_InputField m_Field;

    // which palyer
    public int PlayerIndex;

    // input player
    Player m_InputPlayer;

    // rewired input ids
    int m_InputSubmit;

    // setup
    void Awake()
    {
        m_Field = GetComponent<TMP_InputField>();
    }

    // s etup
    void Start()
    {
        // setup
        m_InputPlayer = ReInput.players.GetPlayer(PlayerIndex);

        // input ids
        m_InputSubmit = ReInput.mapping.GetActionId("UISubmit");
    }

    // update
    void Update()
    {
        // if our object is selected, and we're focused
        if(EventSystem.current.currentSelectedGameObject == gameObject && m_Field.isFocused)
        {
            // on submission
            if(m_InputPlayer.GetButtonDown(m_InputSubmit))
            {
                // unfocus
                m_Field.DeactivateInputField();
            }

            // on directional inputs
            if
            (
                m_InputPlayer.GetButtonDown("UIHorizontal") ||
                m_InputPlayer.GetNegativeButtonDown("UIHorizontal") ||
                m_InputPlayer.GetButtonDown("UIVertical") ||
                m_InputPlayer.GetNegativeButtonDown("UIVertical")
            )
            {
                // Any UI direction pressed while editing drops focus, so the next press navigates
                // the menu. The action names must exist in the Rewired mapping.
                m_Field.DeactivateInputField();
            }
        }
    }
}
