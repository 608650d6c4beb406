/*
 * The dialog window. Its component stays on an active object, so that it is registered while the
 * window is hidden; the window object under it is shown with the text and a clone of the button
 * template per dialog button. A click calls that button's onButtonPressed; the caller hides the
 * window with HideDialogWindow, and only the window that was shown is hidden.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIDialogWindow : GameViewBehaviour, IDialogWindowHandler {
    public GameObject window;
    public Text text;
    public Button buttonTemplate;

    int shownWindowID;
    List<GameObject> buttonObjects = new List<GameObject>();

    public void OnDialogWindowShown(int windowID, string text, List<DialogButton> buttons, bool cancellable, Action<string> inputCallback = null) {
        RemoveButtons();
        shownWindowID = windowID;
        this.text.text = text;
        window.SetActive(true);
        buttonTemplate.gameObject.SetActive(false);

        foreach (DialogButton dialogButton in buttons) {
            GameObject buttonObject = Instantiate(buttonTemplate.gameObject);
            buttonObject.transform.SetParent(buttonTemplate.transform.parent, false);
            buttonObject.SetActive(true);
            buttonObjects.Add(buttonObject);

            buttonObject.GetComponentInChildren<Text>().text = dialogButton.label;
            DialogButton pressed = dialogButton;
            buttonObject.GetComponent<Button>().onClick.AddListener(() => {
                if (pressed.onButtonPressed != null)
                    pressed.onButtonPressed();
            });
        }
    }

    public void OnDialogWindowHidden(int windowID) {
        if (windowID != shownWindowID)
            return;

        RemoveButtons();
        window.SetActive(false);
        shownWindowID = 0;
    }

    void RemoveButtons() {
        foreach (GameObject buttonObject in buttonObjects) {
            Destroy(buttonObject);
        }
        buttonObjects.Clear();
    }
}
