/*
 * Runs the script's assembly, the one that holds Main, through the stub host. Each test starts the
 * host in its own temporary working folder, optionally after writing scripts/trainee.ini and
 * queuing lines of typed input, then presses keys one frame at a time and checks the game state or
 * the console text captured from menus and messages. The constructor moves the working folder and
 * standard output, and Dispose puts them back. Because these and the game's static state are
 * shared by the whole process, the assembly attribute turns off parallel tests. The key constants
 * spell routes through the menus from the open key.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using GTA;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Trainee.Tests
{
    public sealed class ScriptTests : IDisposable
    {
        /// <summary>
        /// Relative, so it lands inside the test's temporary folder once the constructor makes that
        /// folder the working directory.
        /// </summary>
        const string Ini = "scripts/trainee.ini";
        /// <summary>
        /// Each route opens the menu with the default key NumPad0, moves the cursor and enters
        /// submenus; Health, for example, enters the first main item, Player Options, and then that
        /// submenu's first item.
        /// </summary>
        const string Health = "NumPad0 Return Return", ModelMenu = "NumPad0 Return Down Return", Wanted = "NumPad0 Return Down Down Return";
        const string Getting = "NumPad0 Down Return Return", Ammo = "NumPad0 Down Return Down Return", Removing = "NumPad0 Down Return Down Down Return";
        /// <summary>
        /// Options presses Up on the first main item: with four items the cursor wraps from 0 to (0
        /// + 4 - 1) % 4 = 3, the last main item.
        /// </summary>
        const string Spawning = "NumPad0 Down Down Return Return", Current = "NumPad0 Down Down Return Down Return", Options = "NumPad0 Up Return";
        /// <summary>
        /// Base of the add-on ped list path built in WithAddonList.
        /// </summary>
        static readonly string Documents = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        /// <summary>
        /// Four, one per WeaponComponent member; weapons given by the menu are expected to carry
        /// all of them.
        /// </summary>
        static readonly int AllComponents = Enum.GetValues(typeof(WeaponComponent)).Length;

        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own random folder and
        /// settings file.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly string startFolder = Environment.CurrentDirectory;
        /// <summary>
        /// Kept so Dispose can restore the real console after the constructor and Start redirect
        /// it.
        /// </summary>
        readonly TextReader stdin = Console.In;
        readonly TextWriter stdout = Console.Out;
        /// <summary>
        /// Collects everything the stubs print: menus drawn by NativeUI, notifications, subtitles
        /// and shards.
        /// </summary>
        readonly StringWriter output = new StringWriter();

        public ScriptTests()
        {
            Directory.CreateDirectory(folder);
            // Relative paths such as Ini now resolve inside the temporary folder.
            Environment.CurrentDirectory = folder;
            Console.SetOut(output);
        }

        public void Dispose()
        {
            Console.SetIn(stdin);
            Console.SetOut(stdout);
            // The working directory is moved back first, so the folder being deleted is not the
            // process's current directory.
            Environment.CurrentDirectory = startFolder;
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Read through Game.Player on every use, because ChangeModel and the SET_PLAYER_MODEL
        /// native replace Character with a new Ped, so a Ped kept from before a model change would
        /// be stale.
        /// </summary>
        static Player Player => Game.Player;
        static Ped Ped => Game.Player.Character;

        /// <summary>
        /// Host.Start resets the game and creates the scripts, so anything set on Player or Ped
        /// must come after it. When ini is null, no file is written and a file from an earlier
        /// Start in the same test stays. Each line of typed answers one Game.GetUserInput call.
        /// </summary>
        void Start(string ini = null, string typed = "")
        {
            if (ini != null)
            {
                Directory.CreateDirectory("scripts");
                File.WriteAllText(Ini, ini);
            }
            Console.SetIn(new StringReader(typed));
            Host.Start(typeof(Main).Assembly);
        }

        /// <summary>
        /// Returns only the text printed during these frames; each space-separated name is one
        /// frame and must match a Keys member exactly, because Enum.Parse is called here without
        /// ignoring case.
        /// </summary>
        string Press(string keys)
        {
            output.GetStringBuilder().Clear();
            foreach (string key in keys.Split(' ')) Host.Frame((Keys)Enum.Parse(typeof(Keys), key));
            return output.ToString();
        }

        [Fact]
        public void OpenKeyTogglesTheMenuFromItsFirstItemButNotWhileLoading()
        {
            Start();
            string menu = Press("NumPad0");
            // A title line plus four items; the empty piece after the final newline is not
            // counted.
            Assert.Equal(5, menu.Split('\n').Count(l => l != ""));
            Assert.Contains("> Player Options >", menu);
            Assert.Contains("  Trainee Options >", menu);
            Press("Down");
            // The open key closes the menu even though the cursor has moved, and opening it again
            // puts the cursor back on the first item.
            Assert.Equal("", Press("NumPad0"));
            Assert.Contains("> Player Options >", Press("NumPad0"));
            Press("NumPad0");
            // While the game is loading, the open key does nothing.
            Game.IsLoading = true;
            Assert.Equal("", Press("NumPad0"));
        }

        [Fact]
        public void OpenKeyComesFromTheIniFile()
        {
            Start("[Keys]\nOpen=F5\n");
            // The ini's Open key replaces NumPad0.
            Assert.Equal("", Press("NumPad0"));
            Assert.Contains("Player Options", Press("F5"));
        }

        [Fact]
        public void InvincibleIsHeldOnEveryFrame()
        {
            Start();
            Press(Health + " Return");
            // Cleared behind the script's back; one idle frame is enough for its tick to set it
            // again.
            Player.IsInvincible = false;
            Press("None");
            Assert.True(Player.IsInvincible);
        }

        [Fact]
        public void ResetHealthRestoresMaxHealth()
        {
            Start();
            Ped.Health = 50;
            Press(Health + " Down Return");
            Assert.Equal(Ped.MaxHealth, Ped.Health);
        }

        [Fact]
        public void InvisibleHidesThePed()
        {
            Start();
            Press(ModelMenu + " Down Return");
            Assert.False(Ped.IsVisible);
        }

        [Fact]
        public void WindscreenCheckboxSetsThePed()
        {
            Start();
            Press(ModelMenu + " Down Down Return");
            Assert.False(Ped.CanFlyThroughWindscreen);
        }

        [Fact]
        public void CleanPlayerModelClearsBlood()
        {
            Start();
            Ped.IsBloody = true;
            Press(ModelMenu + " Down Down Down Return");
            Assert.False(Ped.IsBloody);
        }

        [Fact]
        public void ResetPlayerModelGoesBackToPlayerZero()
        {
            Start();
            Player.ChangeModel("player_one");
            // Up wraps to the last item of the model submenu.
            Press(ModelMenu + " Up Return");
            Assert.Equal("player_zero", Ped.Model.Name);
        }

        [Fact]
        public void ModelNameChangesToATypedNameAndIgnoresAnEmptyOne()
        {
            // Two typed lines: the first Return on the name item reads player_one, and the second
            // reads an empty line, so the model stays.
            Start(typed: "player_one\n\n");
            Press(ModelMenu + " Return Down Return");
            Assert.Equal("player_one", Ped.Model.Name);
            Press("Return");
            Assert.Equal("player_one", Ped.Model.Name);
        }

        // The script's path, read as XmlDocument.Load reads it; a folder made here is removed after the test.
        static void WithAddonList(string xml, Action test)
        {
            string file = new XmlUrlResolver().ResolveUri(null, Documents + @"\Rockstar Games\GTA V\UserMods\ap_m.xml").LocalPath;
            string top = Path.Combine(Documents, "Rockstar Games");
            // If the test creates the Rockstar Games folder, it removes the whole tree afterwards;
            // if the folder was already there, only the list file is deleted and the rest is left
            // alone.
            bool made = !Directory.Exists(top);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, xml);
            // The finally block cleans up even when an assertion inside the test fails.
            try
            {
                test();
            }
            finally
            {
                if (made) Directory.Delete(top, true);
                else File.Delete(file);
            }
        }

        [Fact]
        public void AddonPedsListsTheFileAndChangesToKnownNames()
        {
            WithAddonList("<CPedModelInfo__InitDataList><InitDatas><Item><Name>player_two</Name></Item>"
                + "<Item><Name>nobody</Name></Item></InitDatas></CPedModelInfo__InitDataList>", () =>
            {
                // Enabled=true makes the script read the list as it starts, so the file must exist
                // before Start.
                Start("[AddonPeds]\nEnabled=true\n");
                // player_two is a name the game stub knows and nobody is not; the cursor sits on
                // the first entry, so nobody is shown unselected.
                Assert.Contains("  nobody", Press(ModelMenu + " Return Return"));
                Press("Return");
                Assert.Equal("player_two", Ped.Model.Name);
                // Choosing a listed ped also applies its default component variation through the
                // native call.
                Assert.True(Ped.HasDefaultComponentVariation);
                // Down Return tries the unknown name, which prints a message and leaves the model
                // as it was.
                Assert.Contains("(nobody) was not found on peds.rpf", Press("Down Return"));
                Assert.Equal("player_two", Ped.Model.Name);
            });
        }

        [Fact]
        public void AddonPedsReportsAListThatCannotBeRead()
        {
            WithAddonList("<broken", () =>
            {
                Start("[AddonPeds]\nEnabled=true\n");
                // The message is printed while Start runs, so the whole captured output is read
                // rather than a Press result.
                Assert.Contains("Could not read AddonPeds XML list.", output.ToString());
            });
        }

        [Fact]
        public void NeverWantedClearsTheLevelEachFrame()
        {
            Start();
            Press(Wanted + " Return");
            Player.WantedLevel = 3;
            Press("None");
            Assert.Equal(0, Player.WantedLevel);
        }

        [Fact]
        public void SetWantedLevelSetsTheLevelAndFollowsTheGame()
        {
            Start();
            // Down reaches the wanted level list, and each Right adds one to its index: 0, then 1,
            // then 2.
            Press(Wanted + " Down Right Right");
            Assert.Equal(2, Player.WantedLevel);
            Player.WantedLevel = 4;
            // The game's own level, set to 4 here, shows in the list after idle frames, so the
            // list follows the game.
            Assert.Contains("> Set Wanted Level< 4 >", Press("None None"));
        }

        [Fact]
        public void ResetWantedLevelClearsIt()
        {
            Start();
            Player.WantedLevel = 3;
            Press(Wanted + " Down Down Return");
            Assert.Equal(0, Player.WantedLevel);
        }

        [Fact]
        public void GetWeaponSkipsUnarmedAndAppliesEveryComponent()
        {
            Start();
            Press(Getting + " Down Return");
            Assert.Equal(WeaponHash.Pistol, Ped.Weapons.Current.Hash);
            // Pistol is the first WeaponHash after Unarmed.
            Assert.Equal(AllComponents, Ped.Weapons.Current.Components.Count);
        }

        [Fact]
        public void GetAllWeaponsGivesEveryWeaponWithEveryComponent()
        {
            Start();
            Press(Getting + " Down Down Return");
            // Six weapons, Unarmed included, each with all four components.
            Assert.Equal(Enum.GetValues(typeof(WeaponHash)).Length, Ped.Weapons.Held.Count());
            Assert.All(Ped.Weapons.Held, h => Assert.Equal(AllComponents, Ped.Weapons[h].Components.Count));
        }

        [Fact]
        public void RemovingOptionsRemoveTheListedTheHeldAndAllWeapons()
        {
            Start();
            Ped.Weapons.Give(WeaponHash.Pistol, 10, false, true);
            Ped.Weapons.Give(WeaponHash.SniperRifle, 10, false, true);
            // Only the SMG is equipped; the assertions below expect Held in the order the weapons
            // were given, after Unarmed.
            Ped.Weapons.Give(WeaponHash.SMG, 10, true, true);
            // The first Down Return removes the listed weapon, Pistol; the next removes the weapon
            // in hand, SMG; the last removes everything except Unarmed, which the collection
            // keeps.
            Press(Removing + " Down Return");
            Assert.Equal("Unarmed,SniperRifle,SMG", string.Join(",", Ped.Weapons.Held));
            Press("Down Return");
            Assert.Equal("Unarmed,SniperRifle", string.Join(",", Ped.Weapons.Held));
            Ped.Weapons.Select(WeaponHash.SniperRifle);
            Press("Down Return");
            Assert.Equal("Unarmed", string.Join(",", Ped.Weapons.Held));
        }

        [Fact]
        public void InfiniteAmmoOptionsFollowTheWeaponInHand()
        {
            Start();
            Press(Ammo + " Return Down Return");
            // Given after both options are on; an idle frame applies them to whatever is in hand.
            Weapon pistol = Ped.Weapons.Give(WeaponHash.Pistol, 10, true, true);
            Press("None");
            Assert.True(pistol.InfiniteAmmo && pistol.InfiniteAmmoClip);
            // The cursor is still on the second item, so Return clears infinite clip, then Up
            // Return clears infinite ammo.
            Press("Return Up Return");
            Assert.False(pistol.InfiniteAmmo || pistol.InfiniteAmmoClip);
        }

        [Fact]
        public void GetVehicleSpawnsTheListedVehicleWithThePlayerDriving()
        {
            Start();
            Press(Spawning + " Return Right Down Return");
            // One Right moves the list from Adder to Zentorno, the next VehicleHash.
            Assert.Equal("zentorno", Ped.CurrentVehicle.Model.Name);
            Assert.Equal(VehicleSeat.Driver, Ped.SeatIndex);
            // Height 0 is what the stub's PlaceOnGround leaves; the player starts at height 1.
            Assert.Equal(0f, Ped.CurrentVehicle.Position.Z);
        }

        [Fact]
        public void SpawnByNameSpawnsOnlyKnownNames()
        {
            // Three typed names: the unknown one and the ped model both give no vehicle, because
            // World.CreateVehicle returns null unless the name is a known vehicle; only adder
            // spawns.
            Start(typed: "nosuchcar\nplayer_one\nadder\n");
            Press(Spawning + " Down Return");
            Assert.False(Ped.IsInVehicle());
            Press("Return");
            Assert.False(Ped.IsInVehicle());
            Press("Return");
            Assert.Equal("adder", Ped.CurrentVehicle.Model.Name);
        }

        [Fact]
        public void FixRepairsTheCurrentVehicleOrSaysThePlayerIsOnFoot()
        {
            Start();
            // On foot, the fix item prints a message; after warping into a damaged car, the same
            // item repairs it.
            Assert.Contains("You're not in a vehicle.", Press(Current + " Return"));
            Vehicle car = World.CreateVehicle(VehicleHash.Adder, Ped.Position, 0f);
            Ped.Task.WarpIntoVehicle(car, VehicleSeat.Driver);
            car.Health = 100;
            Press("Return");
            Assert.Equal(car.MaxHealth, car.Health);
        }

        [Fact]
        public void SaveNowKeepsHandWrittenSectionsAndTheNextStartReadsItBack()
        {
            Start("[Keys]\nOpen=F5\n[AddonPeds]\nResetModel=false\n[Saved]\nInvisible=true\nCanFlyThroughWindscreen=false\n");
            // F5 opens the menu, Down Return enters the second main item, Down Return enters its
            // second submenu, and Return ticks Infinite Ammo; with autosave off, nothing is
            // written yet.
            Press("F5 Down Return Down Return Return");
            Assert.DoesNotContain("InfiniteAmmo", File.ReadAllText(Ini));
            // Back twice returns to the main menu with its cursor still on the second item; Down
            // Down moves to the fourth, the options menu, whose second item saves.
            Press("Back Back Down Down Return Down Return");
            string ini = File.ReadAllText(Ini);
            Assert.Contains("InfiniteAmmo=True", ini);
            Assert.Contains("Open=F5", ini);
            // Hand-written entries stay as written, while Invisible, written as true, comes back
            // as True because the script writes it again.
            Assert.Contains("ResetModel=false", ini);
            Assert.Contains("Invisible=True", ini);
            Assert.Contains("CanFlyThroughWindscreen=False", ini);
            // A second Start with no ini text keeps the saved file and reads it back.
            Start();
            Assert.Contains("[x] Infinite Ammo", Press("F5 Down Return Down Return"));
            Assert.True(Ped.Weapons.Current.InfiniteAmmo);
            Assert.False(Ped.IsVisible || Ped.CanFlyThroughWindscreen);
        }

        [Fact]
        public void AutoSaveWritesEachChange()
        {
            Start();
            // Return ticks autosave, the first options item; Back returns to the main menu on its
            // fourth item, Up three times reaches Player Options, and three Returns enter it and
            // its first submenu and tick god mode, which is written at once.
            Press(Options + " Return Back Up Up Up Return Return Return");
            string ini = File.ReadAllText(Ini);
            Assert.Contains("AutoSave=True", ini);
            Assert.Contains("IsGodModEnabled=True", ini);
        }

        [Fact]
        public void AboutShowsTheVersion()
        {
            Start();
            // The third options item.
            Assert.Contains("Trainee 2.6", Press(Options + " Down Down Return"));
        }

        [Fact]
        public void DeathOrArrestResetsTheModelToPlayerZeroButKeepsAStoryCharacter()
        {
            Start();
            Player.ChangeModel("a_m_y_hipster_01");
            Ped.Health = 0;
            // A plain ped that dies is turned back into player_zero on the next frame, with a
            // message.
            Assert.Contains("Turning player model to normal", Press("None"));
            Assert.Equal("player_zero", Ped.Model.Name);
            Player.ChangeModel("player_one");
            Ped.Health = 0;
            // player_one is a story character and is kept.
            Press("None");
            Assert.Equal("player_one", Ped.Model.Name);
            Player.ChangeModel("a_m_y_hipster_01");
            // An arrest resets the model as well.
            Player.IsBeingArrested = true;
            Press("None");
            Assert.Equal("player_zero", Ped.Model.Name);
        }

        [Fact]
        public void ResetModelOffKeepsTheModelOnDeath()
        {
            // ResetModel=false in the AddonPeds section turns the reset off.
            Start("[AddonPeds]\nResetModel=false\n");
            Player.ChangeModel("a_m_y_hipster_01");
            Ped.Health = 0;
            Press("None");
            Assert.Equal("a_m_y_hipster_01", Ped.Model.Name);
        }
    }
}
