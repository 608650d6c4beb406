// Stand-in for the Unity engine: UnityEngine.UI Graphic, MaskableGraphic, Text and Image (not the engine; nothing is drawn).
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        Color colorValue = Color.white;

        public virtual Color color { get { return colorValue; } set { colorValue = value; } }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        string textValue = "";

        public virtual string text { get { return textValue; } set { textValue = value ?? ""; } }
    }

    public class Image : MaskableGraphic
    {
        float fillAmountValue = 1f;

        public Sprite sprite { get; set; }
        public float fillAmount { get { return fillAmountValue; } set { fillAmountValue = Math.Clamp(value, 0f, 1f); } }

        // Sizing to the sprite's pixels is layout for drawing; the stand-in keeps the size as it is.
        public void SetNativeSize() { }
    }
}
