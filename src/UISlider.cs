/*
 * Configures a labelled slider and keeps a value label in step, formatting each value through
 * displayValProvider before calling changed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UISlider : MonoBehaviour
{
    public TextMeshProUGUI NameLabelRef;
    public TextMeshProUGUI ValueLabelRef;
    public Slider SliderRef;

    public void SetupSlider(string name, float min, float max, bool wholeNumbers, float start, Action<float> changed, Func<float, string> displayValProvider)
    {
        NameLabelRef.text = LocManager.Instance.Translate(name);
        SliderRef.minValue = min;
        SliderRef.maxValue = max;
        SliderRef.wholeNumbers = wholeNumbers;
        // Range and wholeNumbers are set first, so start is clamped and rounded, and the label
        // shows that adjusted value.
        SliderRef.value = start;
        ValueLabelRef.text = displayValProvider(SliderRef.value);
        SliderRef.onValueChanged.AddListener(delegate(float v)
        {
            ValueLabelRef.text = displayValProvider(v);
            changed(v);
        });
    }
}
