/*
 * Runs a phone-driven weapon-selling loop inside the game. Answering the "Clients Network" contact
 * spawns one random non-cop pedestrian 30 to 600 units from the player, marks it with a blip and
 * records it as Available in pedestrianStates. From then on, onTick watches that one client.
 * Within 2 units, pressing E sells the equipped weapon for 90% of its GetWeaponPrice value. Past
 * 850 units the client is deleted, and if it dies it is marked Dead. OnKeyUp reads typed commands
 * after the tilde key to cancel a deal, toggle the script, or spawn and repair a car, all sharing
 * the currentPed, pedBlip and flag fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using GTA.Native;
using iFruitAddon2;


namespace DaPlug
{
    public class Main : Script
    {
        /// <summary>
        /// Phone wrapper that holds the contact; onTick updates it only while isScriptEnabled is
        /// true, and ContactAnswered closes it after each call.
        /// </summary>
        private CustomiFruit _iFruit;
        /// <summary>
        /// The single client being tracked; null until the first successful call, and later calls
        /// replace it rather than clearing it.
        /// </summary>
        private Ped currentPed;
        /// <summary>
        /// Map marker for currentPed; removed on sale, timeout, death or dpcancel, and replaced
        /// whenever a new client is spawned.
        /// </summary>
        private Blip pedBlip;
        /// <summary>
        /// Lets the load notification show once, on the first tick that runs while the script is
        /// enabled.
        /// </summary>
        private bool firstTime = true;

        private string ModName = "~r~DaPlug";
        private string Developer = "~b~@mod_author";
        private string Version = "~w~1.2";

        /// <summary>
        /// Every PedHash value, built once; GetRandomPedestrianHash draws from it.
        /// </summary>
        private readonly PedHash[] pedestrianHashes = Enum.GetValues(typeof(PedHash)).Cast<PedHash>().ToArray();
        /// <summary>
        /// Keyed by Ped instance and never pruned, so it gains an entry per spawned client;
        /// ContactAnswered adds the entry before onTick reads it with the indexer.
        /// </summary>
        private Dictionary<Ped, PedState> pedestrianStates = new Dictionary<Ped, PedState>();
        /// <summary>
        /// Set true at the start of a sale and back to false at the end of the same branch, so it
        /// never stays true across ticks.
        /// </summary>
        private bool dealMade = false;
        private bool isScriptEnabled = true;
        /// <summary>
        /// Blocks a second dpcar spawn until the player types !dpcar.
        /// </summary>
        private bool dpcarSpawned = false;


        /// <summary>
        /// Available is the only state onTick acts on; any of the other three lets the next call
        /// spawn a fresh client.
        /// </summary>
        public enum PedState
        {
            Available,
            Sold,
            Dead,
            Unavailable
        }

        /// <summary>
        /// Registers the phone contact with a 3000 ms dial timeout and wires the answer, tick and
        /// key handlers to this instance.
        /// </summary>
        public Main()
        {
            _iFruit = new CustomiFruit();

            iFruitContact contact = new iFruitContact("Clients Network");
            contact.Answered += ContactAnswered;
            contact.DialTimeout = 3000;
            contact.Active = true;
            contact.Icon = ContactIcon.Blank;
            _iFruit.Contacts.Add(contact);
            Tick += onTick;
            KeyDown += onKeyDown;
            KeyUp += OnKeyUp;
            Interval = 1;
        }

        private void onTick(object sender, EventArgs e)
        {
            // When disabled, the whole body is skipped, including the phone update; OnKeyUp still
            // runs, so dpenable can turn it back on.
            if (isScriptEnabled)
            {
                if (firstTime)
                {
                    UI.Notify(ModName + " " + Version + " " + "~w~by" + " " + Developer + " " + "~w~loaded");
                    firstTime = false;
                }
                if (!dealMade)
                {
                    // Timeout rule: an Available client more than 850 units away is deleted and
                    // marked Unavailable, and the Exists check below then skips it.
                    if (currentPed != null && currentPed.Exists() && pedestrianStates[currentPed] == PedState.Available && currentPed.Position.DistanceTo(Game.Player.Character.Position) > 850f)
                    {
                        pedBlip?.Remove();
                        currentPed.Delete();
                        UI.Notify("~o~Client ~w~left the deal because you didnt show up");
                        pedestrianStates[currentPed] = PedState.Unavailable;
                    }
                    if (currentPed != null && currentPed.Exists())
                    {
                        // Only within 2 units does the prompt appear and E get polled, once per
                        // tick.
                        if (currentPed.Position.DistanceTo(Game.Player.Character.Position) < 2f)
                        {
                            if (pedestrianStates.TryGetValue(currentPed, out PedState state) && state == PedState.Available)
                            {
                                UI.ShowSubtitle("~w~Press ~y~E ~w~to sell the equipped weapon");
                                // If no weapon is equipped the state stays Available, so the
                                // prompt and check repeat on later ticks.
                                if (Game.IsKeyPressed(Keys.E))
                                {
                                    dealMade = true;

                                    if (Game.Player.Character != null && Game.Player.Character.Weapons.Current != null)
                                    {

                                        uint currentWeaponHash = (uint)Game.Player.Character.Weapons.Current.Hash;
                                        // One fixed hash is treated as having no weapon equipped
                                        // and routes to the "Equip a weapon first" branch.
                                        if (currentWeaponHash != 2725352035)
                                        {
                                            // Price is looked up before the weapon is removed.
                                            // Example: 3750 gives a decrease of 375 and a payout
                                            // of 3375. The int cast truncates, so 355 gives 35.5,
                                            // then 35, then 320.
                                            int weaponPrice = GetWeaponPrice(currentWeaponHash);
                                            Function.Call(Hash.REMOVE_WEAPON_FROM_PED, Game.Player.Character.Handle, currentWeaponHash);

                                            // Calculate the price after 10% decrease
                                            int priceDecrease = (int)(0.1f * weaponPrice);
                                            // Add the decreased price to the player's money
                                            Game.Player.Money += weaponPrice - priceDecrease;

                                            pedBlip?.Remove();
                                            // Clearing tasks first drops the waiting scenario so
                                            // the client walks away after the sale.
                                            currentPed.Task.ClearAll();
                                            currentPed.Task.WanderAround();
                                            // Sold takes the client out of every Available-only
                                            // check, so the sale cannot repeat while E is held.
                                            pedestrianStates[currentPed] = PedState.Sold;
                                            UI.Notify("~w~Sold the weapon for ~y~10% ~w~off the original price");
                                        }
                                        else
                                        {
                                            UI.Notify("Equip a weapon first");
                                            // Puts the client back into its waiting scenario after
                                            // the failed attempt.
                                            currentPed.Task.StartScenario("WORLD_HUMAN_STAND_IMPATIENT");

                                        }
                                    }
                                    dealMade = false;
                                }
                            }
                        }
                        // Death is noted only while Available, so a client killed after a sale
                        // keeps its Sold state.
                        if (currentPed != null && !currentPed.IsAlive && pedestrianStates[currentPed] == PedState.Available)
                        {
                            pedestrianStates[currentPed] = PedState.Dead;
                            pedBlip?.Remove();
                            UI.Notify("~o~Client ~w~is ~r~dead");
                        }
                    }
                }

                _iFruit.Update();
            }
        }
        private void onKeyDown(object sender, KeyEventArgs e)
        {

        }

        /// <summary>
        /// Tilde opens a text box of up to 100 characters. The input is trimmed, lower-cased and
        /// compared against each command in turn; each command has its own if, and at most one can
        /// match.
        /// </summary>
        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Oemtilde)
            {
                string userInput = Game.GetUserInput(100);
                if (userInput.Trim().ToLower() == "dpcancel")
                {
                    if (currentPed != null)
                    {
                        // Deletes the client and marks it Dead but leaves currentPed set, so the
                        // next call goes through ContactAnswered's else branch and spawns a new
                        // one.
                        currentPed.Delete();
                        pedBlip?.Remove();
                        pedestrianStates[currentPed] = PedState.Dead;
                    }
                }
                if (userInput.Trim().ToLower() == "dpcancel-info")
                {
                    UI.Notify("~g~This command cancels the current deal (in case you cant reach the client or you just want to cancel it)");
                }


                if (userInput.Trim().ToLower() == "dpdisable")
                {
                    isScriptEnabled = false;
                    UI.Notify("~y~DaPlug ~w~Script ~r~Disabled");
                }
                if (userInput.Trim().ToLower() == "dpdisable-info")
                {
                    UI.Notify("~g~This command disables the script");
                }
                if (userInput.Trim().ToLower() == "dpenable")
                {
                    isScriptEnabled = true;
                    UI.Notify("~y~DaPlug ~w~Script ~g~Enabled");
                }
                if (userInput.Trim().ToLower() == "dpenable-info")
                {
                    UI.Notify("~g~This command enables the script");
                }



                // The null-conditional means nothing happens when the player is on foot.
                if (userInput.Trim().ToLower() == "dpfixcar")
                {
                    Game.Player.Character.CurrentVehicle?.Repair();
                }
                if (userInput.Trim().ToLower() == "dpfixcar-info")
                {
                    UI.Notify("~g~This command repairs/fixes the car you are currently driving");
                }



                if (userInput.Trim().ToLower() == "dpcar")
                {
                    SpawnUbermachtSentinel();
                }
                if (userInput.Trim().ToLower() == "dpcar-info")
                {
                    UI.Notify("~g~This command spawns a black car for you to drive");
                }
                if (userInput.Trim().ToLower() == "!dpcar")
                {
                    // Only resets the flag, so the next dpcar spawns another car; cars already
                    // spawned stay in the world.
                    dpcarSpawned = false;
                }
                if (userInput.Trim().ToLower() == "!dpcar-info")
                {
                    UI.Notify("~g~This command lets you spawn your black car again when using ~y~dpcar");
                }



                if (userInput.Trim().ToLower() == "dpnetwork")
                {
                    UI.Notify("~y~The Clients Network looks for people near you that are ready for a deal and gets you in touch with them. If no people found, the call will be closed");
                }
                if (userInput.Trim().ToLower() == "dpnetwork-info")
                {
                    UI.Notify("~g~This command tells you what the Clients Network does");
                }

                if (userInput.Trim().ToLower() == "dphelp")
                {
                    UI.Notify("~g~All available commands for DaPlug Script: ~w~dpenable,dpdisable,dpcancel,dpcar,!dpcar,dpfixcar,dphelp,dpnetwork (if you want to see what each command does, add -info at the end of each command");
                }
                if (userInput.Trim().ToLower() == "dphelp-info")
                {
                    UI.Notify("~g~This command shows the list of all available commands for DaPlug script");
                }

            }
        }



        /// <summary>
        /// Spawns a SENTINEL at the player's own position and heading, painted black with full tint
        /// and turbo, plus one fixed mod slot set through the native. It runs once until !dpcar
        /// resets dpcarSpawned.
        /// </summary>
        private void SpawnUbermachtSentinel()
        {
            if (!dpcarSpawned)
            {
                Vector3 spawnPosition = Game.Player.Character.Position;

                float spawnHeading = Game.Player.Character.Heading;

                Vehicle ubermachtSentinel = World.CreateVehicle("SENTINEL", spawnPosition, spawnHeading);
                ubermachtSentinel.PrimaryColor = VehicleColor.MetallicBlack;
                ubermachtSentinel.WindowTint = VehicleWindowTint.PureBlack;
                ubermachtSentinel.ToggleMod(VehicleToggleMod.Turbo, true);

                Function.Call(Hash.SET_VEHICLE_MOD, ubermachtSentinel.Handle, 20, 1, true);

                dpcarSpawned = true;

            }
            else
            {
                UI.Notify("Car already spawned." + "To get your car back, write ~y~!dpcar" + " to be able to spawn the car again");
            }
        }
        /// <summary>
        /// Maps the equipped weapon's unsigned hash to a base price; any hash not listed falls back
        /// to 1000. onTick pays 90% of this value.
        /// </summary>
        private int GetWeaponPrice(uint weaponHash)
        {
            switch (weaponHash)
            {
                case 453432689: return 350;
                case 1593441988: return 600;
                case 3523564046: return 3750;
                case 2578377531: return 4000;
                case 584646201: return 1000;
                case 3675956304: return 6250;
                case 727643628: return 600;
                case 2578778090: return 100;
                case 3713923289: return 8900;
                case 3220176749: return 1400;
                case 2210333304: return 2100;
                case 100416529: return 5000;
                case 487013001: return 550;
                case 736523883: return 1300;
                case 324215364: return 850;
                case 3218215474: return 2750;
                case 3696079510: return 4350;
                case 3638508604: return 7500;
                case 2017895192: return 300;
                case 984333226: return 13550;
                case 205991906: return 9500;
                case 2634544996: return 3000;
                case 2982836145: return 10000;
                case 3173288789: return 850;
                case 2132975508: return 1250;
                case 2726580491: return 8000;
                case 171789620: return 7500;
                case 3219281620: return 2500;
                default: return 1000; // Default value for unrecognized hash
            }
        }
      

        /// <summary>
        /// Acts only when the player is alive with no wanted level. It spawns a client if none
        /// exists yet, or if the last one is Unavailable, Dead or Sold; an Available client gets
        /// "not available" instead. The phone closes after 2000 ms in every case, including when no
        /// spawn point is found.
        /// </summary>
        private void ContactAnswered(iFruitContact contact)
        {
            if (Game.Player.Character.IsAlive && Game.Player.WantedLevel == 0)
            {
                if (currentPed == null)
                {
                    // Searches a ring 30 to 600 units from the player; Vector3.Zero back means all
                    // attempts failed.
                    Vector3 spawnPosition = GetRandomPedestrianSpawnPosition(Game.Player.Character.Position, 30f, 600f);

                    if (spawnPosition != Vector3.Zero)
                    {
                        PedHash pedHash = GetRandomPedestrianHash();
                        currentPed = World.CreatePed(pedHash, spawnPosition);

                        if (currentPed != null)
                        {
                            pedBlip = currentPed.AddBlip();
                            pedBlip.Sprite = BlipSprite.Friend;
                            // Sets the blip sprite, color and label shown for the client on the
                            // map.
                            pedBlip.Color = (BlipColor)51;
                            pedBlip.Name = "Client";

                            currentPed.Task.ClearAll();
                            currentPed.Task.StartScenario("WORLD_HUMAN_STAND_IMPATIENT");

                            // Registering Available here is what starts onTick tracking this
                            // client.
                            pedestrianStates[currentPed] = PedState.Available;
                            UI.Notify("~o~Client: ~w~yo i sent u a location go meet me there");
                        }
                    }
                }
                else
                {

                    // TryGetValue keeps this from throwing if currentPed has no entry; in that
                    // case it falls through to the "not available" message.
                    if (pedestrianStates.TryGetValue(currentPed, out PedState existingPedState) && (existingPedState == PedState.Unavailable || existingPedState == PedState.Dead || existingPedState == PedState.Sold))
                    {
                        Vector3 spawnPosition = GetRandomPedestrianSpawnPosition(Game.Player.Character.Position, 30f, 600f);
                        if (spawnPosition != Vector3.Zero)
                        {
                            PedHash pedHash = GetRandomPedestrianHash();
                            currentPed = World.CreatePed(pedHash, spawnPosition);

                            if (currentPed != null)
                            {
                                pedBlip = currentPed.AddBlip();
                                pedBlip.Sprite = BlipSprite.Friend;
                                pedBlip.Color = (BlipColor)51;
                                pedBlip.Name = "Client";

                                currentPed.Task.ClearAll();
                                currentPed.Task.StartScenario("WORLD_HUMAN_STAND_IMPATIENT");

                                pedestrianStates[currentPed] = PedState.Available;
                                UI.Notify("~o~Client: ~w~yo i sent u a location go meet me there");
                            }
                        }
                    }
                    else
                    {

                        UI.Notify("~w~Called ~o~client ~w~is not available"); 
                    }
                }
            }
            _iFruit.Close(2000);
        }

        /// <summary>
        /// Makes up to 10 attempts, each taking a uniform distance in [minDistance, maxDistance)
        /// and a uniform angle, then snapping to ground height. For example, NextDouble 0.5 with 30
        /// and 600 gives 30 + 0.5 × 570 = 315 units. A point is kept only if
        /// IsPositionSuitableForPedestrian passes, it lies within 30 units vertically of the
        /// center, its Z is above 0, and the area native reports false. Otherwise Vector3.Zero is
        /// returned.
        /// </summary>
        private Vector3 GetRandomPedestrianSpawnPosition(Vector3 center, float minDistance, float maxDistance)
        {


            Random random = new Random();

            for (int i = 0; i < 10; i++)
            {
                // NextDouble is in [0, 1), so the distance can reach minDistance but stays just
                // under maxDistance.
                float distance = (float)random.NextDouble() * (maxDistance - minDistance) + minDistance;
                float angle = (float)random.NextDouble() * 2f * (float)Math.PI;

                float x = center.X + distance * (float)Math.Cos(angle);
                float y = center.Y + distance * (float)Math.Sin(angle);

                // Queries ground height from the player's Z, so the 30-unit vertical check below
                // filters points well above or below the player.
                float groundHeight = World.GetGroundHeight(new Vector3(x, y, center.Z));
                Vector3 potentialSpawnPosition = new Vector3(x, y, groundHeight);


                if (IsPositionSuitableForPedestrian(potentialSpawnPosition, center)
                    && Math.Abs(potentialSpawnPosition.Z - center.Z) < 30f && potentialSpawnPosition.Z > 0f)
                {


                    // Rejects points the native reports inside the fixed area passed here.
                    if (!Function.Call<bool>(Hash.IS_POINT_IN_ANGLED_AREA, potentialSpawnPosition.X, potentialSpawnPosition.Y, potentialSpawnPosition.Z,
                        -30f, -30f, 30f, 30f,
                        0, 1))
                    {
                        return potentialSpawnPosition;
                    }
                }
            }
            return Vector3.Zero;
        }

        /// <summary>
        /// A point qualifies only when it is not on a road, the hashed native returns false for it,
        /// and it is more than 10 units from the center; all three must hold.
        /// </summary>
        private bool IsPositionSuitableForPedestrian(Vector3 position, Vector3 center)
        {
            bool isNotOnRoad = !Function.Call<bool>(Hash.IS_POINT_ON_ROAD, position.X, position.Y, position.Z, 0);
            bool isNotVehicle = !Function.Call<bool>((Hash)14965638415315453347UL, position.X, position.Y, position.Z);
            bool isNotTooClose = Vector3.Distance(position, center) > 10f;

            return isNotOnRoad && isNotVehicle && isNotTooClose;
        }

        /// <summary>
        /// Rejection sampling: draws random PedHash values until one is not classed as a cop, and
        /// returns the first that passes.
        /// </summary>
        private PedHash GetRandomPedestrianHash()
        {
            Random random = new Random();
            PedHash pedHash;
            do
            {
                pedHash = pedestrianHashes[random.Next(pedestrianHashes.Length)];
            } while (IsCopPedHash(pedHash));
            return pedHash;
        }

        /// <summary>
        /// Lower-cases the enum name and treats any name containing "cop" as a cop model.
        /// </summary>
        private bool IsCopPedHash(PedHash hash)
        {
            string hashString = hash.ToString().ToLower();
            if (hashString.Contains("cop"))
                return true;
            if (hashString.Contains("snowcop"))
                return true;

            return false;
        }
    }
}
