/*
 * Labels one stressed construction piece with a localized severity text and colour, and keeps the
 * label above the piece every frame. SetConstructionPiece maps the stress level to one of five
 * bands. Once the piece is gone, Update calls the supplied callback a single time so that the
 * owner can remove this HUD.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIWeakPointHud : GameViewBehaviour
{
    private ConstructionPiece piece;

    public Text label;
    public Image exclamation;

    /// <summary>
    /// Cleared after its one call, so a lost piece is reported only once even though Update keeps
    /// running.
    /// </summary>
    private Action<UIWeakPointHud> onPieceDestroyed;

    /// <summary>
    /// Sets the construction piece.
    /// </summary>
    /// <param name="piece">Piece.</param>
    /// <param name="stressLevel">Stress level.</param>
    /// <param name="onPieceDestroyed">Called by the hud when the weakpoint gets disabled.</param>
    public void SetConstructionPiece(ConstructionPiece piece, float stressLevel, Action<UIWeakPointHud> onPieceDestroyed)
    {
        this.piece = piece;
        this.onPieceDestroyed = onPieceDestroyed;

        // The diffirent levels of stress that can be applied to a structure.
        int level = Mathf.FloorToInt(stressLevel * 5f);

        string textKey = string.Empty;
        Color color = Color.white;

        // Now set the text and the color depending on the caluclated level.
        switch (level)
        {
            case 0:
                textKey = "validate.weak_point.supporting";
                color = Color.green;
                break;
            case 1:
                textKey = "validate.weak_point.decent";
                color = Color.yellow;
                break;
            case 2:
                textKey = "validate.weak_point.flimsy";
                color = Color.yellow * 0.5f + Color.red * 0.5f;
                break;
            case 3:
                textKey = "validate.weak_point.weak";
                color = Color.red;
                break;
            default:
                textKey = "validate.weak_point.dangerous";
                color = Color.red;
                break;
        }

        this.label.text = GetLocalizedText(textKey);
        this.label.color = color;

        // The warning mark shows from flimsy upward, that is, for stress of 0.4 or more.
        exclamation.enabled = level >= 2;
    }

    void Update()
    {
        // A piece that has become null, which for a Unity object also means destroyed, fires the
        // callback once. After that the HUD stops following anything.
        if (piece == null)
        {
            if (onPieceDestroyed != null)
            {
                onPieceDestroyed(this);
                onPieceDestroyed = null;
            }
            return;
        }

        AnchorUIElementToWorldSpace(this.transform, piece.transform, 0f, 100f, 0.5f, 1.25f);
    }
}
