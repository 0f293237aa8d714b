/*
 * Checks the Main script by stepping it through the stub world in 50 ms frames and reading what it
 * writes to the console, where the stubs print notifications and subtitles. The constructor resets
 * the static world, clears any phone call with Dial(null), sends Console.Out into a fresh buffer
 * and runs one frame. Helpers then dial the Clients Network, move the player beside a ped, or type
 * a command by pressing tilde while Console.In holds the text. Because all this state is static,
 * the assembly attribute runs the tests one at a time.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using iFruitAddon2;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DaPlug.Tests
{
    public class MainTests
    {
        private readonly StringWriter output = new StringWriter();
        private readonly Main script;

        public MainTests()
        {
            World.Reset();
            CustomiFruit.Dial(null);
            Console.SetOut(output);
            script = new Main();
            Wait(50);
        }

        private Ped Player => Game.Player.Character;
        /// <summary>
        /// Dead and deleted clients stay in World.Entities, so this can return an old one; tests
        /// compare objects to tell whether a call spawned someone new.
        /// </summary>
        private Ped Client => World.Entities.OfType<Ped>().LastOrDefault(ped => ped != Player);
        private string Said => output.ToString();

        private void Wait(int ms)
        {
            // One frame per started 50 ms: Wait(3000) runs 60 frames and Wait(120) runs 3.
            for (int time = 0; time < ms; time += 50)
            {
                script.Frame(50);
            }
        }

        private void Type(string command)
        {
            Console.SetIn(new StringReader(command));
            // The stub's GetUserInput reads Console.In, so this text is what the script gets if it
            // asks for input on the tilde press.
            script.Frame(50, Keys.Oemtilde);
        }

        private Ped Call()
        {
            CustomiFruit.Dial("Clients Network");
            // Returns null or an older ped when the call spawned no one.
            Wait(3000);
            return Client;
        }

        private void WalkTo(Ped ped, float distance)
        {
            Player.Position = new Vector3(ped.Position.X + distance, ped.Position.Y, ped.Position.Z);
            Wait(50);
        }

        [Fact]
        public void FirstTickNotifiesTheLoadOnce()
        {
            Wait(500);
            // Eleven frames in all must give exactly one load notice; the pattern accepts either
            // line ending.
            Assert.Single(Regex.Matches(Said, "notify: ~r~DaPlug ~w~1.2 ~w~by ~b~@mod_author ~w~loaded\r?\n"));
        }

        [Fact]
        public void CallingTheClientsNetworkSpawnsAWaitingClientThenHangsUp()
        {
            CustomiFruit.Dial("Clients Network");
            // 2950 ms is one frame short of the answer, so the client first appears on the 60th
            // frame after the dial.
            Wait(2950);
            Assert.Null(Client);
            Wait(50);
            Assert.InRange(Client.Position.DistanceTo(Player.Position), 30f, 600f);
            Assert.Equal(World.Ground, Client.Position.Z);
            Assert.Equal(BlipSprite.Friend, Client.CurrentBlip.Sprite);
            Assert.Equal("Client", Client.CurrentBlip.Name);
            Assert.Equal("WORLD_HUMAN_STAND_IMPATIENT", Client.Task.Activity);
            Assert.Contains("notify: ~o~Client: ~w~yo i sent u a location go meet me there", Said);
            // The call is still up 1950 ms after the client appears and is gone one frame later.
            Wait(1950);
            Assert.Equal("Clients Network", CustomiFruit.Call);
            Wait(50);
            Assert.Null(CustomiFruit.Call);
        }

        [Fact]
        public void NoNewClientWhileWantedOrWhileOneWaits()
        {
            Game.Player.WantedLevel = 1;
            Assert.Null(Call());
            Game.Player.WantedLevel = 0;
            Ped client = Call();
            Assert.Same(client, Call());
            Assert.Contains("notify: ~w~Called ~o~client ~w~is not available", Said);
        }

        [Fact]
        public void ClientsAreNeverPolice()
        {
            for (int call = 0; call < 30; call++)
            {
                Ped client = Call();
                Assert.DoesNotContain("cop", client.Model.ToString().ToLower());
                // Killing the client and running a frame ends that deal, so the next call can
                // spawn another; two PedHash names contain 'cop'.
                client.Health = 0;
                Wait(50);
            }
        }

        [Fact]
        public void PressingENearTheClientSellsThePistolFor315()
        {
            Ped client = Call();
            Player.Weapons.Current.Hash = (WeaponHash)453432689;
            WalkTo(client, 2.5f);
            // There is no prompt at 2.5 metres and there is one at 1.5, so the range lies between
            // them.
            Assert.DoesNotContain("subtitle:", Said);
            WalkTo(client, 1.5f);
            Assert.Contains("subtitle: ~w~Press ~y~E ~w~to sell the equipped weapon", Said);
            script.Frame(50, Keys.E);
            Assert.Equal(315, Game.Player.Money);
            // The stub clears the weapon only when REMOVE_WEAPON_FROM_PED names the hash the ped
            // holds.
            Assert.Equal(WeaponHash.Unarmed, Player.Weapons.Current.Hash);
            Assert.Null(client.CurrentBlip);
            Assert.Equal("wandering", client.Task.Activity);
            Assert.NotSame(client, Call());
        }

        [Fact]
        public void NoWeaponPaysNothingAndAnUnlistedOnePays900()
        {
            WalkTo(Call(), 0f);
            // The player still holds Unarmed, the stub's starting weapon, so this press must pay
            // nothing.
            script.Frame(50, Keys.E);
            Assert.Contains("notify: Equip a weapon first", Said);
            Assert.Equal(0, Game.Player.Money);
            Player.Weapons.Current.Hash = (WeaponHash)12345u;
            script.Frame(50, Keys.E);
            Assert.Equal(900, Game.Player.Money);
        }

        [Fact]
        public void TheClientLeavesPast850MetresAndTheDealEndsWhenHeDies()
        {
            Ped client = Call();
            // 849 and 851 metres along X bracket the 850 metre limit; the stub's Delete only turns
            // Exists false.
            WalkTo(client, 849f);
            Assert.True(client.Exists());
            WalkTo(client, 851f);
            Assert.False(client.Exists());
            Assert.Contains("notify: ~o~Client ~w~left the deal because you didnt show up", Said);
            client = Call();
            client.Health = 0;
            Wait(50);
            Assert.Contains("notify: ~o~Client ~w~is ~r~dead", Said);
            Assert.Null(client.CurrentBlip);
            Assert.NotSame(client, Call());
        }

        [Fact]
        public void DpcancelRemovesTheWaitingClient()
        {
            Ped client = Call();
            Type("dpcancel");
            Assert.False(client.Exists());
            Assert.Null(client.CurrentBlip);
            Assert.NotSame(client, Call());
        }

        [Fact]
        public void DpdisableStopsTheScriptUntilDpenable()
        {
            Ped client = Call();
            Type("dpdisable");
            Assert.Contains("notify: ~y~DaPlug ~w~Script ~r~Disabled", Said);
            // While the script is disabled, the dial gets no 'not available' reply and the death
            // goes unreported; after dpenable the same dead client is reported.
            Call();
            Assert.DoesNotContain("is not available", Said);
            client.Health = 0;
            Wait(50);
            Assert.DoesNotContain("is ~r~dead", Said);
            Type("dpenable");
            Wait(50);
            Assert.Contains("notify: ~y~DaPlug ~w~Script ~g~Enabled", Said);
            Assert.Contains("notify: ~o~Client ~w~is ~r~dead", Said);
        }

        [Fact]
        public void DpcarSpawnsOneBlackSentinelUntilNotDpcar()
        {
            Player.Position = new Vector3(5f, 6f, World.Ground);
            Type("dpcar");
            Vehicle car = World.Entities.OfType<Vehicle>().Single();
            Assert.Equal("SENTINEL", car.Model);
            Assert.True(car.Position == Player.Position);
            Assert.Equal(VehicleColor.MetallicBlack, car.PrimaryColor);
            Assert.Equal(VehicleWindowTint.PureBlack, car.WindowTint);
            Assert.Equal(1, car.Mods[(int)VehicleToggleMod.Turbo]);
            // Mod 20 goes through SET_VEHICLE_MOD, which the stub records in Mods next to the
            // toggled turbo.
            Assert.Equal(1, car.Mods[20]);
            Type("dpcar");
            Assert.Contains("notify: Car already spawned.", Said);
            Assert.Single(World.Entities.OfType<Vehicle>());
            Type("!dpcar");
            // After !dpcar a second dpcar spawns another car, while the first stays in
            // World.Entities.
            Type("dpcar");
            Assert.Equal(2, World.Entities.OfType<Vehicle>().Count());
        }

        [Fact]
        public void DpfixcarRepairsTheVehicleThePlayerSitsIn()
        {
            Type("dpcar");
            Vehicle car = World.Entities.OfType<Vehicle>().Single();
            car.Health = 100;
            Type("dpfixcar");
            // The player is not in the car yet, so its health is left alone.
            Assert.Equal(100, car.Health);
            Player.CurrentVehicle = car;
            Type("dpfixcar");
            Assert.Equal(1000, car.Health);
        }

        /// <summary>
        /// The padded, mixed-case first entry expects commands to be matched after trimming and
        /// without regard to case.
        /// </summary>
        [Theory]
        [InlineData(" DPHelp ", "All available commands for DaPlug Script")]
        [InlineData("dphelp-info", "shows the list of all available commands")]
        [InlineData("dpnetwork", "The Clients Network looks for people near you")]
        [InlineData("dpnetwork-info", "tells you what the Clients Network does")]
        [InlineData("dpcancel-info", "cancels the current deal")]
        [InlineData("dpdisable-info", "command disables the script")]
        [InlineData("dpenable-info", "command enables the script")]
        [InlineData("dpfixcar-info", "repairs/fixes the car")]
        [InlineData("dpcar-info", "spawns a black car")]
        [InlineData("!dpcar-info", "spawn your black car again")]
        public void CommandsNotifyTheirTexts(string command, string text)
        {
            Type(command);
            Assert.Contains(text, Said);
        }

        [Fact]
        public void AnUnknownCommandNotifiesNothing()
        {
            string before = Said;
            Type("dpwhatever");
            // The output must be unchanged, so not even a notification may be written.
            Assert.Equal(before, Said);
        }
    }
}
