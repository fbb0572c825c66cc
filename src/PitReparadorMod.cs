using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Globalization;

namespace PitReparador
{
    [BepInPlugin(ModGUID, ModName, ModVersion)]
    [BepInIncompatibility("Tekla_AutoRepair")]
    public class PitReparadorPlugin : BaseUnityPlugin
    {
        public const string ModGUID = "org.bepinex.plugins.pit_reparador";
        public const string ModName = "Pit Reparador";
        public const string ModVersion = "1.2.0";
        public const string ModAuthor = "Equipe Exemplo";

        private Harmony _harmony;

        // Logger estático para acesso seguro estático no mod e nos patches
        internal static ManualLogSource Log;

        // Configurações de BepInEx
        public static ConfigEntry<bool> ModEnabled;
        public static ConfigEntry<bool> AutoRepairOnInteract;
        public static ConfigEntry<bool> RepairAllOnClick;
        public static ConfigEntry<bool> ShowNotification;
        public static ConfigEntry<bool> PlayEffects;
        public static ConfigEntry<string> CustomMessage;

        // Configurações de Hammer Area Repair
        public static ConfigEntry<bool> HammerAreaRepairEnabled;
        public static ConfigEntry<float> HammerAreaRepairRadius;
        public static ConfigEntry<int> HammerAreaRepairMaxPieces;
        public static ConfigEntry<bool> HammerAreaRepairRequireStation;
        public static ConfigEntry<bool> HammerAreaRepairAnyStationInRange;
        public static ConfigEntry<bool> HammerAreaRepairRequireWardAccess;
        public static ConfigEntry<bool> HammerAreaRepairStaminaDrainPerPiece;
        public static ConfigEntry<bool> HammerAreaRepairDurabilityDrainPerPiece;
        public static ConfigEntry<bool> HammerAreaRepairShowEffect;
        public static ConfigEntry<bool> HammerAreaRepairNotification;
        public static ConfigEntry<string> HammerCustomMessage;

        // Delegados Reflexivos compilados em tempo de inicialização (Otimização de performance extrema)
        private static Func<InventoryGui, bool> _haveRepairableItems;
        private static Action<InventoryGui> _repairOneItem;
        private static Action<InventoryGui> _updateRepair;
        private static Action<InventoryGui> _updateCraftingPanel;

        // EffectList estático vazio para suprimir o som de repetição individual sem overhead de alocação
        private static readonly EffectList EmptyEffectList = new EffectList { m_effectPrefabs = new EffectList.EffectData[0] };

        // Flag para suprimir mensagens repetitivas
        internal static bool SuppressMessages = false;

        private void Awake()
        {
            Log = Logger;

            // Configuração do BepInEx
            ModEnabled = Config.Bind("1 - General", "ModEnabled", true, "Habilita ou desabilita o mod Pit Reparador.");
            AutoRepairOnInteract = Config.Bind("1 - General", "AutoRepairOnInteract", true,
                "Repara automaticamente todos os itens ao abrir/interagir com bancadas de trabalho.");
            RepairAllOnClick = Config.Bind("1 - General", "RepairAllOnClick", true,
                "Repara todos os itens de uma vez ao clicar no botão do martelo de reparo na bancada.");
            ShowNotification = Config.Bind("2 - UI", "ShowNotification", true,
                "Exibe uma notificação na tela com a quantidade de itens de inventário reparados.");
            PlayEffects = Config.Bind("3 - Audio & Effects", "PlayEffects", true,
                "Toca o som e efeito visual de martelada da bancada uma única vez ao reparar itens.");
            CustomMessage = Config.Bind("2 - UI", "CustomMessage", "",
                "Mensagem personalizada ao reparar itens no inventário (use {0} para a quantidade). Deixe vazio para usar a tradução automática.");

            // Configuração do Hammer Area Repair
            HammerAreaRepairEnabled = Config.Bind("4 - Hammer Area Repair", "HammerAreaRepairEnabled", true,
                "Habilita o reparo de construções em área ao utilizar o martelo de construção.");
            HammerAreaRepairRadius = Config.Bind("4 - Hammer Area Repair", "HammerAreaRepairRadius", 30f,
                new ConfigDescription("Raio da área de reparo em metros (alcance ajustável de até 50m ou mais).",
                    new AcceptableValueRange<float>(5f, 100f)));
            HammerAreaRepairMaxPieces = Config.Bind("4 - Hammer Area Repair", "HammerAreaRepairMaxPieces", 250,
                new ConfigDescription("Limite máximo de peças/estruturas a serem reparadas por golpe.",
                    new AcceptableValueRange<int>(10, 1000)));
            HammerAreaRepairRequireStation = Config.Bind("4 - Hammer Area Repair", "HammerAreaRepairRequireStation", true,
                "Exige que a peça a ser reparada esteja dentro do alcance da bancada de construção.");
            HammerAreaRepairAnyStationInRange = Config.Bind("4 - Hammer Area Repair", "HammerAreaRepairAnyStationInRange", true,
                "Se ativado, permite reparar qualquer tipo de construção (madeira, pedra, grausten, metal, ashlands, deep north) se houver qualquer bancada válida no alcance da base, sem exigir ter bancada, cortador de pedra e forja negra no mesmo local.");
            HammerAreaRepairRequireWardAccess = Config.Bind("4 - Hammer Area Repair", "HammerAreaRepairRequireWardAccess", true,
                "Respeita a proteção de Wards (PrivateArea), impedindo reparar estruturas em áreas protegidas sem permissão.");
            HammerAreaRepairStaminaDrainPerPiece = Config.Bind("4 - Hammer Area Repair", "HammerAreaRepairStaminaDrainPerPiece", false,
                "Se ativado, multiplica o consumo de estamina pela quantidade de peças reparadas. Se desativado, consome a estamina de 1 único golpe.");
            HammerAreaRepairDurabilityDrainPerPiece = Config.Bind("4 - Hammer Area Repair", "HammerAreaRepairDurabilityDrainPerPiece", false,
                "Se ativado, multiplica a perda de durabilidade do martelo pela quantidade de peças reparadas. Se desativado, consome a durabilidade de 1 único golpe.");
            HammerAreaRepairShowEffect = Config.Bind("4 - Hammer Area Repair", "HammerAreaRepairShowEffect", true,
                "Reproduz efeito visual e sonoro do martelo ao reparar as peças da área.");
            HammerAreaRepairNotification = Config.Bind("4 - Hammer Area Repair", "HammerAreaRepairNotification", true,
                "Exibe notificação na tela indicando a quantidade de peças de construção reparadas.");
            HammerCustomMessage = Config.Bind("4 - Hammer Area Repair", "HammerCustomMessage", "",
                "Mensagem personalizada ao reparar construções com martelo (use {0} para a quantidade). Deixe vazio para usar a mensagem padrão.");

            // Inicializar delegados reflexivos compilados para otimizar performance
            InitDelegates();

            // Inicializar Harmony e aplicar patches
            _harmony = new Harmony(ModGUID);
            _harmony.PatchAll(Assembly.GetExecutingAssembly());

            Log.LogInfo($"[{ModName}] v{ModVersion} inicializado com sucesso! Reparo automático de inventário e Reparo em Área com martelo ativados.");
        }

        private void OnDestroy()
        {
            _harmony?.UnpatchSelf();
        }

        private static void InitDelegates()
        {
            // A failure in any step leaves that delegate and all later ones null. ExecuteRepairAll
            // checks the two it needs and stops if either is missing, and the two UI refreshers
            // are invoked with ?.
            try
            {
                // 1. HaveRepairableItems
                MethodInfo methodHaveRepairable = AccessTools.Method(typeof(InventoryGui), "HaveRepairableItems");
                if (methodHaveRepairable != null)
                {
                    // The game method may take one bool or none. For the one-bool form the
                    // delegate is bound with false, so callers always see a single-argument
                    // signature.
                    if (methodHaveRepairable.GetParameters().Length == 1) // Versão com um parâmetro bool
                    {
                        Func<InventoryGui, bool, bool> del = AccessTools.MethodDelegate<Func<InventoryGui, bool, bool>>(methodHaveRepairable);
                        _haveRepairableItems = (gui) => del(gui, false);
                    }
                    else // Versão sem parâmetros
                    {
                        _haveRepairableItems = AccessTools.MethodDelegate<Func<InventoryGui, bool>>(methodHaveRepairable);
                    }
                }

                // 2. RepairOneItem
                MethodInfo methodRepairOne = AccessTools.Method(typeof(InventoryGui), "RepairOneItem");
                if (methodRepairOne != null)
                {
                    if (methodRepairOne.GetParameters().Length == 1) // Versão com um parâmetro bool
                    {
                        Action<InventoryGui, bool> del = AccessTools.MethodDelegate<Action<InventoryGui, bool>>(methodRepairOne);
                        _repairOneItem = (gui) => del(gui, false);
                    }
                    else // Versão sem parâmetros
                    {
                        _repairOneItem = AccessTools.MethodDelegate<Action<InventoryGui>>(methodRepairOne);
                    }
                }

                // 3. UpdateRepair
                MethodInfo methodUpdateRepair = AccessTools.Method(typeof(InventoryGui), "UpdateRepair");
                if (methodUpdateRepair != null)
                {
                    if (methodUpdateRepair.GetParameters().Length == 1) // Versão com um parâmetro bool
                    {
                        Action<InventoryGui, bool> del = AccessTools.MethodDelegate<Action<InventoryGui, bool>>(methodUpdateRepair);
                        _updateRepair = (gui) => del(gui, false);
                    }
                    else // Versão sem parâmetros
                    {
                        _updateRepair = AccessTools.MethodDelegate<Action<InventoryGui>>(methodUpdateRepair);
                    }
                }

                // 4. UpdateCraftingPanel
                MethodInfo methodUpdateCraftingPanel = AccessTools.Method(typeof(InventoryGui), "UpdateCraftingPanel");
                if (methodUpdateCraftingPanel != null)
                {
                    if (methodUpdateCraftingPanel.GetParameters().Length == 1) // Versão com um parâmetro bool
                    {
                        Action<InventoryGui, bool> del = AccessTools.MethodDelegate<Action<InventoryGui, bool>>(methodUpdateCraftingPanel);
                        _updateCraftingPanel = (gui) => del(gui, false);
                    }
                    else // Versão sem parâmetros
                    {
                        _updateCraftingPanel = AccessTools.MethodDelegate<Action<InventoryGui>>(methodUpdateCraftingPanel);
                    }
                }
            }
            catch (Exception e)
            {
                Log.LogError($"[{ModName}] Erro ao inicializar delegados de reflexão: {e}");
            }
        }

        /// <summary>
        /// Sums current durability over items that use durability, and returns 0 when the player,
        /// inventory or item list is null. It serves only as a progress signal, so the actual total
        /// does not matter, only whether it rises.
        /// </summary>
        private static float GetInventoryTotalDurability(Player player)
        {
            if (player == null) return 0f;
            Inventory inv = player.GetInventory();
            if (inv == null) return 0f;
            List<ItemDrop.ItemData> items = inv.GetAllItems();
            if (items == null) return 0f;

            float total = 0f;
            for (int i = 0; i < items.Count; i++)
            {
                ItemDrop.ItemData item = items[i];
                if (item != null && item.m_shared != null && item.m_shared.m_useDurability)
                {
                    total += item.m_durability;
                }
            }
            return total;
        }

        /// <summary>
        /// station may be null when the manual click has no current station. In that case effects
        /// and restore are skipped and "Bancada" is used in the log. isManualClick only controls
        /// the UI refresh when nothing is repairable and the log text.
        /// </summary>
        public static void ExecuteRepairAll(CraftingStation station, bool isManualClick = false)
        {
            if (!ModEnabled.Value) return;

            Player player = Player.m_localPlayer;
            if (player == null || player.IsDead()) return;

            InventoryGui gui = InventoryGui.instance;
            if (gui == null) return;

            if (_haveRepairableItems == null || _repairOneItem == null)
            {
                Log.LogWarning($"[{ModName}] Métodos de reparo de InventoryGui indisponíveis.");
                return;
            }

            // Verifica se há itens a reparar
            if (!_haveRepairableItems(gui))
            {
                // Se for um clique manual do martelo, atualiza discretamente os textos do painel
                if (isManualClick)
                {
                    try
                    {
                        _updateRepair?.Invoke(gui);
                        _updateCraftingPanel?.Invoke(gui);
                    }
                    catch { }
                }
                return;
            }

            int repairedCount = 0;
            // Limite de iterações dinâmico: tamanho do inventário + 10 para evitar loops infinitos
            int inventoryItemCount = player.GetInventory()?.GetAllItems()?.Count ?? 0;
            // Gives at least 100 passes. With an inventory of 200 items the cap becomes 210, so
            // every item can get one pass even if each pass repairs a single item.
            int maxIterations = Math.Max(100, inventoryItemCount + 10);
            int iterations = 0;
            // Keeps the station's own effect list so the finally block can put it back. If this
            // were read after the swap, the silent list would stay on the station for good.
            EffectList oldEffects = station != null ? station.m_repairItemDoneEffects : null;

            try
            {
                // Suprime mensagens repetitivas de "NotEnoughMoney"
                SuppressMessages = true;

                // Suprime o som e efeito de martelada individual de cada item reparado no loop
                if (station != null)
                {
                    // The station is swapped to an empty list so per-item repairs play nothing.
                    // The one grouped effect plays after the loop, once the original list is
                    // restored.
                    station.m_repairItemDoneEffects = EmptyEffectList;
                }

                // Rastreia o valor total de durabilidade de todos os itens do inventário de forma ultra rápida
                float lastTotalDurability = GetInventoryTotalDurability(player);

                // Loop que repara item por item até que todos os itens estejam 100% (com segurança máxima)
                while (iterations < maxIterations && _haveRepairableItems(gui))
                {
                    iterations++;
                    _repairOneItem(gui);

                    // Verifica se o estado do inventário foi alterado (Anti-Freeze: impede loops infinitos se gastar recursos infinitamente)
                    float currentTotalDurability = GetInventoryTotalDurability(player);
                    // Stops when a repair pass raises no durability, for example when the station
                    // lacks resources or the item cannot be repaired here. Without this check the
                    // loop would run to maxIterations while making no progress. The 0.0001 margin
                    // absorbs float rounding, so a rise that small does not count as a repair.
                    if (currentTotalDurability <= lastTotalDurability + 0.0001f)
                    {
                        break;
                    }
                    lastTotalDurability = currentTotalDurability;
                    repairedCount++;
                }
            }
            catch (Exception ex)
            {
                Log.LogError($"[{ModName}] Ocorreu um erro durante o reparo de itens: {ex}");
            }
            finally
            {
                // Restaura imediatamente o efeito sonoro e visual original da bancada
                if (station != null)
                {
                    station.m_repairItemDoneEffects = oldEffects;
                }

                // Reset inside finally so that an exception in the loop cannot leave every
                // Character.Message call blocked.
                SuppressMessages = false;
            }

            // Atualiza discretamente os textos da UI em bloco único fora do loop (sem travar nem piscar o som/efeito)
            try
            {
                _updateRepair?.Invoke(gui);
                _updateCraftingPanel?.Invoke(gui);
            }
            catch { }

            if (repairedCount > 0)
            {
                // Reproduz o efeito e som agrupado de reparo uma única vez ao final do loop
                if (PlayEffects.Value && station != null && station.m_repairItemDoneEffects != null)
                {
                    // This runs after the finally block, so it plays the original list that was
                    // just restored, not the empty one.
                    station.m_repairItemDoneEffects.Create(station.transform.position, Quaternion.identity, null, 1f, -1, default(ZDOID));
                }

                if (ShowNotification.Value)
                {
                    player.Message(MessageHud.MessageType.Center, GetRepairNotification(repairedCount));
                }

                string stationName = station != null ? station.m_name : "Bancada";
                Log.LogInfo($"[{ModName}] {repairedCount} item(ns) reparado(s) com sucesso na bancada '{stationName}' (Manual: {isManualClick}).");
            }
        }

        private static string GetRepairNotification(int count)
        {
            // The custom text goes through string.Format with count as {0}. A text with a stray
            // brace or a {1} makes Format throw.
            if (!string.IsNullOrEmpty(CustomMessage.Value))
            {
                return string.Format(CustomMessage.Value, count);
            }

            // Verifica se o jogo está em Português do Brasil ou Português
            bool isPortuguese = (Localization.instance != null && Localization.instance.GetSelectedLanguage() == "Portuguese_Brazilian") ||
                                CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.Equals("pt", StringComparison.OrdinalIgnoreCase);

            if (isPortuguese)
            {
                return count == 1 ? "1 item reparado!" : $"{count} itens reparados!";
            }
            return count == 1 ? "1 item repaired!" : $"{count} items repaired!";
        }

        /// <summary>
        /// Uses each station's own build range. The first station within range of pos ends the
        /// search.
        /// </summary>
        private static bool HasAnyBuildStationInRange(Vector3 pos)
        {
            if (CraftingStation.m_allStations == null) return false;
            for (int i = 0; i < CraftingStation.m_allStations.Count; i++)
            {
                CraftingStation station = CraftingStation.m_allStations[i];
                if (station != null)
                {
                    if (Vector3.Distance(station.transform.position, pos) <= station.GetStationBuildRange())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true when the piece has no required station. Otherwise the piece's own station
        /// type must be in build range of the piece or of the player. Failing that, with anyStation
        /// set, any station in range of either position is enough.
        /// </summary>
        private static bool HasRequiredStation(Piece piece, Vector3 piecePos, Vector3 playerPos, bool anyStation)
        {
            if (piece == null || piece.m_craftingStation == null) return true;
            string stationName = piece.m_craftingStation.m_name;
            bool inRange = CraftingStation.HaveBuildStationInRange(stationName, piecePos) != null ||
                           CraftingStation.HaveBuildStationInRange(stationName, playerPos) != null;
            if (inRange) return true;

            if (anyStation)
            {
                if (HasAnyBuildStationInRange(playerPos) || HasAnyBuildStationInRange(piecePos))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true only when a repair was applied. The rejections happen in this order:
        /// invalid view, no ward access, neither damaged nor burnt, missing station.
        /// </summary>
        private static bool TryRepairWearNTear(WearNTear wnt, Vector3 playerPos, bool requireWard, bool requireStation, bool anyStation, bool noPlacementCost, bool noWorkbenchKey)
        {
            if (wnt == null || wnt.m_nview == null || !wnt.m_nview.IsValid()) return false;

            Vector3 wntPos = wnt.transform.position;

            // 1. Verifica proteção por Wards (PrivateArea)
            if (requireWard)
            {
                // Se o jogador não tiver acesso ao Ward que cobre esta estrutura, pula
                if (!PrivateArea.CheckAccess(wntPos, 0f, true, false))
                {
                    return false;
                }
            }

            // 2. Verifica se a estrutura realmente está danificada ou contém Ashlands material value (carbonizada)
            float health = wnt.m_nview.GetZDO().GetFloat(ZDOVars.s_health, wnt.m_health);
            // The ZDO health defaults to m_health, so a piece with no stored health counts as
            // full. The 0.01 margin keeps float noise from counting as damage.
            bool isDamaged = health < wnt.m_health - 0.01f;
            bool hasAshEffect = wnt.m_ashMaterialValue > 0.01f;

            if (!isDamaged && !hasAshEffect)
            {
                return false;
            }

            // 3. Verifica se a peça atende às bancadas de montagem do jogo no local
            if (requireStation && !noPlacementCost && !noWorkbenchKey)
            {
                Piece selfPiece = wnt.m_piece;
                if (selfPiece == null) selfPiece = wnt.GetComponent<Piece>();
                if (selfPiece == null) selfPiece = wnt.GetComponentInParent<Piece>();
                if (selfPiece == null) selfPiece = wnt.GetComponentInChildren<Piece>();

                if (!HasRequiredStation(selfPiece, wntPos, playerPos, anyStation))
                {
                    return false;
                }
            }

            // REPARO
            wnt.m_lastRepair = 0f;
            // Ownership is claimed before the ZDO write so that the write is made by the owning
            // client.
            if (!wnt.m_nview.IsOwner())
            {
                wnt.m_nview.ClaimOwnership();
            }
            wnt.m_nview.GetZDO().Set(ZDOVars.s_health, wnt.m_health);
            // Broadcasts the new health so every client updates, not only the local one.
            wnt.m_nview.InvokeRPC(ZNetView.Everybody, "RPC_HealthChanged", wnt.m_health);

            // Limpa os efeitos de queimado / ashlands
            wnt.SetAshlandsMaterialValue(0f);
            // These timers are cleared along with the ash material value.
            wnt.m_ashTimer = 0f;
            wnt.m_ashDamageTime = 0f;
            wnt.m_burnDamageTime = 0f;
            wnt.m_lastBurnDamageTime = 0f;
            wnt.m_snowDamageTimer = 0f;

            // Atualiza componentes visuais
            wnt.UpdateVisual(true);

            return true;
        }

        public static void ExecuteHammerAreaRepair(Player player, ItemDrop.ItemData toolItem, Piece repairPiece)
        {
            // Returns silently, with no cost paid, unless the player is alive, in place mode and
            // holding a tool with shared data.
            if (player == null || player.IsDead() || !player.InPlaceMode() || toolItem == null || toolItem.m_shared == null) return;

            Piece hoveringPiece = player.GetHoveringPiece();
            // The aimed piece is ward-checked before anything else, so a blocked target aborts the
            // whole area repair. Other pieces are checked one by one later.
            if (hoveringPiece != null && HammerAreaRepairRequireWardAccess.Value)
            {
                if (!PrivateArea.CheckAccess(hoveringPiece.transform.position, 0f, true, false))
                {
                    return;
                }
            }

            Vector3 centerPos;
            if (hoveringPiece != null) centerPos = hoveringPiece.transform.position;
            else centerPos = player.transform.position;

            // Clamps to 1 to 150 even though the config range is 5 to 100, as a guard for
            // hand-edited values. Squared for sqrMagnitude compares.
            float clampedRadius = Mathf.Clamp(HammerAreaRepairRadius.Value, 1f, 150f);
            float radiusSq = clampedRadius * clampedRadius;
            int maxPieces = Math.Max(1, HammerAreaRepairMaxPieces.Value);

            // Armazena as estruturas a serem reparadas (evitando duplicatas em HashSet)
            HashSet<WearNTear> targets = new HashSet<WearNTear>();

            // 1. A peça diretamente mirada
            if (hoveringPiece != null)
            {
                // The aimed piece is added even when it lies outside the radius, because the
                // center is its own position.
                WearNTear selfWnt = hoveringPiece.GetComponent<WearNTear>() ?? hoveringPiece.GetComponentInChildren<WearNTear>() ?? hoveringPiece.GetComponentInParent<WearNTear>();
                if (selfWnt != null)
                {
                    targets.Add(selfWnt);
                }
            }

            // 2. Instâncias de WearNTear no alcance (otimização via cache estático do jogo)
            List<WearNTear> allInstances = WearNTear.GetAllInstances();
            if (allInstances != null)
            {
                for (int i = 0; i < allInstances.Count; i++)
                {
                    WearNTear wnt = allInstances[i];
                    if (wnt != null && (wnt.transform.position - centerPos).sqrMagnitude <= radiusSq)
                    {
                        targets.Add(wnt);
                    }
                }
            }

            // 3. Outras peças de construção no alcance (ex: walls, floors, roofs) 
            // Filtra por distância antes de acessar WearNTear
            if (Piece.s_allPieces != null)
            {
                for (int i = 0; i < Piece.s_allPieces.Count; i++)
                {
                    Piece piece = Piece.s_allPieces[i];
                    if (piece != null && (piece.transform.position - centerPos).sqrMagnitude <= radiusSq)
                    {
                        // The WearNTear found may belong to a parent or child object, so its own
                        // position can differ from the piece position tested above.
                        WearNTear pieceWnt = piece.GetComponent<WearNTear>() ?? piece.GetComponentInChildren<WearNTear>() ?? piece.GetComponentInParent<WearNTear>();
                        if (pieceWnt != null)
                        {
                            targets.Add(pieceWnt);
                        }
                    }
                }
            }

            // Se não houver nenhum alvo, encerra imediatamente para não dar stamina/gasto de durabilidade em vão
            if (targets.Count == 0) return;

            // Aplica reparo real em todas as estruturas encontradas no escopo
            int repairedCount = 0;
            Vector3 playerPos = player.transform.position;
            bool requireStation = HammerAreaRepairRequireStation.Value;
            bool anyStation = HammerAreaRepairAnyStationInRange.Value;
            bool requireWardAccess = HammerAreaRepairRequireWardAccess.Value;
            bool noPlacementCost = player.m_noPlacementCost;
            // The player flag and the global key are read once, outside the loop, and shared by
            // every target.
            bool noWorkbenchKey = ZoneSystem.instance != null && ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoWorkbench);

            foreach (WearNTear wnt in targets)
            {
                // maxPieces counts only successful repairs, so skipped targets do not use up the
                // limit. The order depends on HashSet iteration.
                if (repairedCount >= maxPieces) break;
                if (TryRepairWearNTear(wnt, playerPos, requireWardAccess, requireStation, anyStation, noPlacementCost, noWorkbenchKey))
                {
                    repairedCount++;
                }
            }

            // Eitr, stamina, durability and the animation are charged only when at least one piece
            // was repaired.
            if (repairedCount > 0)
            {
                // Toca a animação de ataque do martelo e consome o eitr do ataque uma única vez
                player.FaceLookDirection();
                if (toolItem.m_shared.m_attack != null)
                {
                    player.m_zanim.SetTrigger(toolItem.m_shared.m_attack.m_attackAnimation);
                    player.UseEitr(toolItem.m_shared.m_attack.m_attackEitr);
                }

                // Efeito visual/som de martelo batendo (Otimizado: 1x no local mirado ou self-cast)
                if (HammerAreaRepairShowEffect.Value)
                {
                    if (hoveringPiece != null && hoveringPiece.m_placeEffect != null)
                    {
                        hoveringPiece.m_placeEffect.Create(hoveringPiece.transform.position, hoveringPiece.transform.rotation, null, 1f, -1, player.GetZDOID());
                    }
                    else if (repairPiece != null && repairPiece.m_placeEffect != null)
                    {
                        repairPiece.m_placeEffect.Create(player.transform.position, Quaternion.identity, null, 1f, -1, player.GetZDOID());
                    }
                }

                // Gasto de estamina (fixo em valor único ou multiplicado pela quantidade reparada)
                float staminaCost = player.GetBuildStamina();
                if (HammerAreaRepairStaminaDrainPerPiece.Value)
                {
                    // Applied per piece when the option is set.
                    staminaCost *= repairedCount;
                }
                player.UseStamina(staminaCost);

                // Gasto de durabilidade do martelo (fixo em único valor ou multiplicado pela quantidade reparada)
                if (toolItem.m_shared.m_useDurability)
                {
                    // The drain is scaled by the game's durability rate. Durability is floored at
                    // 0, so it never goes negative.
                    float durabilityCost = toolItem.m_shared.m_useDurabilityDrain * Game.m_durabilityRate;
                    if (HammerAreaRepairDurabilityDrainPerPiece.Value)
                    {
                        durabilityCost *= repairedCount;
                    }
                    toolItem.m_durability = Mathf.Max(0f, toolItem.m_durability - durabilityCost);
                }

                // Notificação amigável
                if (HammerAreaRepairNotification.Value)
                {
                    player.Message(MessageHud.MessageType.TopLeft, GetHammerRepairNotification(repairedCount));
                }

                Log.LogInfo($"[{ModName}] {repairedCount} estrutura(s) reparada(s) em área (Raio: {clampedRadius}m).");
            }
            else
            {
                // Avisar discretamente se a peça mirada já estiver perfeita (ou se nenhuma outra estrutura necessitar reparo)
                if (hoveringPiece != null)
                {
                    // The $msg token is appended to the piece name and resolved by the game's
                    // localization in Message.
                    player.Message(MessageHud.MessageType.TopLeft, hoveringPiece.m_name + " $msg_doesnotneedrepair");
                }
                else
                {
                    bool isPortuguese = (Localization.instance != null && Localization.instance.GetSelectedLanguage() == "Portuguese_Brazilian") ||
                                        CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.Equals("pt", StringComparison.OrdinalIgnoreCase);
                    player.Message(MessageHud.MessageType.TopLeft, isPortuguese ? "Nenhuma estrutura próxima precisa de reparo." : "No nearby structures need repair.");
                }
            }
        }

        private static string GetHammerRepairNotification(int count)
        {
            if (!string.IsNullOrEmpty(HammerCustomMessage.Value))
            {
                return string.Format(HammerCustomMessage.Value, count);
            }

            bool isPortuguese = (Localization.instance != null && Localization.instance.GetSelectedLanguage() == "Portuguese_Brazilian") ||
                                CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.Equals("pt", StringComparison.OrdinalIgnoreCase);

            if (isPortuguese)
            {
                return count == 1 ? "1 estrutura reparada!" : $"{count} estruturas reparadas na área!";
            }
            return count == 1 ? "1 piece repaired!" : $"{count} pieces repaired in area!";
        }
    }

    [HarmonyPatch]
    public static class PitReparadorPatches
    {
        // Intercepta a interação com estações de construção/crafting (bancada de trabalho, forja, adega, etc)
        [HarmonyPostfix]
        [HarmonyPatch(typeof(CraftingStation), "Interact")]
        public static void CraftingStation_Interact_Postfix(CraftingStation __instance, Humanoid user, bool repeat, bool alt)
        {
            if (!PitReparadorPlugin.ModEnabled.Value || !PitReparadorPlugin.AutoRepairOnInteract.Value) return;

            // Holding the interact key would otherwise run the batch repair on every repeat.
            if (repeat) return; // Evita repetição do botão de interação

            if (user == null || user != Player.m_localPlayer) return;
            if (Player.m_localPlayer == null || Player.m_localPlayer.IsDead()) return;

            if (__instance == null || !__instance.m_canRepair) return;
            if (!__instance.InUseDistance(user)) return;

            // CheckUsable runs after the range test and uses the station's own usability rules.
            if (!__instance.CheckUsable(Player.m_localPlayer, false)) return;

            // Executa o reparo automático em lote
            PitReparadorPlugin.ExecuteRepairAll(__instance, false);
        }

        // Intercepta o clique do botão do martelo de reparo na UI do Inventário
        [HarmonyPrefix]
        [HarmonyPatch(typeof(InventoryGui), "OnRepairPressed")]
        public static bool InventoryGui_OnRepairPressed_Prefix(InventoryGui __instance)
        {
            if (!PitReparadorPlugin.ModEnabled.Value || !PitReparadorPlugin.RepairAllOnClick.Value) return true;

            // Garante que o botão visualmente ative o modo de reparo da UI se ainda não estiver
            __instance.SetActiveGroup(3, true);

            // Executa o reparo automático de todos os itens do inventário usando a bancada em foco
            PitReparadorPlugin.ExecuteRepairAll(Player.m_localPlayer?.GetCurrentCraftingStation(), true);

            // Retorna false para impedir o comportamento vanilla de reparar apenas 1 item por clique
            return false;
        }

        // Intercepta o reparo do Martelo de Construção (Player.Repair) para habilitar reparo em área
        [HarmonyPrefix]
        [HarmonyPatch(typeof(Player), "Repair")]
        public static bool Player_Repair_Prefix(Player __instance, ItemDrop.ItemData toolItem, Piece repairPiece)
        {
            if (!PitReparadorPlugin.ModEnabled.Value || !PitReparadorPlugin.HammerAreaRepairEnabled.Value) return true;

            PitReparadorPlugin.ExecuteHammerAreaRepair(__instance, toolItem, repairPiece);

            // Retorna false para substituir e impedir o comportamento vanilla de reparar 1 única estrutura
            return false;
        }

        // Suprime mensagens repetitivas de erro nativas (ex: "Not enough money") durante reparos em lote
        [HarmonyPrefix]
        [HarmonyPatch(typeof(Character), "Message")]
        public static bool Character_Message_Prefix()
        {
            if (PitReparadorPlugin.SuppressMessages)
            {
                return false; // Bloqueia a mensagem de erro repetitiva se estivermos processando lote
            }
            return true;
        }
    }
}
