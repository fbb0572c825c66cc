// The start: does the hosts' part and no more. The loader's: a GameObject with the plug-in, so its
// Awake binds BepInEx/config/org.bepinex.plugins.pit_reparador.cfg and patches the game. The game's:
// a local player with worn tools, a workbench, damaged pieces near it and one out of reach; then
// the player uses the workbench, presses the repair button and swings the hammer.
using System;
using System.Collections.Generic;
using PitReparador;
using UnityEngine;

PitReparadorPlugin plugin = new GameObject("BepInEx_Manager").AddComponent<PitReparadorPlugin>();

Player player = new GameObject("Player").AddComponent<Player>();
player.transform.position = new Vector3(1f, 0f, 0f);
// The stub's repair button and its search for a worn item both read Player.m_localPlayer, so it
// must be set before any repair action.
Player.m_localPlayer = player;
InventoryGui.instance = new InventoryGui();
ZoneSystem.instance = new ZoneSystem();

// AddComponent runs Awake, which adds the workbench to CraftingStation.m_allStations; a station
// lookup by m_name then finds it within its 20 m build range of the origin.
CraftingStation workbench = new GameObject("piece_workbench").AddComponent<CraftingStation>();
workbench.m_name = "$piece_workbench";
workbench.m_repairItemDoneEffects.m_effectPrefabs = new[] { new EffectList.EffectData { m_prefab = new GameObject("vfx_repair") } };

List<ItemDrop.ItemData> items = player.GetInventory().GetAllItems();
foreach (string name in new[] { "$item_axe_bronze", "$item_pickaxe_antler", "$item_hammer" })
{
    items.Add(new ItemDrop.ItemData { m_shared = { m_name = name, m_useDurability = true, m_maxDurability = 100f, m_useDurabilityDrain = 1f } });
}
ItemDrop.ItemData hammer = items[2];
hammer.m_shared.m_attack = new Attack { m_attackAnimation = "swing_hammer" };

List<WearNTear> pieces = new List<WearNTear>();
// With the player at x 1, the walls lie 2, 5, 11 and 59 m away; the last is also 60 m from the
// workbench, past its 20 m build range.
foreach (float x in new[] { 3f, 6f, 12f, 60f })
{
    GameObject go = new GameObject("woodwall");
    go.transform.position = new Vector3(x, 0f, 0f);
    // ZNetView and Piece go on before WearNTear, whose Awake looks both up at once; if they were
    // added later, m_nview and m_piece would stay null.
    go.AddComponent<ZNetView>();
    Piece piece = go.AddComponent<Piece>();
    piece.m_name = "$piece_woodwall";
    piece.m_craftingStation = workbench;
    piece.m_placeEffect.m_effectPrefabs = new[] { new EffectList.EffectData { m_prefab = new GameObject("sfx_build_hammer_wood") } };
    WearNTear wnt = go.AddComponent<WearNTear>();
    // Health 25 out of the default maximum of 100.
    wnt.m_nview.GetZDO().Set(ZDOVars.s_health, 25f);
    pieces.Add(wnt);
}

void Wear(float durability) => items.ForEach(i => i.m_durability = durability);
void ShowItems(string when) => Console.WriteLine($"{when}: " + string.Join(", ", items.ConvertAll(i => $"{i.m_shared.m_name} {i.m_durability}/{i.m_shared.m_maxDurability}")));
void ShowPieces(string when) => Console.WriteLine($"{when}: " + string.Join(", ", pieces.ConvertAll(w => $"{w.m_piece.m_name} at {w.transform.position.x}m {w.m_nview.GetZDO().GetFloat(ZDOVars.s_health, w.m_health)}/{w.m_health}")));

Console.WriteLine("-- The player uses the workbench");
Wear(40f);
ShowItems("before");
// With repeat false, this makes the workbench the player's current station; without one, the
// stub's RepairOneItem repairs nothing.
workbench.Interact(player, false, false);
ShowItems("after");

Console.WriteLine("-- The player presses the repair button");
Wear(10f);
ShowItems("before");
InventoryGui.instance.OnRepairPressed();
ShowItems("after");

Console.WriteLine("-- The player swings the hammer at the first wall");
player.m_inPlaceMode = true;
player.m_hoveringPiece = pieces[0].m_piece;
ShowPieces("before");
Console.WriteLine($"before: stamina {player.m_stamina}, hammer {hammer.m_durability}/{hammer.m_shared.m_maxDurability}");
// The stub's Repair ignores the null repairPiece and works on m_hoveringPiece.
player.Repair(hammer, null);
ShowPieces("after");
Console.WriteLine($"after: stamina {player.m_stamina}, hammer {hammer.m_durability}/{hammer.m_shared.m_maxDurability}");

UnityEngine.Object.Destroy(plugin);
Console.WriteLine("-- The plug-in is unloaded");
