using UnityEngine;

public class MessageScreenProp : SignalProcessor {
    public override void ReceiveMessage(int msgInt) {
        base.GetComponent<MessageScreen>().ShowMessage(msgInt);
    }
    public override void ReceiveMessage(string msgStr) {
        base.GetComponent<MessageScreen>().ShowMessage(msgStr);
    }
}
