/*
 * Yes/no dialog on top of BaseMenu. Show fills its three labels, translating the keys through
 * LocManager or using them as literal text when preLocalized is set, and the shown popup takes
 * input ownership. OK and Cancel both give up ownership, hide at once and report true or false
 * through OnResult.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using TMPro;

public class ConfirmationPopup : BaseMenu
{
    public delegate void ConfirmationResult(bool isOK);
    public string messageKey;
    public string cancelKey;
    public string okKey;
    public TextMeshProUGUI MessageLabelRef;
    public TextMeshProUGUI CancelLabelRef;
    public TextMeshProUGUI OKLabelRef;

    public bool preLocalized;

    public ConfirmationResult OnResult;
    public override void Show(Dictionary<String, object> payload = null, Action onComplete = null)
    {
        if (!preLocalized)
        {
            MessageLabelRef.text = LocManager.Instance.Translate(messageKey);
            CancelLabelRef.text = LocManager.Instance.Translate(cancelKey);
            OKLabelRef.text = LocManager.Instance.Translate(okKey);
        }
        else
        {
            MessageLabelRef.text = messageKey;
            CancelLabelRef.text = cancelKey;
            OKLabelRef.text = okKey;
        }
        base.Show(payload, onComplete);
    }

    public override void OnDidShow()
    {
        base.OnDidShow();
        // Pushed in OnDidShow, after BaseMenu's one-frame delay, rather than in Show.
        InputOwner.PushOwner(gameObject);
    }
    public void OKPressed()
    {
        InputOwner.PopOwner(gameObject);
        Hide(null, true);
        // OnResult runs after the popup has already hidden.
        if (OnResult != null)
        {
            OnResult(true);
        }
    }
    public void CancelPressed()
    {
        InputOwner.PopOwner(gameObject);
        Hide(null, true);
        if (OnResult != null)
        {
            OnResult(false);
        }
    }

    public override void Hide(Action onComplete, bool isInstant = false)
    {
        base.Hide(onComplete, isInstant);
        // Reset on every hide, so a caller passing literal text must set preLocalized again before
        // each Show.
        preLocalized = false;
    }


}
