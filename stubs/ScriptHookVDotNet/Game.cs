// Stand-in for the game as the script host (ScriptHookVDotNet v2) shows it: the player, its ped,
// weapons and vehicles are plain state in memory, and a short list of model names stands for the
// game's files.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GTA.Math;

namespace GTA
{
    public enum VehicleHash { Adder = 100, Zentorno, Infernus, Banshee, Police }
    public enum WeaponHash { Unarmed, Pistol, SMG, AssaultRifle, PumpShotgun, SniperRifle }
    public enum WeaponComponent { Suppressor, Flashlight, ExtendedClip, Scope }
    public enum VehicleSeat { Driver = -1 }

    public static class Game
    {
        internal static Keys Pressed;

        public static Player Player { get; private set; }
        public static bool IsLoading { get; set; }

        /// <summary>
        /// Only the one key given to this frame by Host.Frame counts as pressed, unlike the script
        /// host, which reports whether the key is held down.
        /// </summary>
        public static bool IsKeyPressed(Keys key) => Pressed == key;

        /// <summary>
        /// Reads one line from standard input, cut to maxLength characters, instead of showing the
        /// game's on-screen keyboard; once input is used up, it gives an empty string.
        /// </summary>
        public static string GetUserInput(int maxLength)
        {
            string text = Console.ReadLine() ?? "";
            return text.Length > maxLength ? text.Substring(0, maxLength) : text;
        }

        internal static void Reset()
        {
            Entity.All.Clear();
            Model.Loaded.Clear();
            IsLoading = false;
            Player = new Player();
        }
    }

    public struct Model
    {
        static readonly Dictionary<string, int> Files = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            ["player_zero"] = 1, ["player_one"] = 2, ["player_two"] = 3, ["a_m_y_hipster_01"] = 4, ["s_m_y_cop_01"] = 5,
        };
        internal static readonly HashSet<int> Loaded = new HashSet<int>();

        static Model()
        {
            foreach (VehicleHash vehicle in Enum.GetValues(typeof(VehicleHash)))
                Files[vehicle.ToString().ToLowerInvariant()] = (int)vehicle;
        }

        public Model(string name)
        {
            Name = name;
            // Names in the table get their fixed number and any other name gets
            // string.GetHashCode, whereas the script host hashes the name as the game does.
            Hash = Files.TryGetValue(name, out int hash) ? hash : name.GetHashCode();
        }

        internal Model(int hash)
        {
            Hash = hash;
            Name = Files.FirstOrDefault(f => f.Value == hash).Key ?? hash.ToString();
        }

        public static implicit operator Model(string name) => new Model(name);
        public static implicit operator Model(VehicleHash hash) => new Model((int)hash);

        public string Name { get; }
        public int Hash { get; }
        public bool IsInCdImage => Files.ContainsKey(Name);
        public bool IsValid => IsInCdImage;
        public bool IsVehicle => Enum.IsDefined(typeof(VehicleHash), Hash);
        public bool IsLoaded => Loaded.Contains(Hash);

        /// <summary>
        /// The timeout is ignored: a model in the table loads at once and any other never does,
        /// whereas the script host waits up to that time.
        /// </summary>
        public bool Request(int timeout)
        {
            if (IsInCdImage) Loaded.Add(Hash);
            return IsLoaded;
        }

        public void MarkAsNoLongerNeeded() => Loaded.Remove(Hash);
    }

    public sealed class Player
    {
        internal Player()
        {
            Character = new Ped("player_zero") { Position = new Vector3(0f, 0f, 1f) };
        }

        public int Handle => 0;
        public Ped Character { get; private set; }
        public bool IsInvincible { get; set; }
        public int WantedLevel { get; set; }
        public bool IsDead => Character.IsDead;
        public bool IsBeingArrested { get; set; }

        public bool ChangeModel(Model model)
        {
            if (!model.IsInCdImage) return false;
            SetModel(model);
            return true;
        }

        internal void SetModel(Model model)
        {
            Character = new Ped(model) { Position = Character.Position, Heading = Character.Heading };
        }
    }

    public abstract class Entity
    {
        internal static readonly Dictionary<int, Entity> All = new Dictionary<int, Entity>();

        protected Entity(Model model, int health)
        {
            Model = model;
            Health = MaxHealth = health;
            Handle = All.Count + 1;
            All[Handle] = this;
        }

        public Model Model { get; }
        public int Handle { get; }
        public int Health { get; set; }
        public int MaxHealth { get; }
        public Vector3 Position { get; set; }
        public float Heading { get; set; }
        public bool IsVisible { get; set; } = true;
        public bool IsDead => Health <= 0;

        public bool Exists() => All.ContainsKey(Handle);
    }

    public sealed class Ped : Entity
    {
        internal Ped(Model model) : base(model, 200)
        {
            Task = new Tasks(this);
        }

        public bool CanFlyThroughWindscreen { get; set; } = true;
        public bool IsBloody { get; set; }
        public bool HasDefaultComponentVariation { get; internal set; }
        public Vehicle CurrentVehicle { get; internal set; }
        public VehicleSeat SeatIndex { get; internal set; }
        public Tasks Task { get; }
        public WeaponCollection Weapons { get; } = new WeaponCollection();

        public bool IsInVehicle() => CurrentVehicle != null;
        public void ClearBloodDamage() => IsBloody = false;
    }

    public sealed class Tasks
    {
        readonly Ped ped;

        internal Tasks(Ped ped)
        {
            this.ped = ped;
        }

        public void WarpIntoVehicle(Vehicle vehicle, VehicleSeat seat)
        {
            ped.CurrentVehicle = vehicle;
            ped.SeatIndex = seat;
            ped.Position = vehicle.Position;
        }
    }

    public sealed class Vehicle : Entity
    {
        internal Vehicle(Model model) : base(model, 1000)
        {
        }

        public void Repair() => Health = MaxHealth;
        /// <summary>
        /// Sets the height to 0 rather than asking the game for the ground height under the
        /// vehicle.
        /// </summary>
        public void PlaceOnGround() => Position = new Vector3(Position.X, Position.Y, 0f);
    }

    public static class World
    {
        public static Vehicle CreateVehicle(Model model, Vector3 position, float heading)
        {
            if (!model.IsInCdImage || !model.IsVehicle) return null;
            return new Vehicle(model) { Position = position, Heading = heading };
        }
    }

    public sealed class WeaponCollection
    {
        readonly Dictionary<WeaponHash, Weapon> held = new Dictionary<WeaponHash, Weapon>();

        internal WeaponCollection()
        {
            RemoveAll();
        }

        public Weapon Current { get; private set; }
        public IEnumerable<WeaponHash> Held => held.Keys;

        public Weapon this[WeaponHash hash] => held.TryGetValue(hash, out Weapon weapon) ? weapon : new Weapon(hash);

        public Weapon Give(WeaponHash hash, int ammo, bool equipNow, bool isAmmoLoaded)
        {
            if (!held.TryGetValue(hash, out Weapon weapon)) held[hash] = weapon = new Weapon(hash);
            if (equipNow) Current = weapon;
            return weapon;
        }

        public bool Select(WeaponHash hash)
        {
            if (!held.TryGetValue(hash, out Weapon weapon)) return false;
            Current = weapon;
            return true;
        }

        public void Remove(Weapon weapon) => Remove(weapon.Hash);

        public void Remove(WeaponHash hash)
        {
            if (hash == WeaponHash.Unarmed) return;
            held.Remove(hash);
            if (Current.Hash == hash) Current = held[WeaponHash.Unarmed];
        }

        public void RemoveAll()
        {
            held.Clear();
            Give(WeaponHash.Unarmed, 0, true, false);
        }
    }

    public sealed class Weapon
    {
        internal Weapon(WeaponHash hash)
        {
            Hash = hash;
        }

        public WeaponHash Hash { get; }
        public bool InfiniteAmmo { get; set; }
        public bool InfiniteAmmoClip { get; set; }
        public HashSet<WeaponComponent> Components { get; } = new HashSet<WeaponComponent>();

        public void SetComponent(WeaponComponent component, bool on)
        {
            if (on) Components.Add(component);
            else Components.Remove(component);
        }
    }

    public static class UI
    {
        public static void Notify(string message) => Console.WriteLine($"Notification: {message}");
        public static void ShowSubtitle(string message) => Console.WriteLine($"Subtitle: {message}");
    }
}
