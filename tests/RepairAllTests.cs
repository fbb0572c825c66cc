/*
 * Tests the plug-in's repair-all through two entry points: using a crafting station and pressing
 * the inventory's repair button. Each test builds a World, gives the player items with durability
 * out of 100, triggers one entry point, then checks the durabilities and the captured output,
 * where notifications appear as "[Center] ..." lines and effects as "[effect] ..." lines. Other
 * cases cover when nothing is repaired, the game's single-item repair as a fallback, the stop when
 * a pass raises nothing, and how the notification text is chosen.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using HarmonyLib;
using Xunit;

namespace PitReparador.Tests
{
    public class RepairAllTests
    {
        /// <summary>
        /// Regex.Escape makes the text match literally, so the brackets in "[Center]" are not read
        /// as a character class.
        /// </summary>
        private static int Count(string output, string text) => Regex.Matches(output, Regex.Escape(text)).Count;

        [Fact]
        public void UsingAStationRepairsEveryWornItemWithOneNotificationAndEffect()
        {
            using World world = new World();
            // At 10, 0 and 99 out of 100 all three items are worn, so the summary must count 3,
            // including the one at 0.
            ItemDrop.ItemData[] items = { world.Item("$item_axe", 10f), world.Item("$item_pickaxe", 0f), world.Item("$item_club", 99f) };
            EffectList effects = world.Workbench.m_repairItemDoneEffects;

            world.Workbench.Interact(world.Player, false, false);

            Assert.All(items, i => Assert.Equal(100f, i.m_durability));
            Assert.Equal(1, Count(world.Output, "[Center] 3 items repaired!"));
            // The single summary replaces the game's per-item "$msg_repaired" message, the effect
            // plays once for the whole batch, and the station ends up holding the same effect list
            // object it started with.
            Assert.Equal(0, Count(world.Output, "$msg_repaired"));
            Assert.Equal(1, Count(world.Output, "[effect] vfx_repair"));
            Assert.Same(effects, world.Workbench.m_repairItemDoneEffects);
        }

        /// <summary>
        /// Each case changes one thing from a setup that would otherwise repair, so the axe must
        /// stay at 10 and no output may mention "repaired".
        /// </summary>
        [Theory]
        [InlineData("repeat")]
        [InlineData("another character")]
        [InlineData("out of distance")]
        [InlineData("unusable")]
        [InlineData("cannot repair")]
        [InlineData("ModEnabled off")]
        [InlineData("AutoRepairOnInteract off")]
        public void UsingAStationRepairsNothingWhen(string when)
        {
            using World world = new World();
            ItemDrop.ItemData axe = world.Item("$item_axe", 10f);
            world.Item("$item_club", 10f);
            world.Player.m_currentStation = world.Workbench;
            Humanoid user = world.Player;
            bool repeat = when == "repeat";
            // A second Player at x = 1 that is not the local player.
            if (when == "another character") user = world.New("Other", 1f).AddComponent<Player>();
            // Puts the player 5 units from the workbench at the origin.
            if (when == "out of distance") world.Player.transform.position = new UnityEngine.Vector3(5f, 0f, 0f);
            // Nothing in the World makes a fire, so requiring one leaves the station unusable.
            if (when == "unusable") world.Workbench.m_craftRequireFire = true;
            if (when == "cannot repair") world.Workbench.m_canRepair = false;
            if (when == "ModEnabled off") PitReparadorPlugin.ModEnabled.Value = false;
            if (when == "AutoRepairOnInteract off") PitReparadorPlugin.AutoRepairOnInteract.Value = false;

            world.Workbench.Interact(user, repeat, false);

            Assert.Equal(10f, axe.m_durability);
            Assert.DoesNotContain("repaired", world.Output);
        }

        [Fact]
        public void RepairButtonRepairsEveryWornItemAndSelectsTheRepairTab()
        {
            using World world = new World();
            ItemDrop.ItemData[] items = { world.Item("$item_axe", 10f), world.Item("$item_club", 20f) };
            world.Player.m_currentStation = world.Workbench;

            InventoryGui.instance.OnRepairPressed();

            Assert.All(items, i => Assert.Equal(100f, i.m_durability));
            // 3 is the group index that this test expects for the repair tab.
            Assert.Equal(3, InventoryGui.instance.m_activeGroup);
            Assert.Contains("[Center] 2 items repaired!", world.Output);
        }

        [Fact]
        public void RepairButtonWithoutStationOrRepairAllOnClickRepairsAsTheGame()
        {
            using World world = new World();
            ItemDrop.ItemData axe = world.Item("$item_axe", 10f), club = world.Item("$item_club", 20f);

            // With no current station, the button leaves both items as they were.
            InventoryGui.instance.OnRepairPressed();
            Assert.Equal(new[] { 10f, 20f }, new[] { axe.m_durability, club.m_durability });

            // With RepairAllOnClick off, the button repairs only the axe, the first worn item, and
            // shows the game's own per-item message.
            PitReparadorPlugin.RepairAllOnClick.Value = false;
            world.Player.m_currentStation = world.Workbench;
            InventoryGui.instance.OnRepairPressed();
            Assert.Equal(new[] { 100f, 20f }, new[] { axe.m_durability, club.m_durability });
            Assert.Contains("[Center] $item_axe $msg_repaired", world.Output);
        }

        // A station short of resources repairs nothing: the batch stops at the first pass that
        // raises no durability, says nothing and gives the station its effects back.
        [Fact]
        public void RepairStopsWhenAPassRaisesNoDurability()
        {
            using World world = new World();
            ItemDrop.ItemData axe = world.Item("$item_axe", 10f);
            EffectList effects = world.Workbench.m_repairItemDoneEffects;
            // A prefix that returns false makes Harmony skip the original RepairOneItem, so no
            // pass can raise durability.
            Harmony harmony = new Harmony("tests.short_of_resources");
            harmony.Patch(AccessTools.Method(typeof(InventoryGui), "RepairOneItem"), new HarmonyMethod(typeof(RepairAllTests), nameof(SkipOriginal)));
            try
            {
                world.Workbench.Interact(world.Player, false, false);
            }
            finally
            {
                // Unpatching in finally keeps a failing Interact from leaving the prefix in place
                // for later tests.
                harmony.UnpatchAll(harmony.Id);
            }

            Assert.Equal(10f, axe.m_durability);
            Assert.DoesNotContain("repaired", world.Output);
            Assert.Same(effects, world.Workbench.m_repairItemDoneEffects);
        }

        private static bool SkipOriginal() => false;

        /// <summary>
        /// The data expects the English singular by default, a custom format whose {0} takes the
        /// count, the Portuguese_Brazilian game language picking the translation, and a pt-BR UI
        /// culture giving Portuguese even when the game language is English.
        /// </summary>
        [Theory]
        [InlineData(1, "", null, "", "1 item repaired!")]
        [InlineData(2, "{0} consertos feitos", null, "", "2 consertos feitos")]
        [InlineData(2, "", "Portuguese_Brazilian", "", "2 itens reparados!")]
        [InlineData(1, "", "English", "pt-BR", "1 item reparado!")]
        public void NotificationText(int worn, string custom, string language, string culture, string expected)
        {
            using World world = new World();
            for (int i = 0; i < worn; i++) world.Item("$item_axe", 10f);
            PitReparadorPlugin.CustomMessage.Value = custom;
            // Without a language, no Localization instance is made here.
            if (language != null) Localization.instance = new Localization { m_language = language };
            // The empty culture name gives the invariant culture.
            CultureInfo.CurrentUICulture = new CultureInfo(culture);

            world.Workbench.Interact(world.Player, false, false);

            // Carriage returns are removed so that the "\n" after the message matches whatever
            // newline the platform writes.
            Assert.Contains($"[Center] {expected}\n", world.Output.Replace("\r", ""));
        }
    }
}
