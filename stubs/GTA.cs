// A plain stand-in for GTA V as ScriptHookVDotNet's v2 API shows it to a script. Neither can run or be
// had here, so this keeps a small static world (flat dry ground, no roads) holding only what DaPlug calls.
// Frame, World.Reset, World.Entities and the setters the host uses are the stand-in's own.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GTA.Math;
using GTA.Native;

namespace GTA
{
    public enum PedHash : uint { Franklin, Business01AMY, Hipster01AMY, Beach01AFY, Cop01SMY, Snowcop01SMM }
    public enum WeaponHash : uint { Unarmed = 2725352035 }
    public enum BlipSprite { Friend }
    public enum BlipColor { }
    public enum VehicleColor { MetallicBlack = 0 }
    public enum VehicleWindowTint { PureBlack = 1 }
    public enum VehicleToggleMod { Turbo = 18 }

    public class Script
    {
        public event EventHandler Tick;
        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;
        public int Interval { get; set; }

        public void Frame(int ms, Keys key = Keys.None)
        {
            Game.GameTime += ms;
            if (key != Keys.None)
            {
                Game.held = key;
                KeyDown?.Invoke(this, new KeyEventArgs(key));
            }
            Tick?.Invoke(this, EventArgs.Empty);
            if (key != Keys.None)
            {
                Game.held = Keys.None;
                KeyUp?.Invoke(this, new KeyEventArgs(key));
            }
        }
    }

    public static class UI
    {
        internal static string lastSubtitle;

        public static void Notify(string message)
        {
            Console.WriteLine("notify: " + message);
        }

        public static void ShowSubtitle(string message)
        {
            if (message != lastSubtitle)
            {
                Console.WriteLine("subtitle: " + message);
            }
            lastSubtitle = message;
        }
    }

    public static class Game
    {
        internal static Keys held;

        public static Player Player { get; internal set; }
        public static int GameTime { get; internal set; }

        /// <summary>
        /// True only for the key that Frame passes, while its KeyDown and Tick run;
        /// ScriptHookVDotNet reports the keyboard's real state.
        /// </summary>
        public static bool IsKeyPressed(Keys key)
        {
            return key == held;
        }

        /// <summary>
        /// Ignores maxLength and returns the next line of Console.In, or an empty string at its
        /// end, where ScriptHookVDotNet opens the on-screen keyboard.
        /// </summary>
        public static string GetUserInput(int maxLength)
        {
            return Console.In.ReadLine() ?? "";
        }
    }

    public class Player
    {
        public Ped Character { get; set; }
        public int Money { get; set; }
        public int WantedLevel { get; set; }
    }

    public class Entity
    {
        private bool deleted;

        public Entity(Vector3 position, int health)
        {
            Position = position;
            Health = health;
            Handle = World.Entities.Count + 1;
            World.Entities.Add(this);
        }

        public int Handle { get; }
        public Vector3 Position { get; set; }
        public float Heading { get; set; }
        public int Health { get; set; }
        public bool IsAlive => Health > 0;
        public Blip CurrentBlip { get; internal set; }

        public bool Exists()
        {
            return !deleted;
        }

        /// <summary>
        /// Only marks the entity as gone; it stays in World.Entities, where the game would remove
        /// it.
        /// </summary>
        public void Delete()
        {
            deleted = true;
        }

        public Blip AddBlip()
        {
            CurrentBlip = new Blip(this);
            return CurrentBlip;
        }
    }

    public class Ped : Entity
    {
        public Ped(PedHash model, Vector3 position) : base(position, 200)
        {
            Model = model;
        }

        public PedHash Model { get; }
        public Tasks Task { get; } = new Tasks();
        public WeaponCollection Weapons { get; } = new WeaponCollection();
        public Vehicle CurrentVehicle { get; set; }
    }

    public class Vehicle : Entity
    {
        public Vehicle(string model, Vector3 position) : base(position, 1000)
        {
            Model = model;
        }

        public string Model { get; }
        public VehicleColor PrimaryColor { get; set; }
        public VehicleWindowTint WindowTint { get; set; }
        public Dictionary<int, int> Mods { get; } = new Dictionary<int, int>();

        public void ToggleMod(VehicleToggleMod mod, bool on)
        {
            Mods[(int)mod] = on ? 1 : 0;
        }

        public void Repair()
        {
            Health = 1000;
        }
    }

    public class Blip
    {
        private readonly Entity entity;

        internal Blip(Entity entity)
        {
            this.entity = entity;
        }

        public BlipSprite Sprite { get; set; }
        public BlipColor Color { get; set; }
        public string Name { get; set; }

        public void Remove()
        {
            entity.CurrentBlip = null;
        }
    }

    public class Tasks
    {
        public string Activity { get; private set; }

        public void ClearAll()
        {
            Activity = null;
        }

        public void WanderAround()
        {
            Activity = "wandering";
        }

        public void StartScenario(string name)
        {
            Activity = name;
        }
    }

    public class WeaponCollection
    {
        public Weapon Current { get; } = new Weapon();
    }

    public class Weapon
    {
        public WeaponHash Hash { get; set; } = WeaponHash.Unarmed;
    }

    public static class World
    {
        public const float Ground = 20f;

        public static List<Entity> Entities { get; } = new List<Entity>();

        public static void Reset()
        {
            Entities.Clear();
            Game.GameTime = 0;
            Game.held = Keys.None;
            UI.lastSubtitle = null;
            Game.Player = new Player { Character = new Ped(PedHash.Franklin, new Vector3(0f, 0f, Ground)) };
        }

        public static Ped CreatePed(PedHash model, Vector3 position)
        {
            return new Ped(model, position);
        }

        public static Vehicle CreateVehicle(string model, Vector3 position, float heading)
        {
            return new Vehicle(model, position) { Heading = heading };
        }

        /// <summary>
        /// Always the fixed ground height, where the game returns the terrain height under the
        /// position.
        /// </summary>
        public static float GetGroundHeight(Vector3 position)
        {
            return Ground;
        }
    }
}

namespace GTA.Math
{
    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3 Zero => new Vector3();

        public float DistanceTo(Vector3 other)
        {
            return Distance(this, other);
        }

        public static float Distance(Vector3 a, Vector3 b)
        {
            return (float)System.Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y) + (a.Z - b.Z) * (a.Z - b.Z));
        }

        public static bool operator ==(Vector3 a, Vector3 b)
        {
            return a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        }

        public static bool operator !=(Vector3 a, Vector3 b)
        {
            return !(a == b);
        }
    }
}

namespace GTA.Native
{
    public enum Hash : ulong { REMOVE_WEAPON_FROM_PED, SET_VEHICLE_MOD, IS_POINT_ON_ROAD, IS_POINT_IN_ANGLED_AREA }

    public static class Function
    {
        public static void Call(Hash hash, params object[] arguments)
        {
            Call<object>(hash, arguments);
        }

        /// <summary>
        /// Only these two hashes have an effect, and both take argument 0 as a handle, which here
        /// is the list index plus one; any other hash, such as IS_POINT_ON_ROAD, returns default,
        /// so a bool result is always false, unlike the game's natives.
        /// </summary>
        public static T Call<T>(Hash hash, params object[] arguments)
        {
            if (hash == Hash.REMOVE_WEAPON_FROM_PED && World.Entities[(int)arguments[0] - 1] is Ped ped && ped.Weapons.Current.Hash == (WeaponHash)(uint)arguments[1])
            {
                ped.Weapons.Current.Hash = WeaponHash.Unarmed;
            }
            if (hash == Hash.SET_VEHICLE_MOD && World.Entities[(int)arguments[0] - 1] is Vehicle vehicle)
            {
                vehicle.Mods[(int)arguments[1]] = (int)arguments[2];
            }
            return default(T);
        }
    }
}
