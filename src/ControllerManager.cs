/*
 * Routes physical controllers to the game's player slots using Rewired. Every controller starts on
 * the Rewired system player, whose joystick, mouse and keyboard maps stay enabled so it can watch
 * for the "Confirm" or "Mouse Left Click" join actions. UpdateInput polls these, and a pressed,
 * unused device goes to the first free local slot, or is remembered for
 * AssignLastJoiningControllerToSlot. One physical keyboard serves two players, told apart by which
 * of a player's first two keyboard maps is enabled: index 0 goes with the mouse, and index 1
 * stands alone. Slot queries count a slot as having a controller when any of its maps is enabled,
 * and subscribers learn of joins and departures through the two slot events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Rewired;

using UnityStandardAssets.Network;

public static class ControllerManager
{
    /// <summary>
    /// Raised with the slot index when AssignUnusedController gives a slot its controller.
    /// AssignLastJoiningControllerToSlot and MoveControllersFromPlayerToPlayer do not raise it.
    /// </summary>
    public static event Action<int> OnPlayerSlotJoined;
    /// <summary>
    /// Raised with the slot index when a slot's controllers are cleared, or when a controller held
    /// by that slot disconnects.
    /// </summary>
    public static event Action<int> OnPlayerSlotLeft;
    /// <summary>
    /// When true, slots that are not yet playing can also receive a joining controller. Init resets
    /// it to false.
    /// </summary>
    public static bool AllowNewPlayers { get; set; }
    /// <summary>
    /// When true, the mouse-click join action is not polled, so only "Confirm" can join.
    /// </summary>
    public static bool SuppressMouseJoin { get; set; }
    /// <summary>
    /// Set together with lastJoiningController when a join press finds no free slot, so
    /// AssignLastJoiningControllerToSlot can place that device later. Init clears both.
    /// </summary>
    private static bool lastJoiningWasSecondKeyboardPlayer = false;
    private static Controller lastJoiningController = null;

    /// <summary>
    /// Strips every controller from the slot's Rewired player and disables its maps, so
    /// PlayerSlotHasController turns false, then raises OnPlayerSlotLeft.
    /// </summary>
    public static void ClearControllersForPlayerSlot (int playerSlot)
    {
        Player rewiredPlayer = PlayerManager.GetRawPlayerInSlot(playerSlot).player;
        InitializeRewiredPlayer(rewiredPlayer);

        if (OnPlayerSlotLeft != null)
        {
            OnPlayerSlotLeft(playerSlot);
        }
    }

    /// <summary>
    /// Binds each slot to a Rewired player, then resets them all and gathers every connected
    /// controller on the system player. With localPlayerSlot at -1, slot i gets Rewired player i.
    /// With localPlayerSlot 2, slot 2 gets player 0 and every other slot shares player 1.
    /// </summary>
    public static void InitializeControllers(int localPlayerSlot = -1)
    {
        Debug.Log("InitializeControllers " + localPlayerSlot);
        for (int playerSlot = 0; playerSlot < PlayerManager.PlayerSlotCount; playerSlot++)
        {
            if (localPlayerSlot >= 0)
            {
                // Local player: Rewired player ID 0
                // Remote player: Rewired player ID 1
                PlayerManager.GetRawPlayerInSlot(playerSlot).player = ReInput.players.GetPlayer(localPlayerSlot == playerSlot ? 0 : 1);
            }
            else
            {
                PlayerManager.GetRawPlayerInSlot(playerSlot).player = ReInput.players.GetPlayer(playerSlot);
            }
        }

        // The system player is reset too; InitializeController below refills it with every device.
        InitializeRewiredPlayer(ReInput.players.SystemPlayer);
        for (int playerSlot = 0; playerSlot < PlayerManager.PlayerSlotCount; playerSlot++)
        {
            InitializeRewiredPlayer(PlayerManager.GetRawPlayerInSlot(playerSlot).player);
        }

        foreach (Controller c in ReInput.controllers.Controllers)
        {
            InitializeController(c);
        }

        // Also runs when no controllers are connected, a case in which the loop above never
        // refreshes the system player's maps.
        RefreshSystemPlayerMaps();
    }

    /// <summary>
    /// Drops every subscriber of OnPlayerSlotJoined at once and leaves OnPlayerSlotLeft untouched.
    /// </summary>
    public static void EraseOnPlayerSlotJoined()
    {
        OnPlayerSlotJoined = null;
    }

    /// <summary>
    /// Places the remembered join device into the given slot, unless some slot already uses it (for
    /// a keyboard, the same map half). The remembered device is not cleared, so a later call can
    /// place it again once it is free.
    /// </summary>
    public static void AssignLastJoiningControllerToSlot(int playerSlot)
    {
        if (lastJoiningController != null)
        {
            PlayerData playerInSlot = PlayerManager.GetRawPlayerInSlot(playerSlot);
            if (!IsControllerBeingUsed(lastJoiningController, lastJoiningWasSecondKeyboardPlayer))
            {
                AddControllerToPlayer(lastJoiningController, playerInSlot.player, lastJoiningWasSecondKeyboardPlayer);
            }
        }
    }

    /// <summary>
    /// Transfers one controller between slots, chosen in the order mouse, keyboard, then first
    /// joystick. A keyboard found without an enabled mouse map must be the keyboard-only half,
    /// which is why the second-keyboard flag is set there. A moved mouse goes through the
    /// first-keyboard branch of AddControllerToPlayer and brings keyboard map 0 with it. Slots that
    /// share one Rewired player, as remote slots do online, are left alone.
    /// </summary>
    public static void MoveControllersFromPlayerToPlayer(int fromSlot, int toSlot)
    {
        Player rewiredPlayerFrom = PlayerManager.GetRawPlayerInSlot(fromSlot).player;
        Player rewiredPlayerTo = PlayerManager.GetRawPlayerInSlot(toSlot).player;
        if (rewiredPlayerFrom != rewiredPlayerTo)
        {
            Controller controller = null;
            bool isSecondKeyboardPlayer = false;
            if (PlayerHasEnabledMapOfType(rewiredPlayerFrom, ControllerType.Mouse))
            {
                controller = rewiredPlayerFrom.controllers.Mouse;
            }
            else if (PlayerHasEnabledMapOfType(rewiredPlayerFrom, ControllerType.Keyboard))
            {
                controller = rewiredPlayerFrom.controllers.Keyboard;
                isSecondKeyboardPlayer = true;
            }
            else
            {
                if (PlayerHasEnabledMapOfType(rewiredPlayerFrom, ControllerType.Joystick))
                {
                    foreach (Joystick joystick in rewiredPlayerFrom.controllers.Joysticks)
                    {
                        controller = joystick;
                        break;
                    }
                }
            }

            if (controller != null)
            {
                // The source is emptied before the target receives the controller, and no slot
                // events are raised.
                InitializeRewiredPlayer(rewiredPlayerFrom);
                AddControllerToPlayer(controller, rewiredPlayerTo, isSecondKeyboardPlayer);
            }
            else
            {
                Debug.LogError("MoveControllersFromPlayerToPlayer failed");
            }
        }
    }

    public static bool PlayerSlotHasJoystick(int playerSlot)
    {
        return PlayerSlotHasEnabledMapOfType(playerSlot, ControllerType.Joystick);
    }

    /// <summary>
    /// A mouse map is only enabled together with keyboard map 0, so an enabled mouse map implies
    /// the full mouse-and-keyboard setup.
    /// </summary>
    public static bool PlayerSlotHasMouseAndKeyboard(int playerSlot)
    {
        return PlayerSlotHasEnabledMapOfType(playerSlot, ControllerType.Mouse);
    }

    /// <summary>
    /// True for the second keyboard player: a keyboard map is enabled and no mouse map is.
    /// </summary>
    public static bool PlayerSlotHasOnlyKeyboard(int playerSlot)
    {
        return !PlayerSlotHasEnabledMapOfType(playerSlot, ControllerType.Mouse) && PlayerSlotHasEnabledMapOfType(playerSlot, ControllerType.Keyboard);
    }

    /// <summary>
    /// Any enabled map of any type counts.
    /// </summary>
    public static bool PlayerSlotHasController(int playerSlot)
    {
        return PlayerHasEnabledMap(PlayerManager.GetRawPlayerInSlot(playerSlot).player);
    }

    /// <summary>
    /// Returns a localized label, checking mouse, then keyboard, then joystick, and falling back to
    /// the "None" entry. The mouse test reads hasMouse, while the other two look for an enabled
    /// map.
    /// </summary>
    public static string GetControllerDescriptionForPlayerSlot(int playerSlot)
    {
        Player rewiredPlayerFrom = PlayerManager.GetRawPlayerInSlot(playerSlot).player;
        if(rewiredPlayerFrom.controllers.hasMouse)
            return I2.Loc.ScriptLocalization.Get("Keybinding/KeyboardMouse");
        foreach (ControllerMap map in rewiredPlayerFrom.controllers.maps.GetAllMaps(ControllerType.Keyboard)) {
            if (map.enabled) {
                return I2.Loc.ScriptLocalization.Get("Keybinding/Keyboard");
            }
        }
        foreach (ControllerMap map in rewiredPlayerFrom.controllers.maps.GetAllMaps(ControllerType.Joystick)) {
            if (map.enabled) {
                return I2.Loc.ScriptLocalization.Get("Keybinding/Controller");
            }
        }
        return I2.Loc.ScriptLocalization.Get("Keybinding/None");
    }

    /// <summary>
    /// Only the slot's first joystick is checked, by a substring match on its name.
    /// </summary>
    public static bool PlayerSlotHasPS4Controller(int playerSlot)
    {
        if (PlayerSlotHasJoystick(playerSlot)) {
            var ControllerStick = PlayerManager.GetRawPlayerInSlot(playerSlot).player.controllers.Joysticks.FirstOrDefault();
            if (ControllerStick != null) {
                if (ControllerStick.name.Contains("Sony DualShock")) {
                    return true;
                }
            }
        }

        return false;

    }

    /// <summary>
    /// Resets all shared state and subscribes to connection events. Uninit removes the same
    /// handlers, so each Init is paired with one Uninit.
    /// </summary>
    public static void Init()
    {
        OnPlayerSlotJoined = null;
        OnPlayerSlotLeft = null;
        AllowNewPlayers = false;

        lastJoiningController = null;
        lastJoiningWasSecondKeyboardPlayer = false;

        ReInput.ControllerConnectedEvent += new Action<ControllerStatusChangedEventArgs>(OnControllerConnected);
        ReInput.ControllerDisconnectedEvent += new Action<ControllerStatusChangedEventArgs>(OnControllerDisconnected);
    }

    public static void Uninit()
    {
       ReInput.ControllerConnectedEvent -= OnControllerConnected;
       ReInput.ControllerDisconnectedEvent -= OnControllerDisconnected;
    }

    /// <summary>
    /// Join presses are only detected when this runs, and none are detected while
    /// BugReporting.Shown is true.
    /// </summary>
    public static void UpdateInput()
    {
        if (BugReporting.Shown)
            return;
        UpdateJoiningControllers();
    }

    /// <summary>
    /// A newly connected controller goes to the system player, which makes it available for
    /// joining.
    /// </summary>
    private static void OnControllerConnected(ControllerStatusChangedEventArgs args)
    {
        Debug.Log("OnControllerConnected " + args.controllerType + " " +args.controllerId);
        InitializeController(ReInput.controllers.GetController(args.controllerType, args.controllerId));
    }

    /// <summary>
    /// Removes the controller from every slot's player that holds it and raises OnPlayerSlotLeft
    /// once per such slot. It then detaches the controller from all Rewired players.
    /// </summary>
    private static void OnControllerDisconnected(ControllerStatusChangedEventArgs args)
    {
        Controller controller = ReInput.controllers.GetController(args.controllerType, args.controllerId);
        for (int playerSlot = 0; playerSlot < PlayerManager.PlayerSlotCount; playerSlot++)
        {
            Player.ControllerHelper groups = PlayerManager.GetRawPlayerInSlot(playerSlot).player.controllers;
            if (groups.ContainsController(controller))
            {
                groups.RemoveController(controller);

                if (OnPlayerSlotLeft != null)
                {
                    OnPlayerSlotLeft(playerSlot);
                }
            }
        }

        ReInput.controllers.RemoveControllerFromAllPlayers(controller, true);
    }

    private static void UpdateJoiningControllers()
    {
        CheckLoginAction("Confirm");
        if (!SuppressMouseJoin)
            CheckLoginAction("Mouse Left Click");
    }

    /// <summary>
    /// Acts only on the frame the action goes down on the system player, and considers each device
    /// contributing to that press. The Return key marks the keyboard-only second player; any other
    /// key or button marks the first. Devices already used by a slot are ignored.
    /// </summary>
    private static void CheckLoginAction(string loginAction)
    {
        Player sysPlayer = ReInput.players.SystemPlayer;
        if (sysPlayer.GetButtonDown(loginAction))
        {
            foreach (var data in sysPlayer.GetCurrentInputSources(loginAction))
            {
                bool isSecondKeyboardPlayer = (data.actionElementMap.keyboardKeyCode ==KeyboardKeyCode.Return);
                if (!IsControllerBeingUsed(data.controller, isSecondKeyboardPlayer))
                {
                    AssignUnusedController(data.controller, isSecondKeyboardPlayer);
                }
            }
        }
    }

    /// <summary>
    /// Leaves the player with no controllers and every map disabled, which is the "no controller"
    /// state the slot queries test for.
    /// </summary>
    private static void InitializeRewiredPlayer(Player player)
    {
        player.controllers.ClearAllControllers();
        player.controllers.maps.SetAllMapsEnabled(false);
    }

    /// <summary>
    /// Moves the controller onto the system player and re-enables the system player's device maps,
    /// so any maps added with it are enabled too.
    /// </summary>
    private static void InitializeController(Controller controller)
    {
        ReInput.controllers.RemoveControllerFromAllPlayers(controller, true);
        ReInput.players.SystemPlayer.controllers.AddController(controller, true);
        RefreshSystemPlayerMaps();
    }

    /// <summary>
    /// Enables exactly the system player's joystick, mouse and keyboard maps and disables maps of
    /// any other controller type.
    /// </summary>
    private static void RefreshSystemPlayerMaps()
    {
        foreach (var map in ReInput.players.SystemPlayer.controllers.maps.GetAllMaps())
        {
            map.enabled = (map.controllerType == ControllerType.Joystick ||
                map.controllerType == ControllerType.Mouse ||
                map.controllerType == ControllerType.Keyboard);
        }
    }

    private static bool PlayerHasEnabledMap(Player player)
    {
        foreach (var map in player.controllers.maps.GetAllMaps())
        {
            if (map.enabled)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns false, instead of reading through, when the slot or its Rewired player is null.
    /// </summary>
    private static bool PlayerSlotHasEnabledMapOfType(int playerSlot, ControllerType type)
    {
        PlayerData playerData = PlayerManager.GetRawPlayerInSlot(playerSlot);
        return playerData != null && playerData.player != null && PlayerHasEnabledMapOfType(playerData.player, type);
    }

    private static bool PlayerHasEnabledMapOfType(Player player, ControllerType type)
    {
        foreach (var map in player.controllers.maps.GetAllMaps(type))
        {
            if (map.enabled)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True when every slot that is playing and local has at least one enabled map. Remote or
    /// non-playing slots are ignored, and having no such slots gives true.
    /// </summary>
    public static bool AllPlayersHaveControllers()
    {
        for (int playerSlot = 0; playerSlot < PlayerManager.PlayerSlotCount; playerSlot++)
        {
            PlayerData playerData = PlayerManager.GetRawPlayerInSlot(playerSlot);
            if (playerData.playing && IsPlayerSlotLocal(playerSlot) && !PlayerHasEnabledMap(playerData.player)) {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Checks every slot by device type. A mouse counts as used when any slot has hasMouse set. A
    /// keyboard half counts as used when a slot's map 0 (first player) or map 1 (second player) is
    /// enabled. Any other controller counts as used when it is assigned to a slot's player.
    /// Keyboard checks need one keyboard map per player, and two for the second-player case.
    /// </summary>
    private static bool IsControllerBeingUsed(Controller controller, bool isSecondKeyboardPlayer)
    {
        for (int playerSlot = 0; playerSlot < PlayerManager.PlayerSlotCount; playerSlot++)
        {
            Player player = PlayerManager.GetRawPlayerInSlot(playerSlot).player;
            if (player != null)
            {
                Player.ControllerHelper groups = player.controllers;
                if (controller.type == ControllerType.Mouse)
                {
                    if (groups.hasMouse)
                    {
                        return true;
                    }
                }
                else if(controller.type == ControllerType.Keyboard)
                {
                    List<ControllerMap> keyboardMaps = new List<ControllerMap>(groups.maps.GetAllMaps(ControllerType.Keyboard));
                    if (!isSecondKeyboardPlayer && keyboardMaps[0].enabled)
                    {
                        return true;
                    }
                    else if (isSecondKeyboardPlayer && keyboardMaps[1].enabled)
                    {
                        return true;
                    }
                }
                else
                {
                    if (groups.ContainsController(controller))
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Offline, every slot is local. Online, the GameSync instance's local slot decides, and before
    /// that instance exists the lobby list is consulted.
    /// </summary>
    private static bool IsPlayerSlotLocal(int playerSlot)
    {
        PlayerData playerData = PlayerManager.GetPlayerInSlot(playerSlot);
        if (GameSync.gameState == GameSync.GameState.OFFLINE)
        {
            return true;
        }
        if (GameSync.instance != null)
        {
            return GameSync.instance.localPlayerSlot == playerSlot;
        }
        return LobbyPlayerList.HasLocalPlayerInSlot(playerSlot);
    }

    // Assigns a controller that hasn't been initialized too (lastJoiningController)
    private static void AssignUnusedController(Controller controller, bool isSecondKeyboardPlayer)
    {
        // Scans the slots in order and gives the controller to the first one that is playing (or
        // any slot while AllowNewPlayers is set), is local and has no enabled map. Example: slot 0
        // plays with a gamepad, slot 1 is empty and AllowNewPlayers is true, so slot 1 gets the
        // device and OnPlayerSlotJoined(1) fires.
        for (int playerSlot = 0; playerSlot < PlayerManager.PlayerSlotCount; playerSlot++)
        {
            PlayerData playerData = PlayerManager.GetRawPlayerInSlot(playerSlot);
            if (playerData.playing || AllowNewPlayers)
            {
                if (IsPlayerSlotLocal(playerSlot) && !PlayerHasEnabledMap(playerData.player))
                {
                    AddControllerToPlayer(controller, playerData.player, isSecondKeyboardPlayer);
                    GameManager.Instance.IgnoreSystemInputThisFrame = true;

                    if (OnPlayerSlotJoined != null)
                    {
                        OnPlayerSlotJoined(playerSlot);
                    }
                    return;
                }
            }
        }

        // Reached only when no slot qualified; a later unplaced press overwrites these values.
        lastJoiningController = controller;
        lastJoiningWasSecondKeyboardPlayer = isSecondKeyboardPlayer;
    }

    // Assigns a controller that has already been initialized once.
    private static void AddControllerToPlayer(Controller controller, Player player, bool isSecondKeyboardPlayer)
    {
        Debug.LogWarning("Adding " + controller.name + " (" + controller.type + " " + controller.id + ": " + controller.hardwareName + ") to RewiredPlayer " + player.id);
        // InitializeController first pulls the device off the other players, then
        // InitializeRewiredPlayer empties the target. The player ends up holding only this device,
        // with only the maps enabled below.
        InitializeController(controller);
        InitializeRewiredPlayer(player);
        player.controllers.AddController(controller, false);
        // Mouse and keyboard share this branch. The first keyboard player gets keyboard map 0 plus
        // the mouse flag and all mouse maps; the second gets keyboard map 1 only. The player must
        // have at least two keyboard maps for this indexing.
        if (controller.type == ControllerType.Keyboard || controller.type == ControllerType.Mouse)
        {
            // Hacky way of indexing individual keyboard ControllerMaps
            List<ControllerMap> keyboardMaps = new List<ControllerMap>(player.controllers.maps.GetAllMaps(ControllerType.Keyboard));
            if (!isSecondKeyboardPlayer)
            {
                keyboardMaps[0].enabled = true;
                player.controllers.hasMouse = true;
                player.controllers.maps.SetAllMapsEnabled(true, ControllerType.Mouse);
                Debug.Log("Added mouse + keyboard");
            }
            else
            {
                keyboardMaps[1].enabled = true;
                Debug.Log("Added keyboard only");
            }
        }
        else
        {
            // Joysticks and other types get every map of their type enabled.
            player.controllers.maps.SetAllMapsEnabled(true, controller.type);
        }
    }
}
