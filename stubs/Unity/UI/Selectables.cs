// Stand-in for the Unity engine: UnityEngine.UI Selectable, Button and Slider (not the engine).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        ButtonClickedEvent onClickValue = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return onClickValue; } set { onClickValue = value; } }

        // As Unity: a click invokes onClick only while the button is active and interactable.
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (!IsActive() || !interactable)
                return;
            onClickValue.Invoke();
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }

        float minValueField;
        float maxValueField = 1f;
        float valueField;
        SliderEvent onValueChangedValue = new SliderEvent();

        public SliderEvent onValueChanged { get { return onValueChangedValue; } set { onValueChangedValue = value; } }
        public float minValue { get { return minValueField; } set { minValueField = value; Set(valueField); } }
        public float maxValue { get { return maxValueField; } set { maxValueField = value; Set(valueField); } }

        // As Unity: the value is clamped to [minValue, maxValue] and a change invokes onValueChanged.
        public float value { get { return valueField; } set { Set(value); } }

        void Set(float input)
        {
            float clamped = Math.Max(minValueField, Math.Min(maxValueField, input));
            if (clamped == valueField)
                return;
            valueField = clamped;
            onValueChangedValue.Invoke(clamped);
        }
    }
}
