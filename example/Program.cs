// The start: plays the loader's and the game's part around the plug-in and prints what a player
// would see.
using UnityEngine;

// The loader adds the plug-in to a GameObject of its own.
var loader = new GameObject("BepInEx_Manager");
loader.AddComponent<TrollVisualUpgrade.Plugin>();
System.Console.WriteLine("Plug-in loaded");

loader.SendMessage("OnDestroy");
System.Console.WriteLine("Plug-in unloaded");
