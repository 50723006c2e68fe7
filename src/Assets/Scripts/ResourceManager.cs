using UnityEngine;
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using AssemblyCSharp;
using AssemblyCSharp.Scripts;

namespace AssemblyCSharp
{
/// <summary>
/// Static holder for all GUI assets. Nearly every field is null until Load has run, and the GUI
/// styles built in Load depend on textures loaded earlier in it.
/// </summary>
public static class ResourceManager
{
	/// <summary>
	/// Sets the first dimension of TextureFunctionButtons and the number of icons Load fetches,
	/// named f0 to f11.
	/// </summary>
	public const int NumberOfFunctionButtons = 12; //The number of function buttons. can range from 9 - 28 on Z21. The TextureFunctionButtons array will be based on this size variable.
	public const int NumberOfLoadingSequenceImages = 12; //The number of images that are used for the loading screen animation
	public const int NumberOfGreenWavesImages = 11; //The number of images that are used for the green waves
	public static Texture2D TextureBackgroundImage; //Contains the static background image that is drawn on the GUI
	public static Texture2D TextureBackgroundImagePhone; //Contains the static background image that is drawn on the GUI when on the phone IO
	public static Texture2D TextureZalsaFenLogo; //Contains the company logo
	public static Texture2D TextureBackgroundFill; //Contains a black single pixel image that can be altered to fill up the background if a displayed image fails to fill the entire display
	public static Texture2D TextureDialogueBox; //Contains the background for several in Console GUI segments
	public static Texture2D TextureMenuBackground; //Contains the background for several in Console GUI segments
	public static Texture2D TextureMenuBackgroundHigh; //Contains the background for several in Console GUI segments - highlighted
	public static Texture2D TextureButtonBackground; //Contains the background of a normal button
	public static Texture2D TextureCloseMenuImage; //Contains the "[X]" image for closing menus
	public static Texture2D TextureCloseMenuImageActive; //Contains the active "[X]" image (when the mouse is over it) for closing menus
	/// <summary>
	/// Never assigned anything but null, so styles using it draw no background.
	/// </summary>
	public static Texture2D TextureNullBackgroundImage; //Contains a null texture, used for buttons that have no visual content.
	public static Texture2D TextureHeadlineUnderline; //Contains the image for headlines seperators.
	public static Texture2D TextureSeperator; //Contains the image for small headlines seperators.
	public static Texture2D TextureTurnLeftTurnActive; //Contains the image for turned Left turnouts
	public static Texture2D TextureTurnLeftStraightActive; //Contains the image for straight left turnouts
	public static Texture2D TextureTrafficLightRed; //Contains the red image of a traffic light
	public static Texture2D TextureTrafficLightYellow; //Contains the yellow image of a traffic light
	public static Texture2D TextureTrafficLightGreen; //Contains the green image of a traffic light
	public static Texture2D TextureSignalTwoAspectGreen; //Contains the lit green image of a two aspect signal
	public static Texture2D TextureSignalTwoAspectRed; //Contains the lit red image of a two aspect signal
	public static Texture2D TextureButtonBackgroundBlank; //Contains the background of a normal button which is blank. Overlay a label on this.
	public static Texture2D TextureButtonBackgroundActive; //Contains the background of a button in active state
	public static Texture2D TextureBlackBackground; //Contains a background of all black
	public static Texture2D TextureAutomationPlay; //Contains the play image
	public static Texture2D TextureAutomationStop; //Contains the stop image
	public static Texture2D TextureBackground25PercentRed; //Contains the image that overlays red on a picture with a certain transparency
	public static Texture2D TextureBackground25PercentGreen; //Contains the image that overlays green on a picture with a certain transparency
	public static Texture2D TextureVehicleFunctionsActive; //Contains the icon for an active vehicle control
	public static Texture2D TextureVehicleFunctionsInactive;
	public static Texture2D TextureVehicleDrivingActive;
	public static Texture2D TextureVehicleDrivingInactive; //Contains the icon for an inactive vehicle control
	public static Texture2D TextureDrivingForwardIcon;
	public static Texture2D TextureDrivingReverseIcon;
	public static GUISkin GuiSkinConnected;
	public static GUISkin GuiSkinConnecting;
	public static Texture2D TextureCameraRotationSliderStyle;
	public static Texture2D TextureCameraRotationThumbStyle; //Contains the textures for camera rotation slider + style
	public static Texture2D TextureCameraRotationThumbActiveStyle;
	public static Texture2D TextureMenuHighligtedBorder; //Contains the texture for a border that highligts important text.
	public static Texture2D TextureVehicleSelectMenuBackground; //Contains the texture for the vehicle selection menu/box
	public static Texture2D TextureVehicleSelectCameraIcon; //Contains the texture for the vehicle selection icon for camera control
	public static Texture2D TextureVehicleExitButtonIcon; //Contains the texture for the exit vehicle control button
	public static Texture2D TextureVehicleMainCameraButtonIcon; //Contains the texture for the "go back to main camera"
	public static Texture2D TextureVehicleVehicleCameraButtonIcon; //Contains the texture for the "to vehicle camera"
	public static Texture2D TextureStopButton; //Contains the textures for the stop button
	public static Texture2D TextureStopButtonActive;
	public static Texture2D TextureVehicleSpeedSliderDisabled; //Contains the texture for the disabled speed slider
	public static GUIStyle GUIStyleSpeedSliderDisabled; //Contains the style details for the disabled speed slider
	/// <summary>
	/// Index [i, 0] holds the "on" icon and [i, 1] the "off" icon of function i. Example: [3, 1] is
	/// loaded from "f3_icon_off".
	/// </summary>
	public static Texture2D[,] TextureFunctionButtons = new Texture2D[NumberOfFunctionButtons, 2]; //Contains the array of all function buttons. Array may need to resize 9-28
	public static Texture2D TextureMainMenuHeadlineUnderline; //Contains image that is the underline of the menu headlines
	public static GameObject ModelSignal;//Contains signal model without any form of projection onto a screen
	public static GameObject ModelTrain; //Contains the model of a train
	public static GameObject ModelContainer; //Contains the model of a train container
	public static GameObject ModelTruck; //Contains the model of a truck
	public static GameObject ModelTurn;
	/// <summary>
	/// Created when the type is initialised. Load only changes its settings, so references taken
	/// before Load stay the same object.
	/// </summary>
	public static GUIStyle BlankGUIStyle = new GUIStyle(); //Empty GUIStyle, can be used where a style is required, but can stay blank
	/// <summary>
	/// Assigned as the last line of Load, so it is true only when Load ran to its end without an
	/// exception.
	/// </summary>
	public static bool ResourcesIsLoaded = false; //Boolean for notifying if the resources has been loaded yet. Used for MainCoordinator - or else it might trigger an exception.
	public static Texture2D TextureLoadingSequenceBackground; //Background for the loading sequence
	public static Texture2D TextureSignalGroundGreen; //Ground texture for a signal with a green color
	public static Texture2D TextureSignalGroundYellow; //Ground texture for a signal with a yellow color
	public static Texture2D TextureSignalGroundRed; //Ground texture for a signal with a red color
	public static Shader ShaderSpritesDefault;
	public static Shader ShaderTransparentBumpedDiffuse;
	public static Texture2D TextureCheckMark;//Contains checkmark image
	/// <summary>
	/// Filled in Load with Add, which throws ArgumentException on a duplicate key, so a second Load
	/// call fails at the flags.
	/// </summary>
	public static Dictionary<string, Texture2D> FlagDictionary = new Dictionary<string, Texture2D>(); //Contains keys with strings which represent different languages and values with flags for that language
	public static Texture2D[] TextureLoadingSequence = new Texture2D[NumberOfLoadingSequenceImages]; //Contains the array of all animation images for the loading goes here.
	/// <summary>
	/// Index i is loaded from "GreenWaves/" plus i*5 as two digits plus "Green", so there are 11
	/// images from 00 to 50.
	/// </summary>
	public static Texture2D[] TextureGreenWaves = new Texture2D[NumberOfGreenWavesImages];  //Contains the array of all green waves.
	public static Texture2D Texture1x1Customizable;
	public static GUIStyle GUIStyleTexture1x1Customizable;
	public static GUIStyle GUIStyleHighligtedBox; //GUIStyle for highlighted boxes
	public static GUIStyle GUIStyleStopButton; //GUIStyle for STOP buttons
	public static GUIStyle GUIStyleSliderMarks; //Contains GUIStyle for slider marks
	public static GUIStyle GUIStyleSliderText; //Contains GUIStyle for slider text that displays mps
	public static GUIStyle GUIStyleSeperator; //Contains GUIStyle for small label seperator images
	public static GUIStyle GUIStyleConnectingMenuHeadlineUnderline; //Contains GUIStyle for underlined GUIStyle for headlines
	public static GUIStyle GUIStyleConnectingMenuHeadline; //Contains GUIStyle for normal headline
	public static GUIStyle GUIStyleMenuHeadling; //Contains GUIStyle for headlines in menus
	public static GUIStyle GUIStyleMenuHeadlineUnderline; //Contains GUIStyle for underlined headlines in menu
	public static GUIStyle GUIStyleCloseMenuButton; //Contains GUIStyle for close [X] button in menus
	public static GUIStyle GUIStyleAvailableComputersMessage; //Contains GUIStyle for "AvailableComputers" message
	public static GUIStyle GUIStyleAvailableComputersMessageConnecting; //Contains GUIStyle for "AvailableComputers" message in the Connecting menu
	public static GUIStyle GUIStyleItemID; //Contains GUIStyle for Items' IDs in GUIBoxes
	public static GUIStyle GUIStyleItemName; //Contains GUIStyle for Items' names in GUIBoxes
	public static GUIStyle GUIStyleItemIDSmall; //Contains GUIStyle for Items' IDs (Small) in GUIBoxes
	public static GUIStyle GUIStyleItemNameSmall; //Contains GUIStyle for Items' names (Small) in GUIBoxes
	public static GUIStyle GUIStyleNavigationButton; //Contains GUIStyle for normal buttons
	public static GUIStyle GUIStyleMenuBackground; //Contains GUIStyle for Backgrounds in menus, moTAB, etc.
	public static GUIStyle GUIStyleTextLabelConnecting; //Contains GUIStyle for text labels in the Connecting Menu
	public static GUIStyle GUIStyleDescriptionLabelConnecting; //Contains GUIStyle for description labels in the Connecting Menu
	public static GUIStyle GUIStyleValueLabelConnecting; //Contains GUIStyle for value labels in the Connecting Menu
	public static GUIStyle GUIStyleBackground25PercentGreen; //Contains GUIStyle for the Background25PercentGreen
	public static Texture2D TextureCommandStopBackground; //Contains the image for the background of the commandstop modal panel.
	public static Texture2D TextureCommandStopBackgroundActive; //Contains the image for the highlighted background of the commandstop modal panel.
	/// <summary>
	/// Created at type initialisation. Load only sets its two backgrounds.
	/// </summary>
	public static GUIStyle GUIStyleCommandStopButton = new GUIStyle(); //Contains the gui-style for the command stop button, together with the backgrounds.
	public static Texture2D TextureTruckIcon; //Truck icon used in prog-var
	public static Texture2D TextureTrainIcon; //Train icon used in prog-var
	public static Texture2D TextureContainerIcon; //Container icon used in prog-var
	public static Texture2D TextureLegoIcon; //Lego icon used in prog-var
	public static GUIStyle GUIStyleTextureProgVariationIcon; //Contains the GUI style for the icons used in prog-var

	/// <summary>
	/// Resources.Load returns null for a missing asset, and casting null succeeds, so a missing
	/// file leaves a null field rather than throwing. An asset of the wrong type throws
	/// InvalidCastException instead. Statements that build styles must stay after the loads they
	/// use.
	/// </summary>
	public static void Load()
	{
		ResourceManager.TextureAutomationPlay = (Texture2D)Resources.Load ("automation_play");
		ResourceManager.TextureAutomationStop = (Texture2D)Resources.Load ("automation_stop");

		ResourceManager.TextureVehicleFunctionsActive = (Texture2D)Resources.Load ("vehicleFunctionsActive");
		ResourceManager.TextureVehicleFunctionsInactive = (Texture2D)Resources.Load ("vehicleFunctionsInactive");

		for(int i = 0; i < ResourceManager.NumberOfFunctionButtons; i++)
		{
			// Example: i = 0 loads "f0_icon_on" and "f0_icon_off". Assets are needed for f0 up to
			// f(NumberOfFunctionButtons - 1).
			ResourceManager.TextureFunctionButtons [i, 0] = (Texture2D)Resources.Load("f" + i + "_icon_on");
			ResourceManager.TextureFunctionButtons [i, 1] = (Texture2D)Resources.Load("f" + i + "_icon_off");
		}

		ResourceManager.TextureVehicleDrivingActive = (Texture2D)Resources.Load ("stearingWheelActive");
		ResourceManager.TextureVehicleDrivingInactive = (Texture2D)Resources.Load ("stearingWheelInactive");

		// Built in code, not loaded. Apply is needed to upload the black pixel, and Repeat lets
		// the single pixel tile over any area.
		ResourceManager.TextureBackgroundFill = new Texture2D(1,1);
		ResourceManager.TextureBackgroundFill.SetPixel(0, 0, new Color(0, 0, 0));
		ResourceManager.TextureBackgroundFill.wrapMode = TextureWrapMode.Repeat;
		ResourceManager.TextureBackgroundFill.Apply ();

		ResourceManager.TextureButtonBackground = (Texture2D)Resources.Load ("button_bg");
		ResourceManager.TextureButtonBackgroundActive = (Texture2D)Resources.Load ("button_bg_active");


		ResourceManager.TextureBackgroundImage = (Texture2D)Resources.Load ("station");
		ResourceManager.TextureZalsaFenLogo = (Texture2D)Resources.Load ("zalsafenlogo3");

		ResourceManager.TextureCommandStopBackground = (Texture2D)Resources.Load ("button_bg_stop");
		ResourceManager.TextureCommandStopBackgroundActive = (Texture2D)Resources.Load ("button_bg_stop_active");
		// Must come after the two loads above, because the style stores whatever reference the
		// fields hold at this point.
		ResourceManager.GUIStyleCommandStopButton.normal.background = ResourceManager.TextureCommandStopBackground;
		ResourceManager.GUIStyleCommandStopButton.active.background = ResourceManager.TextureCommandStopBackgroundActive;

		ResourceManager.TextureCloseMenuImage = (Texture2D)Resources.Load ("closeicon");
		ResourceManager.TextureCloseMenuImageActive = (Texture2D)Resources.Load ("closeicon_active");
		ResourceManager.TextureNullBackgroundImage = null;
		ResourceManager.TextureHeadlineUnderline = (Texture2D)Resources.Load ("headlineunderline");
		ResourceManager.TextureSeperator = (Texture2D)Resources.Load ("seperator");
		ResourceManager.TextureTurnLeftTurnActive = (Texture2D)Resources.Load ("turnout_turn");
		ResourceManager.TextureTurnLeftStraightActive = (Texture2D)Resources.Load ("turnout_straight");
		ResourceManager.TextureTrafficLightRed = (Texture2D)Resources.Load ("traffic_light_icon_red");
		ResourceManager.TextureTrafficLightYellow = (Texture2D)Resources.Load ("traffic_light_icon_yellow");
		ResourceManager.TextureTrafficLightGreen = (Texture2D)Resources.Load ("traffic_light_icon_green");
		ResourceManager.TextureSignalTwoAspectGreen = (Texture2D)Resources.Load ("traffic_light_two_state_icon_green");
		ResourceManager.TextureSignalTwoAspectRed = (Texture2D)Resources.Load ("traffic_light_two_state_icon_red");
		ResourceManager.TextureButtonBackgroundBlank = (Texture2D)Resources.Load ("blank_button");
		ResourceManager.TextureMenuBackground = (Texture2D)Resources.Load ("menubackground");
		ResourceManager.TextureMenuBackgroundHigh = (Texture2D)Resources.Load ("menubackground_high");
		ResourceManager.TextureBackgroundImagePhone = (Texture2D)Resources.Load ("station_mobil");
		// GuiSkinConnected must be loaded before the stop and navigation button styles further
		// down copy its button style. If it is null, those copies throw NullReferenceException.
		ResourceManager.GuiSkinConnected = (GUISkin)Resources.Load ("GUISkin_InGame");
		ResourceManager.GuiSkinConnecting = (GUISkin)Resources.Load ("GUISkin_Connecting");

		ResourceManager.GUIStyleMenuHeadlineUnderline = new GUIStyle();
		ResourceManager.GUIStyleSeperator = new GUIStyle();
		ResourceManager.GUIStyleMenuHeadlineUnderline.normal.background = ResourceManager.TextureHeadlineUnderline;
		ResourceManager.GUIStyleSeperator.normal.background=ResourceManager.TextureSeperator;
		// TextureButtonBackgroundBlank must be loaded above this line, or BlankGUIStyle gets a
		// null background.
		ResourceManager.BlankGUIStyle.normal.background = ResourceManager.TextureButtonBackgroundBlank;
		ResourceManager.BlankGUIStyle.stretchHeight = false;
		ResourceManager.BlankGUIStyle.alignment = TextAnchor.MiddleCenter;
		
		// These paths are relative to a Resources folder, so the assets have to sit under that
		// sub-folder.
		ResourceManager.TextureCameraRotationSliderStyle = (Texture2D)Resources.Load ("Builtin skin/Sources/horizontal scrollbar");
		ResourceManager.TextureCameraRotationThumbStyle = (Texture2D)Resources.Load ("Builtin skin/Sources/slider thumb");
		ResourceManager.TextureCameraRotationThumbActiveStyle = (Texture2D)Resources.Load ("Builtin skin/Sources/slider thumb active");

		ResourceManager.TextureMenuHighligtedBorder = (Texture2D)Resources.Load ("Border_highligted");

		ResourceManager.TextureBlackBackground = (Texture2D)Resources.Load ("black");

		ResourceManager.TextureDrivingForwardIcon = (Texture2D)Resources.Load("drive_forward_icon");
		ResourceManager.TextureDrivingReverseIcon = (Texture2D)Resources.Load("drive_reverse_icon");
		
		ResourceManager.TextureVehicleSelectMenuBackground = (Texture2D)Resources.Load ("background_selectedVehicle");
		ResourceManager.TextureVehicleSelectCameraIcon = (Texture2D)Resources.Load ("cameraicon");
		ResourceManager.TextureVehicleExitButtonIcon = (Texture2D)Resources.Load ("vehicle_mode_exit");
		ResourceManager.TextureVehicleMainCameraButtonIcon = (Texture2D)Resources.Load ("main_camera_button");
		ResourceManager.TextureVehicleVehicleCameraButtonIcon = (Texture2D)Resources.Load ("vehicle_camera_button");
		ResourceManager.TextureStopButton = (Texture2D)Resources.Load ("stopbutton");
		ResourceManager.TextureStopButtonActive = (Texture2D)Resources.Load ("stopbutton_active");

		ResourceManager.TextureVehicleSpeedSliderDisabled = (Texture2D)Resources.Load("speed_slider_background_disabled");
		ResourceManager.GUIStyleSpeedSliderDisabled = new GUIStyle ();
		ResourceManager.GUIStyleSpeedSliderDisabled.normal.background = ResourceManager.TextureVehicleSpeedSliderDisabled;
		ResourceManager.GUIStyleSpeedSliderDisabled.stretchHeight = true;
		ResourceManager.GUIStyleSpeedSliderDisabled.stretchWidth = true;

		ResourceManager.TextureBackground25PercentRed = (Texture2D)Resources.Load ("AutomationOverlayRed");
		ResourceManager.TextureBackground25PercentGreen = (Texture2D)Resources.Load ("AutomationOverlayGreen");

		ResourceManager.TextureMainMenuHeadlineUnderline = (Texture2D)Resources.Load ("mainMenuHeadlineUnderline");

		//Flag resources
		ResourceManager.FlagDictionary.Add ("Dansk", (Texture2D)Resources.Load ("flags/Denmark-icon")); //Add Danish flag
		ResourceManager.FlagDictionary.Add ("Deutsch", (Texture2D)Resources.Load ("flags/Germany-icon")); //Add German flag
		ResourceManager.FlagDictionary.Add ("English", (Texture2D)Resources.Load ("flags/United-States-icon")); //Add English flag
		ResourceManager.FlagDictionary.Add ("Unknown", (Texture2D)Resources.Load ("flags/unknown")); //Add Unknown flag

		//Load 3D models
		ResourceManager.ModelSignal = (GameObject)Resources.Load ("prefab_signal");
		ResourceManager.ModelTrain = (GameObject)Resources.Load ("prefab_train");
		ResourceManager.ModelContainer = (GameObject)Resources.Load ("prefab_container");
		ResourceManager.ModelTruck = (GameObject)Resources.Load ("prefab_truck");
		ResourceManager.ModelTurn = (GameObject)Resources.Load ("prefab_turn");

		//Load loading sequence background
		ResourceManager.TextureLoadingSequenceBackground = (Texture2D)Resources.Load ("load-bg");
		//Load Loading sequence animation sequence images
		for(int i = 0; i < ResourceManager.NumberOfLoadingSequenceImages; i++)
		{
			// Loads "load-0" to "load-11". With a larger NumberOfLoadingSequenceImages, matching
			// file names must exist.
			ResourceManager.TextureLoadingSequence[i] = (Texture2D)Resources.Load("load-"+i);
		}
		//Load Green waves images
		for (int i = 0; i < ResourceManager.NumberOfGreenWavesImages; i++)
		{
			// Example: i = 0 gives "GreenWaves/00Green", i = 1 gives "GreenWaves/05Green", and i =
			// 10 gives "GreenWaves/50Green".
			ResourceManager.TextureGreenWaves [i] = (Texture2D)Resources.Load ("GreenWaves/" + (i*5).ToString ("00") + "Green");
		}

		ResourceManager.TextureSignalGroundGreen = (Texture2D)Resources.Load ("SignalGreenGround"); 
		ResourceManager.TextureSignalGroundYellow = (Texture2D)Resources.Load ("SignalYellowGround");
		ResourceManager.TextureSignalGroundRed = (Texture2D)Resources.Load ("SignalRedGround");
		//Default shader for opaque textures
		ResourceManager.ShaderSpritesDefault = Shader.Find("Sprites/Default");
		//Default shader for transparent textures
		ResourceManager.ShaderTransparentBumpedDiffuse = Shader.Find("Transparent/Bumped Diffuse");

		//Check mark image
		ResourceManager.TextureCheckMark = (Texture2D)Resources.Load ("check-mark");

		//Make a 1x1 texture with the active skin
		ResourceManager.Texture1x1Customizable = new Texture2D (1,1);
		ResourceManager.GUIStyleTexture1x1Customizable = new GUIStyle();
		ResourceManager.GUIStyleTexture1x1Customizable.normal.background=ResourceManager.Texture1x1Customizable;

		//Make the GUIStyle for a highligted border around a box
		ResourceManager.GUIStyleHighligtedBox = new GUIStyle ();
		ResourceManager.GUIStyleHighligtedBox.normal.background = ResourceManager.TextureMenuHighligtedBorder;
		// A 2-pixel border keeps the edges of the border texture unstretched while the middle
		// scales, and the margin keeps 2 pixels of space around the box.
		ResourceManager.GUIStyleHighligtedBox.margin = new RectOffset (2, 2, 2, 2);
		ResourceManager.GUIStyleHighligtedBox.border = new RectOffset (2, 2, 2, 2);
		ResourceManager.GUIStyleHighligtedBox.stretchHeight = true;
		ResourceManager.GUIStyleHighligtedBox.stretchWidth = true;

		//Make GUIStyle for commandstop button
		ResourceManager.GUIStyleStopButton = new GUIStyle(ResourceManager.GuiSkinConnected.button);
		ResourceManager.GUIStyleStopButton.normal.background = ResourceManager.TextureStopButton;
		ResourceManager.GUIStyleStopButton.active.background = ResourceManager.TextureStopButtonActive;

		//Initialize GUIStyles used in speed slider
		ResourceManager.GUIStyleSliderMarks = new GUIStyle ();
		ResourceManager.GUIStyleSliderMarks.alignment = TextAnchor.MiddleCenter;
		ResourceManager.GUIStyleSliderMarks.fontSize = 16;
		ResourceManager.GUIStyleSliderMarks.normal.textColor = Color.white;
		ResourceManager.GUIStyleSliderText = new GUIStyle ();
		ResourceManager.GUIStyleSliderText.alignment = TextAnchor.MiddleCenter;
		ResourceManager.GUIStyleSliderText.fontSize = 16;
		ResourceManager.GUIStyleSliderText.normal.textColor = new Color(0.28f,0.97f,0.54f);

		//Initialize GUIStyles used in menus
		ResourceManager.GUIStyleConnectingMenuHeadlineUnderline = new GUIStyle();
		ResourceManager.GUIStyleConnectingMenuHeadlineUnderline.normal.background = ResourceManager.TextureMainMenuHeadlineUnderline;
		ResourceManager.GUIStyleConnectingMenuHeadline = new GUIStyle ();
		ResourceManager.GUIStyleConnectingMenuHeadline.alignment = TextAnchor.UpperLeft;
		ResourceManager.GUIStyleConnectingMenuHeadline.fontSize = 30;
		ResourceManager.GUIStyleConnectingMenuHeadline.fontStyle = FontStyle.Bold;
		ResourceManager.GUIStyleConnectingMenuHeadline.normal.textColor = Color.white;

		ResourceManager.GUIStyleMenuHeadling = new GUIStyle ();
		ResourceManager.GUIStyleMenuHeadling.alignment = TextAnchor.MiddleCenter;
		ResourceManager.GUIStyleMenuHeadling.fontSize = 24;
		ResourceManager.GUIStyleMenuHeadling.fontStyle = FontStyle.Normal;
		ResourceManager.GUIStyleMenuHeadling.normal.textColor = Color.white;
		ResourceManager.GUIStyleCloseMenuButton = new GUIStyle ();
		ResourceManager.GUIStyleCloseMenuButton.normal.background = ResourceManager.TextureCloseMenuImage;
		ResourceManager.GUIStyleCloseMenuButton.active.background = ResourceManager.TextureCloseMenuImageActive;

		ResourceManager.GUIStyleAvailableComputersMessage = new GUIStyle ();
		ResourceManager.GUIStyleAvailableComputersMessage.alignment = TextAnchor.MiddleCenter;
		ResourceManager.GUIStyleAvailableComputersMessage.fontSize = 20;
		ResourceManager.GUIStyleAvailableComputersMessage.fontStyle = FontStyle.Bold;
		ResourceManager.GUIStyleAvailableComputersMessage.normal.textColor = Color.white;

		// The copy constructor takes the settings above at this point. Later changes to
		// GUIStyleAvailableComputersMessage do not reach this style, which differs only in
		// alignment.
		ResourceManager.GUIStyleAvailableComputersMessageConnecting = new GUIStyle(ResourceManager.GUIStyleAvailableComputersMessage);
		ResourceManager.GUIStyleAvailableComputersMessageConnecting.alignment = TextAnchor.MiddleLeft;

		ResourceManager.GUIStyleItemID = new GUIStyle ();
		ResourceManager.GUIStyleItemID.fontSize = 20;
		ResourceManager.GUIStyleItemID.normal.textColor = Color.white;
		ResourceManager.GUIStyleItemID.clipping = TextClipping.Clip;

		ResourceManager.GUIStyleItemName = new GUIStyle ();
		ResourceManager.GUIStyleItemName.fontSize = 20;
		ResourceManager.GUIStyleItemName.normal.textColor = Color.gray;
		ResourceManager.GUIStyleItemName.clipping = TextClipping.Clip;
		ResourceManager.GUIStyleItemName.alignment = TextAnchor.UpperLeft;

		ResourceManager.GUIStyleItemIDSmall = new GUIStyle ();
		ResourceManager.GUIStyleItemIDSmall.fontSize = 16;
		ResourceManager.GUIStyleItemIDSmall.normal.textColor = Color.white;
		ResourceManager.GUIStyleItemIDSmall.clipping = TextClipping.Clip;
		
		ResourceManager.GUIStyleItemNameSmall = new GUIStyle ();
		ResourceManager.GUIStyleItemNameSmall.fontSize = 16;
		ResourceManager.GUIStyleItemNameSmall.normal.textColor = Color.gray;
		ResourceManager.GUIStyleItemNameSmall.clipping = TextClipping.Clip;

		// Like the stop button, this starts from the skin's button style and swaps only the normal
		// and active backgrounds.
		ResourceManager.GUIStyleNavigationButton = new GUIStyle (ResourceManager.GuiSkinConnected.button);
		ResourceManager.GUIStyleNavigationButton.normal.background = ResourceManager.TextureButtonBackground;
		ResourceManager.GUIStyleNavigationButton.active.background = ResourceManager.TextureButtonBackgroundActive;

		ResourceManager.GUIStyleMenuBackground = new GUIStyle ();
		ResourceManager.GUIStyleMenuBackground.normal.background = ResourceManager.TextureMenuBackground;
		ResourceManager.GUIStyleMenuBackground.stretchWidth = true;

		ResourceManager.GUIStyleTextLabelConnecting = new GUIStyle ();
		ResourceManager.GUIStyleTextLabelConnecting.alignment = TextAnchor.MiddleLeft;
		ResourceManager.GUIStyleTextLabelConnecting.fontSize = 20;
		ResourceManager.GUIStyleTextLabelConnecting.normal.textColor = Color.white;

		ResourceManager.GUIStyleDescriptionLabelConnecting = new GUIStyle ();
		ResourceManager.GUIStyleDescriptionLabelConnecting.fontStyle = FontStyle.Italic;
		ResourceManager.GUIStyleDescriptionLabelConnecting.fontSize = 18;
		ResourceManager.GUIStyleDescriptionLabelConnecting.normal.textColor = Color.white;
		ResourceManager.GUIStyleDescriptionLabelConnecting.wordWrap = true;
		ResourceManager.GUIStyleDescriptionLabelConnecting.clipping = TextClipping.Clip;

		ResourceManager.GUIStyleValueLabelConnecting = new GUIStyle ();
		ResourceManager.GUIStyleValueLabelConnecting.alignment = TextAnchor.MiddleRight;
		ResourceManager.GUIStyleValueLabelConnecting.fontSize = 20;
		ResourceManager.GUIStyleValueLabelConnecting.normal.textColor = Color.white;

		ResourceManager.GUIStyleBackground25PercentGreen = new GUIStyle ();
		ResourceManager.GUIStyleBackground25PercentGreen.normal.background = ResourceManager.TextureBackground25PercentGreen;
		ResourceManager.GUIStyleBackground25PercentGreen.stretchHeight = true;
		ResourceManager.GUIStyleBackground25PercentGreen.stretchWidth = true;

		//Load textures used in prog-var as icons
		ResourceManager.TextureTruckIcon = (Texture2D)Resources.Load ("VariationIcons/faller");
		ResourceManager.TextureTrainIcon = (Texture2D)Resources.Load ("VariationIcons/train");
		ResourceManager.TextureContainerIcon = (Texture2D)Resources.Load ("VariationIcons/container");
		ResourceManager.TextureLegoIcon = (Texture2D)Resources.Load ("VariationIcons/lego");
		
		// The object initializer sets normal.background on the new style's own state.
		// TextureTruckIcon must already be loaded above.
		ResourceManager.GUIStyleTextureProgVariationIcon = new GUIStyle {normal = {background = ResourceManager.TextureTruckIcon}};
		ResourceManager.GUIStyleTextureProgVariationIcon.stretchHeight = true;
		ResourceManager.GUIStyleTextureProgVariationIcon.stretchWidth = true;
		
		// Set last, so code that checks this flag sees every field above already assigned.
		ResourceManager.ResourcesIsLoaded = true;
	}
}
}
