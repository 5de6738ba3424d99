/*
 * Builds an in-game trainer menu with NativeUI and keeps the chosen player cheats applied on every
 * tick. The constructor reads the open key and the saved toggle states from an INI file, applies
 * some of them to the player, and then Setup builds the main menu and its four submenus. The
 * submenu handlers flip the bool fields and call game APIs. onTick runs the menus, re-applies the
 * toggles and then reads invincibility, visibility and wanted level back from the game, so the
 * fields follow changes made elsewhere. saveConfig writes the toggles back either on request or,
 * when Auto Save is on, after each toggle change.
 */
using System;
using GTA;
using GTA.Native;
using NativeUI;
using System.Windows.Forms;
using System.Collections.Generic;
using static System.Environment;
using System.Xml;

namespace Trainee
{
    /// <summary>
    /// The script host raises Tick and KeyDown on this class. All state lives in these fields and
    /// is shared between the tick loop and the menu callbacks.
    /// </summary>
    public class Main : Script
    {
        /// <summary>
        /// Holds every menu so that one ProcessMenus call draws them all and handles their input.
        /// It stays null until Setup runs, which onTick checks before using it.
        /// </summary>
        MenuPool menuPool;
        UIMenu mainMenu;
        /// <summary>
        /// Kept as a field because onTick sets its Index on every tick to mirror the game's wanted
        /// level. Its items are "0" to "5", so an index equals a wanted level.
        /// </summary>
        UIMenuListItem wantedLevel;
        ScriptSettings scriptSettings;

        Keys key = Keys.NumPad0;
        /// <summary>
        /// These toggles round-trip through the "Saved" section of the INI file; AddonEnabled is
        /// read from the "AddonPeds" section and is never written back.
        /// </summary>
        bool Invisible;
        bool CanFlyWindshield;
        bool NoReloading;
        bool InfiniteAmmo;
        bool IsGodModEnabled;
        bool NeverWanted;
        bool AddonEnabled;
        bool AutoSave;

        /// <summary>
        /// Resolved under the user's Documents folder and read only when AddonEnabled is true.
        /// </summary>
        string AddonpedsXML = GetFolderPath(SpecialFolder.Personal) + @"\Rockstar Games\GTA V\UserMods\ap_m.xml";
        /// <summary>
        /// When true, onTick calls ResetModel on every tick.
        /// </summary>
        bool AddonAntiCrasher = true;

        public Main()
        {
			this.Tick += onTick;
            this.KeyDown += onKeyDown;
            // The settings object is kept so that saveConfig can write to the same file later.
            scriptSettings = ScriptSettings.Load(@"scripts\trainee.ini");
            // GetValue returns the given default when the section or key is missing, so a missing
            // file leaves every field at its default.
            key = scriptSettings.GetValue<Keys>("Keys", "Open", Keys.NumPad0);
	        AddonAntiCrasher = scriptSettings.GetValue<bool>("AddonPeds", "ResetModel", true);
	        AddonEnabled = scriptSettings.GetValue<bool>("AddonPeds", "Enabled", false);
            Invisible = scriptSettings.GetValue<bool>("Saved", "Invisible", false);
            CanFlyWindshield = scriptSettings.GetValue<bool>("Saved", "CanFlyThroughWindscreen", true);
            NoReloading = scriptSettings.GetValue<bool>("Saved", "NoReloading", false);
            InfiniteAmmo = scriptSettings.GetValue<bool>("Saved", "InfiniteAmmo", false);
            IsGodModEnabled = scriptSettings.GetValue<bool>("Saved", "IsGodModEnabled", false);
            NeverWanted = scriptSettings.GetValue<bool>("Saved", "NeverWanted", false);
            AutoSave = scriptSettings.GetValue<bool>("Saved", "AutoSave", false);
            // Must run after the fields are read, because the checkbox starting states and the
            // initial player state come from them.
            Setup();
        }
        /// <summary>
        /// Writes only the "Saved" section; the open key and the AddonPeds settings stay as they
        /// were loaded.
        /// </summary>
        private void saveConfig()
        {
            scriptSettings.SetValue<bool>("Saved", "Invisible", Invisible);
            scriptSettings.SetValue<bool>("Saved", "CanFlyThroughWindscreen", CanFlyWindshield);
            scriptSettings.SetValue<bool>("Saved", "NoReloading", NoReloading);
            scriptSettings.SetValue<bool>("Saved", "InfiniteAmmo", InfiniteAmmo);
            scriptSettings.SetValue<bool>("Saved", "IsGodModEnabled", IsGodModEnabled);
            scriptSettings.SetValue<bool>("Saved", "NeverWanted", NeverWanted);
            scriptSettings.SetValue<bool>("Saved", "AutoSave", AutoSave);
            scriptSettings.Save();
        }

        /// <summary>
        /// Creates the pool and main menu first, because every submenu builder attaches to mainMenu
        /// through menuPool.
        /// </summary>
        private void Setup()
        {
            menuPool = new MenuPool();
            mainMenu = new UIMenu("Trainee", "Select a option");
            menuPool.Add(mainMenu);

            // Setup states
            Game.Player.IsInvincible = IsGodModEnabled;
            // Visibility is the inverse of the Invisible flag.
            Game.Player.Character.IsVisible = !Invisible;
            Game.Player.Character.CanFlyThroughWindscreen = CanFlyWindshield;
            
            // Player Menu
            PlayerMenu();

            // Weapon Menu
            WeaponMenu();

            // Vehicle Menu
            VehicleMenu();
			
            // Trainer Options
            TrainerOptions();

        }

        private void TrainerOptions()
        {
            // Groups the save controls and the about entry.
            UIMenu trainerMenu = menuPool.AddSubMenu(mainMenu, "Trainee Options");

            UIMenuCheckboxItem autoSave = new UIMenuCheckboxItem("Auto Save", AutoSave);
            trainerMenu.AddItem(autoSave);
            UIMenuItem savenow = new UIMenuItem("Save now");
            trainerMenu.AddItem(savenow);
            UIMenuItem button = new UIMenuItem("About");
            trainerMenu.AddItem(button);
            trainerMenu.OnItemSelect += (sender, item, index) =>
            {
                if (item == button)
                {
                    // Shows an info banner for 4500 ms.
                    BigMessageThread.MessageInstance.ShowSimpleShard("Info", "Trainee 2.6 (Developed: 26-27.04.24, Released: 27.04.24)\nBy SampleAuthor", 4500);
                }
                if (item == savenow)
                    saveConfig();
            };
            // Toggling Auto Save saves at once, so the flag is stored even when it is switched off
            // and no later save would happen.
            trainerMenu.OnCheckboxChange += (sender, item, checked_) =>
            {
                if (item == autoSave)
                {
                    AutoSave = checked_;
                    saveConfig();
                }
            };
        }

        /// <summary>
        /// Builds the vehicle spawn and repair menus; both spawn paths place the car on the ground
        /// and warp the player into the driver seat.
        /// </summary>
        private void VehicleMenu()
        {
            UIMenu vehicleMenu = menuPool.AddSubMenu(mainMenu, "Vehicle Options");

            UIMenu spawningMenu = menuPool.AddSubMenu(vehicleMenu, "Spawning Options");
            UIMenu currentVehicleMenu = menuPool.AddSubMenu(vehicleMenu, "Current vehicle Options");

            UIMenu vehicleSelector = menuPool.AddSubMenu(spawningMenu, "Vehicle Selector");


            // UIMenuListItem takes a list of dynamic, so the enum values are copied into one.
            List<dynamic> vehicles = new List<dynamic>();

            // Values are added in the same order, so the list index can index vhashes directly
            // when spawning.
            var vhashes = (VehicleHash[])Enum.GetValues(typeof(VehicleHash));
            for (int v = 0; v < vhashes.Length; v++)
            {
                vehicles.Add(vhashes[v]);
            }

            UIMenuListItem vehicle_list = new UIMenuListItem("Vehicle: ", vehicles, 0);
            vehicleSelector.AddItem(vehicle_list);
            UIMenuItem get_vehicle = new UIMenuItem("Get vehicle");
            vehicleSelector.AddItem(get_vehicle);

            UIMenuItem spawn_by_name = new UIMenuItem("Spawn by name");
            spawningMenu.AddItem(spawn_by_name);

            UIMenuItem fix_cur = new UIMenuItem("Fix the current vehicle");
            currentVehicleMenu.AddItem(fix_cur);

            currentVehicleMenu.OnItemSelect += (sender, item, index) =>
            {
                if (item == fix_cur)
                {
                    if (Game.Player.Character.IsInVehicle())
                    {
                        Game.Player.Character.CurrentVehicle.Repair();
                    }
                    else
                    {
                        UI.ShowSubtitle("You're not in a vehicle.");
                    }
                }
            };

            spawningMenu.OnItemSelect += (sender, item, index) =>
            {
                if (item == spawn_by_name)
                {
                    // Opens the on-screen keyboard, with input limited to 50 characters.
                    string s = Game.GetUserInput(50);
                    Model v = new Model(s);
                    // Waits at most 500 ms for the model to load before the checks below run.
                    v.Request(500);
                    // Nothing spawns when the typed name is not a known, valid vehicle model.
                    if (v.IsInCdImage && v.IsValid && v.IsVehicle)
                    {
                        // Spawns at the player's position and facing, so the warp below only puts
                        // the player into the seat.
                        var veh = World.CreateVehicle(v, Game.Player.Character.Position, Game.Player.Character.Heading);
                        veh.PlaceOnGround();
                        Game.Player.Character.Task.WarpIntoVehicle(veh, VehicleSeat.Driver);
                    }
                }
            };

            vehicleSelector.OnItemSelect += (sender, item, index) =>
            {
                if (item == get_vehicle)
                {
                    // The selected list index maps back into vhashes, which has the same order as
                    // the displayed list.
                    var veh = World.CreateVehicle(vhashes[vehicle_list.Index], Game.Player.Character.Position, Game.Player.Character.Heading);
                    veh.PlaceOnGround();
                    Game.Player.Character.Task.WarpIntoVehicle(veh, VehicleSeat.Driver);
                }
            };
        }

        /// <summary>
        /// Builds the health, model, add-on ped and wanted submenus, and wires each checkbox to its
        /// field, to the game, and to saveConfig when AutoSave is on.
        /// </summary>
        private void PlayerMenu()
        {
            UIMenu playerMenu = menuPool.AddSubMenu(mainMenu, "Player Options");
            UIMenu healthMenu = menuPool.AddSubMenu(playerMenu, "Health Options");

            UIMenu modelMenu = menuPool.AddSubMenu(playerMenu, "Model Options");
            UIMenu changeModelMenu = menuPool.AddSubMenu(modelMenu, "Change player model");
            UIMenu addonPedsMenu = menuPool.AddSubMenu(changeModelMenu, "AddonPeds");
            // The add-on submenu is still created when the feature is off, but it is flagged not
            // visible.
            if (!AddonEnabled) addonPedsMenu.Visible = false;
            
            UIMenu wantedMenu = menuPool.AddSubMenu(playerMenu, "Wanted Options");

            UIMenuCheckboxItem GodMode = new UIMenuCheckboxItem("Invincible", IsGodModEnabled);
            healthMenu.AddItem(GodMode);

            UIMenuCheckboxItem invisible_ = new UIMenuCheckboxItem("Invisible", Invisible);
            modelMenu.AddItem(invisible_);
                
            UIMenuCheckboxItem flyThroughWindscreen = new UIMenuCheckboxItem("Can Fly Through the Windscreen", CanFlyWindshield);
            modelMenu.AddItem(flyThroughWindscreen);

            UIMenuItem resetHealth = new UIMenuItem("Reset Health");
            healthMenu.AddItem(resetHealth);

            UIMenuCheckboxItem policeNotWanted = new UIMenuCheckboxItem("Never Wanted", NeverWanted);
            wantedMenu.AddItem(policeNotWanted);

            // The string values only label the entries; handlers use the list index as the level.
            List<dynamic> wanted = new List<dynamic>()
            {
                "0",
                "1",
                "2",
                "3",
                "4",
                "5",
            };

            // Starts on the current wanted level, which the game keeps in the range 0 to 5.
            wantedLevel = new UIMenuListItem("Set Wanted Level", wanted, Game.Player.WantedLevel);
            wantedMenu.AddItem(wantedLevel);

            UIMenuItem resetWanted = new UIMenuItem("Reset Wanted Level");
            wantedMenu.AddItem(resetWanted);

            UIMenuItem changeModelByTyping = new UIMenuItem("Model Name");
            changeModelMenu.AddItem(changeModelByTyping);

            UIMenuItem cleanModel = new UIMenuItem("Clean player model");
            modelMenu.AddItem(cleanModel);

            UIMenuItem resetModel = new UIMenuItem("Reset player Model");
            modelMenu.AddItem(resetModel);

            if (AddonEnabled)
            {
                try
                {
                    XmlDocument ap_m = new XmlDocument();
                    ap_m.Load(AddonpedsXML);
                    // Each Item node's Name child becomes a menu entry whose label is a model
                    // name. A node without Name throws, which lands in the catch and keeps the
                    // entries added so far.
                    foreach (XmlNode item in ap_m.SelectNodes("/CPedModelInfo__InitDataList/InitDatas/Item"))
                    {
                        addonPedsMenu.AddItem(new UIMenuItem(item["Name"].InnerText));
                    }
                }
                catch { UI.Notify("Could not read AddonPeds XML list."); }
                // The entry's label is passed to ChangeModel as the model name.
                addonPedsMenu.OnItemSelect += (sender, item, index) =>
                {
                    if (item == sender.MenuItems[index])
                        ChangeModel(item.Text);
                };
            }

            // OnListChange
            wantedMenu.OnListChange += (sender, item, index) =>
            {
                if (item == wantedLevel)
                {
                    // The index is used directly, so choosing "3" (index 3) sets wanted level 3.
                    Game.Player.WantedLevel = index;
                }
            };
            // OnItemSelect

            changeModelMenu.OnItemSelect += (sender, item, index) =>
            {
                if (item == changeModelByTyping)
                {
                    string s = Game.GetUserInput(50);
                    // Empty input, for example from a cancelled keyboard, is ignored. A failing
                    // model change is reported instead of being thrown.
                    if (s != "")
                    {
                        try
                        {
                            Game.Player.ChangeModel(s);
                        }
                        catch
                        {
                            UI.Notify("~r~ERROR~w~: Cannot change the model.");
                        }
                    }
                }
            };
            modelMenu.OnItemSelect += (sender, item, index) =>
            {
                if (item == resetModel)
                {
                    // Switches back to the "player_zero" model.
                    Game.Player.ChangeModel("player_zero");
                }
                if (item == cleanModel)
                {
                    Game.Player.Character.ClearBloodDamage();
                };
            };

            // Updates both the game and the field, so the onTick comparison sees them agree.
            healthMenu.OnCheckboxChange += (sender, item, checked_) =>
            {
                if (item == GodMode)
                {
                    Game.Player.IsInvincible = checked_;
                    IsGodModEnabled = checked_;
	                if (AutoSave) saveConfig();
                }
            };
            // Both checkboxes update the field and the ped together, then save if AutoSave is on.
            modelMenu.OnCheckboxChange += (sender, item, checked_) =>
            {
                if (item == invisible_)
                {
                    Invisible = checked_;
                    Game.Player.Character.IsVisible = !checked_;
	                if (AutoSave) saveConfig();
                }
                if (item == flyThroughWindscreen)
                {
                    Game.Player.Character.CanFlyThroughWindscreen = checked_;
                    CanFlyWindshield = checked_;
	                if (AutoSave) saveConfig();
                }
            };

            // HEALTH OPTIONS
            healthMenu.OnItemSelect += (sender, item, index) =>
            {
                if (item == resetHealth)
                {
                    Game.Player.Character.Health = Game.Player.Character.MaxHealth;
                }
            };
            // Only the flag changes here; onTick does the actual clearing on each tick while it is
            // set.
            wantedMenu.OnCheckboxChange += (sender, item, checked_) =>
            {
                if (item == policeNotWanted)
			    {
				    NeverWanted = checked_;
				    if (AutoSave) saveConfig();
			    }
            };
            // Clears the wanted level once, whatever the Never Wanted setting is.
            wantedMenu.OnItemSelect += (sender, item, index) =>
            {
                if (item == resetWanted)
                {
                    if (Game.Player.WantedLevel != 0)
                    {
                        ClearWanted();
                    }
                }
            };

        }

        /// <summary>
        /// Requests the model and checks that it exists in the game files. It then blocks this
        /// script, polling every 100 ms until the model is loaded, sets it as the player model and
        /// resets the ped's clothing to the default variation.
        /// </summary>
        private void ChangeModel(string PedName)
        {
            Model model = new Model(PedName);
            model.Request(500);
            if (model.IsInCdImage && model.IsValid)
            {
                while (!model.IsLoaded) Wait(100);
                // SET_PLAYER_MODEL replaces the player ped, so the default variation is applied to
                // the new Character handle.
                Function.Call(Hash.SET_PLAYER_MODEL, Game.Player, model.Hash);
                Function.Call(Hash.SET_PED_DEFAULT_COMPONENT_VARIATION, Game.Player.Character.Handle);
            }
            else
            {
                // A missing or invalid name only shows a notification.
                UI.Notify($"Error: ({PedName}) was not found on peds.rpf");
            }
            // Runs on both branches, so the requested model is released whether or not it was
            // applied.
            model.MarkAsNoLongerNeeded();


        }
        private void ClearWanted()
        {
            // Only set wanted to 0 if it's not 0
            if (Game.Player.WantedLevel != 0)
            {
                Game.Player.WantedLevel = 0;
            }
        }
        /// <summary>
        /// Builds the give, remove and ammo submenus from the WeaponHash enum.
        /// </summary>
        private void WeaponMenu()
        {
            UIMenu weaponMenu = menuPool.AddSubMenu(mainMenu, "Weapon Options");

            UIMenu gettingMenu = menuPool.AddSubMenu(weaponMenu, "Getting Options"); // getting weapons
            UIMenu ammoMenu = menuPool.AddSubMenu(weaponMenu, "Ammo Options");
            UIMenu removingMenu = menuPool.AddSubMenu(weaponMenu, "Removing Options"); // removing weapons

            List<dynamic> weapons = new List<dynamic> { };

            var weaponHashes = (WeaponHash[])Enum.GetValues(typeof(WeaponHash));
            for (int v = 0; v < weaponHashes.Length; v++)
            {
                weapons.Add(weaponHashes[v]);
            }
            // Unarmed is removed from the displayed list only, so list indexes do not line up with
            // weaponHashes. Handlers therefore cast from weapons, not from weaponHashes.
            weapons.Remove(WeaponHash.Unarmed);

            UIMenuListItem weaponlist = new UIMenuListItem("Weapon: ", weapons, 0);
            gettingMenu.AddItem(weaponlist);
            UIMenuItem getButton = new UIMenuItem("Get Weapon");
            gettingMenu.AddItem(getButton);
            UIMenuItem getallButton = new UIMenuItem("Get ALL Weapons");
            gettingMenu.AddItem(getallButton);

            // Both list items share the same weapons list, so one index mapping serves give and
            // remove.
            UIMenuListItem weaponList_remove = new UIMenuListItem("Weapon: ", weapons, 0);
            removingMenu.AddItem(weaponList_remove);

            UIMenuItem remove_weapon_button = new UIMenuItem("Remove Weapon");
            removingMenu.AddItem(remove_weapon_button);
            UIMenuItem remove_held_button = new UIMenuItem("Remove Held Weapon");
            removingMenu.AddItem(remove_held_button);
            UIMenuItem remove_all_button = new UIMenuItem("Remove ALL Weapons");
            removingMenu.AddItem(remove_all_button);

            UIMenuCheckboxItem infiniteAmmo = new UIMenuCheckboxItem("Infinite Ammo", InfiniteAmmo);
            ammoMenu.AddItem(infiniteAmmo);
            UIMenuCheckboxItem noReloading = new UIMenuCheckboxItem("Infinite Ammo in Clip", NoReloading);
            ammoMenu.AddItem(noReloading);

            // Only the flags change here; onTick applies them to the current weapon on each tick.
            ammoMenu.OnCheckboxChange += (sender, item, checked_) =>
            {
                if (item == infiniteAmmo)
                {
                    InfiniteAmmo = checked_;
		            if (AutoSave) saveConfig();
                }
                if (item == noReloading)
                {
                    NoReloading = checked_;
                    if (AutoSave) saveConfig();
                }
            };

            gettingMenu.OnItemSelect += (sender, item, index) =>
            {
                if (item == getButton)
                {
                    WeaponHash selected = (WeaponHash)weapons[weaponlist.Index];
                    // Gives 9999 rounds and equips the weapon.
                    Game.Player.Character.Weapons.Give(selected, 9999, true, true);
                    var weaponComponents = (WeaponComponent[])Enum.GetValues(typeof(WeaponComponent));
                    // Applies every WeaponComponent value to the chosen weapon in turn.
                    foreach (var weaponComponent in weaponComponents)
                    {
                        Game.Player.Character.Weapons[selected].SetComponent(weaponComponent, true);
                    }   
                }
                if (item == getallButton)
                {
                    // Uses the full enum, Unarmed included, and does not equip each weapon as it
                    // is given.
                    var allWeapons = (WeaponHash[])Enum.GetValues(typeof(WeaponHash));
                    foreach (var weapon in allWeapons)
                    {
                        Game.Player.Character.Weapons.Give(weapon, 9999, false, true);
                        var weaponComponents = (WeaponComponent[])Enum.GetValues(typeof(WeaponComponent));
                        foreach (var weaponComponent in weaponComponents)
                        {
                            Game.Player.Character.Weapons[weapon].SetComponent(weaponComponent, true);
                        }
                    }   
                }
            };

            removingMenu.OnItemSelect += (sender, item, index) =>
            {
                if (item == remove_weapon_button)
                    Game.Player.Character.Weapons.Remove((WeaponHash)weapons[weaponList_remove.Index]);

                if (item == remove_all_button)
                {
                    // hand must be unarmed to remove all
                    Game.Player.Character.Weapons.Select(WeaponHash.Unarmed);
                    Game.Player.Character.Weapons.RemoveAll();
                };
                if (item == remove_held_button)
                {
                    // Removes whatever the player currently holds.
                    Game.Player.Character.Weapons.Remove(Game.Player.Character.Weapons.Current);
                };
            };
        }
        /// <summary>
        /// Runs on every tick while AddonAntiCrasher is set. It does nothing unless the ped exists,
        /// has a model other than the three listed, and is dead or being arrested.
        /// </summary>
        private void ResetModel()
        {
            var player = Game.Player;
            var playerPed = player.Character;
            if (!playerPed.Exists()) return;
            // The three story characters keep their model; any other model is reset on death or arrest.
            if (Array.Exists(new[] { "player_zero", "player_one", "player_two" }, name => new Model(name).Hash == playerPed.Model.Hash)) return;
            // For example, with an add-on model: on death it notifies, waits 1 s, switches to
            // player_zero, and then blocks this script until the player is no longer dead or
            // arrested. On the following ticks the early return above applies, because the model
            // is now player_zero.
            if (playerPed.IsDead || Function.Call<bool>(Hash.IS_PLAYER_BEING_ARRESTED, player.Handle, true))
            {
                UI.Notify("AddonPeds - Turning player model to normal to avoid game crashes!");
                Script.Wait(1000);
                ChangeModel("player_zero");
                while (player.IsDead || Function.Call<bool>(Hash.IS_PLAYER_BEING_ARRESTED, player.Handle, true))
                {
                    Script.Wait(0);
                }
            }
        }
        /// <summary>
        /// The order matters: menus are processed first, then the toggles are applied to the game,
        /// and only then are invincibility, visibility and wanted level read back into the fields.
        /// </summary>
        void onTick(object sender, EventArgs e)
        {
            if (menuPool != null)
                menuPool.ProcessMenus();
            if (NeverWanted)
            {
                // Clears the wanted level on each tick while Never Wanted is on, so a new wanted
                // level lasts at most one tick.
                if (Game.Player.WantedLevel != 0) { ClearWanted(); }
            };

            if (InfiniteAmmo)
            {
                // Only the currently held weapon is touched, so a newly drawn weapon picks up the
                // setting on the next tick.
                Game.Player.Character.Weapons.Current.InfiniteAmmo = true;
            }
            else
            {
                Game.Player.Character.Weapons.Current.InfiniteAmmo = false;
            }

            if (NoReloading)
            {
                Game.Player.Character.Weapons.Current.InfiniteAmmoClip = true;
            }
            else
            {
                Game.Player.Character.Weapons.Current.InfiniteAmmoClip = false;
            }

            // Writes only when the game and the field differ; the read-back below then stores the
            // game value in the field.
            if (IsGodModEnabled && !Game.Player.IsInvincible)
            {
                Game.Player.IsInvincible = true;
            }
            else if (!IsGodModEnabled && Game.Player.IsInvincible)
            {
                Game.Player.IsInvincible = false;
            }

            // The field is taken from the ped rather than pushed to it, so saveConfig stores
            // whatever the ped currently has.
            if (Game.Player.Character.CanFlyThroughWindscreen)
            {
                CanFlyWindshield = true;
            }
            else
            {
                CanFlyWindshield = false;
            }

            if (AddonAntiCrasher) { ResetModel(); }

            // Read after the apply step above, so the field ends up holding the game's current
            // state.
            IsGodModEnabled = Game.Player.IsInvincible;

            // Visibility changed outside the menu ends up in the field and in any later save.
            Invisible = !Game.Player.Character.IsVisible;

            // Keeps the wanted list in step with the game. Setup must have assigned wantedLevel
            // before the first tick.
            wantedLevel.Index = Game.Player.WantedLevel;
        }

        /// <summary>
        /// The configured key toggles the menu. It is ignored while the game is loading.
        /// </summary>
        void onKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == key)
            {
                if (Game.IsLoading) { return; }
                else
                {
                    if (menuPool.IsAnyMenuOpen())
                    {
                        menuPool.CloseAllMenus();
                        // Resets the selection, so the menu opens again at its first item.
                        menuPool.RefreshIndex();
                    }
                    else
                    {
                        // Opening always starts from the main menu, not from the submenu that was
                        // last shown.
                        mainMenu.Visible = true;
                    }
                }
            }
        }
       
    }
}
