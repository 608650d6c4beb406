/*
 * Sets the construction singleton's selected piece type: wood on Start, and afterwards wood or
 * stone through the two select methods. Leaving the view stores the castle and economy as the sketch.
 */
using UnityEngine;

public class BuildGUIView : GUIViewController {
	
	protected override void Start ()
	{
		base.Start ();
		ConstructionSingleton.GetSingleton ().selectedPieceType = ConstructionPiece.PieceType.WOOD;
	}

	public void SelectWood(){
		ConstructionSingleton.GetSingleton().selectedPieceType = ConstructionPiece.PieceType.WOOD;
	}

	public void SelectStone(){
		ConstructionSingleton.GetSingleton().selectedPieceType = ConstructionPiece.PieceType.STONE;
	}

	protected override void OnLeaveView(){
		SaveGameStateManager.GetSingleton ().SaveConstructionData (true);
		SaveGameStateManager.GetSingleton ().SaveEconomyData (true);
	}
}
