/*
 * Checks the plug-in's area repair on a hammer swing through Player.Repair. The tests cover which
 * damaged or burning pieces get repaired and how wards, the station requirement and the piece cap
 * limit that. They also cover what stamina, eitr and durability a swing costs and which messages
 * it shows. Each test builds its own World in a using block, then sets the plug-in's static config
 * values, Game.m_durabilityRate or the UI culture directly before swinging.
 */
using System.Globalization;
using UnityEngine;
using Xunit;

namespace PitReparador.Tests
{
    public class HammerAreaRepairTests
    {
        // The hammer, in place mode: durability 100, a drain of 1 a swing and an attack of 5 eitr.
        private static ItemDrop.ItemData Hammer(World world, float durability = 100f)
        {
            ItemDrop.ItemData hammer = world.Item("$item_hammer", durability);
            hammer.m_shared.m_useDurabilityDrain = 1f;
            hammer.m_shared.m_attack = new Attack { m_attackAnimation = "swing_hammer", m_attackEitr = 5f };
            world.Player.m_inPlaceMode = true;
            return hammer;
        }

        [Fact]
        public void SwingRepairsDamagedAndBurntPiecesInTheRadiusForOneCost()
        {
            using World world = new World();
            ItemDrop.ItemData hammer = Hammer(world);
            // The aimed wall at 3 and the burnt one at 6 are in reach and far at 40 is not; burnt
            // is at full health but still counts through its ash and burn values, and foreign,
            // owned by session 2, is repaired and claimed.
            WearNTear aimed = world.Piece(3f, 25f), burnt = world.Piece(6f, 100f), foreign = world.Piece(12f, 1f), far = world.Piece(40f, 25f);
            // An undamaged piece with no burn state is not counted, so the message says 3.
            world.Piece(8f, 100f);
            burnt.m_ashMaterialValue = 0.5f;
            burnt.m_burnDamageTime = 3f;
            foreign.m_nview.GetZDO().m_owner = 2L;
            world.Player.m_hoveringPiece = aimed.m_piece;

            world.Player.Repair(hammer, null);

            Assert.Equal(new[] { 100f, 100f, 100f, 25f }, new[] { World.Health(aimed), World.Health(burnt), World.Health(foreign), World.Health(far) });
            Assert.Equal(0f, burnt.m_ashMaterialValue);
            Assert.Equal(0f, burnt.m_burnDamageTime);
            Assert.True(foreign.m_nview.IsOwner());
            // One cost for three pieces: 100 minus 10 build stamina, 100 minus the attack's 5
            // eitr, and 100 minus the drain of 1.
            Assert.Equal(new[] { 90f, 95f, 99f }, new[] { world.Player.m_stamina, world.Player.m_eitr, hammer.m_durability });
            Assert.Contains("[effect] sfx_build_hammer_wood at (3.0, 0.0, 0.0)", world.Output);
            Assert.Contains("[TopLeft] 3 pieces repaired in area!", world.Output);
        }

        [Fact]
        public void RadiusCentersOnThePlayerWhenAimingAtNothingAndMaxPiecesCapsTheSwing()
        {
            using World world = new World();
            ItemDrop.ItemData hammer = Hammer(world);
            PitReparadorPlugin.HammerAreaRepairRadius.Value = 5f;
            WearNTear near = world.Piece(5f, 25f), outside = world.Piece(7f, 25f);
            world.Player.Repair(hammer, null);
            Assert.Equal(new[] { 100f, 25f }, new[] { World.Health(near), World.Health(outside) });

            // Eleven more damaged walls at 1 are in reach, but the cap of 10 limits the swing and
            // its message to 10.
            for (int i = 0; i < 11; i++) world.Piece(1f, 25f);
            PitReparadorPlugin.HammerAreaRepairMaxPieces.Value = 10;
            world.Player.Repair(hammer, null);
            Assert.Contains("[TopLeft] 10 pieces repaired in area!", world.Output);
        }

        [Fact]
        public void WardWithoutAccessKeepsItsPiecesAndBlocksASwingAimedInside()
        {
            using World world = new World();
            ItemDrop.ItemData hammer = Hammer(world);
            WearNTear open = world.Piece(3f, 25f), warded = world.Piece(12f, 25f);
            // A ward of radius 3 at x 12 covers the warded wall but not the open one at 3.
            PrivateArea ward = world.New("guard_stone", 12f).AddComponent<PrivateArea>();
            ward.m_radius = 3f;

            world.Player.m_hoveringPiece = open.m_piece;
            world.Player.Repair(hammer, null);
            Assert.Equal(new[] { 100f, 25f }, new[] { World.Health(open), World.Health(warded) });

            open.m_nview.GetZDO().Set(ZDOVars.s_health, 25f);
            world.Player.m_hoveringPiece = warded.m_piece;
            // Aimed inside the ward, the whole swing is refused: nothing is repaired, and stamina
            // stays at 90 from the first swing alone.
            world.Player.Repair(hammer, null);
            Assert.Equal(new[] { 25f, 25f }, new[] { World.Health(open), World.Health(warded) });
            Assert.Equal(90f, world.Player.m_stamina);

            // Once the player is permitted, the same aim repairs both walls.
            ward.m_permitted.Add(world.Player);
            world.Player.Repair(hammer, null);
            Assert.Equal(new[] { 100f, 100f }, new[] { World.Health(open), World.Health(warded) });
        }

        // The player and a wall of the workbench stand far from it, beside a forge.
        [Theory]
        [InlineData("station required", false)]
        [InlineData("RequireStation off", true)]
        [InlineData("any station in range", true)]
        [InlineData("no placement cost", true)]
        [InlineData("NoWorkbench key", true)]
        public void StationRequirement(string when, bool repaired)
        {
            using World world = new World();
            ItemDrop.ItemData hammer = Hammer(world);
            // The wall at 101 is 1 m from the player, and the forge is 9 m from the wall but is
            // not the wall's own station; only with the station requirement on and no bypass does
            // the wall stay at 25.
            world.Player.transform.position = new Vector3(100f, 0f, 0f);
            world.Station("$piece_forge", 110f);
            WearNTear wall = world.Piece(101f, 25f);
            PitReparadorPlugin.HammerAreaRepairAnyStationInRange.Value = when == "any station in range";
            PitReparadorPlugin.HammerAreaRepairRequireStation.Value = when != "RequireStation off";
            world.Player.m_noPlacementCost = when == "no placement cost";
            if (when == "NoWorkbench key") ZoneSystem.instance.m_globalKeys.Add(GlobalKeys.NoWorkbench);

            world.Player.Repair(hammer, null);

            Assert.Equal(repaired ? 100f : 25f, World.Health(wall));
        }

        [Fact]
        public void PerPieceCostsScaleWithTheCountAndDurabilityStopsAtZero()
        {
            using World world = new World();
            ItemDrop.ItemData hammer = Hammer(world, 5f);
            for (int i = 0; i < 3; i++) world.Piece(3f, 25f);
            // With costs per piece, three pieces take 3 × 10 = 30 stamina, leaving 70, and 3 × 1 ×
            // 0.5 = 1.5 durability, leaving 3.5.
            PitReparadorPlugin.HammerAreaRepairStaminaDrainPerPiece.Value = true;
            PitReparadorPlugin.HammerAreaRepairDurabilityDrainPerPiece.Value = true;
            Game.m_durabilityRate = 0.5f;

            world.Player.Repair(hammer, null);

            Assert.Equal(70f, world.Player.m_stamina);
            Assert.Equal(3.5f, hammer.m_durability);
            world.Piece(3f, 25f);
            Game.m_durabilityRate = 10f;
            // Only the new piece is damaged now, so 3.5 minus 1 × 1 × 10 gives −6.5, which is held
            // at 0.
            world.Player.Repair(hammer, null);
            Assert.Equal(0f, hammer.m_durability);
        }

        [Fact]
        public void NothingToRepairChargesNothingAndSaysSo()
        {
            using World world = new World();
            ItemDrop.ItemData hammer = Hammer(world);
            world.Player.Repair(hammer, null);
            Assert.Equal("", world.Output);

            WearNTear wall = world.Piece(3f, 100f);
            // With only undamaged walls, a swing at nothing reports that no structure needs
            // repair, and a swing aimed at the wall names that piece; none of the three swings
            // costs stamina, eitr or durability.
            world.Player.Repair(hammer, null);
            world.Player.m_hoveringPiece = wall.m_piece;
            world.Player.Repair(hammer, null);

            Assert.Equal("[TopLeft] No nearby structures need repair.\n[TopLeft] $piece_woodwall $msg_doesnotneedrepair\n", world.Output.Replace("\r", ""));
            Assert.Equal(new[] { 100f, 100f, 100f }, new[] { world.Player.m_stamina, world.Player.m_eitr, hammer.m_durability });
        }

        [Theory]
        [InlineData(1, "", "", "1 piece repaired!")]
        [InlineData(2, "{0} reparos", "", "2 reparos")]
        [InlineData(2, "", "pt-BR", "2 estruturas reparadas na área!")]
        public void NotificationText(int damaged, string custom, string culture, string expected)
        {
            using World world = new World();
            ItemDrop.ItemData hammer = Hammer(world);
            for (int i = 0; i < damaged; i++) world.Piece(3f, 25f);
            PitReparadorPlugin.HammerCustomMessage.Value = custom;
            // An empty name gives the invariant culture, which yields the English text; one piece
            // uses the singular form without "in area", and a custom message puts the count in
            // place of {0}.
            CultureInfo.CurrentUICulture = new CultureInfo(culture);

            world.Player.Repair(hammer, null);

            Assert.Contains($"[TopLeft] {expected}", world.Output);
        }

        [Fact]
        public void DisabledAreaRepairLeavesTheGamesOwnRepairOfTheAimedPiece()
        {
            using World world = new World();
            ItemDrop.ItemData hammer = Hammer(world);
            WearNTear aimed = world.Piece(3f, 25f), next = world.Piece(4f, 25f);
            world.Player.m_hoveringPiece = aimed.m_piece;
            // With area repair off, only the aimed wall is repaired and the wall 1 m away stays at
            // 25, for the single 10 stamina of the stub's own repair.
            PitReparadorPlugin.HammerAreaRepairEnabled.Value = false;

            world.Player.Repair(hammer, null);

            Assert.Equal(new[] { 100f, 25f }, new[] { World.Health(aimed), World.Health(next) });
            Assert.Equal(90f, world.Player.m_stamina);
        }
    }
}
