using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using BepInEx;
using PitReparador;
using UnityEngine;
using Xunit;

// The tests share the game's static state and Harmony's patches: they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PitReparador.Tests
{
    // Does the hosts' part for a test: loads the plug-in as the loader does, with its config file in
    // a temporary folder, sets up a local player at x = 1 beside a workbench at the origin, and
    // captures standard output (the stand-ins' HUD and renderer). Dispose destroys the plug-in and
    // everything it made.
    internal sealed class World : IDisposable
    {
        private readonly List<GameObject> _objects = new List<GameObject>();
        private readonly StringWriter _output = new StringWriter();
        private readonly TextWriter _console = Console.Out;
        private readonly CultureInfo _culture = CultureInfo.CurrentUICulture;

        public readonly string ConfigDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        public PitReparadorPlugin Plugin;
        public readonly Player Player;
        public readonly CraftingStation Workbench;

        public World()
        {
            Console.SetOut(_output);
            CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;
            Load();
            Player = New("Player", 1f).AddComponent<Player>();
            Player.m_localPlayer = Player;
            InventoryGui.instance = new InventoryGui();
            ZoneSystem.instance = new ZoneSystem();
            Workbench = Station("$piece_workbench", 0f);
            _output.GetStringBuilder().Clear();
        }

        public string Output => _output.ToString();

        public void Load()
        {
            Paths.ConfigPath = ConfigDir;
            Plugin = New("BepInEx_Manager", 0f).AddComponent<PitReparadorPlugin>();
        }

        public GameObject New(string name, float x)
        {
            GameObject go = new GameObject(name);
            go.transform.position = new Vector3(x, 0f, 0f);
            _objects.Add(go);
            return go;
        }

        public CraftingStation Station(string name, float x)
        {
            CraftingStation station = New(name, x).AddComponent<CraftingStation>();
            station.m_name = name;
            station.m_repairItemDoneEffects.m_effectPrefabs = new[] { new EffectList.EffectData { m_prefab = new GameObject("vfx_repair") } };
            return station;
        }

        public ItemDrop.ItemData Item(string name, float durability)
        {
            ItemDrop.ItemData item = new ItemDrop.ItemData { m_durability = durability };
            item.m_shared.m_name = name;
            item.m_shared.m_useDurability = true;
            item.m_shared.m_maxDurability = 100f;
            Player.GetInventory().GetAllItems().Add(item);
            return item;
        }

        // A wood wall of the workbench at x, with the given health out of 100.
        public WearNTear Piece(float x, float health)
        {
            GameObject go = New("woodwall", x);
            go.AddComponent<ZNetView>();
            Piece piece = go.AddComponent<Piece>();
            piece.m_name = "$piece_woodwall";
            piece.m_craftingStation = Workbench;
            piece.m_placeEffect.m_effectPrefabs = new[] { new EffectList.EffectData { m_prefab = new GameObject("sfx_build_hammer_wood") } };
            WearNTear wnt = go.AddComponent<WearNTear>();
            wnt.m_nview.GetZDO().Set(ZDOVars.s_health, health);
            return wnt;
        }

        public static float Health(WearNTear wnt) => wnt.m_nview.GetZDO().GetFloat(ZDOVars.s_health, wnt.m_health);

        public void Dispose()
        {
            UnityEngine.Object.Destroy(Plugin);
            _objects.ForEach(UnityEngine.Object.Destroy);
            Player.m_localPlayer = null;
            InventoryGui.instance = null;
            ZoneSystem.instance = null;
            Localization.instance = null;
            Game.m_durabilityRate = 1f;
            CultureInfo.CurrentUICulture = _culture;
            Console.SetOut(_console);
            Directory.Delete(ConfigDir, true);
        }
    }
}
