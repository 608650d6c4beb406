/*
 * The hud of the selected defensive tower: it keeps the tower that HudController hands it and
 * stays over the tower's position while one is set.
 */
using UnityEngine;

public class UIDefenseHud : GameViewBehaviour {
    ShootingDefense defense;

    public void SetDefense(ShootingDefense defense) {
        this.defense = defense;
    }

    void Update() {
        if (defense == null)
            return;

        AnchorUIElementToWorldSpace(transform, defense.transform);
    }
}
