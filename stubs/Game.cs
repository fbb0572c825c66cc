// Stand-in for the game: the types the mod calls or patches, with only the members it uses and the
// public fields that a world is set up with. Harmony binds patch arguments by name, so the patched
// methods keep the mod's parameter names, and they are never inlined so that a patch always takes
// effect. Messages and effects are printed on standard output, the stand-in's HUD and renderer;
// what only draws, animates or talks to other players does nothing.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour
{
    public float m_health = 100f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Message(MessageHud.MessageType type, string msg)
    {
        Console.WriteLine($"[{type}] {msg}");
    }

    public bool IsDead() => m_health <= 0f;
}

public class Humanoid : Character
{
    public Inventory m_inventory = new Inventory();

    public Inventory GetInventory() => m_inventory;
}

public class Inventory
{
    public List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
}

public class Player : Humanoid
{
    public static Player m_localPlayer;

    public CraftingStation m_currentStation;
    public bool m_inPlaceMode;
    public Piece m_hoveringPiece;
    public bool m_noPlacementCost;
    public ZSyncAnimation m_zanim = new ZSyncAnimation();
    public float m_eitr = 100f;
    public float m_stamina = 100f;
    public float m_buildStamina = 10f;

    public CraftingStation GetCurrentCraftingStation() => m_currentStation;

    public bool InPlaceMode() => m_inPlaceMode;

    public Piece GetHoveringPiece() => m_hoveringPiece;

    public void FaceLookDirection()
    {
    }

    public void UseEitr(float v) => m_eitr = Math.Max(0f, m_eitr - v);

    public void UseStamina(float v) => m_stamina = Math.Max(0f, m_stamina - v);

    public float GetBuildStamina() => m_buildStamina;

    public ZDOID GetZDOID() => default(ZDOID);

    // The game's own repair: the aimed piece alone, when damaged, for one build-stamina cost.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Repair(ItemDrop.ItemData toolItem, Piece repairPiece)
    {
        // Unlike the game's Repair, this stub checks neither place mode nor ward access, shows no
        // message or effect and takes no tool durability; it only restores health and charges
        // build stamina.
        WearNTear wnt = m_hoveringPiece?.GetComponent<WearNTear>();
        if (wnt == null || wnt.m_nview.GetZDO().GetFloat(ZDOVars.s_health, wnt.m_health) >= wnt.m_health) return;
        wnt.m_nview.GetZDO().Set(ZDOVars.s_health, wnt.m_health);
        UseStamina(GetBuildStamina());
    }
}

public class ZSyncAnimation
{
    public void SetTrigger(string name)
    {
    }
}

public class ItemDrop
{
    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public float m_durability;

        public class SharedData
        {
            public string m_name;
            public bool m_useDurability;
            public float m_maxDurability;
            public float m_useDurabilityDrain;
            public Attack m_attack;
        }
    }
}

public class Attack
{
    public string m_attackAnimation;
    public float m_attackEitr;
}

public class InventoryGui
{
    public static InventoryGui instance;

    public int m_activeGroup;

    private static ItemDrop.ItemData FirstWornItem()
    {
        foreach (ItemDrop.ItemData item in Player.m_localPlayer.GetInventory().GetAllItems())
        {
            if (item.m_shared.m_useDurability && item.m_durability < item.m_shared.m_maxDurability) return item;
        }
        return null;
    }

    private bool HaveRepairableItems()
    {
        return Player.m_localPlayer?.GetCurrentCraftingStation() != null && FirstWornItem() != null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RepairOneItem()
    {
        CraftingStation station = Player.m_localPlayer?.GetCurrentCraftingStation();
        ItemDrop.ItemData item = station != null ? FirstWornItem() : null;
        if (item == null) return;
        item.m_durability = item.m_shared.m_maxDurability;
        station.m_repairItemDoneEffects.Create(station.transform.position, Quaternion.identity, null, 1f, -1, default(ZDOID));
        Player.m_localPlayer.Message(MessageHud.MessageType.Center, item.m_shared.m_name + " $msg_repaired");
    }

    private void UpdateRepair()
    {
    }

    private void UpdateCraftingPanel()
    {
    }

    // The game's own repair button: one item a press.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnRepairPressed()
    {
        RepairOneItem();
        UpdateRepair();
    }

    public void SetActiveGroup(int index, bool playSound) => m_activeGroup = index;
}

public class CraftingStation : MonoBehaviour
{
    public static List<CraftingStation> m_allStations = new List<CraftingStation>();

    public string m_name;
    public bool m_canRepair = true;
    public float m_useDistance = 2f;
    public float m_rangeBuild = 20f;
    public bool m_craftRequireFire;
    public bool m_haveFire;
    public EffectList m_repairItemDoneEffects = new EffectList();

    private void Awake() => m_allStations.Add(this);

    private void OnDestroy() => m_allStations.Remove(this);

    // The game's own use: not on repeat, makes this station the user's current one.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid user, bool repeat, bool alt)
    {
        if (repeat) return false;
        if (user is Player player) player.m_currentStation = this;
        return true;
    }

    public bool InUseDistance(Humanoid human) => Vector3.Distance(transform.position, human.transform.position) < m_useDistance;

    public bool CheckUsable(Player player, bool showMessage)
    {
        if (!m_craftRequireFire || m_haveFire) return true;
        if (showMessage) player.Message(MessageHud.MessageType.Center, "$msg_needfire");
        return false;
    }

    public float GetStationBuildRange() => m_rangeBuild;

    public static CraftingStation HaveBuildStationInRange(string name, Vector3 point)
    {
        return m_allStations.Find(s => s.m_name == name && Vector3.Distance(s.transform.position, point) <= s.GetStationBuildRange());
    }
}

public class EffectList
{
    public EffectData[] m_effectPrefabs = new EffectData[0];

    public void Create(Vector3 basePos, Quaternion baseRot, Transform baseParent, float scale, int variant, ZDOID source)
    {
        foreach (EffectData effect in m_effectPrefabs)
        {
            Console.WriteLine($"[effect] {effect.m_prefab.name} at {basePos}");
        }
    }

    public class EffectData
    {
        public GameObject m_prefab;
    }
}

public class Piece : MonoBehaviour
{
    public static List<Piece> s_allPieces = new List<Piece>();

    public string m_name;
    public CraftingStation m_craftingStation;
    public EffectList m_placeEffect = new EffectList();

    private void Awake() => s_allPieces.Add(this);

    private void OnDestroy() => s_allPieces.Remove(this);
}

public class WearNTear : MonoBehaviour
{
    private static readonly List<WearNTear> s_allInstances = new List<WearNTear>();

    public ZNetView m_nview;
    public Piece m_piece;
    public float m_health = 100f;
    public float m_ashMaterialValue;
    public float m_lastRepair;
    public float m_ashTimer;
    public float m_ashDamageTime;
    public float m_burnDamageTime;
    public float m_lastBurnDamageTime;
    public float m_snowDamageTimer;

    public static List<WearNTear> GetAllInstances() => s_allInstances;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_piece = GetComponent<Piece>();
        s_allInstances.Add(this);
    }

    private void OnDestroy() => s_allInstances.Remove(this);

    public void SetAshlandsMaterialValue(float v) => m_ashMaterialValue = v;

    public void UpdateVisual(bool triggerEffects)
    {
    }
}

public class ZNetView : MonoBehaviour
{
    public const long Everybody = 0L;
    // This client's session id, the owner of what it creates.
    public static long m_sessionID = 1L;

    public ZDO m_zdo = new ZDO();

    public bool IsValid() => m_zdo != null;

    public bool IsOwner() => m_zdo.m_owner == m_sessionID;

    public void ClaimOwnership() => m_zdo.m_owner = m_sessionID;

    public ZDO GetZDO() => m_zdo;

    /// <summary>
    /// Does nothing in this stub, while the game sends the call to the target peers.
    /// </summary>
    public void InvokeRPC(long target, string method, params object[] parameters)
    {
    }
}

public class ZDO
{
    private readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();

    public long m_owner = ZNetView.m_sessionID;

    public float GetFloat(int hash, float defaultValue) => m_floats.TryGetValue(hash, out float v) ? v : defaultValue;

    public void Set(int hash, float value) => m_floats[hash] = value;
}

public static class ZDOVars
{
    /// <summary>
    /// string.GetHashCode is randomized per process on .NET Core, so this key holds only within one
    /// run, while the game derives it with a stable hash.
    /// </summary>
    public static readonly int s_health = "health".GetHashCode();
}

public struct ZDOID
{
}

public class PrivateArea : MonoBehaviour
{
    private static readonly List<PrivateArea> m_allAreas = new List<PrivateArea>();

    public float m_radius = 32f;
    public bool m_enabled = true;
    public List<Player> m_permitted = new List<Player>();

    private void Awake() => m_allAreas.Add(this);

    private void OnDestroy() => m_allAreas.Remove(this);

    // False when the point lies inside an enabled ward that the local player has no access to.
    public static bool CheckAccess(Vector3 point, float radius, bool flash, bool wardCheck)
    {
        return !m_allAreas.Exists(a => a.m_enabled && !a.m_permitted.Contains(Player.m_localPlayer)
            && Vector3.Distance(a.transform.position, point) <= a.m_radius + radius);
    }
}

public class ZoneSystem
{
    public static ZoneSystem instance;

    public HashSet<GlobalKeys> m_globalKeys = new HashSet<GlobalKeys>();

    public bool GetGlobalKey(GlobalKeys key) => m_globalKeys.Contains(key);
}

public enum GlobalKeys
{
    NoWorkbench
}

public static class Game
{
    public static float m_durabilityRate = 1f;
}

public class MessageHud
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2
    }
}

public class Localization
{
    public static Localization instance;

    public string m_language = "English";

    public string GetSelectedLanguage() => m_language;
}
