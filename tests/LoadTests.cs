/*
 * Checks that loading the plug-in writes its config file with four sections and 17 settings, each
 * below a "## " line, and that it patches four game methods under its GUID. It then checks that
 * destroying the plug-in removes those patches, and that a second load reads values edited in the
 * file back.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Xunit;

namespace PitReparador.Tests
{
    public class LoadTests
    {
        /// <summary>
        /// The methods the plug-in must patch: each must list its GUID among the patch owners while
        /// it is loaded, and none after it is destroyed.
        /// </summary>
        private static readonly MethodBase[] Patched =
        {
            AccessTools.Method(typeof(CraftingStation), "Interact"),
            AccessTools.Method(typeof(InventoryGui), "OnRepairPressed"),
            AccessTools.Method(typeof(Player), "Repair"),
            AccessTools.Method(typeof(Character), "Message"),
        };

        [Fact]
        public void LoadBindsTheConfigFileAndPatchesUntilDestroyed()
        {
            using World world = new World();
            string path = Path.Combine(world.ConfigDir, PitReparadorPlugin.ModGUID + ".cfg");
            string[] lines = File.ReadAllLines(path);
            Assert.Equal(new[] { "[1 - General]", "[2 - UI]", "[3 - Audio & Effects]", "[4 - Hammer Area Repair]" }, lines.Where(l => l.StartsWith("[")));
            string[] settings = lines.Where(l => l.Contains(" = ")).ToArray();
            Assert.Equal(17, settings.Length);
            // IndexOf finds the first identical line, so two equal setting lines would both check
            // the line above the first one.
            Assert.All(settings, s => Assert.StartsWith("## ", lines[System.Array.IndexOf(lines, s) - 1]));
            Assert.Contains("HammerAreaRepairRadius = 30", lines);
            Assert.All(Patched, m => Assert.Contains(PitReparadorPlugin.ModGUID, Harmony.GetPatchInfo(m).Owners));

            UnityEngine.Object.Destroy(world.Plugin);
            Assert.All(Patched, m => Assert.DoesNotContain(PitReparadorPlugin.ModGUID, Harmony.GetPatchInfo(m).Owners));
            // With the patches gone, the repair button acts as the plain game and repairs one
            // item: the axe reaches 100 while the club stays at 10.
            world.Player.m_currentStation = world.Workbench;
            ItemDrop.ItemData axe = world.Item("$item_axe", 10f), club = world.Item("$item_club", 10f);
            InventoryGui.instance.OnRepairPressed();
            Assert.Equal(new[] { 100f, 10f }, new[] { axe.m_durability, club.m_durability });

            // Edits the saved file so that the reload sees the mod disabled, a radius of 500 and a
            // cap of 12 pieces.
            File.WriteAllText(path, File.ReadAllText(path)
                .Replace("ModEnabled = true", "ModEnabled = false")
                .Replace("HammerAreaRepairRadius = 30", "HammerAreaRepairRadius = 500")
                .Replace("HammerAreaRepairMaxPieces = 250", "HammerAreaRepairMaxPieces = 12"));
            // Binding again reads the edited file: 500 comes back as 100 and is saved as 100,
            // while 12 is kept.
            world.Load();
            Assert.False(PitReparadorPlugin.ModEnabled.Value);
            Assert.Equal(100f, PitReparadorPlugin.HammerAreaRepairRadius.Value);
            Assert.Equal(12, PitReparadorPlugin.HammerAreaRepairMaxPieces.Value);
            Assert.Contains("HammerAreaRepairRadius = 100", File.ReadAllLines(path));
        }
    }
}
