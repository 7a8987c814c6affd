/*
 * Shows text on a prop's TextMeshPro label, either a string passed in or an entry from
 * MessageList, translated when the localisation table has the key. Integer messages either step
 * through the list or pick an index. The list round-trips through the prop's serialized property
 * dictionary. Every state change or reset clears the text and rewinds the step index.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class MessageScreen : BasicProp {
    public TextMeshProUGUI TextRef;
    public string[] MessageList;
    public bool AutoAdvance = true;

    private int m_MsgIdx = -1;
    private static string sPropMsgList = "msgList";

    public void ShowMessage(string msgStr, bool preTranslated = false) {
        _showMessage(msgStr, preTranslated);
    }

    /// <summary>
    /// With AutoAdvance the argument is ignored; the index starts at -1 and clamps at the end, so
    /// three messages show 0, 1, 2, 2. Otherwise the argument is clamped into the list.
    /// </summary>
    public void ShowMessage(int msgInt) {
        if (this.AutoAdvance) {
            m_MsgIdx = Mathf.Clamp(m_MsgIdx + 1, 0, MessageList.Length - 1);
        }
        int src = m_MsgIdx;
        if (!this.AutoAdvance) {
            src = Mathf.Clamp(msgInt, 0, MessageList.Length - 1);
        }
        _showMessage(MessageList[src], false);
    }

    private void _showMessage(string txtKey, bool preTranslated) {
        string txtOut = txtKey;
        // Keys missing from the localisation table are shown as written.
        if (!preTranslated && LocManager.Instance.KeyExists(txtKey)) {
            txtOut = LocManager.Instance.Translate(txtKey);
        }
        this.TextRef.text = txtOut;
    }

    public void ResetNow() {
        m_MsgIdx = -1;
        this.TextRef.text = "";
    }

    public override void GetSerializeProperties(Dictionary<string, object> props) {
        base.GetSerializeProperties(props);

        if (this.MessageList != null) {
            props[sPropMsgList] = new List<string>(this.MessageList);
        }
    }

    public override void ApplySerializedProperties(Dictionary<string, object> props) {
        base.ApplySerializedProperties(props);

        if (props.ContainsKey(sPropMsgList)) {
            // Lists come back as List<object>, so each entry is cast to string.
            List<object> strs = props[sPropMsgList] as List<object>;
            this.MessageList = new string[strs.Count];
            for (int i = 0; i < strs.Count; i++) {
                this.MessageList[i] = strs[i] as string;
            }
        }
    }

    public override void OnStateChange(GameState state) {
        base.OnStateChange(state);
        this.ResetNow();
    }

    public override void ResetState(GameState state) {
        base.ResetState(state);
        this.ResetNow();
    }
}
