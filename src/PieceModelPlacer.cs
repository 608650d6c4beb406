/*
 * Chooses and shows a piece's model. levelConfigs holds four length variants for each level, and
 * each variant has mint, damaged, roof and build-mode objects. Init hides everything, picks a
 * variant by level and length, rescales it and shows it, and keeps it in activePiece. UpdateDamage
 * swaps mint and damaged by health. SetAsRoof shows the roof and can mirror the model. activePiece
 * stays null when no variant matches.
 */
using System;
using UnityEngine;

public class PieceModelPlacer : MonoBehaviour
{
	public PieceLevelConfig[] levelConfigs;



    private PieceDamageConfig? activePiece;

	public ConstructionPiece piece;
	
	private bool isRoof;
	
	public void SetAsRoof()
	{
		isRoof = true;
		if (activePiece != null)
		{
			activePiece.Value.SetAsRoof();
		}
		Vector3 localScale = transform.localScale;
		// The model is mirrored on x when the piece's angle lies strictly between 90 and 180, or
		// is 270 or more.
		if (piece.transform.eulerAngles.z > 90f && piece.transform.eulerAngles.z < 180f || piece.transform.eulerAngles.z >= 270f)
		{
			localScale.x = -1f;
		}
		transform.localScale = localScale;
	}


	[Serializable]
	public struct PieceDamageConfig
	{
		public void SetActive(bool active)
		{
            // In the Build view, a variant that has a build-mode object shows only that object.
            if (GameViewBehaviour.currentGameView == GameViewController.GameView.Build && buildMode != null)
            {
                buildMode.SetActive(active);
                mintCondition.SetActive(false);
                damaged.SetActive(false);
                if (roof != null)
                {
                    roof.SetActive(false);
                }
            }
            else
            {
                mintCondition.SetActive(active);
                damaged.SetActive(false);
                if (roof != null)
                {
                    roof.SetActive(false);
                }
                if (buildMode != null)
                {
                    this.buildMode.SetActive(false);
                }
            }
		}
        
		public void UpdateStatus(float maxHealth, float currentHealth)
		{
			// The damaged model shows below half health, so 4 of 10 is damaged and 5 of 10 is
			// mint.
			bool active = currentHealth / maxHealth < 0.5f;
			mintCondition.SetActive(!active);
			damaged.SetActive(active);
        }
        public GameObject GetActive(bool isRoof)
        {
            if (damaged.activeSelf)
            {
                return damaged;
            }
            return mintCondition;
        }

		public void Scale(float scaleY)
		{
			Vector3 localScale = mintCondition.transform.localScale;
			localScale.y = scaleY;
			mintCondition.transform.localScale = localScale;

			localScale = damaged.transform.localScale;
			localScale.y = scaleY;
			damaged.transform.localScale = localScale;
			if (buildMode != null)
			{
				localScale = buildMode.transform.localScale;
				localScale.y = scaleY;
				buildMode.transform.localScale = localScale;
			}
			if (roof != null)
			{
				localScale = roof.transform.localScale;
				localScale.y = scaleY;
				roof.transform.localScale = localScale;
			}
		}
		public void SetAsRoof()
		{
			if (roof != null)
				roof.SetActive(true);
		}

		public GameObject mintCondition;

		public GameObject damaged;

		public GameObject roof;

		public GameObject buildMode;
	}
	[Serializable]
	public struct PieceLevelConfig
	{
		public void SetActive(bool active)
		{
			piece1.SetActive(active);
			piece2.SetActive(active);
			piece3.SetActive(active);
			piece4.SetActive(active);
		}

		public PieceDamageConfig piece1;

		public PieceDamageConfig piece2;

		public PieceDamageConfig piece3;

        public PieceDamageConfig piece4;
	}
	private void Awake()
	{
		foreach (PieceLevelConfig pieceLevelConfig in levelConfigs)
		{
			pieceLevelConfig.SetActive(false);
		}
	}
	
	public GameObject GetActivePiece()
	{
        if (activePiece != null)
		{
			return activePiece.Value.GetActive(isRoof);
		}
		return null;
	}
	
	public void UpdateDamage(float maxHealth, float currentHealth)
	{
		if (this.activePiece != null)
		{
			this.activePiece.Value.UpdateStatus(maxHealth, currentHealth);
		}
	}

	public void Init(float length)
	{
		// The level is capped at the last config, so level 6 with 4 configs uses index 3.
		// pieceLevel must be at least 1.
		int index = Mathf.Min(this.piece.pieceLevel, this.levelConfigs.Length) - 1;
		PieceLevelConfig pieceLevelConfig = this.levelConfigs[index];

		
		if (length < 0f)
		{
			length *= -1f;
		}
		// Calls Awake again to hide every variant of every level before one is shown.
		Awake();
		int variantLength = 0;
		GameObject previousModel = null;
		if (this.activePiece != null)
		{
			previousModel = this.activePiece.Value.GetActive(this.isRoof);
		}
		this.activePiece = null;
		// A length within 1 of 2, 4 or 6 picks variants 1 to 3, and any other length above 0.4
		// picks variant 4. For example, 3.5 gives variant 2, 0.8 gives variant 4, and 0.3 gives
		// none.
		if (Mathf.Abs(length - 2f) < 1f)
		{
			variantLength = 2;
			this.activePiece = pieceLevelConfig.piece1;
		}
		else if (Mathf.Abs(length - 4f) < 1f)
		{
			variantLength = 4;
			this.activePiece = pieceLevelConfig.piece2;
		}
		else if (Mathf.Abs(length - 6f) < 1f)
		{
			variantLength = 6;
			this.activePiece = pieceLevelConfig.piece3;
		}
		else if (Mathf.Abs(length - 8f) < 1f || length > 0.4f)
		{
			variantLength = 8;
            this.activePiece = pieceLevelConfig.piece4;
        }
		if (previousModel != null && this.activePiece != null && this.activePiece.Value.GetActive(this.isRoof) != previousModel)
		{
			previousModel = null;
		}
		if (this.activePiece != null)
		{
			if (variantLength > 0)
			{
				// Length cancels out, leaving 1/variantLength. Combined with the placer's y scale of
				// length, the model ends up scaled by length/variantLength, so 3.5 on variant 2 gives
				// 0.875.
				float scaleY = length / variantLength * (1f / length);
				this.activePiece.Value.Scale(scaleY);
			}
			this.activePiece.Value.SetActive(true);
		}
	}
}
