/*
 * Forwards received signals to the sibling MessageScreen: numbers select or advance messages,
 * strings display.
 */
using UnityEngine;

public class MessageScreenProp : SignalProcessor {
    public override void ReceiveMessage(int msgInt) {
        GetComponent<MessageScreen>().ShowMessage(msgInt);
    }
    public override void ReceiveMessage(string msgStr) {
        GetComponent<MessageScreen>().ShowMessage(msgStr);
    }
}
