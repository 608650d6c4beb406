// The start example: plays the host. It loads the first scene and runs frames; on the Register view it
// types the username given on its command line, and when the Main view holds the castle it prints it.
// Usage: Start <username> [data folder]
using System;
using System.Linq;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        string username = args.Length > 0 ? args[0] : "Player";
        if (args.Length > 1)
            Application.persistentDataPath = args[1];
        Scenes.AddAll();
        Application.LoadLevel(Scenes.First);
        bool typed = false;
        bool reached = Host.RunUntil(() => {
            if (GameViewBehaviour.currentGameView == GameViewController.GameView.Register && !typed) {
                typed = true;
                Scenes.register.OnUserNameChanged(username);
                Scenes.register.OnRegisterClicked();
            }
            return GameViewBehaviour.currentGameView == GameViewController.GameView.Main && ConstructionSingleton.GetSingleton() != null
                && ConstructionSingleton.GetSingleton().GetComponentsInChildren<BuildingPiece>().Length > 0;
        }, 120);
        if (!reached) {
            Console.WriteLine("The game did not reach the Main view with the castle.");
            return 1;
        }
        ResourceManager resources = ResourceManager.GetSingleton();
        Console.WriteLine("Player: " + StaticGameUtility.username);
        Console.WriteLine("Gold: " + resources.GetAmount(ResourceManager.ResourceType.GOLD));
        Console.WriteLine("Mana: " + resources.GetAmount(ResourceManager.ResourceType.MANA));
        Console.WriteLine("Crystals: " + resources.GetAmount(ResourceManager.ResourceType.CRYSTAL));
        Console.WriteLine("Castle level: " + StaticGameUtility.castleLevel);
        Console.WriteLine("Rooms: " + string.Join(", ", ConstructionSingleton.GetSingleton().GetComponentsInChildren<BuildingPiece>().Select(b => b.type + " " + b.buildingLevel)));
        Console.WriteLine("Battle log: " + StaticGameUtility.battleLog.Count);
        Application.Quit();
        return 0;
    }
}
