/*
 * Shows one queued ammo type with its count, and DeQueue passes that type back to the callback
 * given in SetUnit.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIQueueUnit : GameViewBehaviour
{
    public Text unitName;
    public Text countLabel;

    AerialLauncher.AmmoType ammoType;

    Action<AerialLauncher.AmmoType> dequeueCallback;

    public void SetUnit(AerialLauncher.AmmoType ammoType, int count, Action<AerialLauncher.AmmoType> dequeueCallback)
    {
        this.ammoType = ammoType;
        // The localization key is built from the lowercased enum name.
        unitName.text = GetLocalizedText("unit." + ammoType.ToString().ToLower() + ".name");
        countLabel.text = string.Empty + count;
        this.dequeueCallback = dequeueCallback;
    }

    public void DeQueue()
    {
        // SetUnit must run first, since the callback is null until then.
        dequeueCallback(ammoType);
    }
}
