/*
 * Drives the start-up screen that finds a desktop computer on the local subnet, connects to it and
 * downloads its system data before handing over to StateMain. Update walks a small state machine:
 * it sends one DeviceDiscovery command per call to addresses ordered outward from the device's
 * own, waits a fixed time, then lets OnGUI list the replies that OnCommandReceived collected under
 * a lock. After the user picks a computer, Update queues the data requests and sends only the head
 * of the queue. ProcessIncomingCommands, fed one buffered reply per Update, removes the head and
 * sends the next until the queue is empty. The same screen also renders the language, device-type
 * and display settings stored in GameConstants.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using AssemblyCSharp.NetworkCommunication;
using AssemblyCSharp.Track;
using AssemblyCSharp.TrackObjects;
using TrackData = AssemblyCSharp.NetworkCommunication.GTMobileCommands.ServerResponseTrackData;
using VehicleModel = AssemblyCSharp.NetworkCommunication.GTMobileCommands.ServerResponseVehicle;
using TurnModel = AssemblyCSharp.NetworkCommunication.GTMobileCommands.ServerResponseTurn;
using SignalModel = AssemblyCSharp.NetworkCommunication.GTMobileCommands.ServerResponseSignal;
using BlockModel = AssemblyCSharp.NetworkCommunication.GTMobileCommands.ServerResponseBlock;
using AutomationModel = AssemblyCSharp.NetworkCommunication.GTMobileCommands.ServerResponseAutomation;

namespace AssemblyCSharp.States
{
    /// <summary>
    /// Init must run before Update and OnGUI, since it fills the address queue, the layout
    /// rectangles and the animator slots those methods read.
    /// </summary>
    public class StateFindPC : IState
    {
        /// <summary>
        /// Time to wait for replies to the DeviceDiscovery command once all ip addresses have been asked.
        /// </summary>
        private const int AwaitingResponseMaxTimeSec = 5;

        /// <summary>
        /// Phases of the search; Update and OnGUI both switch on currentState, Update for the
        /// network work and OnGUI for drawing and for the timed or user-driven transitions.
        /// </summary>
        public enum State
        {
            RequestingComputers, // Each ip-address will be asked, one-by-one
            AwaitingResponses, // Wating for responses from the ip-addresses asked - after awaiting the time will go over to ChooseComputer automatically
            ChooseComputer, // Listing the computers found.
            FindComputerManually, // The user enters the ip-address of the computer manually
            ConnectingToComputer // Activated once a computer has been chosen and the system data is being requested.
        }

        /// <summary>
        /// Defaults to RequestingComputers as the enum's first value, so scanning starts as soon as
        /// Init has filled ipsToTest.
        /// </summary>
        private State currentState;
        private State oldCurrentState = State.ConnectingToComputer;

        /// <summary>
        /// Holds all computers found on the local subnet. This will be populated when the reply to the DeviceDiscovery command has been received.
        /// </summary>
        private List<GOTComputer> listOfComputers = new List<GOTComputer>();
        /// <summary>
        /// The computer picked in ChooseComputer; its address, protocol version and connection are
        /// handed to GTMobileCommunication at the moment of selection.
        /// </summary>
        private GOTComputer host;

        /// <summary>
        /// One animator per on-screen computer slot, created in Init; DrawFoundComputers indexes it
        /// by list position, so eight slots are available.
        /// </summary>
        private Animator2D[] DrawComputersFound = new Animator2D[8];

        /// <summary>
        /// All ip addresses in the local network are to be tested for presense of an instance of GOT desktop application
        /// </summary>
        private Queue<int> ipsToTest = new Queue<int>();
        /// <summary>
        /// Spinner shared by RequestingComputers and AwaitingResponses; it is set up lazily the
        /// first time either of them draws it.
        /// </summary>
        private Animator2D FindingComputersImage = new Animator2D();
        private Animator2D GettingSystemData = new Animator2D(); // Spinner shown while the system data is being requested.
        /// <summary>
        /// Serves two deadlines: Init sets it five seconds after start so Update can flag a slow
        /// scan, and Update resets it when the address queue empties so AwaitingResponses knows
        /// when to move on.
        /// </summary>
        private DateTime TimeToShowResponses = DateTime.Now;
        private bool SearchTakesLongerThanExpected;
        /// <summary>
        /// Null until the manual entry screen first draws, which then seeds it with the localized
        /// example address.
        /// </summary>
        private string manualIpAddress;

        /// <summary>
        /// Names of the Languages enum; the settings panel draws one flag per name and casts the
        /// loop index back to the enum, so the enum values must run 0, 1, 2 without gaps for the
        /// flag and the chosen language to match.
        /// </summary>
        public string[] LanguagesSupported = Enum.GetNames(typeof(StringConstants.Languages));

        /// <summary>
        /// Used for getting the number of commands to send to the GOT PC.
        /// </summary>
        private Queue<GTMobileCommandType> PendingRequests = new Queue<GTMobileCommandType>();

        /// <summary>
        /// Used for getting the number of requests send to the GOT PC - is used to allow user to see different data being requested.
        /// </summary>
        private List<GTMobileCommandType> ServerMessageRequests = new List<GTMobileCommandType>();

        /// <summary>
        /// Used instead of a monitor to allow GUI components to be able to show messages from other thrads running in the background
        /// (TCP Client threads, specifically)
        /// </summary>
        private Queue<CommandItem> UnprocessedCommands = new Queue<CommandItem>();


        /// <summary>
        /// Layout rectangles computed by CalculateDisplayAreas from the current screen size; they
        /// must be recomputed whenever the screen dimensions are swapped.
        /// </summary>
        private Rect RectTabletDimensionsAvailableComputersArea;
        private Rect RectTabletDimensionsSettingsAreaGTCommand;
        private Rect RectTabletDimensionsSettingsAreaGTPosition;
        private Rect RectPhoneDimensionsAvailableComputersArea;
        private Rect RectPhoneDimensionsSettingsAreaGTCommand;
        /// <summary>
        /// Guards the ConnectingToComputer branch of Update so the requests are queued once per
        /// connection; RequestingComputers clears it on every draw, so a later connection queues
        /// them again.
        /// </summary>
        private bool AllCommandsEnqueued;

        public StateFindPC()
        {
        }

        /// <summary>
        /// Can be called again to restart: callers clear ipsToTest first because this method only
        /// appends to it. It then refills the queue, restarts the five-second timer and replaces
        /// all eight computer animators with fresh ones.
        /// </summary>
        public void Init()
        {
            // MySubNetAddress is passed as the starting host number, so addresses next to the
            // device's own are tried first.
            foreach (var ip in GetIpRangeToTest(GTMobileCommunication.MySubNetAddress))
            {
                ipsToTest.Enqueue(ip);
            }

            CalculateDisplayAreas();
            TimeToShowResponses = DateTime.Now.AddSeconds(AwaitingResponseMaxTimeSec);

            for (int i = 0; i < DrawComputersFound.Length; i++)
            {
                DrawComputersFound[i] = new Animator2D();
            }
        }

        /// <summary>
        /// Yields every value from 0 to 254 exactly once when myIp lies in that range. It starts at
        /// myIp and alternates one above and one below, widening by one each round; once one side
        /// runs out only the other continues, and the sequence ends when both are out. Example with
        /// myIp 3: 3, 4, 2, 5, 1, 6, 0, 7, 8, ... 254, which is 255 values in total.
        /// </summary>
        private static IEnumerable<int> GetIpRangeToTest(int myIp)
        {
            int offset = 1;
            yield return myIp;
            while (true)
            {
                var higher = myIp + offset;
                var lower = myIp - offset;
                bool aOk = (higher >= 0) && (higher <= 254);
                bool bOk = (lower >= 0) && (lower <= 254);
                if (!aOk && !bOk)
                    yield break;
                if (aOk)
                    yield return higher;
                if (bOk)
                    yield return lower;
                offset++;
            }
        }

        /// <summary>
        /// Adds each component, so a padding rect such as (10, 10, -20, 0) moves a rectangle 10
        /// right and 10 down and makes it 20 narrower, leaving its height unchanged.
        /// </summary>
        private Rect AddRects(Rect a, Rect b)
        {
            return new Rect(a.x + b.x, a.y + b.y, a.width + b.width, a.height + b.height);
        }

        /// <summary>
        /// Builds fixed-margin panels from GameConstants.ScreenWidth and ScreenHeight. On a
        /// 1024x768 tablet the computers panel is (50, 80, 452, 498) and ends at y 578, the
        /// language panel starts 10 lower at y 588 with height 130, and the display-settings panel
        /// is (522, 80, 452, 638), so both columns end 50 above the bottom.
        /// </summary>
        private void CalculateDisplayAreas()
        {
            RectTabletDimensionsAvailableComputersArea = new Rect(
                50, //  Margin towards the left of the screen
                80, //                     Margin at the top of the screen.
                GameConstants.ScreenWidth / 2 - 50 - 10, // Width of rect, minus margins
                GameConstants.ScreenHeight - 80 - 10 - 130 - 50); // Height of rect, minus margins and headline area height

            RectTabletDimensionsSettingsAreaGTCommand = new Rect(
                50, // Left hand side margin
                GameConstants.ScreenHeight - 130 - 50,  // Height of area containing headline
                GameConstants.ScreenWidth / 2 - 50 - 10, // Width of rect, minus margins
                130); // Height of headline row

            RectTabletDimensionsSettingsAreaGTPosition = new Rect(
                GameConstants.ScreenWidth / 2 + 10, // Located to the right of the available computers area
                80, // Margin towards the top of the screen
                GameConstants.ScreenWidth / 2 - 50 - 10,
                GameConstants.ScreenHeight - 80 - 50);

            // The phone layout is a single column: the computers panel ends at ScreenHeight - 180
            // and the settings panel starts at ScreenHeight - 150, each 20 narrower than the
            // screen.
            RectPhoneDimensionsAvailableComputersArea = new Rect(
                10, // Margin towards the left of the screen
                110, // Margin at the top of the screen
                GameConstants.ScreenWidth - 20, // Width of rect, minus margins
                GameConstants.ScreenHeight - 100 - 10 - 130 - 50); // Height of rect, minus margins and headline area height

            RectPhoneDimensionsSettingsAreaGTCommand = new Rect(
                10, // Left hand side margin
                GameConstants.ScreenHeight - 100 - 10 + 10 - 50, // Height of area containing Top row
                GameConstants.ScreenWidth - 20, // Width of rect, minus margins
                130); // Height of headline row
        }

        /// <summary>
        /// The GUI calls here are immediate-mode, so every control is drawn and polled in the same
        /// call. The tablet shows three panels and the phone two, and the computers panel content
        /// depends on currentState.
        /// </summary>
        public void OnGUI(bool activeToInput)
        {
            if (oldCurrentState != currentState)
            {
                oldCurrentState = currentState;
            }

            GUI.skin = ResourceManager.GuiSkinConnecting;

            // Always display the titlebar
            GUI.DrawTexture(new Rect(0, 0, GameConstants.ScreenWidth, 30), ResourceManager.TextureBackgroundFill);
            GUI.DrawTexture(new Rect(GameConstants.ScreenWidth / 2 - 106, 0, 213, 30), ResourceManager.TextureZalsaFenLogo);

            // Only display the Background picture on a Tablet
            if (GameConstants.IsTablet)
            {
                GUI.DrawTexture(new Rect(0, 0 + 29, GameConstants.ScreenWidth, GameConstants.ScreenHeight), ResourceManager.TextureBackgroundImage);

                GUI.Box(RectTabletDimensionsSettingsAreaGTCommand, ResourceManager.TextureDialogueBox);
                GUI.Box(RectTabletDimensionsSettingsAreaGTPosition, ResourceManager.TextureDialogueBox);
                GUI.Box(RectTabletDimensionsAvailableComputersArea, ResourceManager.TextureDialogueBox);

                // Each headline label uses its panel rectangle shifted by this padding, and its
                // underline is drawn 40 below the panel top inside 10-pixel side margins.
                var rectanglePadding = new Rect(10, 10, -20, 0);
                Utility.DrawMainMenuHeadlineUnderline(new Rect(RectTabletDimensionsSettingsAreaGTCommand.x + 10, RectTabletDimensionsSettingsAreaGTCommand.y + 40, RectTabletDimensionsSettingsAreaGTCommand.size.x - 20, 5));
                Utility.DrawMainMenuHeadlineUnderline(new Rect(RectTabletDimensionsSettingsAreaGTPosition.x + 10, RectTabletDimensionsSettingsAreaGTPosition.y + 40, RectTabletDimensionsSettingsAreaGTPosition.size.x - 20, 5));
                Utility.DrawMainMenuHeadlineUnderline(new Rect(RectTabletDimensionsAvailableComputersArea.x + 10, RectTabletDimensionsAvailableComputersArea.y + 40, RectTabletDimensionsAvailableComputersArea.size.x - 20, 5));

                GUI.Label(AddRects(RectTabletDimensionsSettingsAreaGTCommand, rectanglePadding), Localizer.GetString(StringConstants.Texts.HeadlineApplicationSettingsGTCommand), ResourceManager.GUIStyleConnectingMenuHeadline);
                GUI.Label(AddRects(RectTabletDimensionsSettingsAreaGTPosition, rectanglePadding), Localizer.GetString(StringConstants.Texts.HeadlineApplicationSettingsGTPosition), ResourceManager.GUIStyleConnectingMenuHeadline);
                GUI.Label(AddRects(RectTabletDimensionsAvailableComputersArea, rectanglePadding), Localizer.GetString(StringConstants.Texts.HeadlineAvailableComputers), ResourceManager.GUIStyleConnectingMenuHeadline);

                OnGUIGTCommandApplicationSettings(RectTabletDimensionsSettingsAreaGTCommand);
                OnGUIGTPositionApplicationSettings(RectTabletDimensionsSettingsAreaGTPosition);
                OnGUIAvailableComputers(RectTabletDimensionsAvailableComputersArea);
            } // If we're on the phone
            else if (GameConstants.IsPhone)
            {
                GUI.DrawTexture(new Rect(0, 0 + 29, GameConstants.ScreenWidth, GameConstants.ScreenHeight), ResourceManager.TextureBackgroundImagePhone);

                GUI.Box(RectPhoneDimensionsAvailableComputersArea, ResourceManager.TextureDialogueBox);
                GUI.Box(RectPhoneDimensionsSettingsAreaGTCommand, ResourceManager.TextureDialogueBox);

                var rectanglePadding = new Rect(10, 10, -20, 0);
                Utility.DrawMainMenuHeadlineUnderline(new Rect(RectPhoneDimensionsAvailableComputersArea.x + 10, RectPhoneDimensionsAvailableComputersArea.y + 40, RectPhoneDimensionsAvailableComputersArea.size.x - 20, 5));
                Utility.DrawMainMenuHeadlineUnderline(new Rect(RectPhoneDimensionsSettingsAreaGTCommand.x + 10, RectPhoneDimensionsSettingsAreaGTCommand.y + 40, RectPhoneDimensionsSettingsAreaGTCommand.size.x - 20, 5));

                GUI.Label(AddRects(RectPhoneDimensionsAvailableComputersArea, rectanglePadding), Localizer.GetString(StringConstants.Texts.HeadlineAvailableComputers), ResourceManager.GUIStyleConnectingMenuHeadline);
                GUI.Label(AddRects(RectPhoneDimensionsSettingsAreaGTCommand, rectanglePadding), Localizer.GetString(StringConstants.Texts.HeadlineApplicationSettingsGTCommand), ResourceManager.GUIStyleConnectingMenuHeadline);

                OnGUIGTCommandApplicationSettings(RectPhoneDimensionsSettingsAreaGTCommand);
                OnGUIAvailableComputers(RectPhoneDimensionsAvailableComputersArea);
            }
        }

        /// <summary>
        /// Event used by TCP Client class for telling the class controlling the TCP Client (Main in this case) that the connection to GT has been lost
        /// </summary>
        public void ConnectionFailed()
        {
            // A lost connection is handled like the cancel button: everything is reset and the
            // subnet scan starts over.
            CancelConnection();
        }

        /// <summary>
        /// Draws the computers panel content for the current phase; several of the called methods
        /// also change currentState.
        /// </summary>
        private void OnGUIAvailableComputers(Rect location)
        {
            switch (currentState)
            {
                case State.RequestingComputers:
                    location = RequestingComputers(location);
                    break;
                case State.AwaitingResponses:
                    location = AwaitingResponses(location);
                    break;
                case State.FindComputerManually:
                    location = FindComputersManually(location);
                    break;
                case State.ChooseComputer:
                    location = ChooseComputer(location);
                    break;
                case State.ConnectingToComputer:
                    location = ConnectToComputer(location);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Lists each request in ServerMessageRequests on its own row, 30 pixels apart starting 100
        /// above the panel centre. A row gets a check mark once its request has left
        /// PendingRequests and a spinner while it is still queued; the single GettingSystemData
        /// animator is drawn in every pending row.
        /// </summary>
        private Rect ConnectToComputer(Rect location)
        {
            string itemName = String.Empty;

            int yIndex = 0;
            foreach (var serverMessageRequest in ServerMessageRequests)
            {
                var txtRect = new Rect(location.x + location.size.x/2, location.y + location.size.y/2 - 100 + yIndex*30, 25, 25);
                var spinnerRect = new Rect(location.x + location.size.x/2 - 50, location.y + location.size.y/2 - 100 + yIndex*30, 25, 25);

                switch (serverMessageRequest)
                {
                    case GTMobileCommandType.ClientRequestAutomations:
                        itemName = Localizer.GetString(StringConstants.Texts.MenuHeadlineAutomations);
                        break;
                    case GTMobileCommandType.ClientRequestBlocks:
                        itemName = Localizer.GetString(StringConstants.Texts.MenuHeadlineBlocks);
                        break;
                    case GTMobileCommandType.ClientRequestSignals:
                        itemName = Localizer.GetString(StringConstants.Texts.MenuHeadlineSignals);
                        break;
                    case GTMobileCommandType.ClientRequestTurns:
                        itemName = Localizer.GetString(StringConstants.Texts.MenuHeadlineTurns);
                        break;
                    case GTMobileCommandType.ClientRequestVehicles:
                        itemName = Localizer.GetString(StringConstants.Texts.MenuHeadlineVehicles);
                        break;
                    case GTMobileCommandType.ClientRequestTrackData:
                        itemName = Localizer.GetString(StringConstants.Texts.TrackData);
                        break;
                    default:
                        break;
                }

                GUI.Label(txtRect, itemName, ResourceManager.GUIStyleAvailableComputersMessageConnecting);

                // PendingRequests holds the requests not yet answered, so absence here means the
                // reply has already been processed.
                if (!PendingRequests.Contains(serverMessageRequest))
                {
                    GUI.Label(spinnerRect, ResourceManager.TextureCheckMark, ResourceManager.GUIStyleAvailableComputersMessageConnecting);
                }
                else
                {
                    if (!GettingSystemData.IsSetup)
                    {
                        GettingSystemData.SetupAnimator(commandInterval: 0.08f, replacementSequence: ResourceManager.TextureLoadingSequence, replaceFixedSubImage: false, fixedSubImageSequence: ResourceManager.TextureLoadingSequenceBackground, fixedSubImageIndex: 0);
                    }

                    GettingSystemData.AnimatorOnGUI(ref spinnerRect);
                 }

                yIndex++;
            }

            // Render cancel button
            var btnCancelRect = new Rect(location.x + location.size.x/2 - 100, location.y + location.size.y/2 + 100, 200, 50);
            // Cancel stays available throughout the download and returns to a fresh scan.
            if (GUI.Button(btnCancelRect, new GUIContent(Localizer.GetString(StringConstants.Texts.Cancel))))
            {
                CancelConnection();
            }

            return location;
        }

        /// <summary>
        /// Stops communication only if it is running, then empties every queue and list tied to the
        /// search or download. It reinitialises GTMobileCommunication and this state, and sets
        /// currentState last so the next Update starts sending discovery requests again.
        /// </summary>
        private void CancelConnection()
        {
            if (GTMobileCommunication.IsRunning)
            {
                GTMobileCommunication.IsRunning = false;
                GTMobileCommunication.ClearClient();
            }
            ipsToTest.Clear();
            // Locked because OnCommandReceived adds to this list under the same lock.
            lock (listOfComputers)
                listOfComputers.Clear();
            PendingRequests.Clear();
            ServerMessageRequests.Clear();
            GTMobileCommunication.Init();
            Init();
            currentState = State.RequestingComputers;
        }

        /// <summary>
        /// Shows one button per discovered computer, or a no-computers message with the
        /// search-again button tinted red when the list is empty. The search-again button sits 140
        /// below the panel centre, with the message 100 above it.
        /// </summary>
        private Rect ChooseComputer(Rect location)
        {
            const float w = 180;
            const float h = 120;
            Rect btnSearchAgain = new Rect(location.x + location.size.x/2 - w/2, location.y + location.size.y/2 + 100 - h/2 + 100, w, h/2);

            if (listOfComputers.Count == 0)
            {
                GUI.Label(new Rect(btnSearchAgain.x, btnSearchAgain.y - 100, btnSearchAgain.size.x, btnSearchAgain.size.y), Localizer.GetString(StringConstants.Texts.NoComputersFound), ResourceManager.GUIStyleAvailableComputersMessage);
                GUI.DrawTexture(new Rect(btnSearchAgain.x + 2, btnSearchAgain.y + 2, btnSearchAgain.size.x - 4, btnSearchAgain.size.y - 4), ResourceManager.TextureBackground25PercentRed);
            }

            // The whole loop holds the lock, so a discovery reply arriving during drawing cannot
            // change Count or shift the indexes.
            lock (listOfComputers)
            for (int index = 0; index < listOfComputers.Count; index++)
            {
                var computer = listOfComputers[index];
                // Check to see if a computer was selected.
                bool isSelected = DrawFoundComputers(index: index, count: listOfComputers.Count, computer: computer, location: GameConstants.IsPhone ? RectPhoneDimensionsAvailableComputersArea : RectTabletDimensionsAvailableComputersArea);
                if (isSelected)
                {
                    host = listOfComputers[index];
                    int lastDigit = Convert.ToInt16(host.IP.Split('.')[3].Split(':')[0]);

                    // The chosen computer's discovery connection and protocol version are reused
                    // for the data download, and GameConstants are saved at this point.
                    GTMobileCommunication.SetIP(lastDigit);
                    GTMobileCommunication.HostProtocolVersion = host.ProtocolVersion;
                    GTMobileCommunication.UseConnection(host.tcpClient);
                    currentState = State.ConnectingToComputer;
                    GameConstants.SaveGameConstants();
                }
            }

            // Render search again button
            if (GUI.Button(btnSearchAgain, new GUIContent(Localizer.GetString(StringConstants.Texts.SearchAgain))))
            {
                // Restarts the scan from an empty list; Init must follow the Clear because it only
                // appends addresses.
                ipsToTest.Clear();
                lock (listOfComputers)
                    listOfComputers.Clear();
                GTMobileCommunication.Init();
                Init();
                currentState = State.RequestingComputers;
            }

            return location;
        }

        /// <summary>
        /// Lets the user type an address when automatic discovery is slow. ipsToTest is emptied on
        /// every draw, and only a parsed address refills it and returns to RequestingComputers. The
        /// text field accepts up to 15 characters, the length of a dotted address such as
        /// 255.255.255.255.
        /// </summary>
        private Rect FindComputersManually(Rect location)
        {
            ipsToTest.Clear();

            Vector2 loaderSize = new Vector2(64, 64);
            Rect imageRect = new Rect(location.x + location.size.x / 2 - loaderSize.x / 2, location.y + location.size.y / 2 - loaderSize.y / 4, loaderSize.x, loaderSize.y);

            GUI.Label(new Rect(imageRect.x, 200, imageRect.size.x, imageRect.size.y), Localizer.GetString(StringConstants.Texts.EnterYourComputersIPAddress), ResourceManager.GUIStyleAvailableComputersMessage);

            if (manualIpAddress == null)
            {
                manualIpAddress = Localizer.GetString(StringConstants.Texts.ExampleIP);
            }

            manualIpAddress = GUI.TextField(new Rect(location.x + location.size.x / 2 - 75, 275, 150, 50), manualIpAddress, 15);

            IPAddress parsedIp;
            if (GUI.Button(new Rect(location.x + location.size.x / 2 - 50, 350, 100, 50), Localizer.GetString(StringConstants.Texts.Search)))
            {
                if (IPAddress.TryParse(manualIpAddress, out parsedIp))
                {
                    var splitedIPAddresses = manualIpAddress.Split('.');
                    GTMobileCommunication.baseIpWithoutSubNet = string.Format("{0}.{1}.{2}.", splitedIPAddresses);
                    foreach (var ip in GetIpRangeToTest(GTMobileCommunication.MySubNetAddress))
                    {
                        ipsToTest.Enqueue(ip);
                    }
                    GameConstants.ManualIP = manualIpAddress;
                    currentState = State.RequestingComputers;
                }
            }

            return location;
        }

        /// <summary>
        /// Shows the spinner and a waiting message until the deadline set when the last discovery
        /// request went out, then switches to ChooseComputer; replies keep arriving through
        /// OnCommandReceived in the meantime.
        /// </summary>
        private Rect AwaitingResponses(Rect location)
        {
            Vector2 loaderSize = new Vector2(64, 64);
            Rect imageRect = new Rect(location.x + location.size.x / 2 - loaderSize.x / 2, location.y + location.size.y / 2 - loaderSize.y / 4, loaderSize.x, loaderSize.y);

            if (!FindingComputersImage.IsSetup)
            {
                FindingComputersImage.SetupAnimator(commandInterval: 0.08f, replacementSequence: ResourceManager.TextureLoadingSequence, replaceFixedSubImage: false, fixedSubImageSequence: ResourceManager.TextureLoadingSequenceBackground, fixedSubImageIndex: 0);
            }
            FindingComputersImage.AnimatorOnGUI(ref imageRect);

            GUI.Label(new Rect(location.x + location.size.x / 2 - 300, imageRect.y + 50, 600, imageRect.size.y), Localizer.GetString(StringConstants.Texts.AwaitingResponse), ResourceManager.GUIStyleAvailableComputersMessage);

            if (TimeToShowResponses <= DateTime.Now)
            {
                currentState = State.ChooseComputer;
            }

            return location;
        }

        /// <summary>
        /// Shows progress as the number of addresses already handed out, rounded down to a multiple
        /// of 25 out of 255: with 180 still queued it shows (255 - 180) / 25 * 25 = 75. Once the
        /// five seconds set by Init have passed, Update raises SearchTakesLongerThanExpected and a
        /// button to the manual entry screen appears.
        /// </summary>
        private Rect RequestingComputers(Rect location)
        {
            Vector2 loaderSize = new Vector2(64, 64);
            Rect imageRect = new Rect(location.x + location.size.x / 2 - loaderSize.x / 2, location.y + location.size.y / 2 - loaderSize.y / 4, loaderSize.x, loaderSize.y);

            // Reset CommandsEnqueued, so updates will be performed.            
            AllCommandsEnqueued = false;

            if (!FindingComputersImage.IsSetup)
            {
                FindingComputersImage.SetupAnimator(commandInterval: 0.08f, replacementSequence: ResourceManager.TextureLoadingSequence, replaceFixedSubImage: false, fixedSubImageSequence: ResourceManager.TextureLoadingSequenceBackground, fixedSubImageIndex: 0);
            }
            FindingComputersImage.AnimatorOnGUI(ref imageRect);

            string str = String.Format(Localizer.GetString(StringConstants.Texts.SearchedXAddresses), (255 - ipsToTest.Count) / 25 * 25);
            GUI.Label(new Rect(location.x + location.size.x / 2 - 300, imageRect.y + 50, 600, imageRect.size.y), str, ResourceManager.GUIStyleAvailableComputersMessage);

            if (SearchTakesLongerThanExpected)
            {
                GUI.Label(new Rect(location.x + location.size.x / 2 - 300, imageRect.y + 100, 600, imageRect.size.y), Localizer.GetString(StringConstants.Texts.SearchTakesLongerThanExpected), ResourceManager.GUIStyleAvailableComputersMessage);

                Rect btnSearchManuallyRect = new Rect(location.x + location.size.x / 2 - 150, imageRect.y + 150, 300, 75);
                if (GUI.Button(btnSearchManuallyRect, Localizer.GetString(StringConstants.Texts.FindComputerManually)))
                {
                    SearchTakesLongerThanExpected = false;
                    currentState = State.FindComputerManually;
                }
            }

            return location;
        }

        /// <summary>
        /// Render GT Position settings
        /// </summary>
        private void OnGUIGTPositionApplicationSettings(Rect location)
        {
            // Stacks the controls top to bottom by advancing yValue: three millimetre sliders 50
            // apart, a separator, three 3D toggles, the update-interval slider with its
            // description and a reset button. Every control writes straight into GameConstants
            // fields.
            int yValue = 0;

            yValue += 40;

            Rect rectControl = new Rect(location.x + 10, location.y + yValue, location.size.x - 20, 50);
            DrawLongUpdateSliderGUIElement(rectControl, ref GameConstants.HalfTrackWidthInMM, lowValue: 4, highValue: 100, itemName: StringConstants.Texts.TrackWidth, unit: StringConstants.Texts.Millimeter, unitOffsetBy: 1.0f);
            yValue += 50;

            rectControl = new Rect(location.x + 10, location.y + yValue, location.size.x - 20, 50);
            DrawLongUpdateSliderGUIElement(rectControl, ref GameConstants.SignalHeightInMM, lowValue: 10, highValue: 140, itemName: StringConstants.Texts.SignalHeight, unit: StringConstants.Texts.Millimeter, unitOffsetBy: 1.0f);
            yValue += 50;

            rectControl = new Rect(location.x + 10, location.y + yValue, location.size.x - 20, 50);
            DrawLongUpdateSliderGUIElement(rectControl, ref GameConstants.VehicleWidthInMM, lowValue: 10, highValue: 140, itemName: StringConstants.Texts.VehicleWidth, unit: StringConstants.Texts.Millimeter, unitOffsetBy: 1.0f);
            yValue += 50 + 20;

            Utility.DrawMenuSeperator(new Rect(location.x + 10, location.y + yValue, location.size.x - 20, 1));
            yValue += 20;

            // GUI.Toggle returns the new state, so a result different from the stored flag means
            // the user clicked, and the flag is flipped.
            if (GUI.Toggle(new Rect(location.x + 10, location.y + yValue, location.size.x - 20, 30), GameConstants.ShowSignalsIn3D, Localizer.GetString(StringConstants.Texts.ShowSignalsIn3D)) != GameConstants.ShowSignalsIn3D)
            {
                GameConstants.ShowSignalsIn3D = !GameConstants.ShowSignalsIn3D;
            }
            yValue += 30;

            if (GUI.Toggle(new Rect(location.x + 10, location.y + yValue, location.size.x - 20, 30), GameConstants.ShowTurnsIn3D, Localizer.GetString(StringConstants.Texts.ShowTurnsIn3D)) != GameConstants.ShowTurnsIn3D)
            {
                GameConstants.ShowTurnsIn3D = !GameConstants.ShowTurnsIn3D;
            }
            yValue += 30;

            if (GUI.Toggle(new Rect(location.x + 10, location.y + yValue, location.size.x - 20, 30), GameConstants.ShowLayersIn3D, Localizer.GetString(StringConstants.Texts.ShowLayersIn3D)) != GameConstants.ShowLayersIn3D)
            {
                GameConstants.ShowLayersIn3D = !GameConstants.ShowLayersIn3D;
            }
            yValue += 20 + 20;

            Utility.DrawMenuSeperator(new Rect(location.x + 10, location.y + yValue, location.size.x - 20, 1));
            yValue += 80;

            // yValue has already been advanced by 80, so this block starts where the separator
            // left off, while the next separator lands 110 below it.
            rectControl = new Rect(location.x + 10, location.y + yValue - 80, location.size.x - 20, 150);
            // Stored in seconds and shown in milliseconds: 0.1 s with unitOffsetBy 1000 shows
            // "100", and the slider spans 50 to 500.
            DrawUpdateSliderGUIElement(rectControl, ref GameConstants.FrameDataUpdateIntervalSec, lowValue: 0.05f, highValue: 0.5f, itemName: StringConstants.Texts.UpdateInterval, itemDescription: StringConstants.Texts.UpdateIntervalDescription, unit: StringConstants.Texts.MillisecondsShort, unitOffsetBy: 1000.0f);
            yValue += 30;

            Utility.DrawMenuSeperator(new Rect(location.x + 10, location.y + yValue, location.size.x - 20, 1));
            yValue += 20;

            if (GUI.Button(new Rect(location.x + 10, location.y + yValue, location.size.x / 2 - 20, 50), Localizer.GetString(StringConstants.Texts.ResetSettings)))
            {
                // The sliders and toggles read GameConstants on every draw, so they show the reset
                // values on the next pass.
                GameConstants.ResetGameConstantsToFactoryStandard();
            }
        }

        /// <summary>
        /// Draws one flag button per supported language, 72 pixels apart, with a highlight box
        /// behind the current language, and a pair of phone and tablet toggles to the right of a
        /// vertical separator.
        /// </summary>
        private void OnGUIGTCommandApplicationSettings(Rect location)
        {
            var lblSelectLanguage = new Rect(location.x + 10, location.y + 40, 300, 50);
            GUI.Label(lblSelectLanguage, Localizer.GetString(StringConstants.Texts.SelectLanguage), ResourceManager.GUIStyleTextLabelConnecting);

            int spacing = 8;

            for (int i = 0; i < LanguagesSupported.Length; i++)
            {
                if (Localizer.Language.ToString() == LanguagesSupported[i])
                {
                    GUI.Box(new Rect(location.x + 10 + i*(64 + spacing), location.y + 75 + 2, 64, 44), string.Empty, ResourceManager.GUIStyleHighligtedBox);
                }

                Texture2D flagImage;
                ResourceManager.FlagDictionary.TryGetValue(LanguagesSupported[i], out flagImage);
                // Languages without an entry in FlagDictionary fall back to the "Unknown" flag.
                if (flagImage == null)
                {
                    ResourceManager.FlagDictionary.TryGetValue("Unknown", out flagImage);
                }

                if (GUI.Button(new Rect(location.x + 10 + i*(64 + spacing), location.y + 75, 64, 48), flagImage, GUIStyle.none))
                {
                    Localizer.SetLanguage((StringConstants.Languages)i);
                }
            }

            Utility.DrawMenuSeperator(new Rect(location.x + location.size.x - GUI.skin.label.CalcSize(new GUIContent(Localizer.GetString(StringConstants.Texts.Smartphone))).x - 10 - 50, location.y + 50, 1, location.size.y - 55));

            // Render iPhone setting
            if (GUI.Toggle(new Rect(location.x + location.size.x - GUI.skin.label.CalcSize(new GUIContent(Localizer.GetString(StringConstants.Texts.Smartphone))).x - 50, location.y + 60, location.size.x / 4 * 3 - 20, 30), GameConstants.IsPhone, Localizer.GetString(StringConstants.Texts.Smartphone)) != GameConstants.IsPhone)
            {
                // The phone and tablet toggles act as radio buttons: a click only has an effect
                // when it switches the inactive mode on, and clicking the active one leaves both
                // flags unchanged.
                if (!GameConstants.IsPhone)
                {
                    GameConstants.IsPhone = !GameConstants.IsPhone;
                    GameConstants.IsTablet = !GameConstants.IsPhone;
                    Screen.orientation = ScreenOrientation.Portrait;
                    // The dimensions must be swapped before CalculateDisplayAreas, since every
                    // layout rectangle is derived from the screen size; in the reverse order the
                    // old orientation's layout would remain.
                    GameConstants.SwapScreenDimensions();
                    CalculateDisplayAreas();
                }
            }

            // Render iPad setting
            if (GUI.Toggle(new Rect(location.x + location.size.x - GUI.skin.label.CalcSize(new GUIContent(Localizer.GetString(StringConstants.Texts.Smartphone))).x - 50, location.y + 90, location.size.x / 4 * 3 - 20, 30), GameConstants.IsTablet, Localizer.GetString(StringConstants.Texts.Tablet)) != GameConstants.IsTablet)
            {
                if (!GameConstants.IsTablet)
                {
                    GameConstants.IsTablet = !GameConstants.IsTablet;
                    GameConstants.IsPhone = !GameConstants.IsTablet;
                    Screen.orientation = ScreenOrientation.LandscapeLeft;
                    GameConstants.SwapScreenDimensions();
                    CalculateDisplayAreas();
                }
            }
        }

        /// <summary>
        /// Takes the value in its stored unit and shows and edits it scaled by unitOffsetBy. The
        /// slider result is divided back before it is written through the ref parameter, so callers
        /// always see the stored unit.
        /// </summary>
        private void DrawUpdateSliderGUIElement(Rect attributes, ref float value, float lowValue, float highValue, StringConstants.Texts itemName, StringConstants.Texts itemDescription, StringConstants.Texts unit, float unitOffsetBy)
        {
            GUI.Label(new Rect(attributes.x, attributes.y, attributes.size.x, 50), Localizer.GetString(itemName), ResourceManager.GUIStyleTextLabelConnecting);
            // ToString("0") rounds the scaled value to a whole number for display only.
            GUI.Label(new Rect(attributes.x + attributes.size.x - 50, attributes.y, 50, 50), (value * unitOffsetBy).ToString("0") + Localizer.GetString(unit), ResourceManager.GUIStyleValueLabelConnecting);
            GUI.Label(new Rect(attributes.x, attributes.y + 40, attributes.size.x - 50, 80), Localizer.GetString(itemDescription), ResourceManager.GUIStyleDescriptionLabelConnecting);

            float tmp = (value * unitOffsetBy);
            tmp = GUI.HorizontalSlider(new Rect(attributes.x + 2, attributes.y + 78, attributes.size.x - 2, 30), tmp, lowValue * unitOffsetBy, highValue * unitOffsetBy, ResourceManager.GuiSkinConnecting.horizontalSlider, ResourceManager.GuiSkinConnecting.horizontalSliderThumb);
            value = (tmp / unitOffsetBy);

            // Draw slider marks
            GUI.Label(new Rect(attributes.x - 3, attributes.y + 74, 10, 20), "|", ResourceManager.GUIStyleSliderMarks);
            GUI.Label(new Rect(attributes.x + attributes.size.x - 5, attributes.y + 74, 10, 20), "|", ResourceManager.GUIStyleSliderMarks);
        }

        /// <summary>
        /// Compact one-row variant: the label on the left is 140 wide, the slider starts 150 in,
        /// and the value sits at the right edge. With unitOffsetBy 1, a track width of 12.4 mm
        /// shows as "12" while the exact value is kept.
        /// </summary>
        private void DrawLongUpdateSliderGUIElement(Rect attributes, ref float value, float lowValue, float highValue, StringConstants.Texts itemName, StringConstants.Texts unit, float unitOffsetBy)
        {
            GUI.Label(new Rect(attributes.x, attributes.y + 20, 140, 20), Localizer.GetString(itemName), ResourceManager.GUIStyleTextLabelConnecting);
            GUI.Label(new Rect(attributes.x + attributes.size.x - 50, attributes.y + 20, 50, 20), (value * unitOffsetBy).ToString("0") + Localizer.GetString(unit), ResourceManager.GUIStyleValueLabelConnecting);

            float tmp = (value * unitOffsetBy);
            tmp = GUI.HorizontalSlider(new Rect(attributes.x + 2 + 150, attributes.y + 23, attributes.size.x - 2 - 235, 20), tmp, lowValue * unitOffsetBy, highValue * unitOffsetBy, ResourceManager.GuiSkinConnecting.horizontalSlider, ResourceManager.GuiSkinConnecting.horizontalSliderThumb);
            value = (tmp / unitOffsetBy);

            // Draw slider marks
            GUI.Label(new Rect(attributes.x + 150 - 3, attributes.y + 20, 10, 20), "|", ResourceManager.GUIStyleSliderMarks);
            GUI.Label(new Rect(attributes.x + attributes.size.x - 91, attributes.y + 20, 10, 20), "|", ResourceManager.GUIStyleSliderMarks);
        }

        /// <summary>
        /// Helper method to create the list of the computers found in the subnet.
        /// </summary>
        private bool DrawFoundComputers(int index, int count, GOTComputer computer, Rect location)
        {
            GUIContent btnText = new GUIContent(String.Format("{0}\n{1}\n({2})", Localizer.GetString(StringConstants.Texts.ConnectTo), computer.Name, computer.IP));

            float padding = GameConstants.ScreenWidth / 50;
            float btnWidth = 240;
            float btnHeight = GameConstants.ScreenHeight / 8;

            // Centres count buttons horizontally in location with a gap of padding between them.
            // With ScreenWidth 1000 (padding 20) and count 2 the step is 260, so button 0 spans
            // centre-250 to centre-10 and button 1 spans centre+10 to centre+250.
            float x = location.x + (location.size.x * 0.5f);
            float btnXstart = x - (count * ((btnWidth + padding) / 2)) + (index * (btnWidth + padding)) + padding / 2;
            float btnYstart = location.y - 20 + (location.yMax / 2 - btnHeight / 2);

            Rect animatorRect = new Rect(btnXstart  + 2, btnYstart + 2, btnWidth - 4, btnHeight - 4);
            // The index selects one of the eight animators Init created; each is set up once with
            // the wave sequence and drawn 2 pixels inside its button.
            if (!DrawComputersFound[index].IsSetup)
            {
                DrawComputersFound[index].SetupAnimator(commandInterval: 0.08f,
                    replacementSequence: ResourceManager.TextureGreenWaves, replaceFixedSubImage: true, fixedSubImageSequence: null, fixedSubImageIndex: 0);
            }

            DrawComputersFound[index].AnimatorOnGUI(ref animatorRect);

            // Returns true only on the event in which the button is clicked, which ChooseComputer
            // treats as the selection.
            return GUI.Button(new Rect(btnXstart, btnYstart, btnWidth, btnHeight), btnText);

        }

        /// <summary>
        /// Runs the network side of the state machine: one buffered server reply is processed per
        /// call, a pending 3D world build is carried out on tablets, and then the current phase
        /// advances.
        /// </summary>
        public void Update(bool activeToInput)
        {
            //capture the Esc pressed event.  
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                Application.Quit();
            }

            // Check for pending commands
            if (UnprocessedCommands.Count > 0)
            {
                // Dequeued under the same lock OnCommandReceived uses to enqueue; only one item is
                // taken per call, so a burst of replies is spread over several updates.
                CommandItem cmdItem;
                lock (UnprocessedCommands)
                    cmdItem = UnprocessedCommands.Dequeue();
                ProcessIncomingCommands(command: cmdItem.Command, url: cmdItem.Url);
            }

            // The static flag is raised by a track data reply and cleared after one build.
            if (GameConstants.IsTablet && buildWorld)
            {
                World3DBuilder.Build3DWorld();
                buildWorld = false;
            }

            switch(currentState)
            {
                case State.RequestingComputers:
                    // Becomes true once the time set by Init has passed while the scan is still
                    // sending, which reveals the manual search button.
                    SearchTakesLongerThanExpected = DateTime.Now > TimeToShowResponses;
                    if (ipsToTest.Count > 0)
                    {
                        // One discovery request per update, sent without waiting for a reply;
                        // replies come back later through OnCommandReceived.
                        int ipToTest = ipsToTest.Dequeue();
                        var devDiscRequest = new GTMobileCommands.DeviceDiscovery("GTMobile", GTMobileCommands.ProtocolVersion);

                        GTMobileCommunication.SendCommandWithoutWaitingForReply(devDiscRequest, GTMobileCommunication.GetUrlFromSubNetAddress(ipToTest));
                    }
                    else
                    {
                        // Every address has been asked, so the deadline restarts here and
                        // AwaitingResponses waits five more seconds for late replies.
                        TimeToShowResponses = DateTime.Now.AddSeconds(AwaitingResponseMaxTimeSec);
                        currentState = State.AwaitingResponses;
                    }
                    break;
                case State.ChooseComputer:
                    break;
                case State.ConnectingToComputer:
                    // Queues the downloads in a fixed order and sends only the head;
                    // ProcessIncomingCommands sends each next one after the current head is
                    // answered. ServerMessageRequests mirrors the list for ConnectToComputer's
                    // rows, and track data is requested only on a tablet.
                    if (!AllCommandsEnqueued)
                    {
                        PendingRequests.Clear();

                        PendingRequests.Enqueue(GTMobileCommandType.ClientRequestAutomations);
                        ServerMessageRequests.Add(GTMobileCommandType.ClientRequestAutomations);
                        PendingRequests.Enqueue(GTMobileCommandType.ClientRequestSignals);
                        ServerMessageRequests.Add(GTMobileCommandType.ClientRequestSignals);
                        PendingRequests.Enqueue(GTMobileCommandType.ClientRequestTurns);
                        ServerMessageRequests.Add(GTMobileCommandType.ClientRequestTurns);
                        PendingRequests.Enqueue(GTMobileCommandType.ClientRequestVehicles);
                        ServerMessageRequests.Add(GTMobileCommandType.ClientRequestVehicles);
                        if (GameConstants.IsTablet)
                        {
                            PendingRequests.Enqueue(GTMobileCommandType.ClientRequestTrackData);
                            ServerMessageRequests.Add(GTMobileCommandType.ClientRequestTrackData);
                        }
                        GTMobileCommunication.EnqueueCommand(GTMobileCommands.CreateInstance(PendingRequests.Peek()));

                        AllCommandsEnqueued = true;
                    }
                    else
                    {
                        // An empty queue means every request was answered, so the 3D models are
                        // updated and control passes to StateMain.
                        if (PendingRequests.Count == 0)
                        {
                            World3DBuilder.UpdateMiscellaneous3DModels();
                            Main.StateManager.SetNextState(new StateMain());
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        public void LateUpdate(bool activeToInput)
        {
        }

        public void Deinit() { }

        /// <summary>
        /// Static, so the flag is shared by every instance of this state.
        /// </summary>
        private static bool buildWorld = false;

        /// <summary>
        /// Buffer for the command in case it arrives while rendering OnGUI
        /// </summary>
        private class CommandItem
        {
            /// <summary>
            /// Pairs a server reply with the address it came from, so Update can process it later
            /// in arrival order.
            /// </summary>
            public IGTMobileCommand Command;
            public string Url;
            public CommandItem(IGTMobileCommand command, string url)
            {
                Command = command;
                Url = url;
            }
        }

        /// <summary>
        /// Discovery replies go straight into listOfComputers under its lock, keeping the TcpClient
        /// they arrived on so ChooseComputer can reuse it; every other command is queued for
        /// Update. A second reply from the same address adds a second entry.
        /// </summary>
        public void OnCommandReceived(IGTMobileCommand command, string url, TcpClient tcpClient = null)
        {
            if (command.Type == GTMobileCommandType.DeviceDiscovery)
            {
                var device = new GOTComputer() { IP = url, Name = ((GTMobileCommands.DeviceDiscovery)command).MachineName, ProtocolVersion = ((GTMobileCommands.DeviceDiscovery)command).ProtocolVersion, tcpClient = tcpClient };
                lock (listOfComputers)
                    listOfComputers.Add(device);
            }
            else
            {
                lock (UnprocessedCommands)
                    UnprocessedCommands.Enqueue(new CommandItem(command: command, url: url));
            }
        }

        /// <summary>
        /// Ignores every command unless a computer has been chosen. Each data reply is added to
        /// Main.SystemModel; if the head of PendingRequests is the matching request, the head is
        /// removed and the next request is sent. When a request is answered by several replies,
        /// only the first advances the queue and the rest are simply added.
        /// </summary>
        public void ProcessIncomingCommands(IGTMobileCommand command, string url, TcpClient tcpClient = null)
        {
            if (currentState != State.ConnectingToComputer)
            {
                return;
            }

            switch (command.Type)
            {
                case GTMobileCommandType.ServerResponseTrackData:
                    var trackData = (TrackData)command;

                    // The track points decide the mode: an empty track selects GTCommand and any
                    // points select GTPosition.
                    Main.SystemModel.TrackPoints.AddRange(TrackHelper.TrackHelper.LoadFromBinary(trackData.Data));
                    if (Main.SystemModel.TrackPoints.Count == 0)
                    {
                        GameConstants.IsGTCommand = true;
                        GameConstants.IsGTPosition = false;
                    }
                    else
                    {
                        GameConstants.IsGTCommand = false;
                        GameConstants.IsGTPosition = true;
                    }

                    if (PendingRequests.Peek() == GTMobileCommandType.ClientRequestTrackData)
                    {
                        PendingRequests.Dequeue();
                        if (PendingRequests.Count > 0)
                        {
                            GTMobileCommunication.EnqueueCommand(GTMobileCommands.CreateInstance(PendingRequests.Peek()));
                        }
                    }
                    buildWorld = true;
                    break;
                case GTMobileCommandType.ServerResponseVehicle:
                    Main.SystemModel.Vehicles.Add(new Vehicle((VehicleModel)command));

                    if (PendingRequests.Peek() == GTMobileCommandType.ClientRequestVehicles)
                    {
                        PendingRequests.Dequeue();
                        if (PendingRequests.Count > 0)
                        {
                            GTMobileCommunication.EnqueueCommand(GTMobileCommands.CreateInstance(PendingRequests.Peek()));
                        }
                    }
                    break;
                case GTMobileCommandType.ServerResponseTurn:
                    var turnServerResponse = (TurnModel)command;
                    var turn = new Turn(turnServerResponse);
                    // Converts the position into Unity's left-handed coordinates before the turn
                    // is stored.
                    turn.Position = Utility.ConvertToLeftHandedCoordinateSet(turn.Position);

                    Main.SystemModel.Turns.Add(turn);

                    if (PendingRequests.Peek() == GTMobileCommandType.ClientRequestTurns)
                    {
                        PendingRequests.Dequeue();
                        if (PendingRequests.Count > 0)
                        {
                            GTMobileCommunication.EnqueueCommand(GTMobileCommands.CreateInstance(PendingRequests.Peek()));
                        }
                    }
                    break;
                case GTMobileCommandType.ServerResponseSignal:
                    Main.SystemModel.Signals.Add(new Signal((SignalModel)command));

                    if (PendingRequests.Peek() == GTMobileCommandType.ClientRequestSignals)
                    {
                        PendingRequests.Dequeue();
                        if (PendingRequests.Count > 0)
                        {
                            GTMobileCommunication.EnqueueCommand(GTMobileCommands.CreateInstance(PendingRequests.Peek()));
                        }
                    }
                    break;
                case GTMobileCommandType.ServerResponseBlock:
                    Main.SystemModel.Blocks.Add(new Block((BlockModel)command));

                    if (PendingRequests.Peek() == GTMobileCommandType.ClientRequestBlocks)
                    {
                        PendingRequests.Dequeue();
                        if (PendingRequests.Count > 0)
                        {
                            GTMobileCommunication.EnqueueCommand(GTMobileCommands.CreateInstance(PendingRequests.Peek()));
                        }
                    }
                    break;
                case GTMobileCommandType.ServerResponseAutomation:
                    Main.SystemModel.Automations.Add(new Automation((AutomationModel)command));

                    if (PendingRequests.Peek() == GTMobileCommandType.ClientRequestAutomations)
                    {
                        PendingRequests.Dequeue();
                        if (PendingRequests.Count > 0)
                        {
                            GTMobileCommunication.EnqueueCommand(GTMobileCommands.CreateInstance(PendingRequests.Peek()));
                        }
                    }
                    break;
                // An Ok reply removes the head whatever it is and sends the next request, so a
                // request can also be completed by Ok.
                case GTMobileCommandType.Ok:
                    PendingRequests.Dequeue();
                    if (PendingRequests.Count > 0)
                    {
                        GTMobileCommunication.EnqueueCommand(GTMobileCommands.CreateInstance(PendingRequests.Peek()));
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// One discovery reply: the address it came from, the reported machine name and protocol
        /// version, and the connection it arrived on.
        /// </summary>
        private class GOTComputer
        {
            public int SubNetAddress { get; set; }
            public string Name { get; set; }
            public string IP { get; set; }
            public int ProtocolVersion { get; set; }
            public TcpClient tcpClient { get; set; }
        }
    }
}
