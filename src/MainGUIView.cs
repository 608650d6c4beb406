using UnityEngine;

/// <summary>
/// Uses GUIViewController's behaviour unchanged and adds no overrides of its own.
/// </summary>
public class MainGUIView : GUIViewController {


}
