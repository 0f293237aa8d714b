/*
 * Drives the Main script from standard input against the stub world, one action per line. After a
 * reset and a first frame, each line is split into an action word and the rest. The action changes
 * the player, the newest other ped, a vehicle or the phone, and then Frame steps the script,
 * giving any pressed key only to the first of those frames. A failed action is printed, and its
 * frames still run.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using iFruitAddon2;

namespace DaPlug
{
    public static class Program
    {
        private const int FrameTime = 50;

        public static void Main()
        {
            World.Reset();
            Ped player = Game.Player.Character;
            Script script = new Main();
            script.Frame(FrameTime);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Splits at the first space only, so 'goto 10 20' gives 'goto' and '10 20'; an
                // empty line gives one empty word and ends in the unknown-action message.
                string[] words = line.Trim().Split(new[] { ' ' }, 2);
                string argument = words.Length > 1 ? words[1] : "";
                // Entities only grows between resets, so this is the newest ped other than the
                // player, dead or deleted ones included, or null, which the client actions turn
                // into a caught exception.
                Ped client = World.Entities.OfType<Ped>().LastOrDefault(p => p != player);
                Keys key = Keys.None;
                int frames = 1;
                try
                {
                    switch (words[0])
                    {
                        case "call":
                            CustomiFruit.Dial(argument);
                            break;
                        case "wait":
                            // Integer division: 'wait 3000' runs 60 frames, while 'wait 30' runs
                            // none.
                            frames = int.Parse(argument) / FrameTime;
                            break;
                        case "goto" when argument == "client":
                            player.Position = new Vector3(client.Position.X + 0.5f, client.Position.Y, client.Position.Z);
                            break;
                        case "goto":
                            string[] xy = argument.Split(' ');
                            player.Position = new Vector3(float.Parse(xy[0]), float.Parse(xy[1]), World.Ground);
                            break;
                        case "weapon":
                            player.Weapons.Current.Hash = (WeaponHash)uint.Parse(argument);
                            break;
                        case "press":
                            key = (Keys)Enum.Parse(typeof(Keys), argument, true);
                            break;
                        // Any line the script reads through Game.GetUserInput during this key
                        // press comes from this same standard input, so that line is not read here
                        // as an action.
                        case "~":
                            key = Keys.Oemtilde;
                            break;
                        case "kill" when argument == "client":
                            client.Health = 0;
                            break;
                        case "wanted":
                            Game.Player.WantedLevel = int.Parse(argument);
                            break;
                        case "enter":
                            player.CurrentVehicle = World.Entities.OfType<Vehicle>().Last();
                            break;
                        case "crash":
                            player.CurrentVehicle.Health -= 400;
                            break;
                        case "look":
                            Look(player);
                            break;
                        default:
                            Console.WriteLine("unknown action: " + line);
                            break;
                    }
                }
                catch (Exception exception)
                {
                    // When parsing fails, key stays None and frames stays 1, so one plain frame
                    // still runs.
                    Console.WriteLine("cannot " + line + ": " + exception.Message);
                }
                for (int frame = 0; frame < frames; frame++)
                {
                    script.Frame(FrameTime, frame == 0 ? key : Keys.None);
                }
            }
        }

        private static void Look(Ped player)
        {
            Console.WriteLine("player at " + Where(player.Position) + ", money " + Game.Player.Money + ", weapon " + player.Weapons.Current.Hash
                + ", wanted " + Game.Player.WantedLevel + ", vehicle " + (player.CurrentVehicle?.Handle.ToString() ?? "none"));
            foreach (Ped ped in World.Entities.OfType<Ped>().Where(p => p != player))
            {
                Console.WriteLine("ped " + ped.Handle + " " + ped.Model + " at " + Where(ped.Position) + ", " + (ped.IsAlive ? "alive" : "dead")
                    + (ped.Exists() ? "" : ", deleted") + ", blip " + (ped.CurrentBlip?.Name ?? "none") + ", doing " + (ped.Task.Activity ?? "nothing"));
            }
            foreach (Vehicle vehicle in World.Entities.OfType<Vehicle>())
            {
                // 1000 is the health every stub vehicle starts with and Repair restores.
                Console.WriteLine("vehicle " + vehicle.Handle + " " + vehicle.Model + " at " + Where(vehicle.Position) + ", " + vehicle.PrimaryColor + ", "
                    + vehicle.WindowTint + " windows, mods " + string.Join(" ", vehicle.Mods.Select(mod => mod.Key + "=" + mod.Value))
                    + ", " + (vehicle.Health < 1000 ? "damaged" : "whole"));
            }
        }

        private static string Where(Vector3 position)
        {
            // Rounded to one decimal, with no decimal shown when it is zero, so 12.345 gives 12.3
            // and 20 gives 20, using the current culture's separator.
            return position.X.ToString("0.#") + " " + position.Y.ToString("0.#") + " " + position.Z.ToString("0.#");
        }
    }
}
