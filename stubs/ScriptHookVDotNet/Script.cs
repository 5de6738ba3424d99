// Stand-in for the script host (ScriptHookVDotNet v2): the Script base class and the host's loader,
// which creates the scripts of an assembly and runs one game frame for each key name read from
// standard input.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace GTA
{
    public abstract class Script
    {
        public event EventHandler Tick;
        public event KeyEventHandler KeyDown;

        // The game goes on while a script waits: an arrest in progress ends.
        public static void Wait(int ms) => Game.Player.IsBeingArrested = false;

        internal void RaiseKeyDown(KeyEventArgs e) => KeyDown?.Invoke(this, e);
        internal void RaiseTick() => Tick?.Invoke(this, EventArgs.Empty);
    }

    public static class Host
    {
        static List<Script> scripts = new List<Script>();

        public static void Start(Assembly assembly)
        {
            Game.Reset();
            scripts = assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Script)) && !t.IsAbstract)
                .Select(t => (Script)Activator.CreateInstance(t)).ToList();
        }

        public static void Frame(Keys key)
        {
            Game.Pressed = key;
            // KeyDown is raised on every frame, with Keys.None on a frame that presses nothing,
            // whereas the script host raises it only when a key goes down.
            scripts.ForEach(s => s.RaiseKeyDown(new KeyEventArgs(key)));
            scripts.ForEach(s => s.RaiseTick());
            Game.Pressed = Keys.None;
        }

        static string State()
        {
            Player player = Game.Player;
            Ped ped = player.Character;
            Weapon weapon = ped.Weapons.Current;
            Vehicle vehicle = ped.CurrentVehicle;
            return $"model {ped.Model.Name} | health {ped.Health}/{ped.MaxHealth} | wanted {player.WantedLevel}"
                + $" | invincible {player.IsInvincible} | visible {ped.IsVisible} | windscreen {ped.CanFlyThroughWindscreen}"
                + $" | blood {ped.IsBloody} | weapon {weapon.Hash} ({weapon.Components.Count} components, infinite ammo"
                + $" {weapon.InfiniteAmmo}, infinite clip {weapon.InfiniteAmmoClip}) | weapons {string.Join(",", ped.Weapons.Held)}"
                + " | vehicle " + (vehicle == null ? "none" : $"{vehicle.Model.Name} {ped.SeatIndex} {vehicle.Health}/{vehicle.MaxHealth}");
        }

        static void Main(string[] args)
        {
            Start(Assembly.LoadFrom(args[0]));
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (!Enum.TryParse(line.Trim(), true, out Keys key))
                {
                    Console.WriteLine($"Unknown key: {line}");
                    continue;
                }
                Frame(key);
                Console.WriteLine(State());
            }
        }
    }
}
