/*
 * Runs the connected main screen. It draws the immediate-mode GUI for signals, turns, vehicles and
 * automations, turns touches into camera moves and object picks, and applies server messages to
 * the shared system model. OnCommandReceived puts commands into IncomingCommands, and Update
 * drains that queue into ProcessCommand, which updates Main.SystemModel and asks World3DBuilder to
 * build or remove 3D objects. OnGUI reads the same model on each pass to draw lists, and queues
 * client commands through GTMobileCommunication when the user toggles something. LateUpdate
 * applies slider and touch input to the CameraOperations instance that Init creates, so Init must
 * run before the per-frame methods.
 */
namespace AssemblyCSharp.States
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using AssemblyCSharp.NetworkCommunication;
    using static AssemblyCSharp.NetworkCommunication.GTMobileCommands;
    using AssemblyCSharp.Scripts;
    using AssemblyCSharp.Track;
    using AssemblyCSharp.TrackHelper;
    using AssemblyCSharp.TrackObjects;
    using Assets.Track;
    using UnityEngine;

    public class StateMain : IState
    {
        /// <summary>
        /// Which side menu the 3D view shows. None means no menu is open, which lets touches reach
        /// the whole 3D area in IsTouchIn3DArea.
        /// </summary>
        private enum MenuStates
        {
            None,

            Signals,

            Turns,

            Vehicles,

            Automation
        }

        /// <summary>
        /// Tab selected in the phone command view. The field that holds it is never assigned before
        /// use, so the phone view starts on Signals, the first value.
        /// </summary>
        private enum PhoneMenuStates
        {
            Signals,

            Turns,

            Vehicles,

            Automations
        }

        /// <summary>
        /// Top-level layout: the 3D track view with at most one side menu, or the command view that
        /// lists everything at once.
        /// </summary>
        public enum State
        {
            ThreeDimensionalView,

            CommandView
        }

        /// <summary>
        /// The height is recomputed on every OnGUI pass from PhoneScale, so the value set here only
        /// holds until the first GUI pass.
        /// </summary>
        private static Vector2 SizeOfHeadline = new Vector2(48f, 48f);

        /// <summary>
        /// Top-left corner of the side menu, below the 50-unit navigation bar. OnGUI rescales its y
        /// on each pass.
        /// </summary>
        private static Vector2 PositionOfCommandMenu = new Vector2(0f, 50f);

        public static readonly Vector2 PositionOfPhoneCommandMenu = new Vector2(0f, 100f);

        /// <summary>
        /// Set on each OnGUI pass to 20% of the screen width by the screen height minus the bar.
        /// List methods compare content height against its y to decide on scrolling, and
        /// IsTouchIn3DArea uses its x as the open menu's right edge.
        /// </summary>
        private static Vector2 SizeOfMenu;

        /// <summary>
        /// Thickness of the line under each headline. List start offsets add it to the headline
        /// height.
        /// </summary>
        private static Vector2 SizeOfHeadlineUnderline;

        /// <summary>
        /// Scroll offsets, one per list, passed by ref into DrawScrollViewStart.
        /// OpenObjectMenuBasedOnObject also writes them to jump to a picked object.
        /// </summary>
        public Vector2 ScrollPositionSignals = Vector2.zero;

        public Vector2 ScrollPositionTurns = Vector2.zero;

        public Vector2 ScrollPositionVehicles = Vector2.zero;

        public Vector2 ScrollPositionAutomations = Vector2.zero;

        /// <summary>
        /// Base row height of 120 for signals and automations, multiplied by the scale passed in.
        /// Vehicles use 1.5 times it, and scroll jumps to picked objects are computed from it.
        /// </summary>
        public Vector3 SizeOfElement = new Vector2(100f, 120f);

        /// <summary>
        /// Filled by OnCommandReceived and emptied by Update, both under a lock on the queue
        /// itself, so commands are applied inside the frame loop rather than in the receiving
        /// callback.
        /// </summary>
        public Queue<IGTMobileCommand> IncomingCommands = new Queue<IGTMobileCommand>();

        /// <summary>
        /// Init overrides this default depending on device flags.
        /// </summary>
        private State CurrentState = State.ThreeDimensionalView;

        public bool ShowMainCamera
        {
            get
            {
                return this.VehicleInFocus != null || this.ShowMainCameraWhenVehicleInFocus;
            }
        }

        /// <summary>
        /// Set from the focus panel's camera button. While a vehicle is focused and this is true,
        /// the rotation slider, pan and zoom act on the main camera instead of the vehicle camera.
        /// </summary>
        public bool ShowMainCameraWhenVehicleInFocus { get; set; }

        /// <summary>
        /// Vehicle the 3D camera follows. It is set by the camera button in the vehicles menu and
        /// cleared by the panel's exit button or when the vehicle is missing from frame data. While
        /// non-null, OnGUI shows the focus panel, and Update skips touch picking unless the main
        /// camera is chosen.
        /// </summary>
        public Vehicle VehicleInFocus { get; set; }

        /// <summary>
        /// Open side menu in the 3D view. Picking an object in 3D opens the matching menu, and
        /// focusing a vehicle closes it.
        /// </summary>
        private MenuStates CurrentMenu = MenuStates.None;

        private PhoneMenuStates CurrentPhoneMenuStates;

        /// <summary>
        /// Created in Init and used by the GUI, Update and LateUpdate. Those calls fail with a null
        /// reference if Init has not run.
        /// </summary>
        private CameraOperations cameraOperator;

        /// <summary>
        /// Set by DrawScrollViewStart once a one-finger drag has moved more than 50 units
        /// vertically, and cleared when the touch count is not one. List buttons and sliders ignore
        /// input while it is set, so lifting a finger after a drag does not also press the item
        /// under it.
        /// </summary>
        private bool MenuIsScrolling;

        /// <summary>
        /// Vehicle claimed with the driving button in the command view; only one can be claimed at
        /// a time. While set, it is drawn first and expanded, and controls of the other vehicles
        /// are disabled.
        /// </summary>
        private Vehicle DrivingVehicle;

        /// <summary>
        /// Time.time of the last frame-data request. Init resets it to 0.
        /// </summary>
        private float TimeStampForLastFrameDataRequest;

        /// <summary>
        /// Output of the pick raycast in Update. It is a field because Physics.Raycast writes it
        /// through out.
        /// </summary>
        private RaycastHit MainCameraRaycastHit;

        /// <summary>
        /// Transform of the last picked 3D object; its particle emission serves as the highlight.
        /// It stays set after a tap misses, so tapping that same object again later still counts as
        /// a repeat tap.
        /// </summary>
        private Transform LastParticleEmitter;

        /// <summary>
        /// Main camera rotation in degrees from the bottom slider. LateUpdate snaps it near
        /// 30-degree steps and pushes it into cameraOperator.
        /// </summary>
        private float CameraRotationSliderValue;

        /// <summary>
        /// Counterpart for the vehicle camera, driven by the slider when a vehicle is focused and
        /// the main camera is not chosen.
        /// </summary>
        private float VehicleCameraRotationSliderValue;

        /// <summary>
        /// Set when LateUpdate applied a rotation change. It blocks touch pan and zoom until all
        /// fingers are lifted, so dragging the slider does not also move the camera.
        /// </summary>
        private bool IsCameraRotationSliderMoving;

        /// <summary>
        /// Speed before the slider moved in the current call. It is shared by the focus panel and
        /// every vehicle row, and each writes it before reading it.
        /// </summary>
        private int lastSpeed;

        /// <summary>
        /// Size of the square vehicle-row buttons and of their gap, recomputed at the start of each
        /// ShowVehiclesOnScreen. OnGUI also uses the margin to place the Log out button, so the
        /// margin is 0 until the vehicle list has been drawn once.
        /// </summary>
        private float VehicleButtonSize;

        private float VehicleButtonMargin;

        /// <summary>
        /// Content size of the most recently started scroll view. DrawScrollViewStart and
        /// ShowVehiclesOnScreen both overwrite it.
        /// </summary>
        private Vector2 VehicleScrollSizeNeeded;

        /// <summary>
        /// Screen position where the current one-finger drag began. Together with
        /// ScrollPositionPointOfOrigin it lets DrawScrollViewStart scroll by the total drag
        /// distance rather than by the per-frame delta.
        /// </summary>
        private Vector2 touchStartPosition = Vector2.zero;

        private Vector2 deltaPositionCustom = Vector2.zero;

        /// <summary>
        /// Scroll position at the moment the drag began.
        /// </summary>
        private Vector2 ScrollPositionPointOfOrigin = Vector2.zero;

        /// <summary>
        /// Resets scroll, menu and timer state and creates a new CameraOperations. Phones and
        /// GTCommand builds open straight into the command view. A GTPosition tablet gets the 3D
        /// view, with the camera initialized and centered on the track graph's X and Y bounds. Any
        /// other flag combination keeps the current state and does not call the camera operator's
        /// Init.
        /// </summary>
        public void Init()
        {
            this.ScrollPositionSignals = Vector2.zero;
            this.ScrollPositionTurns = Vector2.zero;
            this.ScrollPositionVehicles = Vector2.zero;
            this.ScrollPositionAutomations = Vector2.zero;
            this.MenuIsScrolling = false;
            this.CurrentMenu = MenuStates.None;
            cameraOperator = new CameraOperations();
            this.ShowMainCameraWhenVehicleInFocus = false;
            this.TimeStampForLastFrameDataRequest = 0;

            if (GameConstants.IsPhone || GameConstants.IsGTCommand)
            {
                this.CurrentState = State.CommandView;
            }
            else if (GameConstants.IsGTPosition && GameConstants.IsTablet)
            {
                CurrentState = State.ThreeDimensionalView;
                cameraOperator.Init();
                this.CameraRotationSliderValue = 0.0f;

                cameraOperator.CenterCamera(World3DBuilder.LowestXValueInGraph, World3DBuilder.HighestXValueInGraph, World3DBuilder.LowestYValueInGraph, World3DBuilder.HighestYValueInGraph);

                VehicleCameraRotationSliderValue = 0.0f;
            }
        }

        /// <summary>
        /// Only clears the running flag. The next OnGUI pass sees the flag and does the teardown
        /// and state change, so logging out takes effect on the following GUI pass.
        /// </summary>
        private void LogOut()
        {
            GTMobileCommunication.IsRunning = false;
        }

        /// <summary>
        /// Draws the layout chosen by CurrentState; activeToInput is not read here. Every list is
        /// read straight from Main.SystemModel, so changes made by ProcessCommand show on the next
        /// pass.
        /// </summary>
        public void OnGUI(bool activeToInput)
        {
            // Teardown after LogOut: reset the camera, drop the client and all model data, then
            // request StateFindPC. The rest of this pass still draws, using the emptied models.
            if (!GTMobileCommunication.IsRunning)
            {
                this.cameraOperator.Init();

                //Clearing client model on log out operation.
                GTMobileCommunication.ClearClient();
                Main.SystemModel.ClearAll();
                Utility.ClearAllModels();
                Main.StateManager.SetNextState(new StateFindPC());
            }

            GUI.skin = ResourceManager.GuiSkinConnected;

            // Sizes are recomputed on each pass so they follow screen size and phone scale.
            // Example: on a phone with PhoneScale 2, the headline is 48 by 96 and the menu starts
            // at y 100.
            SizeOfHeadline = new Vector2(48f, 48f * (GameConstants.IsPhone ? GameConstants.PhoneScale : 1f));
            SizeOfMenu = new Vector2(GameConstants.ScreenWidth * 0.2f, GameConstants.ScreenHeight - 50f * (GameConstants.IsPhone ? GameConstants.PhoneScale : 1f));
            PositionOfCommandMenu = new Vector2(0f, 50f * (GameConstants.IsPhone ? GameConstants.PhoneScale : 1f));
            SizeOfHeadlineUnderline = new Vector2(GameConstants.ScreenWidth * 0.2f, 5f * (GameConstants.IsPhone ? GameConstants.PhoneScale : 1f));
            ResourceManager.GUIStyleNavigationButton.fontSize = (GameConstants.IsPhone ? (int)(14f * GameConstants.PhoneScale) : 14);

            switch (this.CurrentState)
            {
                // 3D view: a top bar with four menu buttons, Log out and the switch to command
                // view; a rotation slider with degree labels; the focus panel; a stop button; and
                // at most one side menu.
                case State.ThreeDimensionalView:
                    if (GUI.Button(new Rect(0, 0, 100, 50), Localizer.GetString(StringConstants.Texts.MenuHeadlineSignals), ResourceManager.GUIStyleNavigationButton))
                    {
                        this.CurrentMenu = MenuStates.Signals;
                    }

                    if (GUI.Button(new Rect(100, 0, 100, 50), Localizer.GetString(StringConstants.Texts.MenuHeadlineTurns), ResourceManager.GUIStyleNavigationButton))
                    {
                        this.CurrentMenu = MenuStates.Turns;
                    }

                    if (GUI.Button(new Rect(200, 0, 100, 50), Localizer.GetString(StringConstants.Texts.MenuHeadlineVehicles), ResourceManager.GUIStyleNavigationButton))
                    {
                        this.CurrentMenu = MenuStates.Vehicles;
                    }

                    if (GUI.Button(new Rect(300, 0, 100, 50), Localizer.GetString(StringConstants.Texts.MenuHeadlineAutomations), ResourceManager.GUIStyleNavigationButton))
                    {
                        this.CurrentMenu = MenuStates.Automation;
                    }

                    if (GUI.Button(new Rect(GameConstants.ScreenWidth - 300, 0, 100, 50), Localizer.GetString(StringConstants.Texts.LogOut), ResourceManager.GUIStyleNavigationButton))
                    {
                        this.LogOut();
                    }

                    if (GUI.Button(new Rect(GameConstants.ScreenWidth - 200, 0, 200, 50), Localizer.GetString(StringConstants.Texts.SwitchToCommandView), ResourceManager.GUIStyleNavigationButton))
                    {
                        this.CurrentState = State.CommandView;
                    }

                    // The slider drives the main camera unless a vehicle is focused and the main
                    // camera is not chosen; in that case it drives the vehicle camera. Both
                    // sliders are given the limits 180 then -180, and LateUpdate snaps whatever
                    // value is set here.
                    if (VehicleInFocus == null)
                    {
                        CameraRotationSliderValue = GUI.HorizontalSlider(new Rect(GameConstants.ScreenWidth / 4, GameConstants.ScreenHeight - 34, GameConstants.ScreenWidth / 2, 30), CameraRotationSliderValue, 180, -180, ResourceManager.GuiSkinConnecting.horizontalSlider, ResourceManager.GuiSkinConnecting.horizontalSliderThumb);
                    }
                    else if ((VehicleInFocus != null && ShowMainCameraWhenVehicleInFocus))
                    {
                        CameraRotationSliderValue = GUI.HorizontalSlider(new Rect(GameConstants.ScreenWidth / 4, GameConstants.ScreenHeight - 34, GameConstants.ScreenWidth / 2, 30), CameraRotationSliderValue, 180, -180, ResourceManager.GuiSkinConnecting.horizontalSlider, ResourceManager.GuiSkinConnecting.horizontalSliderThumb);
                    }
                    else
                    {
                        VehicleCameraRotationSliderValue = GUI.HorizontalSlider(new Rect(GameConstants.ScreenWidth / 4, GameConstants.ScreenHeight - 34, GameConstants.ScreenWidth / 2, 30), VehicleCameraRotationSliderValue, 180, -180, ResourceManager.GuiSkinConnecting.horizontalSlider, ResourceManager.GuiSkinConnecting.horizontalSliderThumb);
                    }
                    
                    // Labels and tick marks sit at twelfths of the width because the slider spans
                    // 3/12 to 9/12 of the screen, so six 60-degree segments give seven marks. With
                    // width 1200 the marks fall near 300, 400 and so on up to 900, each shifted a
                    // few units to center its glyph.
                    GUI.Label(new Rect(3 * GameConstants.ScreenWidth / 12 - 2, GameConstants.ScreenHeight - 20, 10, 20), "-180°", ResourceManager.GUIStyleSliderText);
                    GUI.Label(new Rect(4 * GameConstants.ScreenWidth / 12 - 3, GameConstants.ScreenHeight - 20, 10, 20), "-120°", ResourceManager.GUIStyleSliderText);
                    GUI.Label(new Rect(5 * GameConstants.ScreenWidth / 12 - 4, GameConstants.ScreenHeight - 20, 10, 20), "-60°", ResourceManager.GUIStyleSliderText);
                    GUI.Label(new Rect(6 * GameConstants.ScreenWidth / 12 - 5, GameConstants.ScreenHeight - 20, 10, 20), "0°", ResourceManager.GUIStyleSliderText);
                    GUI.Label(new Rect(7 * GameConstants.ScreenWidth / 12 - 6, GameConstants.ScreenHeight - 20, 10, 20), "+60°", ResourceManager.GUIStyleSliderText);
                    GUI.Label(new Rect(8 * GameConstants.ScreenWidth / 12 - 7, GameConstants.ScreenHeight - 20, 10, 20), "+120°", ResourceManager.GUIStyleSliderText);
                    GUI.Label(new Rect(9 * GameConstants.ScreenWidth / 12 - 8, GameConstants.ScreenHeight - 20, 10, 20), "+180°", ResourceManager.GUIStyleSliderText);

                    GUI.Label(new Rect(3 * GameConstants.ScreenWidth / 12 + 1, GameConstants.ScreenHeight - 38, 10, 20), "|", ResourceManager.GUIStyleSliderMarks);
                    GUI.Label(new Rect(4 * GameConstants.ScreenWidth / 12 - 1, GameConstants.ScreenHeight - 38, 10, 20), "|", ResourceManager.GUIStyleSliderMarks);
                    GUI.Label(new Rect(5 * GameConstants.ScreenWidth / 12 - 3, GameConstants.ScreenHeight - 38, 10, 20), "|", ResourceManager.GUIStyleSliderMarks);
                    GUI.Label(new Rect(6 * GameConstants.ScreenWidth / 12 - 5, GameConstants.ScreenHeight - 38, 10, 20), "|", ResourceManager.GUIStyleSliderMarks);
                    GUI.Label(new Rect(7 * GameConstants.ScreenWidth / 12 - 7, GameConstants.ScreenHeight - 38, 10, 20), "|", ResourceManager.GUIStyleSliderMarks);
                    GUI.Label(new Rect(8 * GameConstants.ScreenWidth / 12 - 9, GameConstants.ScreenHeight - 38, 10, 20), "|", ResourceManager.GUIStyleSliderMarks);
                    GUI.Label(new Rect(9 * GameConstants.ScreenWidth / 12 - 11, GameConstants.ScreenHeight - 38, 10, 20), "|", ResourceManager.GUIStyleSliderMarks);

                    if (VehicleInFocus != null)
                    {
                        ShowVehicleInFocus(VehicleInFocus);
                    }

                    // Bottom-right stop button. It queues StopAll whatever menu is open.
                    if (GUI.Button(new Rect(GameConstants.ScreenWidth - 100, GameConstants.ScreenHeight - 100, 100, 100), string.Empty, ResourceManager.GUIStyleStopButton))
                    {
                        GTMobileCommunication.EnqueueCommand(new GenericCommand(GTMobileCommandType.StopAll));
                    }

                    // All side menus share one position and size. Each list starts below the
                    // headline and underline plus 5 units, at scale 1.
                    switch (CurrentMenu)
                    {
                        case MenuStates.Signals:
                            ShowMenuPrototype(PositionOfCommandMenu, SizeOfMenu);
                            ShowMenuHeadline(Localizer.GetString(StringConstants.Texts.MenuHeadlineSignals), PositionOfCommandMenu, SizeOfMenu.x, 1);

                            ShowSignalsOnScreen(Main.SystemModel.Signals, new Vector2(10, PositionOfCommandMenu.y + SizeOfHeadline.y + SizeOfHeadlineUnderline.y + 5), SizeOfMenu.x, 1);
                            break;
                        case MenuStates.Turns:
                            ShowMenuPrototype(PositionOfCommandMenu, SizeOfMenu);
                            ShowMenuHeadline(Localizer.GetString(StringConstants.Texts.MenuHeadlineTurns), PositionOfCommandMenu, SizeOfMenu.x, 1);

                            ShowTurnsOnScreen(Main.SystemModel.Turns, new Vector2(10, PositionOfCommandMenu.y + SizeOfHeadline.y + SizeOfHeadlineUnderline.y + 5), SizeOfMenu.x, 1);
                            break;
                        case MenuStates.Vehicles:
                            ShowMenuPrototype(PositionOfCommandMenu, SizeOfMenu);
                            ShowMenuHeadline(Localizer.GetString(StringConstants.Texts.MenuHeadlineVehicles), PositionOfCommandMenu, SizeOfMenu.x, 1);

                            // Passing true for Is3D gives each vehicle a camera-select button
                            // instead of the driving button.
                            ShowVehiclesOnScreen(Main.SystemModel.Vehicles, new Vector2(10, PositionOfCommandMenu.y + SizeOfHeadline.y + SizeOfHeadlineUnderline.y + 5), SizeOfMenu.x, true, 1);
                            break;
                        case MenuStates.Automation:
                            ShowMenuPrototype(PositionOfCommandMenu, SizeOfMenu);
                            ShowMenuHeadline(Localizer.GetString(StringConstants.Texts.MenuHeadlineAutomations), PositionOfCommandMenu, SizeOfMenu.x, 1);

                            ShowAutomationsOnScreen(Main.SystemModel.Automations, new Vector2(10, PositionOfCommandMenu.y + SizeOfHeadline.y + SizeOfHeadlineUnderline.y + 5), SizeOfMenu.x, 1);
                            break;
                        case MenuStates.None:
                            break;
                    }

                    break;
                // Command view: Log out at the top right, then either four side-by-side columns on
                // tablets or a tab bar with one list on phones.
                case State.CommandView:
                    // Only a GTPosition tablet can return to 3D. Leaving releases the driving
                    // vehicle back to Normal and unhighlights it.
                    if (GameConstants.IsGTPosition && GameConstants.IsTablet)
                    {
                        if (GUI.Button(new Rect(0, 0, 250, 50), Localizer.GetString(StringConstants.Texts.SwitchToVisualRepresentation), ResourceManager.GUIStyleNavigationButton))
                        {
                            if (DrivingVehicle != null)
                            {
                                DrivingVehicle.HighlightedInGUI = false;
                                DrivingVehicle.GUIState = VehicleInGUIStates.Normal;
                                DrivingVehicle = null;
                            }

                            this.CurrentState = State.ThreeDimensionalView;
                        }
                    }

                    // On phones the Log out width is a 4.5th of the screen, capped at 150, minus
                    // one margin. Its x subtracts a third of the screen, capped at 173, plus two
                    // margins. VehicleButtonMargin comes from the last vehicle list draw.
                    if (GUI.Button(
                            new Rect(
                                GameConstants.ScreenWidth
                                - (GameConstants.IsPhone ? Math.Min(GameConstants.ScreenWidth / 3, 173) : 100)
                                - VehicleButtonMargin * 2, 
                                0, 
                                (GameConstants.IsPhone ? Math.Min(GameConstants.ScreenWidth / 4.5f, 150f) : 100f)
                                - VehicleButtonMargin, 
                                GameConstants.IsPhone ? 50f / GameConstants.PhoneScale : 50f), 
                            Localizer.GetString(StringConstants.Texts.LogOut), 
                            ResourceManager.GUIStyleNavigationButton))
                    {
                        this.LogOut();
                    }

                    // Background behind the lists, starting under the top bar.
                    GUI.Box(new Rect(0, 50f * (GameConstants.IsPhone ? GameConstants.PhoneScale : 1f), GameConstants.ScreenWidth, GameConstants.ScreenHeight), ResourceManager.TextureBackgroundFill);

                    // Tablet: a stop button left of Log out, then four columns each 25% wide,
                    // split by 2-unit separators that start below the headlines.
                    if (GameConstants.IsTablet)
                    {
                        if (GUI.Button(new Rect(Screen.width - (GameConstants.IsPhone ? Math.Min(GameConstants.ScreenWidth / 3, 150) : 100) * 2 - VehicleButtonMargin, 0, GameConstants.IsPhone ? Math.Min(GameConstants.ScreenWidth / 4.5f, 150f) : 100, 50f / (GameConstants.IsPhone ? GameConstants.PhoneScale : 1f)), string.Empty, ResourceManager.GUIStyleCommandStopButton))
                        {
                            GTMobileCommunication.EnqueueCommand(new GenericCommand(GTMobileCommandType.StopAll));
                        }

                        ShowMenuPrototype(new Vector2(0, 50), new Vector2(GameConstants.ScreenWidth * 0.25f, GameConstants.ScreenHeight), false);
                        ShowMenuPrototype(new Vector2(GameConstants.ScreenWidth * 0.25f, 50), new Vector2(GameConstants.ScreenWidth * 0.25f, GameConstants.ScreenHeight), false);
                        ShowMenuPrototype(new Vector2(GameConstants.ScreenWidth * 0.5f, 50), new Vector2(GameConstants.ScreenWidth * 0.25f, GameConstants.ScreenHeight), false);
                        ShowMenuPrototype(new Vector2(GameConstants.ScreenWidth * 0.75f, 50), new Vector2(GameConstants.ScreenWidth * 0.25f, GameConstants.ScreenHeight), false);

                        Utility.DrawMenuSeperator(new Rect(GameConstants.ScreenWidth * 0.25f - 1, 55 + SizeOfHeadline.y + SizeOfHeadlineUnderline.y, 2, GameConstants.ScreenHeight));
                        Utility.DrawMenuSeperator(new Rect(GameConstants.ScreenWidth * 0.5f - 1, 55 + SizeOfHeadline.y + SizeOfHeadlineUnderline.y, 2, GameConstants.ScreenHeight));
                        Utility.DrawMenuSeperator(new Rect(GameConstants.ScreenWidth * 0.75f - 1, 55 + SizeOfHeadline.y + SizeOfHeadlineUnderline.y, 2, GameConstants.ScreenHeight));

                        ShowMenuHeadline(Localizer.GetString(StringConstants.Texts.MenuHeadlineSignals), new Vector2(0, PositionOfCommandMenu.y), GameConstants.ScreenWidth * 0.25f, 1);
                        ShowMenuHeadline(Localizer.GetString(StringConstants.Texts.MenuHeadlineTurns), new Vector2(GameConstants.ScreenWidth * 0.25f, PositionOfCommandMenu.y), GameConstants.ScreenWidth * 0.25f, 1);
                        ShowMenuHeadline(Localizer.GetString(StringConstants.Texts.MenuHeadlineVehicles), new Vector2(GameConstants.ScreenWidth * 0.5f, PositionOfCommandMenu.y), GameConstants.ScreenWidth * 0.25f, 1);
                        ShowMenuHeadline(Localizer.GetString(StringConstants.Texts.MenuHeadlineAutomations), new Vector2(GameConstants.ScreenWidth * 0.75f, PositionOfCommandMenu.y), GameConstants.ScreenWidth * 0.25f, 1);

                        // Each column's list starts 10 units into its column and is 5 units
                        // narrower than the column.
                        ShowSignalsOnScreen(Main.SystemModel.Signals, new Vector2(10, PositionOfCommandMenu.y + SizeOfHeadline.y + SizeOfHeadlineUnderline.y + 5), GameConstants.ScreenWidth * 0.25f - 5, 1);
                        ShowTurnsOnScreen(Main.SystemModel.Turns, new Vector2(GameConstants.ScreenWidth * 0.25f + 10, PositionOfCommandMenu.y + SizeOfHeadline.y + SizeOfHeadlineUnderline.y + 5), GameConstants.ScreenWidth * 0.25f - 5, 1);
                        // Passing false for Is3D gives driving buttons instead of camera buttons.
                        ShowVehiclesOnScreen(Main.SystemModel.Vehicles, new Vector2(GameConstants.ScreenWidth * 0.5f + 10, PositionOfCommandMenu.y + SizeOfHeadline.y + SizeOfHeadlineUnderline.y + 5), GameConstants.ScreenWidth * 0.25f - 5, false, 1);
                        ShowAutomationsOnScreen(Main.SystemModel.Automations, new Vector2(GameConstants.ScreenWidth * 0.75f + 10, PositionOfCommandMenu.y + SizeOfHeadline.y + SizeOfHeadlineUnderline.y + 5), GameConstants.ScreenWidth * 0.25f - 5, 1);
                    }
                    else if (GameConstants.IsPhone)
                    {
                        // Phone: a stop button at the top left, then four tabs each a 4.5th of the
                        // width and spaced a 4.2th apart. Below them, the selected list fills the
                        // full width with PhoneScale applied.
                        GUI.DrawTexture(new Rect(0, 30f * GameConstants.PhoneScale, GameConstants.ScreenWidth, 50f / GameConstants.PhoneScale), ResourceManager.TextureBackgroundFill);
                        if (GUI.Button(new Rect(0, 0, Math.Max(GameConstants.ScreenWidth / 4, 100), 50f / GameConstants.PhoneScale), string.Empty, ResourceManager.GUIStyleCommandStopButton))
                        {
                            GTMobileCommunication.EnqueueCommand(new GenericCommand(GTMobileCommandType.StopAll));
                        }

                        if (GUI.Button(new Rect(0, 50f / GameConstants.PhoneScale, GameConstants.ScreenWidth / 4.5f, 50f / GameConstants.PhoneScale), Localizer.GetString(StringConstants.Texts.MenuHeadlineSignals), ResourceManager.GUIStyleNavigationButton))
                        {
                            this.CurrentPhoneMenuStates = PhoneMenuStates.Signals;
                        }

                        if (GUI.Button(new Rect(GameConstants.ScreenWidth / 4.2f, 50f / GameConstants.PhoneScale, GameConstants.ScreenWidth / 4.5f, 50f / GameConstants.PhoneScale), Localizer.GetString(StringConstants.Texts.MenuHeadlineTurns), ResourceManager.GUIStyleNavigationButton))
                        {
                            this.CurrentPhoneMenuStates = PhoneMenuStates.Turns;
                        }

                        if (GUI.Button(new Rect(GameConstants.ScreenWidth / 4.2f * 2, 50f / GameConstants.PhoneScale, GameConstants.ScreenWidth / 4.5f, 50f / GameConstants.PhoneScale), Localizer.GetString(StringConstants.Texts.MenuHeadlineVehicles), ResourceManager.GUIStyleNavigationButton))
                        {
                            this.CurrentPhoneMenuStates = PhoneMenuStates.Vehicles;
                        }

                        if (GUI.Button(new Rect(GameConstants.ScreenWidth / 4.2f * 3, 50f / GameConstants.PhoneScale, GameConstants.ScreenWidth / 4.5f, 50f / GameConstants.PhoneScale), Localizer.GetString(StringConstants.Texts.MenuHeadlineAutomations), ResourceManager.GUIStyleNavigationButton))
                        {
                            this.CurrentPhoneMenuStates = PhoneMenuStates.Automations;
                        }

                        // On phones, lists start one tab-row height below the normal menu origin.
                        Vector2 phoneMenuPosition = new Vector2(PositionOfCommandMenu.x, PositionOfCommandMenu.y + 50f / GameConstants.PhoneScale);

                        ShowMenuPrototype(new Vector2(0, 60), new Vector2(GameConstants.ScreenWidth, GameConstants.ScreenHeight), false);
                        
                        switch (CurrentPhoneMenuStates)
                        {
                            case PhoneMenuStates.Signals:
                                ShowMenuHeadline(Localizer.GetString(StringConstants.Texts.MenuHeadlineSignals), phoneMenuPosition, GameConstants.ScreenWidth, GameConstants.PhoneScale);

                                ShowSignalsOnScreen(Main.SystemModel.Signals, new Vector2(10, phoneMenuPosition.y + SizeOfHeadline.y + SizeOfHeadlineUnderline.y + 5), GameConstants.ScreenWidth - 20, GameConstants.PhoneScale);

                                break;
                            case PhoneMenuStates.Turns:
                                ShowMenuHeadline(Localizer.GetString(StringConstants.Texts.MenuHeadlineTurns), phoneMenuPosition, GameConstants.ScreenWidth, GameConstants.PhoneScale);

                                ShowTurnsOnScreen(Main.SystemModel.Turns, new Vector2(10, phoneMenuPosition.y + SizeOfHeadline.y + SizeOfHeadlineUnderline.y + 5), GameConstants.ScreenWidth - 20, GameConstants.PhoneScale);
                       
                                break;
                            case PhoneMenuStates.Vehicles:
                                ShowMenuHeadline(Localizer.GetString(StringConstants.Texts.MenuHeadlineVehicles), phoneMenuPosition, GameConstants.ScreenWidth, GameConstants.PhoneScale);

                                ShowVehiclesOnScreen(Main.SystemModel.Vehicles, new Vector2(10, phoneMenuPosition.y + SizeOfHeadline.y + SizeOfHeadlineUnderline.y + 5), GameConstants.ScreenWidth - 20, false, GameConstants.PhoneScale);
                        
                                break;
                            case PhoneMenuStates.Automations:
                                ShowMenuHeadline(Localizer.GetString(StringConstants.Texts.MenuHeadlineAutomations), phoneMenuPosition, GameConstants.ScreenWidth, GameConstants.PhoneScale);

                                ShowAutomationsOnScreen(Main.SystemModel.Automations, new Vector2(10, phoneMenuPosition.y + SizeOfHeadline.y + SizeOfHeadlineUnderline.y + 5), GameConstants.ScreenWidth - 20, GameConstants.PhoneScale);

                                break;
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Handled like a log out, so the next OnGUI pass returns to StateFindPC.
        /// </summary>
        public void ConnectionFailed()
        {
            this.LogOut();
        }

        /// <summary>
        /// Bottom panel for the focused vehicle, 552 by 100 and centered. It shows the id and name,
        /// speed slider, direction button, function grid, camera switch and exit button. Each
        /// section is placed from the panel's left edge plus multiples of a quarter of its width.
        /// </summary>
        private void ShowVehicleInFocus(Vehicle v)
        {
            var position = new Rect(GameConstants.ScreenWidth / 2 - 275, GameConstants.ScreenHeight - 135, 552, 100);

            GUI.Label(position, ResourceManager.TextureVehicleSelectMenuBackground);
            GUI.Label(new Rect(position.xMin + 30, position.yMin + 15, 100, 20), v.Id, ResourceManager.GUIStyleItemIDSmall);
            // The name is left blank when it equals the id, so the id is not shown twice.
            GUI.Label(new Rect(position.xMin + 30, position.yMin + 35, 100, 20), (v.Id.Equals(v.Name) ? string.Empty : v.Name), ResourceManager.GUIStyleItemNameSmall);

            // Speed changes are limited on each pass to a tenth of MaxSpeedStep, but at least 1.
            // Example: MaxSpeedStep 126, last speed 20, slider dragged to 100: the step is 12, so
            // 32 is kept and sent, and later passes climb further while the slider is held. With
            // MaxSpeedStep 5 the step is 1.
            if (v.HasAdjustableSpeed)
            {
                this.lastSpeed = v.Speed;
                v.Speed = (int)GUI.HorizontalSlider(new Rect(position.xMin + 30, position.yMin + 60, position.width / 4, 30), v.Speed, 0, v.MaxSpeedStep);
                if (v.Speed > this.lastSpeed + Math.Max(v.MaxSpeedStep / 10, 1))
                {
                    v.Speed = this.lastSpeed + Math.Max(v.MaxSpeedStep / 10, 1);
                }
                else if (v.Speed < this.lastSpeed - Math.Max(v.MaxSpeedStep / 10, 1))
                {
                    v.Speed = this.lastSpeed - Math.Max(v.MaxSpeedStep / 10, 1);
                }
                // A command is queued only when the speed really changed. Its third argument is
                // the negation of DrivingForward.
                if (lastSpeed != v.Speed)
                {
                    ClientSetVehicleSpeed cmd = new ClientSetVehicleSpeed(v.Id, (short)v.Speed, !v.DrivingForward);
                    GTMobileCommunication.EnqueueCommand(cmd);
                }
            }

            // One-direction vehicles get a disabled direction button; GUI.enabled is restored
            // right after it.
            if (!v.HasTwoDirections)
            {
                GUI.enabled = false;
            }

            // A click sends the current speed with DrivingForward itself as the flag, the opposite
            // of what speed changes send. It does not change the local model; this class only
            // changes DrivingForward when frame data reports it.
            var directionIcon = v.DrivingForward ? ResourceManager.TextureDrivingReverseIcon : ResourceManager.TextureDrivingForwardIcon;
            if (GUI.Button(new Rect(position.xMin + 30 - 75 + position.width / 4, position.yMin + 15, 85, 30), directionIcon))
            {
                ClientSetVehicleSpeed cmd = new ClientSetVehicleSpeed(v.Id, (short)v.Speed, v.DrivingForward);
                GTMobileCommunication.EnqueueCommand(cmd);
            }
            GUI.enabled = true;

            Utility.DrawMenuSeperator(new Rect(position.xMin + 30 + position.width / 4 + 10, position.yMin + 15, 1, position.height - 30));
            // Function grid, six per row. NumberOfFunctionButtons slots are drawn. Slots beyond
            // the vehicle's Functions are disabled and use texture column 1; column 0 is used for
            // a function that is on. Example: slot 7 sits in row 1, column 1.
            for (int i = 0; i < ResourceManager.NumberOfFunctionButtons; i++)
            {
                var itemInLine = i % 6;
                var line = i / 6;
                if (i >= v.Functions.Length)
                {
                    GUI.enabled = false;
                }

                // The x position starts after the speed section (a quarter width plus 20) and
                // steps by a sixth of a third of the width, plus 10, per column.
                if (GUI.Button(new Rect(position.xMin + 30 + ((position.width / 4 + 20) + itemInLine * (position.width / 3) * 0.16666f + itemInLine * 10), position.yMin + 15 + line * (position.width / 3 * 0.166f + 5), position.width / 3 * 0.166f, position.width / 3 * 0.166f), ResourceManager.TextureFunctionButtons[i, i >= v.Functions.Length ? 1 : v.Functions[i] ? 0 : 1]))
                {
                    // The model is toggled first, so the command carries the new state.
                    v.ToggleFunctionState(i);
                    var cmd = new ClientSetVehicleFunction(v.Id, (byte)i, v.Functions[i]);
                    GTMobileCommunication.EnqueueCommand(cmd);
                }

                GUI.enabled = true;
            }
            Utility.DrawMenuSeperator(new Rect(position.xMin + 30 + (((position.width / 4 + 20) + (position.width / 4 + 20) + 60 + 25)), position.yMin + 15, 1, position.height - 30));

            // The camera button swaps between the main and vehicle cameras; its icon depends on
            // which one is active.
            if (!ShowMainCameraWhenVehicleInFocus)
            {
                if (GUI.Button(new Rect(position.xMin + 30 + (((position.width / 4 + 20) + (position.width / 4 + 20) + 60 + 35)), position.yMin + 15, 60, 30), ResourceManager.TextureVehicleMainCameraButtonIcon))
                {
                    ShowMainCameraWhenVehicleInFocus = true;
                    cameraOperator.DisableVehicleCamera();
                }
            }
            else
            {
                if (GUI.Button(new Rect(position.xMin + 30 + (((position.width / 4 + 20) + (position.width / 4 + 20) + 60 + 35)), position.yMin + 15, 60, 30), ResourceManager.TextureVehicleVehicleCameraButtonIcon))
                {
                    ShowMainCameraWhenVehicleInFocus = false;
                    cameraOperator.EnableVehicleCamera();
                }
            }

            // Exit resets the vehicle camera rotation to 0 both on the slider value and on the
            // operator, so LateUpdate sees no difference. It then returns to the main camera and
            // clears the focus, which hides this panel.
            if (GUI.Button(new Rect(position.xMin + 30 + (((position.width / 4 + 20) + (position.width / 4 + 20) + 60 + 35)), position.yMin + 15 + 40, 60, 30), ResourceManager.TextureVehicleExitButtonIcon))
            {
                VehicleCameraRotationSliderValue = 0.0f;
                cameraOperator.SetVehicleRotation(VehicleCameraRotationSliderValue);
                cameraOperator.VehicleCameraRotation = 0;

                ShowMainCameraWhenVehicleInFocus = false;
                cameraOperator.DisableVehicleCamera();
                VehicleInFocus = null;
            }
        }

        /// <summary>
        /// One row per signal: id and name wrapped to fit, a virtual/point label, and a state image
        /// that toggles the signal when pressed. Rows are SizeOfElement.y * scale high, and a
        /// scroll view wraps them when their total exceeds SizeOfMenu.y minus the offset. Example:
        /// a menu height of 700 with offset y 108 leaves 592, so 4 rows (480) fit and 5 rows (600)
        /// scroll.
        /// </summary>
        private void ShowSignalsOnScreen(List<Signal> signals, Vector2 offset, float width, float scale)
        {
            Vector2 localSizeOfElement = new Vector2(width - 30, SizeOfElement.y * scale);
            bool needsScrolling = localSizeOfElement.y * signals.Count > SizeOfMenu.y - offset.y;
            if (needsScrolling)
            {
                DrawScrollViewStart(offset, new Vector2(localSizeOfElement.x, localSizeOfElement.y * signals.Count), ref ScrollPositionSignals);
            }

            foreach (var signal in signals)
            {
                // Rows picked in 3D are marked with the highlight box.
                if (signal.HighlightedInGUI)
                {
                    GUI.Box(new Rect(offset.x, offset.y - 3*scale, localSizeOfElement.x, localSizeOfElement.y - 2*scale), string.Empty, ResourceManager.GUIStyleHighligtedBox);
                }

                ResourceManager.GUIStyleItemID.fontSize = (int)(20f * scale);
                // The wrap length is the row width divided by 15, so a 300-wide row breaks every
                // 20 characters.
                var insertedIdWithBreaks = InsertNewlineAtInterval(signal.Id + ", " + signal.Name, (int)(localSizeOfElement.x / 15));
                GUI.Label(new Rect(offset.x + 5 * scale, offset.y + 10 * scale, localSizeOfElement.x * 0.75f - 10 * scale, localSizeOfElement.y * 0.4f), insertedIdWithBreaks, ResourceManager.GUIStyleItemID);

                ResourceManager.GUIStyleItemName.fontSize = (int)(20f * scale);
                string displayText = string.Empty;

                // Both flags give two lines of text, one flag gives one line, and neither gives no
                // text.
                if (signal.VirtualSignal && signal.PointSignal)
                {
                    displayText = Localizer.GetString(StringConstants.Texts.VirtualSignal) + "\n" + Localizer.GetString(StringConstants.Texts.PointSignal);
                }
                else if (!signal.VirtualSignal && signal.PointSignal)
                {
                    displayText = Localizer.GetString(StringConstants.Texts.PointSignal);
                }
                else if (signal.VirtualSignal && !signal.PointSignal)
                {
                    displayText = Localizer.GetString(StringConstants.Texts.VirtualSignal);
                }
                else
                {
                    displayText = string.Empty;
                }

                GUI.Label(new Rect(offset.x + 5 * scale, offset.y + 5 * scale + localSizeOfElement.y * 0.45f, localSizeOfElement.x * 0.75f, localSizeOfElement.y * 0.7f), displayText, ResourceManager.GUIStyleItemName);

                // Add correct image to this button
                Texture2D image;

                // When IsThreeAspects is false, green and yellow map to their traffic-light
                // textures and every other state maps to red. When it is true, only green is told
                // apart and every other state shows the red texture.
                if (!signal.IsThreeAspects)
                {
                    if (signal.State == SignalStates.GREEN)
                    {
                        image = ResourceManager.TextureTrafficLightGreen;
                    }
                    else if (signal.State == SignalStates.YELLOW)
                    {
                        image = ResourceManager.TextureTrafficLightYellow;
                    }
                    else
                    {
                        image = ResourceManager.TextureTrafficLightRed;
                    }
                }
                else
                {
                    if (signal.State == SignalStates.GREEN)
                    {
                        image = ResourceManager.TextureSignalTwoAspectGreen;
                    }
                    else
                    {
                        image = ResourceManager.TextureSignalTwoAspectRed;
                    }
                }

                // The image button covers the right 30% of the row.
                if (GUI.Button(new Rect(offset.x + localSizeOfElement.x * 0.7f, offset.y, localSizeOfElement.x * 0.3f, localSizeOfElement.y - 5 * scale), image))
                {
                    if (!MenuIsScrolling)
                    {
                        // ToggleState runs first, so the red flag sent is the new state.
                        signal.ToggleState();
                        var cmd = new ClientSetSignal(signal.Id, signal.State == SignalStates.RED);
                        GTMobileCommunication.EnqueueCommand(cmd);
                    }
                }

                // offset is a copy, so advancing it only moves the later rows of this call.
                offset.y += localSizeOfElement.y;
                Utility.DrawMenuSeperator(new Rect(offset.x, offset.y, localSizeOfElement.x, 1));
            }

            offset.y += 5 * scale;
            if (needsScrolling)
            {
                GUI.EndScrollView();
            }
        }

        /// <summary>
        /// Splits value into chunks of numberOfCharacters, each followed by a newline, keeping at
        /// most 3 * numberOfCharacters chunks; characters past that are dropped. The loop always
        /// runs at least once, so an empty string returns a single newline. Example: 25 characters
        /// with interval 10 gives (25+9)/10 = 3 chunks of 10, 10 and 5 characters.
        /// </summary>
        private static string InsertNewlineAtInterval(string value, int numberOfCharacters)
        {
            var insertedIdWithBreaks = new StringBuilder();
            for (int i = 0; (i < Math.Min((value.Length + numberOfCharacters - 1) / numberOfCharacters, numberOfCharacters * 3) || i == 0); i++)
            {
                insertedIdWithBreaks.Append(value.Substring(i * numberOfCharacters, Math.Min(numberOfCharacters, value.Length - i * numberOfCharacters)));
                insertedIdWithBreaks.Append('\n');
            }
            return insertedIdWithBreaks.ToString();
        }

        /// <summary>
        /// Automation rows work like signal rows, with a 10*scale gap after each row. A green
        /// background marks automations that are on. The id and name and, below them, the comment
        /// are wrapped at the row width divided by 17. The scroll content height includes the gaps,
        /// matching how the rows advance.
        /// </summary>
        private void ShowAutomationsOnScreen(List<Automation> automations, Vector2 offset, float width, float scale)
        {
            Vector2 localSizeOfElement = new Vector2(width - 30, SizeOfElement.y * scale);
            bool needsScrolling = localSizeOfElement.y * automations.Count > SizeOfMenu.y - offset.y;
            if (needsScrolling)
            {
                DrawScrollViewStart(offset, new Vector2(localSizeOfElement.x, (localSizeOfElement.y + 10 * scale) * automations.Count), ref ScrollPositionAutomations);
            }

            foreach (var automation in automations)
            {
                // Green Background, when automation on
                if (automation.State == AutomationState.On)
                {
                    GUI.Label(new Rect(offset.x, offset.y, localSizeOfElement.x, localSizeOfElement.y - 10 * scale), string.Empty, ResourceManager.GUIStyleBackground25PercentGreen);
                }

                ResourceManager.GUIStyleItemID.fontSize = (int)(20f * scale);
                var insertedIdWithBreaks = InsertNewlineAtInterval(automation.Id + ", " + automation.Name, (int)(localSizeOfElement.x / 17));
                GUI.Label(new Rect(offset.x + VehicleButtonMargin, offset.y + VehicleButtonMargin, localSizeOfElement.x * 0.7f, localSizeOfElement.y * 0.4f), insertedIdWithBreaks, ResourceManager.GUIStyleItemID);

                ResourceManager.GUIStyleItemName.fontSize = (int)(20f * scale);
                var insertedCommentWithBreaks = InsertNewlineAtInterval(automation.Comment, (int)(localSizeOfElement.x / 17));
                GUI.Label(new Rect(offset.x + 5 * scale, offset.y + localSizeOfElement.y / 2, localSizeOfElement.x * 0.7f, localSizeOfElement.y * 0.4f), insertedCommentWithBreaks, ResourceManager.GUIStyleItemName);

                Texture2D image;
                // The play texture shows while the automation is off, and stop for any other
                // state.
                if (automation.State == AutomationState.Off)
                {
                    image = ResourceManager.TextureAutomationPlay;
                }
                else
                {
                    image = ResourceManager.TextureAutomationStop;
                }

                if (GUI.Button(new Rect(offset.x + localSizeOfElement.x * 0.7f, offset.y, localSizeOfElement.x * 0.3f, localSizeOfElement.y * 0.9f), image))
                {
                    if (!MenuIsScrolling)
                    {
                        // After toggling, the flag sent is whether the automation is now off.
                        automation.ToggleState();
                        var cmd = new ClientSetAutomation(automation.Id, automation.State == AutomationState.Off);
                        GTMobileCommunication.EnqueueCommand(cmd);
                    }
                }
                Utility.DrawMenuSeperator(new Rect(offset.x, offset.y + localSizeOfElement.y, localSizeOfElement.x, 1));
                offset.y += localSizeOfElement.y + 10 * scale;
            }

            offset.y += 5 * scale;
            if (needsScrolling)
            {
                GUI.EndScrollView();
            }
        }

        /// <summary>
        /// Vehicle rows are 1.5 times SizeOfElement tall at the given scale. Minimized rows show
        /// only text. Normal rows add the camera or driving button, function toggle, direction
        /// button and speed slider. Expanded rows also show the function grid. The driving vehicle,
        /// if any, is drawn first and in full, and the other rows are greyed through GUI.enabled.
        /// Buttons start at 40% of the row height, with a margin of 10% of the button size.
        /// </summary>
        private void ShowVehiclesOnScreen(List<Vehicle> vehicles, Vector2 offset, float width, bool Is3D, float scale)
        {
            Vector2 localSizeOfElement = new Vector2(width - 45, SizeOfElement.y * 1.5f * scale);
            this.VehicleButtonSize = localSizeOfElement.y * 0.4f;
            this.VehicleButtonMargin = this.VehicleButtonSize * 0.1f;

            // If two buttons and three margins exceed half the row width, the size is recomputed
            // from the width so four buttons fit. Example: width 200 gives a 155-wide row; 72*2 +
            // 21.6 = 165.6 > 77.5, so the size becomes (155 − 12.9) / 4 ≈ 35.5 and the margin
            // 3.55.
            if (this.VehicleButtonSize * 2 + 3 * VehicleButtonMargin > localSizeOfElement.x / 2)
            {
                this.VehicleButtonSize = (localSizeOfElement.x - localSizeOfElement.x / 6 * 0.1f * 5) / 4;
                this.VehicleButtonMargin = this.VehicleButtonSize * 0.1f;
            }

            // Heights are summed before drawing to decide on scrolling: half a row for Minimized,
            // 1.75 rows for Normal and Expanded, each plus one margin.
            float heightNeeded = 0;

            foreach (var vehicle in vehicles)
            {
                if (vehicle.GUIState == VehicleInGUIStates.Minimized)
                {
                    heightNeeded += localSizeOfElement.y / 2 + this.VehicleButtonMargin;
                }
                else if (vehicle.GUIState == VehicleInGUIStates.Normal)
                {
                    heightNeeded += localSizeOfElement.y * 1.75f + this.VehicleButtonMargin;
                }
                else if (vehicle.GUIState == VehicleInGUIStates.Expanded)
                {
                    heightNeeded += localSizeOfElement.y * 1.75f + this.VehicleButtonMargin;
                }
            }

            bool needsScrolling = heightNeeded > SizeOfMenu.y - offset.y;
            if (needsScrolling)
            {
                DrawScrollViewStart(offset, new Vector2(localSizeOfElement.x, heightNeeded), ref this.ScrollPositionVehicles);
            }

            // The driving vehicle goes first so it stays at the top, which is why claiming one
            // resets the vehicle scroll to zero. Its highlight, text and controls are drawn, then
            // the offset skips two button heights before the function grid.
            if (this.DrivingVehicle != null)
            {
                this.OnGUIDrawHighlightedObject(ref offset, scale, ref localSizeOfElement, this.DrivingVehicle);
                this.OnGUIDrawTextInformation(ref offset, scale, ref localSizeOfElement, this.DrivingVehicle);
                this.OnGUIDrawShowVehicleFunctions(ref offset, scale, ref localSizeOfElement, this.DrivingVehicle);
                this.OnGUIDrawSelectVehicleButton(ref offset, Is3D, scale, ref localSizeOfElement, this.DrivingVehicle);
                this.OnGUIDrawBidirectionalButton(ref offset, scale, ref localSizeOfElement, this.DrivingVehicle);
                this.OnGUIDrawSpeedSlider(ref offset, scale, ref localSizeOfElement, this.DrivingVehicle);
                offset.y += VehicleButtonSize * 2;
                this.OnGUIDrawVehicleFunctionButtons(ref offset, scale, ref localSizeOfElement, this.DrivingVehicle);
                Utility.DrawMenuSeperator(new Rect(offset.x, offset.y, localSizeOfElement.x, 1));
                // Greys what follows. Each helper resets GUI.enabled to true, so the helpers
                // themselves re-disable the controls of non-driving vehicles.
                GUI.enabled = false;
            }

            foreach (var vehicle in vehicles)
            {
                // Skips the driving vehicle so it is not drawn twice.
                if (vehicle == this.DrivingVehicle)
                {
                    continue;
                }
                if (vehicle.HighlightedInGUI)
                {
                    this.OnGUIDrawHighlightedObject(ref offset, scale, ref localSizeOfElement, vehicle);
                }

                this.OnGUIDrawTextInformation(ref offset, scale, ref localSizeOfElement, vehicle);

                if (vehicle.GUIState != VehicleInGUIStates.Minimized)
                {
                    this.OnGUIDrawShowVehicleFunctions(ref offset, scale, ref localSizeOfElement, vehicle);
                    this.OnGUIDrawSelectVehicleButton(ref offset, Is3D, scale, ref localSizeOfElement, vehicle);
                    this.OnGUIDrawBidirectionalButton(ref offset, scale, ref localSizeOfElement, vehicle);
                    this.OnGUIDrawSpeedSlider(ref offset, scale, ref localSizeOfElement, vehicle);

                    offset.y += VehicleButtonSize * 2;
                }
                else
                {
                    // Minimized rows advance a fixed 40 units, not scaled.
                    offset.y += 40;
                }

                if (vehicle.GUIState == VehicleInGUIStates.Expanded)
                {
                    this.OnGUIDrawVehicleFunctionButtons(ref offset, scale, ref localSizeOfElement, vehicle);
                }

                // Keeps the separator greyed while a vehicle is driving, then re-enables the GUI
                // for the next row.
                if (this.DrivingVehicle != null)
                {
                    GUI.enabled = false;
                }

                Utility.DrawMenuSeperator(new Rect(offset.x, offset.y, localSizeOfElement.x, 1));
                GUI.enabled = true;
            }

            this.VehicleScrollSizeNeeded = new Vector2(localSizeOfElement.x, offset.y);
            GUI.enabled = true;
            if (needsScrolling)
            {
                GUI.EndScrollView();
            }
        }

        /// <summary>
        /// Draws the function grid at a sixth of the row width per button and advances offset by at
        /// most two grid rows, computed as Functions.Length / 6 + 1 capped at 2. Example: 4
        /// functions give 1 row; 6 or 20 give 2. Does nothing for a null vehicle.
        /// </summary>
        private void OnGUIDrawVehicleFunctionButtons(ref Vector2 offset, float scale, ref Vector2 localSizeOfElement, Vehicle v)
        {
            if (v == null)
            {
                return;
            }

            if (this.DrivingVehicle != null && this.DrivingVehicle != v)
            {
                GUI.enabled = false;
            }
            
            // Once a slot beyond Functions disables the GUI, it stays disabled for the remaining
            // slots, all of which are also beyond the array.
            for (int i = 0; i < ResourceManager.NumberOfFunctionButtons; i++)
            {
                var itemInLine = i % 6;
                var line = i / 6;
                if (i >= v.Functions.Length)
                {
                    GUI.enabled = false;
                }

                // The button is drawn before MenuIsScrolling is checked, so it still appears
                // during a drag; only the click is ignored.
                if (GUI.Button(new Rect(offset.x + 2.5f * scale + itemInLine * localSizeOfElement.x * 0.16666f, offset.y + line * (localSizeOfElement.y / 4 + this.VehicleButtonMargin), localSizeOfElement.x * 0.15f, localSizeOfElement.y / 2 - 5 * scale), ResourceManager.TextureFunctionButtons[i, i >= v.Functions.Length ? 1 : v.Functions[i] ? 0 : 1]) && !MenuIsScrolling)
                {
                    v.ToggleFunctionState(i);
                    var cmd = new ClientSetVehicleFunction(v.Id, (byte)i, v.Functions[i]);
                    GTMobileCommunication.EnqueueCommand(cmd);
                }
            }
            GUI.enabled = true;
            offset.y += (localSizeOfElement.y / 4 + this.VehicleButtonMargin * 2) * Math.Min(v.Functions.Length / 6 + 1, 2);
        }

        /// <summary>
        /// Speed slider one button height plus two margins below the row top, spanning the row
        /// width minus the margins. It uses the same per-pass step limit as the focus panel.
        /// </summary>
        private void OnGUIDrawSpeedSlider(ref Vector2 offset, float scale, ref Vector2 localSizeOfElement, Vehicle v)
        {
            if (v == null)
            {
                return;
            }

            if (this.DrivingVehicle != null && this.DrivingVehicle != v)
            {
                GUI.enabled = false;
            }

            Rect position = new Rect(offset.x + VehicleButtonMargin, offset.y + VehicleButtonSize + VehicleButtonMargin * 2, localSizeOfElement.x - VehicleButtonMargin * 2, VehicleButtonSize * 0.75f);
            if (v.HasAdjustableSpeed)
            {
                this.lastSpeed = v.Speed;
                v.Speed = (int)GUI.HorizontalSlider(position, v.Speed, 0, v.MaxSpeedStep);
                // While a drag scrolls the list, the slider is put back to its last value so the
                // finger does not change the speed.
                if (MenuIsScrolling)
                {
                    v.Speed = this.lastSpeed;
                }
                if (v.Speed > this.lastSpeed + Math.Max(v.MaxSpeedStep / 10, 1))
                {
                    v.Speed = this.lastSpeed + Math.Max(v.MaxSpeedStep / 10, 1);
                }
                else if (v.Speed < this.lastSpeed - Math.Max(v.MaxSpeedStep / 10, 1))
                {
                    v.Speed = this.lastSpeed - Math.Max(v.MaxSpeedStep / 10, 1);
                }

                if (this.lastSpeed != v.Speed)
                {
                    ClientSetVehicleSpeed cmd = new ClientSetVehicleSpeed(v.Id, (short)v.Speed, !v.DrivingForward);
                    GTMobileCommunication.EnqueueCommand(cmd);
                }
            }
            else
            {
                // Vehicles without adjustable speed show a bar in the disabled slider style
                // instead.
                GUI.Label(position, string.Empty, ResourceManager.GUIStyleSpeedSliderDisabled);
            }

            if (this.DrivingVehicle != null && this.DrivingVehicle != v)
            {
                GUI.enabled = true;
            }
        }

        /// <summary>
        /// Is3D selects between two buttons at the same place, left of the function toggle. In the
        /// 3D menu the button focuses the camera on the vehicle; in the command view it claims or
        /// releases driving.
        /// </summary>
        private void OnGUIDrawSelectVehicleButton(ref Vector2 offset, bool Is3D, float scale, ref Vector2 localSizeOfElement, Vehicle v)
        {
            if (Is3D)
            {
                if (GUI.Button(new Rect(offset.x + localSizeOfElement.x - this.VehicleButtonSize * 2 - this.VehicleButtonMargin * 2, offset.y + this.VehicleButtonMargin, this.VehicleButtonSize, this.VehicleButtonSize), ResourceManager.TextureVehicleSelectCameraIcon) && !MenuIsScrolling)
                {
                    // When another vehicle was already focused, its camera rotation is reset and
                    // the vehicle camera is turned off first.
                    if (VehicleInFocus != null)
                    {
                        VehicleCameraRotationSliderValue = 0.0f;
                        cameraOperator.RotateAroundVehicle(VehicleCameraRotationSliderValue);
                        cameraOperator.VehicleCameraRotation = 0;

                        ShowMainCameraWhenVehicleInFocus = false;
                        cameraOperator.DisableVehicleCamera();
                    }

                    // Clears the emission and row highlight of the last object picked in 3D.
                    if (LastParticleEmitter != null)
                    {
                        LastParticleEmitter.GetComponent<ParticleSystem>().enableEmission = false;
                        SetHighlightedInGUI(false, LastParticleEmitter);
                    }

                    // The focus panel appears on the next OnGUI pass, and the side menu closes.
                    VehicleInFocus = v;
                    this.CurrentMenu = MenuStates.None;
                    cameraOperator.SetVehicleInFocus(v);
                }
            }
            else
            {
                Texture2D image = ResourceManager.TextureVehicleDrivingInactive;
                if (this.DrivingVehicle == v)
                {
                    image = ResourceManager.TextureVehicleDrivingActive;
                }

                // While a vehicle is driving, the other vehicles' driving buttons are disabled, so
                // control can only be released from the driving vehicle itself.
                if (this.DrivingVehicle != null && this.DrivingVehicle != v)
                {
                    GUI.enabled = false;
                }

                if (GUI.Button(new Rect(offset.x + localSizeOfElement.x - this.VehicleButtonSize * 2 - this.VehicleButtonMargin * 2, offset.y + this.VehicleButtonMargin, this.VehicleButtonSize, this.VehicleButtonSize), image) && !MenuIsScrolling)
                {
                    // Toggle off when clicked on active Button...
                    if (DrivingVehicle == null)
                    {
                        this.DrivingVehicle = v;
                        v.HighlightedInGUI = true;
                        v.GUIState = VehicleInGUIStates.Expanded;
                        this.ScrollPositionVehicles = Vector2.zero;
                    }
                    else if (this.DrivingVehicle == v)
                    {
                        v.HighlightedInGUI = false;
                        v.GUIState = VehicleInGUIStates.Normal;
                        this.DrivingVehicle = null;
                    }
                }

                if (this.DrivingVehicle != null && this.DrivingVehicle != v)
                {
                    GUI.enabled = true;
                }
            }
        }

        /// <summary>
        /// Direction button spanning two button widths plus a margin at the row's left edge. It is
        /// disabled for one-direction vehicles and while another vehicle drives. A click sends the
        /// current speed with DrivingForward as the flag, the opposite of what the speed slider
        /// sends.
        /// </summary>
        private void OnGUIDrawBidirectionalButton(ref Vector2 offset, float scale, ref Vector2 localSizeOfElement, Vehicle v)
        {
            if (v == null)
            {
                return;
            }

            if (this.DrivingVehicle != null && this.DrivingVehicle != v)
            {
                GUI.enabled = false;
            }

            if (!v.HasTwoDirections)
            {
                GUI.enabled = false;
            }

            var directionIcon = v.DrivingForward ? ResourceManager.TextureDrivingReverseIcon : ResourceManager.TextureDrivingForwardIcon;
            if (GUI.Button(new Rect(offset.x, offset.y + VehicleButtonMargin, this.VehicleButtonSize * 2 + VehicleButtonMargin, this.VehicleButtonSize), directionIcon) && !MenuIsScrolling)
            {
                ClientSetVehicleSpeed cmd = new ClientSetVehicleSpeed(v.Id, (short)v.Speed, v.DrivingForward);
                GTMobileCommunication.EnqueueCommand(cmd);
            }

            GUI.enabled = true;
        }

        /// <summary>
        /// Toggles a row between Normal and Expanded. The button is not drawn for vehicles without
        /// functions, because the length test short-circuits before GUI.Button. It is disabled
        /// whenever any vehicle drives, including the driving one, so that vehicle stays Expanded
        /// until released.
        /// </summary>
        private void OnGUIDrawShowVehicleFunctions(ref Vector2 offset, float scale, ref Vector2 localSizeOfElement, Vehicle v)
        {
            Texture2D image;
            if (v.GUIState == VehicleInGUIStates.Normal)
            {
                image = ResourceManager.TextureVehicleFunctionsInactive;
            }
            else
            {
                image = ResourceManager.TextureVehicleFunctionsActive;
            }
            if (this.DrivingVehicle != null)
            {
                GUI.enabled = false;
            }

            if (v.Functions.Length > 0 && GUI.Button(new Rect(offset.x + localSizeOfElement.x - this.VehicleButtonSize - this.VehicleButtonMargin, offset.y + this.VehicleButtonMargin, this.VehicleButtonSize, this.VehicleButtonSize), image) && !MenuIsScrolling)
            {
                v.GUIState = v.GUIState == VehicleInGUIStates.Normal ? VehicleInGUIStates.Expanded : VehicleInGUIStates.Normal;
            }

            if (this.DrivingVehicle != null)
            {
                GUI.enabled = true;
            }
        }

        /// <summary>
        /// Draws the id, a comma, a newline and the name, wrapped at the row width divided by 15.
        /// It then advances offset by 50*scale plus a margin, which the following controls build
        /// on.
        /// </summary>
        private void OnGUIDrawTextInformation(ref Vector2 offset, float scale, ref Vector2 localSizeOfElement, Vehicle v)
        {
            if (this.DrivingVehicle != null && this.DrivingVehicle != v)
            {
                GUI.enabled = false;
            }

            ResourceManager.GUIStyleItemID.fontSize = (int)(20f * scale);
            var insertedIdWithBreaks = InsertNewlineAtInterval(v.Id + ",\n " + v.Name, (int)(localSizeOfElement.x / 15));
            GUI.Label(new Rect(offset.x + VehicleButtonMargin, offset.y + VehicleButtonMargin, localSizeOfElement.x - 10 * scale, 45 * scale), insertedIdWithBreaks, ResourceManager.GUIStyleItemID);
            offset.y += 50 * scale + VehicleButtonMargin;
            GUI.enabled = true;
        }

        /// <summary>
        /// The highlight box covers one row height, or 1.82 rows when expanded. It does not move
        /// the offset.
        /// </summary>
        private void OnGUIDrawHighlightedObject(ref Vector2 position, float scale, ref Vector2 localSizeOfElement, Vehicle v)
        {
            GUI.Box(new Rect(position.x, position.y - 2 * scale, localSizeOfElement.x, localSizeOfElement.y * 1f + (v.GUIState == VehicleInGUIStates.Expanded ? localSizeOfElement.y * 0.82f : 0f)), string.Empty, ResourceManager.GUIStyleHighligtedBox);
        }

        /// <summary>
        /// Turn rows have a fixed height of 90*scale. The name shows only when it differs from the
        /// id and is wrapped at the row width divided by 18. The image button on the right reflects
        /// the straight or turn state and toggles it.
        /// </summary>
        private void ShowTurnsOnScreen(List<Turn> turns, Vector2 offset, float width, float scale)
        {
            Vector2 localSizeOfElement = new Vector2(width - 30, 90 * scale);
            bool needsScrolling = localSizeOfElement.y * turns.Count > SizeOfMenu.y - offset.y;
            if (needsScrolling)
            {
                DrawScrollViewStart(offset, new Vector2(localSizeOfElement.x, (localSizeOfElement.y + 15 * scale) * turns.Count), ref ScrollPositionTurns);
            }
            foreach (var turn in turns)
            {
                if (turn.HighlightedInGUI)
                {
                    GUI.Box(new Rect(offset.x, offset.y - 3 * scale, localSizeOfElement.x, localSizeOfElement.y - 2 * scale), string.Empty, ResourceManager.GUIStyleHighligtedBox);
                }
                GUI.Label(new Rect(offset.x + 5 * scale, offset.y, localSizeOfElement.x * 0.7f - 10 * scale, 40 * scale), turn.Id, ResourceManager.GUIStyleItemID);
                ResourceManager.GUIStyleItemName.fontSize = (int)(20f * scale);
                var insertedNameWithBreaks = InsertNewlineAtInterval(turn.Name, (int)(localSizeOfElement.x / 18));
                GUI.Label(new Rect(offset.x + 5 * scale, offset.y + localSizeOfElement.y * 1 / 3, localSizeOfElement.x * 0.7f - 10 * scale, 45 * scale), turn.Id.Equals(turn.Name) ? string.Empty : insertedNameWithBreaks, ResourceManager.GUIStyleItemName);
                Texture2D image = turn.State == TurnStates.STRAIGHT ? ResourceManager.TextureTurnLeftStraightActive : ResourceManager.TextureTurnLeftTurnActive;
                if (GUI.Button(new Rect(offset.x + localSizeOfElement.x * 0.65f - 5 * scale, offset.y + 5 * scale, localSizeOfElement.x * 0.35f, localSizeOfElement.y - 10 * scale), image))
                {
                    if (!MenuIsScrolling)
                    {
                        turn.ToggleState();
                        // Sends whether the turn is now straight.
                        var cmd = new ClientSetTurn(turn.Id, turn.State == TurnStates.STRAIGHT);
                        GTMobileCommunication.EnqueueCommand(cmd);
                    }
                }
                Utility.DrawMenuSeperator(new Rect(offset.x, offset.y + localSizeOfElement.y, localSizeOfElement.x, 1));
                offset.y += localSizeOfElement.y;
            }
            offset.y += 5 * scale;
            if (needsScrolling)
            {
                GUI.EndScrollView();
            }
        }

        /// <summary>
        /// Starts a GUI scroll view for a list and moves its scroll position from a one-finger
        /// drag. The view is 20 units wider than the content, leaving room for the vertical
        /// scrollbar, and reaches the bottom of the screen. The content rect is the needed height
        /// plus 10. Callers end it with GUI.EndScrollView.
        /// </summary>
        private void DrawScrollViewStart(Vector2 offset, Vector2 sizeNeeded, ref Vector2 scrollPosition)
        {
            this.VehicleScrollSizeNeeded = sizeNeeded;
            Rect position = new Rect(offset.x, offset.y, this.VehicleScrollSizeNeeded.x + 20, GameConstants.ScreenHeight - offset.y);
            Rect viewRect = new Rect(offset.x, PositionOfCommandMenu.y + SizeOfHeadline.y
                                            + SizeOfHeadlineUnderline.y
                                            + (GameConstants.IsPhone || GameConstants.IsGTCommand ? 30 : 0),
                                            0,
                                            this.VehicleScrollSizeNeeded.y + 10);
            scrollPosition = GUI.BeginScrollView(position, scrollPosition, viewRect, false, true);
            
            // A drag counts only inside the list's horizontal range. Scrolling starts once the
            // finger is more than 50 units above or below its start, and then follows the total
            // drag: scroll = start scroll + drag. Example: scroll 200 at the start, finger moved
            // 80 up, scroll becomes 280.
            if (Input.touchCount == 1)
            {
                Touch touch = Input.touches[0];
                if (touch.position.x > offset.x && touch.position.x < offset.x + this.VehicleScrollSizeNeeded.x)
                {
                    if (touch.phase == TouchPhase.Began)
                    {
                        this.touchStartPosition = touch.position;
                        this.ScrollPositionPointOfOrigin = scrollPosition;
                    }

                    if (touch.phase == TouchPhase.Moved)
                    {
                        if (MenuIsScrolling || touchStartPosition.y - touch.position.y > 50 || touchStartPosition.y - touch.position.y < -50)
                        {
                            this.deltaPositionCustom = touch.position - this.touchStartPosition;
                            scrollPosition.y = this.ScrollPositionPointOfOrigin.y + deltaPositionCustom.y;
                            MenuIsScrolling = true;
                        }
                    }
                }
            }
            else
            {
                // Any touch count other than one ends scrolling. So MenuIsScrolling is still set
                // during the frame in which the finger lifts, and the list buttons ignore that
                // release.
                this.MenuIsScrolling = false;
            }
         }

        /// <summary>
        /// The tall background texture is used when the height is more than twice the width, for
        /// example 300 by 700 (ratio 2.33). The close button is placed at size.x minus the headline
        /// width, which is the right edge for menus that start at x 0.
        /// </summary>
        private void ShowMenuPrototype(Vector2 position, Vector2 size, bool showCloseButton = true)
        {
            if (size.y / size.x > 2)
            {
                ResourceManager.GUIStyleMenuBackground.normal.background = ResourceManager.TextureMenuBackgroundHigh;
            }
            else
            {
                ResourceManager.GUIStyleMenuBackground.normal.background = ResourceManager.TextureMenuBackground;
            }

            GUI.Box(new Rect(position.x, position.y, size.x, size.y), string.Empty, ResourceManager.GUIStyleMenuBackground);
            if (showCloseButton)
            {
                ShowMenuCloseButton(new Vector2(size.x - SizeOfHeadline.x, position.y));
            }
        }

        /// <summary>
        /// The font is 24 times the scale, and the underline sits directly under the headline box.
        /// </summary>
        private void ShowMenuHeadline(string headline, Vector2 position, float width, float scale)
        {
            ResourceManager.GUIStyleMenuHeadling.fontSize = (int)(24f * scale);
            GUI.Label(new Rect(position.x, position.y, width, SizeOfHeadline.y), headline, ResourceManager.GUIStyleMenuHeadling);
            GUI.Label(new Rect(position.x, position.y + SizeOfHeadline.y, width, SizeOfHeadlineUnderline.y), string.Empty, ResourceManager.GUIStyleMenuHeadlineUnderline);
        }

        /// <summary>
        /// Closing sets the 3D side menu to None.
        /// </summary>
        private void ShowMenuCloseButton(Vector2 position)
        {
            if (GUI.Button(new Rect(position.x, position.y, SizeOfHeadline.x, SizeOfHeadline.y), string.Empty, ResourceManager.GUIStyleCloseMenuButton))
            {
                this.CurrentMenu = MenuStates.None;
            }
        }

        /// <summary>
        /// Escape logs out, queued server commands are applied, frame data is requested at a fixed
        /// interval, and in the 3D view a tap picks objects by raycast. activeToInput only gates
        /// the picking.
        /// </summary>
        public void Update(bool activeToInput)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                LogOut();
            }

            // Each dequeue is locked against OnCommandReceived. ProcessCommand runs outside the
            // lock, so handling a command does not hold up the enqueuing side.
            while (IncomingCommands.Count > 0)
            {
                IGTMobileCommand cmd;
                lock (IncomingCommands)
                    cmd = IncomingCommands.Dequeue();
                ProcessCommand(cmd);
            }

            // Requests fresh frame data every FrameDataUpdateIntervalSec. Because Init sets the
            // stamp to 0, a request goes out on the first Update once Time.time exceeds the
            // interval.
            if (Time.time - this.TimeStampForLastFrameDataRequest > GameConstants.FrameDataUpdateIntervalSec)
            {
                GTMobileCommunication.EnqueueCommand(GTMobileCommands.CreateInstance(GTMobileCommandType.ClientRequestFrameData));
                this.TimeStampForLastFrameDataRequest = Time.time;
            }

            // While the vehicle camera is in use, picking is skipped and the last picked object
            // keeps its highlight.
            if (VehicleInFocus != null)
            {
                if (!ShowMainCameraWhenVehicleInFocus)
                {
                    return;
                }
            }

            // Picking runs only in the 3D view when input is allowed. Otherwise the last picked
            // object's emission and row highlight are switched off.
            if (activeToInput && this.CurrentState == State.ThreeDimensionalView)
            {
                Ray rayOfTouch = new Ray();
                if (Input.touchCount == 1)
                {
                    rayOfTouch = Camera.main.ScreenPointToRay(Input.touches[0].position);
                }

                // Reacts only to one finger, inside the 3D area, on the frame the touch begins.
                if (Input.touchCount == 1 && IsTouchIn3DArea(Input.GetTouch(0)))
                {
                    if (Input.GetTouch(0).phase == TouchPhase.Began)
                    {
                        // The previous pick is cleared first; if the same object is hit again it
                        // is lit again below.
                        if (LastParticleEmitter != null)
                        {
                            LastParticleEmitter.GetComponent<ParticleSystem>().enableEmission = false;
                            SetHighlightedInGUI(false, LastParticleEmitter);
                        }

                        // Only colliders on the Touchable layer can be picked. The parent
                        // transform is used when there is one, so a hit on a child collider picks
                        // the parent object.
                        if (Physics.Raycast(rayOfTouch, out this.MainCameraRaycastHit, Mathf.Infinity, 1 << LayerMask.NameToLayer("Touchable")))
                        {
                            var newParticleEmitter = MainCameraRaycastHit.collider.gameObject.transform.parent;
                            if (newParticleEmitter == null)
                            {
                                newParticleEmitter = MainCameraRaycastHit.collider.gameObject.transform;
                            }

                            // A second tap on the already picked object toggles it. The model is
                            // found by comparing "Signal " or "Turn " plus its id with the game
                            // object's name, toggled, and its new state queued. First throws if no
                            // model matches that name. Picked vehicles are only highlighted.
                            if (LastParticleEmitter == newParticleEmitter)
                            {
                                if (newParticleEmitter.tag == "Signal")
                                {
                                    var toggledSignal = Main.SystemModel.Signals.First(s => "Signal " + s.Id == newParticleEmitter.gameObject.name);
                                    toggledSignal.ToggleState();
                                    GTMobileCommunication.EnqueueCommand(new ClientSetSignal(toggledSignal.Id, toggledSignal.State == SignalStates.RED));
                                }
                                else if (newParticleEmitter.tag == "Turn")
                                {
                                    var toggledTurn = Main.SystemModel.Turns.First(t => "Turn " + t.Id == newParticleEmitter.gameObject.name);
                                    toggledTurn.ToggleState();
                                    GTMobileCommunication.EnqueueCommand(new ClientSetTurn(toggledTurn.Id, toggledTurn.State == TurnStates.STRAIGHT));
                                }
                            }

                            // Lights the new pick, marks its list row and opens the matching side
                            // menu scrolled to it.
                            newParticleEmitter.gameObject.transform.GetComponent<ParticleSystem>().enableEmission = true;
                            SetHighlightedInGUI(true, newParticleEmitter);
                            OpenObjectMenuBasedOnObject(newParticleEmitter);
                            if (newParticleEmitter != LastParticleEmitter && LastParticleEmitter != null)
                            {
                                LastParticleEmitter.GetComponent<ParticleSystem>().enableEmission = false;
                                SetHighlightedInGUI(false, LastParticleEmitter);
                            }

                            this.LastParticleEmitter = newParticleEmitter;
                        }
                    }

                }
            }
            else
            {
                if (LastParticleEmitter != null)
                {
                    LastParticleEmitter.GetComponent<ParticleSystem>().enableEmission = false;
                    SetHighlightedInGUI(false, LastParticleEmitter);
                }
            }
        }

        /// <summary>
        /// Looks for SignalScript, VehicleScript and TurnScript on the transform, in that order,
        /// and sets the highlight of the first model found. The transform must carry one of them;
        /// otherwise menuElement is null and setting the flag throws.
        /// </summary>
        private void SetHighlightedInGUI(bool value, Transform particleEmitter)
        {
            MenuElement sig = particleEmitter.GetComponents<SignalScript>().Length == 0 ? null : particleEmitter.GetComponents<SignalScript>()[0].Signal;
            MenuElement veh = particleEmitter.GetComponents<VehicleScript>().Length == 0 ? null : particleEmitter.GetComponents<VehicleScript>()[0].Vehicle;
            MenuElement turn = particleEmitter.GetComponents<TurnScript>().Length == 0 ? null : particleEmitter.GetComponents<TurnScript>()[0].Turn;
            var menuElement = sig == null ? (veh == null ? turn : veh) : sig;
            menuElement.HighlightedInGUI = value;
        }

        /// <summary>
        /// Opens the side menu for the picked object's tag and scrolls the list to it: index times
        /// row height, with vehicles using 1.23 times the height. Example: the third signal, index
        /// 2, scrolls to 240. If no name matches, FindIndex returns −1 and the scroll becomes −120.
        /// Other tags leave the menu unchanged.
        /// </summary>
        private void OpenObjectMenuBasedOnObject(Transform particleEmitter)
        {
            if (particleEmitter.tag == "Signal")
            {
                this.CurrentMenu = MenuStates.Signals;
                this.ScrollPositionSignals = new Vector2(0, SizeOfElement.y * Main.SystemModel.Signals.FindIndex(s => "Signal " + s.Id == particleEmitter.gameObject.name));
            }
            else if (particleEmitter.tag == "Turn")
            {
                this.CurrentMenu = MenuStates.Turns;
                this.ScrollPositionTurns = new Vector2(0, SizeOfElement.y * Main.SystemModel.Turns.FindIndex(t => "Turn " + t.Id == particleEmitter.gameObject.name));
            }
            else if (particleEmitter.tag == "Vehicle")
            {
                this.CurrentMenu = MenuStates.Vehicles;
                this.ScrollPositionVehicles = new Vector2(0, SizeOfElement.y * 1.23f * Main.SystemModel.Vehicles.FindIndex(a => "Vehicle " + a.Id == particleEmitter.gameObject.name));
            }
        }

        /// <summary>
        /// Applies slider and touch input to the camera after Update. A slider value that differs
        /// from the operator's stored rotation is snapped and applied, and that blocks pan and zoom
        /// until all fingers lift. In the 3D view, one finger pans, two fingers zoom, and three or
        /// more pan by their average. Both slider values are written back at the end.
        /// </summary>
        public void LateUpdate(bool activeToInput)
        {
            if (CameraRotationSliderValue != cameraOperator.CameraRotation)
            {
                CameraRotationSliderValue = SnapToNearestValue(CameraRotationSliderValue, 30);
                // Main rotation is applied when no vehicle is focused or the main camera is chosen
                // for the focused vehicle. Otherwise the value is only snapped and marked as
                // moving.
                if(VehicleInFocus == null)
                    cameraOperator.RotateAround(CameraRotationSliderValue);
                else if ((VehicleInFocus != null && ShowMainCameraWhenVehicleInFocus))
                    cameraOperator.RotateAround(CameraRotationSliderValue);

                IsCameraRotationSliderMoving = true;
            }
            else if (VehicleCameraRotationSliderValue != cameraOperator.VehicleCameraRotation)
            {
                // The vehicle rotation is checked only when the main rotation did not change this
                // frame.
                VehicleCameraRotationSliderValue = SnapToNearestValue(VehicleCameraRotationSliderValue, 30);
                
                cameraOperator.SetVehicleRotation(VehicleCameraRotationSliderValue);
                IsCameraRotationSliderMoving = true;
            }

            bool activeToInputIn3DView = false;
            if (this.CurrentState == State.ThreeDimensionalView)
            {
                activeToInputIn3DView = true;
            }
            //Touch Panning with one finger
            if (Input.touchCount == 1 && !IsCameraRotationSliderMoving && activeToInputIn3DView)
            {
                if (VehicleInFocus == null || (VehicleInFocus != null && ShowMainCameraWhenVehicleInFocus))
                {
                    Touch touch = Input.touches[0];

                    if (IsTouchIn3DArea(touch))
                    {
                        if (touch.phase == TouchPhase.Moved)
                        {
                            // Moves the per-frame delta one unit toward the touch position, then
                            // pans by the result and its length.
                            Vector3 position = Vector2.MoveTowards(touch.deltaPosition, touch.position, 1f);
                            cameraOperator.PanMainCamera(position, position.magnitude);
                        }
                    }
                }
            }
            // Use multi-touch zooming with two fingers
            else if (Input.touchCount == 2 && !IsCameraRotationSliderMoving && activeToInputIn3DView)
            {
                Touch touchZero = Input.touches[0];
                Touch touchOne = Input.touches[1];

                if (touchZero.phase == TouchPhase.Moved || touchOne.phase == TouchPhase.Moved)
                {
                    // Zoom input is the change in finger distance since the last frame, positive
                    // when the fingers spread. Example: fingers now 300 apart and previously 280
                    // give +20.
                    float distanceBetweenFingers = Vector2.Distance(touchZero.position, touchOne.position);
                    float previousDistanceBetweenFingers = Vector2.Distance(touchZero.position - touchZero.deltaPosition, touchOne.position - touchOne.deltaPosition);

                    // Calculate relative movement of both fingers
                    float relativeMovement = distanceBetweenFingers - previousDistanceBetweenFingers;

                    // When a vehicle is focused without the main camera, the vehicle camera zooms
                    // instead.
                    if (VehicleInFocus == null || (VehicleInFocus != null && ShowMainCameraWhenVehicleInFocus))
                    {
                        cameraOperator.Zoom(distanceBetweenFingers, relativeMovement);
                    }
                    else
                    {
                        cameraOperator.ZoomVehicle(distanceBetweenFingers, relativeMovement);
                    }
                }
            }
            else if (Input.touchCount >= 3 && !IsCameraRotationSliderMoving && activeToInputIn3DView)
            {
                if (VehicleInFocus == null || (VehicleInFocus != null && ShowMainCameraWhenVehicleInFocus))
                {
                    Touch touch = Input.touches[0];

                    if (IsTouchIn3DArea(touch))
                    {
                        if (touch.phase == TouchPhase.Moved)
                        {
                            Vector3 position;

                            // Averages the positions and deltas of all touches. The pan direction
                            // is the normalized result of moving the average delta one unit toward
                            // the average position, and the distance between the two averages is
                            // the magnitude.
                            Vector2 positionAverage = new Vector2();
                            Vector2 positionAverageDelta = new Vector2();

                            for (int i = 0; i < Input.touchCount; i++)
                            {
                                positionAverage += Input.touches[i].position;
                                positionAverageDelta += Input.touches[i].deltaPosition;
                            }

                            positionAverage /= Input.touchCount;
                            positionAverageDelta /= Input.touchCount;

                            float magnitude = Vector2.Distance(positionAverage, positionAverageDelta);
                            position = Vector2.MoveTowards(positionAverageDelta, positionAverage, 1f).normalized;

                            cameraOperator.PanMainCamera(position, magnitude);
                        }
                    }
                }
            }
            else if (Input.touchCount == 0)
            {
                // Lifting all fingers re-enables pan and zoom after a rotation.
                if (IsCameraRotationSliderMoving)
                {
                    IsCameraRotationSliderMoving = false;
                }
            }

            // Stored so that the comparisons at the top of the next LateUpdate only detect new
            // slider moves.
            cameraOperator.CameraRotation = CameraRotationSliderValue;
            cameraOperator.VehicleCameraRotation = VehicleCameraRotationSliderValue;
        }

        /// <summary>
        /// Snaps to a multiple of snapNumber when the value is within 2.5 of one, as the three
        /// tests allow; otherwise returns it unchanged. Traces with 30: 61.5 has remainder 1.5 and
        /// becomes 60. 88 gives 88 − 60 = 28 &gt; 27.5 and becomes 90. 45 stays 45. −61 has
        /// remainder −1 &gt; −2.5 and becomes −60. −59 has remainder −29, passes no test and stays.
        /// 0 passes no test and stays 0.
        /// </summary>
        private float SnapToNearestValue(float sliderValue, float snapNumber)
        {
            if(sliderValue % snapNumber < 2.5 && sliderValue > 0 ||
                sliderValue % snapNumber > -2.5 && sliderValue < 0 ||
                sliderValue - (int)(sliderValue / snapNumber) * snapNumber > snapNumber - 2.5)
                return (float)Math.Round(sliderValue / snapNumber) * snapNumber;
            return sliderValue;
        }

        /// <summary>
        /// Touch positions count from the bottom of the screen. A touch counts as 3D input when it
        /// is more than 30 units from the top and bottom edges, right of the side menu if one is
        /// open, and the 3D view is showing. Example: on a 768-high screen, y must lie between 30
        /// and 738.
        /// </summary>
        private bool IsTouchIn3DArea(Touch t)
        {
            if (t.position.y < GameConstants.ScreenHeight - 30)
            {
                if (t.position.y > 30)
                {
                    if (this.CurrentMenu == MenuStates.None || t.position.x > SizeOfMenu.x)
                    {
                        if (this.CurrentState == State.ThreeDimensionalView)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Leaves all state as it is; teardown on log out happens in OnGUI.
        /// </summary>
        public void Deinit()
        {
        }

        /// <summary>
        /// Only queues the command under the queue's lock, and url and tcpClient are not used.
        /// Processing waits for the next Update.
        /// </summary>
        public void OnCommandReceived(IGTMobileCommand command, string url, System.Net.Sockets.TcpClient tcpClient)
        {
            lock (IncomingCommands)
                IncomingCommands.Enqueue(command);
        }

        /// <summary>
        /// Applies one server message to Main.SystemModel according to its type. The checks are
        /// independent ifs, and types not listed are ignored.
        /// </summary>
        private void ProcessCommand(IGTMobileCommand command)
        {
            // Frame data is passed on to GTMobileCommunication.EnqueueUpdatedData, then signal
            // states are set by id. Ids with no local signal are skipped.
            if (command.Type == GTMobileCommandType.ServerResponseFrameData)
            {
                var fd = (ServerResponseFrameData)command;
                GTMobileCommunication.EnqueueUpdatedData(fd);
                for (int i = 0; i < fd.GetSignalCount(); i++)
                {
                    string sigId;
                    bool sigIsRed;
                    fd.GetSignalData(i, out sigId, out sigIsRed);
                    var frameSignal = Main.SystemModel.Signals.Find(s => s.Id == sigId);
                    if (frameSignal != null)
                        frameSignal.State = sigIsRed ? SignalStates.RED : SignalStates.GREEN;
                }

                // Vehicles reported in this frame, used afterwards to minimize the ones that were
                // not reported.
                List<Vehicle> vehiclesFound = new List<Vehicle>();

                // Update vehicles, and notify the 3D builder of any new ones.
                for (int i = 0; i < fd.GetVehicleCount(); i++)
                {
                    string vid;
                    int posX, posY, posZ;
                    double dirX, dirY, dirZ;
                    int functions;
                    byte speed;
                    bool driveForward, isVirtual;
                    fd.GetVehicleData(i, out vid, out posX, out posY, out posZ, out dirX, out dirY, out dirZ, out functions, out driveForward, out speed, out isVirtual);

                    // A known vehicle gets its position, direction, speed, flags and functions; a
                    // Minimized one that reappears goes back to Normal and its 3D model is built.
                    // An unknown id requests the full vehicle list, once per unknown vehicle in
                    // this frame, and the ServerResponseVehicle branch adds it when the reply
                    // arrives.
                    Vehicle updateVehicle = Main.SystemModel.Vehicles.FirstOrDefault(vx => vx.Id == vid);

                    if (updateVehicle != null)
                    {
                        updateVehicle.SetPosition(posX, posY, posZ);
                        updateVehicle.DirectionX = (float)dirX;
                        updateVehicle.DirectionY = (float)dirY;
                        updateVehicle.DirectionZ = (float)dirZ;
                        updateVehicle.Speed = speed;
                        updateVehicle.IsVirtual = isVirtual;
                        updateVehicle.DrivingForward = driveForward;
                        updateVehicle.UpdateFunctions(functions);
                        if (updateVehicle.GUIState == VehicleInGUIStates.Minimized)
                        {
                            // New vehicle found... notify GUI 
                            updateVehicle.GUIState = VehicleInGUIStates.Normal;
                            World3DBuilder.Build3DVehicle(updateVehicle);
                        }

                        vehiclesFound.Add(updateVehicle);
                    }
                    else
                    {
                        GTMobileCommunication.EnqueueCommand(GTMobileCommands.CreateInstance(GTMobileCommandType.ClientRequestVehicles));
                    }
                }

                // Each model vehicle missing from this frame is minimized and unhighlighted. If it
                // was focused, its camera rotation is reset and the focus is dropped.
                foreach (var vehicle in Main.SystemModel.Vehicles)
                {
                    if (vehiclesFound.FirstOrDefault(vx => vx.Id == vehicle.Id) == null)
                    {
                        vehicle.GUIState = VehicleInGUIStates.Minimized;
                        vehicle.HighlightedInGUI = false;
                        if (this.VehicleInFocus == vehicle)
                        {
                            this.VehicleCameraRotationSliderValue = 0.0f;
                            this.cameraOperator.SetVehicleRotation(this.VehicleCameraRotationSliderValue);
                            VehicleInFocus = null;
                        }
                    }
                }
            }

            // Automation records are passed to UpdateAutomation as new Automation objects.
            if (command.Type == GTMobileCommandType.ServerResponseAutomation)
            {
                var commandUnpacked = (ServerResponseAutomation)command;
                Main.SystemModel.UpdateAutomation(new Automation(commandUnpacked));
            }

            // A signal with a known id is updated in place, with its position converted to a
            // left-handed coordinate set. A new id is added and its 3D signal is built at the
            // track center's z.
            if (command.Type == GTMobileCommandType.ServerResponseSignal)
            {
                var commandUnpacked = (ServerResponseSignal)command;
                var localSignalWithSameId = Main.SystemModel.Signals.Find(s => s.Id == commandUnpacked.SignalId);
                if (localSignalWithSameId != null)
                {
                    localSignalWithSameId.Id = commandUnpacked.SignalId;
                    localSignalWithSameId.Position = Utility.ConvertToLeftHandedCoordinateSet(commandUnpacked.X, commandUnpacked.Y, commandUnpacked.Z);
                    localSignalWithSameId.State = commandUnpacked.IsRed ? SignalStates.RED : SignalStates.GREEN;
                    localSignalWithSameId.Rotation = commandUnpacked.Rotation;
                    localSignalWithSameId.VirtualSignal = commandUnpacked.IsVirtual;
                    localSignalWithSameId.PointSignal = commandUnpacked.IsPointSignal;
                    localSignalWithSameId.IsThreeAspects = commandUnpacked.IsThreeAspects;
                }
                else
                {
                    var newSignal = new Signal(commandUnpacked);
                    Main.SystemModel.Signals.Add(newSignal);
                    World3DBuilder.Build3DSignal(newSignal, Main.SystemModel.CenterOfTrack.z);
                }
            }

            // A known turn is updated in place, and its 3D model is rebuilt only when the
            // converted position changed. An invalid position is replaced by 9999 on each axis,
            // and the model is removed only on that transition, because later invalid updates
            // compare equal. Example: valid to invalid removes it once, invalid to invalid does
            // nothing, and invalid to valid rebuilds it.
            if (command.Type == GTMobileCommandType.ServerResponseTurn)
            {
                var commandUnpacked = (ServerResponseTurn)command;
                var localTurnWithSameId = Main.SystemModel.Turns.Find(t => t.Id == commandUnpacked.TurnId);
                if (localTurnWithSameId != null)
                {
                    localTurnWithSameId.Id = commandUnpacked.TurnId;
                    localTurnWithSameId.State = commandUnpacked.IsStraight ? TurnStates.STRAIGHT : TurnStates.TURN;
                    localTurnWithSameId.Name = commandUnpacked.TurnName;
                    Vector3 posLastFrame = localTurnWithSameId.Position;
                    localTurnWithSameId.Position = Utility.ConvertToLeftHandedCoordinateSet(commandUnpacked.X, commandUnpacked.Y, commandUnpacked.Z);
                    if (!TurnScript.PositionIsInvalid(localTurnWithSameId.Position))
                    {
                        if (posLastFrame != localTurnWithSameId.Position)
                        {
                            World3DBuilder.Build3DTurn(localTurnWithSameId);
                        }
                    }
                    else
                    {
                        // Move Turn somewhere out of view
                        localTurnWithSameId.Position = new Vector3(9999, 9999, 9999);
                        if (posLastFrame != localTurnWithSameId.Position)
                        {
                            World3DBuilder.Remove3DTurn(localTurnWithSameId);
                        }
                    }
                }
                else
                {
                    var newTurn = new Turn(commandUnpacked);
                    Main.SystemModel.Turns.Add(newTurn);
                    World3DBuilder.Build3DTurn(newTurn);
                }
            }

            // A known vehicle gets its type, name, colour, addresses and size updated; its
            // position comes only from frame data. A new id is added and built in 3D.
            if (command.Type == GTMobileCommandType.ServerResponseVehicle)
            {
                var commandUnpacked = (ServerResponseVehicle)command;
                var localVehicleWithSameId = Main.SystemModel.Vehicles.Find(t => t.Id == commandUnpacked.VehicleId);
                if (localVehicleWithSameId != null)
                {
                    localVehicleWithSameId.Id = commandUnpacked.VehicleId;
                    localVehicleWithSameId.Type = commandUnpacked.TypeName;
                    localVehicleWithSameId.Name = commandUnpacked.VehicleName;
                    localVehicleWithSameId.Color = commandUnpacked.RGBColor;
                    localVehicleWithSameId.TxAddress = commandUnpacked.DCCAddress;
                    localVehicleWithSameId.DigitalAddress = commandUnpacked.GOTAddress;
                    localVehicleWithSameId.HeightInMM = commandUnpacked.HeightInMM;
                    localVehicleWithSameId.WidthInMM = commandUnpacked.WidthInMM;
                    localVehicleWithSameId.LengthInMM = commandUnpacked.LengthInMM;
                }
                else
                {
                    var newVehicle = new Vehicle(commandUnpacked);
                    Main.SystemModel.Vehicles.Add(newVehicle);
                    World3DBuilder.Build3DVehicle(newVehicle);
                }
            }

            // Track data replaces all track points, then every track piece is cleared and the
            // track is built again.
            if (command.Type == GTMobileCommandType.ServerResponseTrackData)
            {
                var commandUnpacked = (ServerResponseTrackData)command;
                Debug.Log("New track data recieved, draw track again.");

                Main.SystemModel.TrackPoints.Clear();
                Main.SystemModel.TrackPoints.AddRange(TrackHelper.LoadFromBinary(commandUnpacked.Data));
                World3DBuilder.ClearAllTrackPieces();
                World3DBuilder.Build3DTrack();
            }
        }
    }
}
