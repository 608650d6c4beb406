/*
 * Sets the construction singleton's selected piece type: wood on Start, and afterwards wood or
 * stone through the two select methods.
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
}
