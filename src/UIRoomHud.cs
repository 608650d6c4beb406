/*
 * Drives the floating HUD over one building. SetBuilding caches the building's optional components
 * and subscribes to resource collection until ReleaseBuilding unsubscribes. Update picks the bar,
 * labels and animator flags by game view: health in attack, and build, upgrade or training
 * progress or housing state in main. It then handles the hold timer in build view, anchors the HUD
 * to the building and ramps a wind multiplier after each collection.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIRoomHud : GameViewBehaviour {
    public Image buildingBar;
    public Text buildingLabel;
    public Image goldLabel;
    public Image manaLabel;
    public Text timeLabel;

    public Text resourceAmountLabel;

    BuildingPiece buildingPiece;
    TroopTrainer troopTrainer;
    /// <summary>
    /// These component fields are null when the building lacks that component, and Update checks
    /// them before use.
    /// </summary>
    ResourceGenerator resourceGenerator;
    TroopHousing troopHousing;
    MovableObject movableObject;

    public Image holdTimer;

    /// <summary>
    /// Keeps the resource icon visible even when nothing can be collected.
    /// </summary>
    bool recentlyCollected;


    public ParticleSystem goldParticleSystem;
    public ParticleSystem manaParticleSystem;
    /// <summary>
    /// Null when idle; a collection sets it to 0, and Update raises it by elapsed time until it
    /// reaches 1, then clears it.
    /// </summary>
    private float? windMagnitude;

    internal void SetBuilding(BuildingPiece buildingPiece) {
        this.buildingPiece = buildingPiece;

        troopTrainer = buildingPiece.GetComponent<TroopTrainer>();

        resourceGenerator = buildingPiece.GetComponent<ResourceGenerator>();

        troopHousing = buildingPiece.GetComponent<TroopHousing>();

        movableObject = buildingPiece.GetComponent<MovableObject>();

        if (resourceGenerator != null) {
            // Stays registered until ReleaseBuilding removes this same method.
            resourceGenerator.RegisterResourceCollectListener(OnCollectResource);
        }
    }

    public void ReleaseBuilding() {
        if (resourceGenerator != null) {
            resourceGenerator.RemoveResourceCollectListener(OnCollectResource);
        }
    }

    private void OnCollectResource(ResourceManager.ResourceType resourceType, int amount) {
        if (resourceType == ResourceManager.ResourceType.GOLD) {
            DyeToGold(resourceAmountLabel);
        } else if (resourceType == ResourceManager.ResourceType.MANA) {
            DyeToMana(resourceAmountLabel);
        }

        resourceAmountLabel.text = string.Empty + amount;

        animator.SetTrigger("collect_resource");

        if (resourceType == ResourceManager.ResourceType.GOLD) {
            // Emits one particle per 10 units with integer division, so 95 gold emits 9 and
            // amounts under 10 emit none.
            goldParticleSystem.Emit(amount / 10);
        } else if (resourceType == ResourceManager.ResourceType.MANA) {
            manaParticleSystem.Emit(amount / 10);
        }

        // Starts the wind ramp handled at the end of Update.
        windMagnitude = 0;
    }

    public BuildingPiece GetBuildingPiece() {
        return buildingPiece;
    }

    private void EnableRecentlyCollected() {
        recentlyCollected = true;
    }

    private void DisableRecentlyCollected() {
        recentlyCollected = false;
    }

    void Update() {
        // Nothing is shown before SetBuilding has run.
        if (buildingPiece == null)
            return;

        // In attack view only health is shown; resource icons, build state and time are cleared.
        if (currentGameView == GameViewController.GameView.Attack) {
            goldLabel.enabled = false;
            manaLabel.enabled = false;

            // Fraction of health left: forceTaken 30 of forceToEndure 120 gives 0.75, which also
            // sets injured.
            var progress = 1f - buildingPiece.forceTaken / buildingPiece.forceToEndure;
            animator.SetBool("injured", progress < 1f);
            buildingBar.fillAmount = progress;
            animator.SetBool("building", false);
            buildingLabel.text = string.Empty;
            timeLabel.text = string.Empty;
        } else if (currentGameView == GameViewController.GameView.Main) {
            animator.SetBool("injured", false);

            if (!buildingPiece.isBuilt) {
                animator.SetBool("building", true);
                // Elapsed time over total time: 100 s into a 400 s build gives 0.25; fillAmount
                // clamps the value to 0..1.
                double progress = (Helper.GetDebuggedTimestamp() - buildingPiece.buildingStartedTimestamp) / buildingPiece.buildingTime;
                buildingBar.fillAmount = (float) progress;
                buildingLabel.text = "Building";
                animator.SetBool("full", false);

                // Seconds left is start plus duration minus now, rounded: 300 in the case above.
                int timeLeft = Mathf.RoundToInt((float) (buildingPiece.buildingStartedTimestamp + buildingPiece.buildingTime - Helper.GetDebuggedTimestamp()));
                timeLabel.text = FormatTime(timeLeft, false);
            } else if (buildingPiece.isUpgrading) {
                animator.SetBool("building", true);
                double progress = (Helper.GetDebuggedTimestamp() - buildingPiece.upgradeStartedTimestamp) / buildingPiece.upgradeTime;
                buildingBar.fillAmount = (float) progress;
                buildingLabel.text = "Upgrading";
                animator.SetBool("full", false);

                int timeLeft = Mathf.RoundToInt((float) (buildingPiece.upgradeStartedTimestamp + buildingPiece.upgradeTime - Helper.GetDebuggedTimestamp()));
                timeLabel.text = FormatTime(timeLeft, false);
            } else if (troopTrainer != null && troopTrainer.trainingQueue.Count > 0) {
                // Training.
                animator.SetBool("building", true);
                // Progress for the unit at the head of the queue, using the same
                // elapsed-over-total rule.
                double progress = (Helper.GetDebuggedTimestamp() - troopTrainer.trainingStarted) / troopTrainer.trainingTimeForCurrent;
                buildingBar.fillAmount = (float) progress;
                buildingLabel.text = "Training";
                animator.SetBool("full", false);

                // While TroopTrainer.troopHousingsFull is set, the timer shows !!! instead of a
                // countdown.
                if (TroopTrainer.troopHousingsFull) {
                    timeLabel.text = "!!!";
                } else {
                    int timeLeft = Mathf.RoundToInt((float) (troopTrainer.trainingStarted + troopTrainer.trainingTimeForCurrent - Helper.GetDebuggedTimestamp()));
                    timeLabel.text = FormatTime(timeLeft, false);
                }
            } else if (troopHousing != null) {
                if (TroopTrainer.troopHousingsFull) {
                    buildingLabel.text = "Full!";
                } else {
                    buildingLabel.text = string.Empty;
                }
                animator.SetBool("building", false);
                animator.SetBool("full", true);
                timeLabel.text = string.Empty;
            } else {
                animator.SetBool("building", false);
                buildingLabel.text = string.Empty;
                animator.SetBool("full", false);
                timeLabel.text = string.Empty;
            }

            if (resourceGenerator == null) {
                goldLabel.enabled = false;
                manaLabel.enabled = false;
            } else {
                // An icon shows only for the generator's own resource, and only while it is
                // collectable or recently collected.
                goldLabel.enabled = (resourceGenerator.resourceType == ResourceManager.ResourceType.GOLD) && (resourceGenerator.CanCollect() || recentlyCollected);
                manaLabel.enabled = (resourceGenerator.resourceType == ResourceManager.ResourceType.MANA) && (resourceGenerator.CanCollect() || recentlyCollected);
            }

        } else {
            // Any other view clears every indicator.
            animator.SetBool("building", false);
            animator.SetBool("injured", false);
            animator.SetBool("full", false);
            goldLabel.enabled = false;
            manaLabel.enabled = false;
            buildingLabel.text = string.Empty;
            timeLabel.text = string.Empty;
        }

        // Hold and select visuals apply only in build view to movable pieces.
        if (currentGameView == GameViewController.GameView.Build && movableObject != null && movableObject.movable) {
            if (movableObject.holding && !movableObject.selected) {
                var timeHolding = Time.time - movableObject.holdStartedAt;
                // Fill reaches 1 after half a second of holding; 0.25 s gives 0.5.
                holdTimer.fillAmount = timeHolding * 2f;
            } else {
                holdTimer.fillAmount = 1f;
            }
            animator.SetBool("selected", movableObject.selected || movableObject.holding);
            animator.SetBool("moving", movableObject.moving);
        } else {
            animator.SetBool("selected", false);
            animator.SetBool("moving", false);
        }

        // Runs in every view, so the HUD follows the building whenever one is set.
        AnchorUIElementToWorldSpace(transform, buildingPiece.transform, 0f, 100f, 0.25f, 1.5f);

        if (windMagnitude.HasValue) {
            windMagnitude += Time.deltaTime;
            WindZoneAdjuster.windPowerMultiplier = windMagnitude.Value;
            // The ramp stops at a value at or just above 1, and the multiplier keeps that last
            // value.
            if (windMagnitude >= 1) {
                windMagnitude = null;
            }
        }

    }
}
