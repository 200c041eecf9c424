/*
 * Runs the game's single window, moving between a welcome screen, a results log and a combat
 * screen by hiding one canvas and showing another in SetCurrentCanvas. Entering combat picks a
 * Generator from the battle code, builds a Challenge from it and runs it on a background task. The
 * challenge reaches back into the window only through the callbacks and delegates wired here, and
 * each of them marshals onto the UI thread with Dispatcher.Invoke. A one-second DispatcherTimer
 * polls that task, advances the on-screen clock, and once the task completes shows the outcome and
 * records it through Results. Keyboard input edits the captain and battle-code labels, the mouse
 * wheel rescales the whole window, and the log screen pages through stored results three at a
 * time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Globalization;
using System.Windows.Threading;
using Microsoft.Win32;
using DataTrek.Code.Challenges.Generators;

namespace DataTrek
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Remembers where a canvas image started so the challenge can move, rotate, show and hide
        /// it during a battle and Reset can restore it afterwards. Because element is a reference
        /// to the shared Image, methods called on copies of this struct, such as the ones foreach
        /// and the list indexer hand out, still change the on-screen control.
        /// </summary>
        struct SpecialElement
        {
            public Image element;

            /// <summary>
            /// Captured once from the attached Canvas.Left/Top values in the constructor; Reset
            /// writes these back after the challenge has moved the image.
            /// </summary>
            public float initialPositionLeft;
            public float initialPositionTop;

            /// <summary>
            /// The transform the image had at load time; Reset restores it after
            /// CreateSetSpecialElementRotationAction has replaced it with a RotateTransform.
            /// </summary>
            public Transform initialTransform;

            /// <summary>
            /// Reads position and transform before hiding the image, so the snapshot reflects the
            /// layout as designed in the markup.
            /// </summary>
            public SpecialElement(Image _element)
            {
                element = _element;

                initialPositionLeft = (float)Canvas.GetLeft(_element);
                initialPositionTop = (float)Canvas.GetTop(_element);
                initialTransform = _element.RenderTransform;

                _element.Visibility = Visibility.Hidden;
            }

            public void Show()
            {
                element.Visibility = Visibility.Visible;
            }

            public void Hide()
            {
                element.Visibility = Visibility.Hidden;
            }

            /// <summary>
            /// Undoes every change the challenge delegates can make: position, rotation and
            /// visibility, leaving the image hidden.
            /// </summary>
            public void Reset()
            {
                Canvas.SetLeft(element, initialPositionLeft);
                Canvas.SetTop(element, initialPositionTop);
                element.RenderTransform = initialTransform;

                element.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Read once at load from the "music" config key; only the exact value "yes" turns it on,
        /// and every Play/Stop call below is gated on it.
        /// </summary>
        bool musicEnabled;
        MediaPlayer musicWelcome;
        MediaPlayer musicCombat;
        MediaPlayer musicSuccess;
        MediaPlayer musicFailed;

        /// <summary>
        /// The welcome label that typed keys edit; null means keystrokes only act on Escape. Set by
        /// clicking a label and cleared whenever the welcome canvas is left.
        /// </summary>
        Label currentLabel;

        Canvas currentCanvas;

        /// <summary>
        /// The challenge's show, hide, rotate and position delegates address images by their
        /// position in this list, so the order of the Add calls in MainWindow_Loaded is the index
        /// numbering the generators rely on.
        /// </summary>
        List< SpecialElement > specialElements;

        /// <summary>
        /// Elapsed combat seconds, reset to zero when a battle starts and incremented by each timer
        /// tick until the challenge task finishes.
        /// </summary>
        int combatTime;
        DispatcherTimer combatTimer;
        /// <summary>
        /// Rolling text buffers for the two speech panels; Challenge_onCharacterSay keeps each at
        /// most 14 lines.
        /// </summary>
        List< string > combatTalkLinesLeft, combatTalkLinesRight;
        string combatCaptain;
        string combatBattleCode;
        /// <summary>
        /// Captain, battle code, generator and challenge all belong to the current battle and are
        /// replaced each time the combat canvas is entered; the previous challenge is disposed
        /// first.
        /// </summary>
        Generator combatGenerator;
        Challenge combatCombat;
        /// <summary>
        /// Background task running combatCombat.Run; Timer_Tick polls IsCompleted on it rather than
        /// awaiting it.
        /// </summary>
        System.Threading.Tasks.Task combatChallengeTask;
        /// <summary>
        /// Button flags set on the UI thread by the HUD mouse handlers and consumed,
        /// read-and-clear, by the delegate from CreateCheckButtonPressedFunc.
        /// </summary>
        bool combatSendPressed;
        bool combatReceivePressed;
        bool combatReadyPressed;

        /// <summary>
        /// Zero-based page shown on the log canvas, three entries per page.
        /// </summary>
        int logPage;

        /// <summary>
        /// Window scale between 0.1 and 1.0 applied to the 1280x720 base layout by UpdateZoomUI.
        /// </summary>
        float zoomFactor;

        /// <summary>
        /// Config, Input and Results are initialized before Loaded fires, because MainWindow_Loaded
        /// reads configuration and the key handler relies on Input's mapping.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            Config.Init();
            Input.Init();
            Results.Init();

            Loaded += MainWindow_Loaded;
            Closed += MainWindow_Closed;
        }

        private void MainWindow_Closed( object sender, EventArgs e )
        {
            // Stop music ( seems is not necessary ).
            musicWelcome.Stop();
        }

        /// <summary>
        /// Runs once the named XAML elements exist, so it is the earliest point where the special
        /// elements can snapshot their layout and the canvases can be hidden.
        /// </summary>
        private void MainWindow_Loaded( object sender, RoutedEventArgs e )
        {
            // Create special elements.
            specialElements = new List< SpecialElement >();

            // Each constructor captures the image's designed position and hides it; the numeric
            // suffixes in the names match the list index, so keep insertion order aligned with
            // them.
            specialElements.Add( new SpecialElement( CombatSpecial_000_Ship1 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_001_Ship2 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_002_Ship3 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_003_Ship4 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_004_ShipSmoke ) );
            specialElements.Add( new SpecialElement( CombatSpecial_005_Panel ) );
            specialElements.Add( new SpecialElement( CombatSpecial_006_PanelDial ) );
            specialElements.Add( new SpecialElement( CombatSpecial_007_PanelLight0 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_008_PanelLight1 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_009_PanelLight2 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_010_PanelLight3 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_011_PanelLight4 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_012_PanelLight5 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_013_PanelLight6 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_014_PanelLight7 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_015_PanelLevelers ) );
            specialElements.Add( new SpecialElement( CombatSpecial_016_PanelBarRed1 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_017_PanelBarRed2 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_018_PanelBarRed3 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_019_PanelBarRed4 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_020_PanelBarAmber1 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_021_PanelBarAmber2 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_022_PanelBarAmber3 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_023_PanelBarAmber4 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_024_PanelBarGreen1 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_025_PanelBarGreen2 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_026_PanelBarGreen3 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_027_PanelBarGreen4 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_028_PanelLeveler1 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_029_PanelLeveler2 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_030_PanelLeveler3 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_031_PanelLeveler4 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_032_PanelComputer ) );
            specialElements.Add( new SpecialElement( CombatSpecial_033_PanelComputerRotate ) );
            specialElements.Add( new SpecialElement( CombatSpecial_034_PanelComputerBarGreen01 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_035_PanelComputerBarGreen02 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_036_PanelComputerBarGreen03 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_037_PanelComputerBarGreen04 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_038_PanelComputerBarGreen05 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_039_PanelComputerBarGreen06 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_040_PanelComputerBarGreen07 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_041_PanelComputerBarGreen08 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_042_PanelComputerBarGreen09 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_043_PanelComputerBarGreen10 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_044_PanelComputerBarRed01 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_045_PanelComputerBarRed02 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_046_PanelComputerBarRed03 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_047_PanelComputerBarRed04 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_048_PanelComputerBarRed05 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_049_PanelComputerBarRed06 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_050_PanelComputerBarRed07 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_051_PanelComputerBarRed08 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_052_PanelComputerBarRed09 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_053_PanelComputerBarRed10 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_054_NavigationBackground ) );
            specialElements.Add( new SpecialElement( CombatSpecial_055_NavigationScanPlanet1 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_056_NavigationScanPlanet2 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_057_NavigationScanRoute1 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_058_NavigationScanRoute2 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_059_NavigationTravel ) );
            specialElements.Add( new SpecialElement( CombatSpecial_060_Alien1 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_061_Alien2 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_062_Alien3 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_063_Alien4 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_064_Planet1 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_065_Planet2 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_066_Planet3 ) );
            specialElements.Add( new SpecialElement( CombatSpecial_067_Planet4 ) );

            // Reset is applied to copies from the list, which still works because each holds the
            // Image reference; it re-applies the original position and transform and hides the
            // image.
            foreach ( SpecialElement element in specialElements )
            {
                element.Reset();
            }

            // Setup canvases.
            WelcomeCanvas.Visibility = Visibility.Hidden;
            LogCanvas.Visibility = Visibility.Hidden;
            CombatCanvas.Visibility = Visibility.Hidden;

            // Load assets.
            musicEnabled = Config.Get( "music", "" ) == "yes";

            // Welcome and combat music loop through their MediaEnded handlers, while success and
            // failure jingles have no handler and play once.
            musicWelcome = new MediaPlayer();
            musicWelcome.MediaEnded += MusicWelcome_MediaEnded;
            musicWelcome.Open( new Uri( "Assets/Audio/Welcome.mp3" , UriKind.Relative ) );

            musicCombat = new MediaPlayer();
            musicCombat.MediaEnded += MusicCombat_MediaEnded;
            musicCombat.Open( new Uri( "Assets/Audio/Combat.mp3" , UriKind.Relative ) );

            musicSuccess = new MediaPlayer();
            musicSuccess.Open( new Uri( "Assets/Audio/Success.mp3" , UriKind.Relative ) );

            musicFailed = new MediaPlayer();
            musicFailed.Open( new Uri( "Assets/Audio/Failed.mp3" , UriKind.Relative ) );

            // Combat Update Timer.
            combatTimer = new DispatcherTimer();
            // Ticks arrive on the UI thread, so Timer_Tick may read challenge results and touch
            // HUD controls directly without Dispatcher.Invoke.
            combatTimer.Interval = TimeSpan.FromSeconds( 1 );
            combatTimer.Tick += Timer_Tick;

            // Initialize talk panels.
            combatTalkLinesLeft = new List< string >();
            combatTalkLinesRight = new List< string >();

            // Initialize canvas UI.
            WelcomeLabelCaptainName.Content = Config.Get( "captain", "" ).Trim().ToUpper();
            // Captain and battle code are upper-cased and trimmed on load, matching how
            // SetCurrentCanvas normalizes them before choosing a generator.
            WelcomeLabelBattleCode.Content = Config.Get( "battle", "" ).Trim().ToUpper();

            // The zoom setting is parsed with the invariant culture, so it must use a dot as the
            // decimal separator; a missing value gives the full 1280x720 size, and a malformed one
            // throws here.
            zoomFactor = float.Parse( Config.Get( "zoom", "1.0" ), CultureInfo.InvariantCulture );
            // On this first call prevWidth and prevHeight are the window's size from the markup,
            // so the window is re-centered on its initial position while it is resized to the
            // zoomed size.
            UpdateZoomUI();

            WelcomeLabelVersion.Content = "v0.9.5";

            // Switch to first canvas.
            SetCurrentCanvas( WelcomeCanvas );
        }

        /// <summary>
        /// Polls the challenge once per second: while it runs, the clock advances; once it
        /// completes, the outcome is shown, the timer stops and the back button appears, which is
        /// the only way out of combat.
        /// </summary>
        private void Timer_Tick( object sender, EventArgs e )
        {
            // IsCompleted is true for a task that ran to completion and also for one that faulted
            // or was canceled, so the branch below relies on combatCombat.result to tell the
            // outcomes apart.
            if ( combatChallengeTask.IsCompleted )
            {
                if ( musicEnabled )
                    musicCombat.Stop();

                string code = "";

                // A successful run asks the generator for its result code; that code is shown on
                // the HUD and stored with the log entry, while failed and error runs keep the
                // empty string.
                if ( combatCombat.result == ChallengeResult.success )
                {
                    code = combatGenerator.GetResultCode();

                    HudResultSuccess.Visibility = Visibility.Visible;
                    HudResultCodeLabel.Visibility = Visibility.Visible;
                    HudResultCodeLabel.Content = "RESULT CODE: " + code;

                    if ( musicEnabled )
                        musicSuccess.Play();
                }
                else if ( combatCombat.result == ChallengeResult.failed )
                {
                    HudResultFailed.Visibility = Visibility.Visible;

                    if ( musicEnabled )
                        musicFailed.Play();
                }
                else
                {
                    // Any result other than success or failed is shown as an error with the
                    // challenge's own message text, and no jingle plays.
                    HudResultError.Visibility = Visibility.Visible;
                    HudResultErrorMessage.Visibility = Visibility.Visible;
                    HudResultErrorMessage.Text = combatCombat.errorMessage;
                }

                // Stopping here makes this completion branch run once per battle; the next
                // SetCurrentCanvas into combat restarts the timer.
                combatTimer.Stop();

                // Do not add play attempts resulted from unexpected exception ( this does not implies the player failed, sets to error state ).
                if ( combatCombat.result != ChallengeResult.error )
                {
                    // Completion is stored with the result, so the log keeps how far a failed
                    // attempt progressed.
                    Results.AddEntry( combatCaptain , combatBattleCode ,
                                      combatCombat.completion , combatCombat.result , code );
                }

                // The back button is hidden when combat starts, so the player can only leave the
                // combat canvas after the challenge has finished.
                HudButtonBack.Visibility = Visibility.Visible;
            }
            else
            {
                // The first tick comes one second after the timer starts, so the first value shown
                // after "00:00" is "00:01".
                combatTime++;

                // Example: after 125 ticks, minutes is 2 and seconds is 5, which the format
                // renders as "02:05"; minutes is not capped at 59.
                int seconds = combatTime % 60;
                int minutes = combatTime / 60;

                HudPanelRightLabel.Content = string.Format( "{0:00}:{1:00}" , minutes , seconds );
            }
        }

        /// <summary>
        /// Rewinds and replays so combat music loops for as long as the challenge runs; Timer_Tick
        /// stops it.
        /// </summary>
        private void MusicCombat_MediaEnded( object sender, EventArgs e )
        {
            musicCombat.Position = TimeSpan.Zero;
            musicCombat.Play();
        }

        /// <summary>
        /// Hides the old canvas, runs the side effects of the specific transition, then shows the
        /// new one; the branches test currentCanvas before it is reassigned at the end, so they see
        /// where the user is coming from.
        /// </summary>
        private void SetCurrentCanvas( Canvas canvas )
        {
            // On the very first call from MainWindow_Loaded currentCanvas is still null, which is
            // how the first branch below tells application start-up apart from returning to the
            // welcome screen.
            if ( currentCanvas != null )
                currentCanvas.Visibility = Visibility.Hidden;

            // Leaving the welcome screen drops label editing, so keystrokes on other screens, and
            // after coming back, do nothing until a label is clicked again.
            if ( currentCanvas == WelcomeCanvas )
                currentLabel = null;

            // Welcome music starts here only on the first arrival; returns from the log canvas
            // keep it playing, since neither that transition nor entering the log stops it.
            if ( currentCanvas == null && canvas == WelcomeCanvas )
            {
                if ( musicEnabled )
                    musicWelcome.Play();
            }
            else if ( currentCanvas == WelcomeCanvas && canvas == CombatCanvas )
            {
                // The close button is hidden for the length of the battle and restored when
                // returning from combat to the welcome screen.
                ButtonClose.Visibility = Visibility.Hidden;

                if ( musicEnabled )
                    musicWelcome.Stop();

                if ( musicEnabled )
                    musicCombat.Play();

                // The timer is started before the task is created, but its ticks are dispatched on
                // this same UI thread, so no tick can run until this method returns and
                // combatChallengeTask and combatTime are set.
                combatTimer.Start();
                combatTime = 0;

                HudPanelRightLabel.Content = "00:00";

                // The previous battle's challenge is disposed before a new one replaces it; on the
                // first battle the field is still null.
                if ( combatCombat != null )
                    combatCombat.Dispose();

                // Captain and battle code are taken from the labels as edited on the welcome
                // screen, not from the config values loaded at start-up.
                combatCaptain = ( ( string ) WelcomeLabelCaptainName.Content ).Trim().ToUpper();
                combatBattleCode = ( ( string ) WelcomeLabelBattleCode.Content ).Trim().ToUpper();

                // InstantiateGenerator branches on the combatBattleCode field, so that field must
                // be assigned before this call.
                combatGenerator = InstantiateGenerator( combatCaptain , combatBattleCode );

                combatCombat = combatGenerator.Generate();
                combatCombat.onCharacterSay += Challenge_onCharacterSay;
                combatCombat.onCharacterClear += CombatCombat_onCharacterClear;
                combatCombat.onCompletionUpdated += Challenge_onCompletionUpdated;
                // All callbacks and delegates are attached before Run starts on the background
                // task, so the challenge never sees them unset. Passing true yields an open-file
                // chooser and false a save-file chooser.
                combatCombat.chooseInputStreamFunc = CreateChooseStreamFunc(true);
                combatCombat.chooseOutputStreamFunc = CreateChooseStreamFunc(false);
                combatCombat.checkButtonPressedFunc = CreateCheckButtonPressedFunc();
                combatCombat.showButtonAction = CreateShowButtonAction();
                combatCombat.showSpecialElementAction = CreateShowSpecialElementAction();
                combatCombat.hideSpecialElementAction = CreateHideSpecialElementAction();
                combatCombat.setSpecialElementRotation = CreateSetSpecialElementRotationAction();
                combatCombat.setSpecialElementPosition = CreateSetSpecialElementPositionAction();

                // Images moved or shown in a previous battle go back to their designed place and
                // are hidden before the new challenge runs.
                foreach ( SpecialElement element in specialElements )
                {
                    element.Reset();
                }

                // Completion is a fraction; 0.25 is shown as "25%", with the format rounding to
                // whole percent.
                HudPanelLeftLabel.Content = string.Format( "{0:0}%" , combatCombat.completion * 100.0f );

                combatTalkLinesLeft.Clear();
                combatTalkLinesRight.Clear();

                HudTalkLeftLabel.Visibility = Visibility.Hidden;
                HudTalkRightLabel.Visibility = Visibility.Hidden;
                HudTalkLeft.Visibility = Visibility.Hidden;
                HudTalkRight.Visibility = Visibility.Hidden;

                HudTalkLeftLabel.Content = "";
                HudTalkRightLabel.Content = "";

                HudResultSuccess.Visibility = Visibility.Hidden;
                HudResultFailed.Visibility = Visibility.Hidden;
                HudResultCodeLabel.Visibility = Visibility.Hidden;
                HudResultError.Visibility = Visibility.Hidden;
                HudResultErrorMessage.Visibility = Visibility.Hidden;

                HudButtonReady.Visibility = Visibility.Hidden;
                HudButtonSend.Visibility = Visibility.Hidden;
                HudButtonReceive.Visibility = Visibility.Hidden;
                HudButtonBack.Visibility = Visibility.Hidden;

                // Clearing the flags keeps a click made before or after the previous battle from
                // counting as a press in this one.
                combatSendPressed = false;
                combatReceivePressed = false;
                combatReadyPressed = false;

                // Start simulation.
                combatChallengeTask = new System.Threading.Tasks.Task(
                    () =>
                    {
                        // Run executes off the UI thread, which is why every callback wired above
                        // goes through Dispatcher.Invoke before touching controls.
                        combatCombat.Run();
                    }
                );

                combatChallengeTask.Start();
            }
            else if ( currentCanvas == CombatCanvas && canvas == WelcomeCanvas )
            {
                // Only one of the two jingles can have played, but both are stopped since the
                // outcome is not tracked here.
                if ( musicEnabled )
                    musicSuccess.Stop();

                if ( musicEnabled )
                    musicFailed.Stop();

                if ( musicEnabled )
                    musicWelcome.Play();

                ButtonClose.Visibility = Visibility.Visible;
            }
            else if ( currentCanvas == WelcomeCanvas && canvas == LogCanvas )
            {
                // Opens the log at its last page. If GetPageCount reports 3 pages, logPage becomes
                // 2; with no entries it reports 0 and logPage stays 0.
                int pageCount = Utils.GetPageCount( Results.GetEntryCount() , 3 );
                logPage = pageCount > 0 ? pageCount - 1 : 0;

                UpdateLogCanvasUI();
            }

            // The assignment happens after the transition checks, which depend on the previous
            // canvas.
            currentCanvas = canvas;
            currentCanvas.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Maps a battle code to a generator by prefix, so "BF3" and "BF3XYZ" choose the same
        /// generator while "DEMO" must match exactly. The tests read the combatBattleCode field
        /// rather than the battle parameter, so callers must set the field first.
        /// </summary>
        private Generator InstantiateGenerator( string captain , string battle )
        {
            if ( combatBattleCode == "DEMO" )
                return new DataTrek.Code.Challenges.Generators.Demo( captain , battle );

            if ( combatBattleCode.StartsWith( "BF1" ) )
                return new DataTrek.Code.Challenges.Generators.BinaryFile1( captain , battle );

            if ( combatBattleCode.StartsWith( "BF2" ) )
                return new DataTrek.Code.Challenges.Generators.BinaryFile2( captain , battle );

            if ( combatBattleCode.StartsWith( "BF3" ) )
                return new DataTrek.Code.Challenges.Generators.BinaryFile3( captain , battle );

            if ( combatBattleCode.StartsWith( "BF4" ) )
                return new DataTrek.Code.Challenges.Generators.BinaryFile4( captain , battle );

            if ( combatBattleCode.StartsWith( "BF5" ) )
                return new DataTrek.Code.Challenges.Generators.BinaryFile5( captain , battle );

            if ( combatBattleCode.StartsWith( "BF6" ) )
                return new DataTrek.Code.Challenges.Generators.BinaryFile6( captain , battle );

            if ( combatBattleCode.StartsWith( "BF7" ) )
                return new DataTrek.Code.Challenges.Generators.BinaryFile7( captain , battle );

            if ( combatBattleCode.StartsWith( "TF1" ) )
                return new DataTrek.Code.Challenges.Generators.TextFile1( captain , battle );

            if ( combatBattleCode.StartsWith( "TF2" ) )
                return new DataTrek.Code.Challenges.Generators.TextFile2( captain , battle );

            if ( combatBattleCode.StartsWith( "TF3" ) )
                return new DataTrek.Code.Challenges.Generators.TextFile3( captain , battle );

            if ( combatBattleCode.StartsWith( "TF4" ) )
                return new DataTrek.Code.Challenges.Generators.TextFile4( captain , battle );

            if ( combatBattleCode.StartsWith( "TF5" ) )
                return new DataTrek.Code.Challenges.Generators.TextFile5( captain , battle );

            if ( combatBattleCode.StartsWith( "BS1" ) )
                return new BinarySockets1( captain , battle );

            if ( combatBattleCode.StartsWith( "BS2" ) )
                return new BinarySockets2( captain , battle );

            if ( combatBattleCode.StartsWith( "BS3" ) )
                return new BinarySockets3( captain , battle );

            if ( combatBattleCode.StartsWith( "BS4" ) )
                return new BinarySockets4( captain , battle );

            if ( combatBattleCode.StartsWith( "BS5" ) )
                return new BinarySockets5( captain , battle );

            if ( combatBattleCode.StartsWith( "TS1" ) )
                return new TextSockets1( captain , battle );

            if ( combatBattleCode.StartsWith( "TS2" ) )
                return new TextSockets2( captain , battle );

            if ( combatBattleCode.StartsWith( "TS3" ) )
                return new TextSockets3( captain , battle );

            if ( combatBattleCode.StartsWith( "TS4" ) )
                return new TextSockets4( captain , battle );

            if ( combatBattleCode.StartsWith( "TS5" ) )
                return new TextSockets5( captain , battle );

            if ( combatBattleCode.StartsWith( "RD1" ) )
                return new RelationalDatabase1( captain , battle );

            if ( combatBattleCode.StartsWith( "RD2" ) )
                return new RelationalDatabase2( captain , battle );

            if ( combatBattleCode.StartsWith( "DD1" ) )
                return new DocumentDatabase1( captain , battle );

            // Randomly unknown battle code.
            Generator [] generators = new Generator [] {
                new DataTrek.Code.Challenges.Generators.BinaryFile1( captain , battle ),
                new DataTrek.Code.Challenges.Generators.BinaryFile2( captain , battle ),
                new DataTrek.Code.Challenges.Generators.BinaryFile3( captain , battle ),
                new DataTrek.Code.Challenges.Generators.BinaryFile4( captain , battle ),
                new DataTrek.Code.Challenges.Generators.BinaryFile5( captain , battle ),
                new DataTrek.Code.Challenges.Generators.BinaryFile6( captain , battle ),
                new DataTrek.Code.Challenges.Generators.BinaryFile7( captain , battle ),
                new DataTrek.Code.Challenges.Generators.TextFile1( captain , battle ),
                new DataTrek.Code.Challenges.Generators.TextFile2( captain , battle ),
                new DataTrek.Code.Challenges.Generators.TextFile3( captain , battle ),
                new DataTrek.Code.Challenges.Generators.TextFile4( captain , battle ),
                new DataTrek.Code.Challenges.Generators.TextFile5( captain , battle ),
                new BinarySockets1( captain , battle ),
                new BinarySockets2( captain , battle ),
                new BinarySockets3( captain , battle ),
                new BinarySockets4( captain , battle ),
                new BinarySockets5( captain , battle ),
                new TextSockets1( captain , battle ),
                new TextSockets2( captain , battle ),
                new TextSockets3( captain , battle ),
                new TextSockets4( captain , battle ),
                new TextSockets5( captain , battle ),
           };

            // Codes matching no prefix still get a generator: the hash of the code, made
            // non-negative and reduced modulo the 22 candidates, picks one. The demo and database
            // generators are not among them, so those need their exact prefix.
            int hash = combatBattleCode.GetHashCode();
            return generators [ Math.Abs( hash ) % generators.Length ];
        }

        /// <summary>
        /// Gives the challenge a polling check for HUD buttons; each call reports whether the
        /// button was clicked since the last check for that button and then clears it, so one click
        /// is consumed by exactly one true result.
        /// </summary>
        private Func< ChallengeButton , bool > CreateCheckButtonPressedFunc()
        {
            // Called from the challenge's task, so the flags are read and reset inside
            // Dispatcher.Invoke on the UI thread, where the mouse handlers set them; this keeps
            // the read and clear from interleaving with a click.
            return ( button ) =>
            {
                bool result = false;

                Dispatcher.Invoke(
                        () =>
                        {
                            if ( button == ChallengeButton.ready )
                            {
                                if ( combatReadyPressed )
                                    result = true;

                                // Clearing even when the flag was already false leaves the button
                                // unpressed after every check, whatever the outcome.
                                combatReadyPressed = false;
                            }
                            else if ( button == ChallengeButton.send )
                            {
                                if ( combatSendPressed )
                                    result = true;

                                combatSendPressed = false;
                            }
                            else if ( button == ChallengeButton.receive )
                            {
                                if ( combatReceivePressed )
                                    result = true;

                                combatReceivePressed = false;
                            }
                        }
                    );

                return result;
            };
        }

        /// <summary>
        /// Lets the challenge show or hide the ready, send and receive buttons; clicks only
        /// register while a button is visible, and a button value not listed here is ignored.
        /// </summary>
        public Action< ChallengeButton , bool > CreateShowButtonAction()
        {
            return ( button , visible ) =>
            {
                Dispatcher.Invoke(
                        () =>
                        {
                            if ( button == ChallengeButton.ready )
                                HudButtonReady.Visibility = visible ? Visibility.Visible : Visibility.Hidden;

                            else if ( button == ChallengeButton.send )
                                HudButtonSend.Visibility = visible ? Visibility.Visible : Visibility.Hidden;

                            else if ( button == ChallengeButton.receive )
                                HudButtonReceive.Visibility = visible ? Visibility.Visible : Visibility.Hidden;
                        }
                    );
            };
        }

        /// <summary>
        /// The index is a position in specialElements, so it must fall within the list built in
        /// MainWindow_Loaded.
        /// </summary>
        public Action< int > CreateShowSpecialElementAction()
        {
            return ( index ) =>
            {
                Dispatcher.Invoke(
                        () =>
                        {
                            specialElements [ index ].Show();
                        }
                    );
            };
        }

        public Action< int > CreateHideSpecialElementAction()
        {
            return ( index ) =>
            {
                Dispatcher.Invoke(
                        () =>
                        {
                            specialElements [ index ].Hide();
                        }
                    );
            };
        }

        /// <summary>
        /// Replaces the image's transform with a rotation by the given degrees; this discards the
        /// transform from the markup until Reset restores it.
        /// </summary>
        public Action<int, int> CreateSetSpecialElementRotationAction()
        {
            return ( index , angle ) =>
            {
                Dispatcher.Invoke(
                        () =>
                        {
                            // RotateTransform without a center rotates around the image's top-left
                            // corner.
                            specialElements [ index ].element.RenderTransform = new RotateTransform( angle );
                        }
                    );
            };
        }

        /// <summary>
        /// Positions are absolute canvas coordinates in the unzoomed layout, since zoom is applied
        /// as a LayoutTransform on the whole app canvas.
        /// </summary>
        public Action< int , int , int > CreateSetSpecialElementPositionAction()
        {
            return ( index , x , y ) =>
            {
                Dispatcher.Invoke(
                        () =>
                        {
                            Canvas.SetLeft( specialElements[ index ].element , x );
                            Canvas.SetTop( specialElements[ index ].element , y );
                        }
                    );
            };
        }

        /// <summary>
        /// Returns a delegate the challenge calls to ask the player for a file, blocking its own
        /// thread until the modal dialog closes on the UI thread.
        /// </summary>
        private Func<string> CreateChooseStreamFunc( bool isInput )
        {
            return () =>
            {
                // Stays null if the player cancels the dialog, and null is what the challenge
                // receives in that case.
                string filename = null;

                Dispatcher.Invoke(
                        () =>
                        {
                            FileDialog dialog;

                            if ( isInput )
                                dialog = new OpenFileDialog();
                            else
                                dialog = new SaveFileDialog();

                            dialog.Title = isInput ? "Abrir fichero" : "Guardar fichero";
                            dialog.Filter = "Todos los archivos *.*|*.*";
                            dialog.FilterIndex = 0;

                            // Owning the dialog by this window keeps it modal and in front of the
                            // borderless game window.
                            if ( dialog.ShowDialog( this ) == true )
                                filename = dialog.FileName;
                        }
                    );

                return filename;
            };
        }

        /// <summary>
        /// Reads completion from combatCombat when the update reaches the UI thread and refreshes
        /// the percentage in the same format used when the battle starts.
        /// </summary>
        private void Challenge_onCompletionUpdated()
        {
            Dispatcher.Invoke(
                    () =>
                    {
                        HudPanelLeftLabel.Content = string.Format( "{0:0}%" , combatCombat.completion * 100.0f );
                    }
                );
        }

        /// <summary>
        /// Appends a message to one character's speech panel and redraws it. The rolling buffer is
        /// updated on the calling thread before the UI update is marshalled, and the panel is made
        /// visible even if it was hidden.
        /// </summary>
        private void Challenge_onCharacterSay( Character character , string text , bool clear )
        {
            // Each explicit newline starts a new line, and Utils.WrapLines then wraps every line
            // to 38 characters.
            List< string > wrappedText = Utils.WrapLines( text.Split( '\n' ).ToList(), 38 );

            List< string > lines = character == Character.left ? combatTalkLinesLeft : combatTalkLinesRight;
            if ( clear ) lines.Clear();
            // A blank line separates consecutive messages; none is added to an empty panel or
            // right after a clear.
            if ( lines.Count > 0 ) lines.Add( "" );

            lines.AddRange( wrappedText );
            // Only the most recent 14 lines are kept. Example: 12 lines, plus a blank separator
            // and 4 wrapped lines, make 17, so the oldest 3 are removed.
            if ( lines.Count > 14 ) lines.RemoveRange( 0 , lines.Count - 14 );

            StringBuilder builder = new StringBuilder();
            lines.ForEach( ( l ) => builder.Append( l + "\n" ) );

            string newText = builder.ToString();

            // The text is built before Invoke so the closure captures a finished string rather
            // than the list, which may change on a later call.
            Dispatcher.Invoke(
                    () =>
                    {
                        if ( character == Character.left )
                        {
                            HudTalkLeft.Visibility = Visibility.Visible;
                            HudTalkLeftLabel.Visibility = Visibility.Visible;
                            HudTalkLeftLabel.Content = newText;
                        }
                        else
                        {
                            HudTalkRight.Visibility = Visibility.Visible;
                            HudTalkRightLabel.Visibility = Visibility.Visible;
                            HudTalkRightLabel.Content = newText;
                        }
                    }
                );
        }

        /// <summary>
        /// Empties one character's buffer and hides that panel, so the next message starts a fresh
        /// panel without a separator.
        /// </summary>
        private void CombatCombat_onCharacterClear( Character character )
        {
            List< string > lines = character == Character.left ? combatTalkLinesLeft : combatTalkLinesRight;
            lines.Clear();

            Dispatcher.Invoke(
                    () =>
                    {
                        if ( character == Character.left )
                        {
                            HudTalkLeft.Visibility = Visibility.Hidden;
                            HudTalkLeftLabel.Visibility = Visibility.Hidden;
                            HudTalkLeftLabel.Content = "";
                        }
                        else
                        {
                            HudTalkRight.Visibility = Visibility.Hidden;
                            HudTalkRightLabel.Visibility = Visibility.Hidden;
                            HudTalkRightLabel.Content = "";
                        }
                    }
                );
        }

        /// <summary>
        /// Rewinds and replays so the welcome music loops until a transition stops it.
        /// </summary>
        private void MusicWelcome_MediaEnded( object sender, EventArgs e )
        {
            musicWelcome.Position = TimeSpan.Zero;
            musicWelcome.Play();
        }

        /// <summary>
        /// The window is dragged by pressing the left button anywhere it isn't captured by another
        /// handler.
        /// </summary>
        private void Window_MouseDown( object sender , MouseButtonEventArgs e )
        {
            if ( e.ChangedButton == MouseButton.Left )
                this.DragMove();
        }

        /// <summary>
        /// Clicking a welcome label makes it the target of typed keys in Window_KeyDown.
        /// </summary>
        private void WelcomeLabelCaptainName_MouseDown( object sender , MouseButtonEventArgs e )
        {
            currentLabel = WelcomeLabelCaptainName;
        }

        private void WelcomeLabelBattleCode_MouseDown( object sender , MouseButtonEventArgs e )
        {
            currentLabel = WelcomeLabelBattleCode;
        }

        /// <summary>
        /// Escape closes the app from the welcome screen and returns from the log; it does nothing
        /// during combat. Other keys edit the selected label.
        /// </summary>
        private void Window_KeyDown( object sender , KeyEventArgs e )
        {
            if ( e.Key == Key.Escape )
            {
                if ( currentCanvas == WelcomeCanvas )
                    Close();

                else if ( currentCanvas == LogCanvas )
                    SetCurrentCanvas( WelcomeCanvas );
            }
            else if ( currentLabel != null )
            {
                // The label content is assumed to be a string, as set from configuration at load
                // and by this handler.
                int length = (( string ) currentLabel.Content).Length;

                // Backspace on an empty label is ignored.
                if ( e.Key == Key.Back )
                {
                    if ( length > 0 )
                        currentLabel.Content = (( string ) currentLabel.Content).Substring( 0 , length - 1 );
                }
                else if ( Input.IsMapped( e.Key ) && length < 16 )
                {
                    // Only keys Input maps to characters are appended, and labels stop growing at
                    // 16 characters.
                    currentLabel.Content += Input.Map( e.Key );
                }
            }
        }

        private void WelcomeLog_MouseDown( object sender , MouseButtonEventArgs e )
        {
            SetCurrentCanvas( LogCanvas );
        }

        private void LogBack_MouseDown( object sender , MouseButtonEventArgs e )
        {
            SetCurrentCanvas( WelcomeCanvas );
        }

        private void WelcomeEngage_MouseDown( object sender , MouseButtonEventArgs e )
        {
            SetCurrentCanvas( CombatCanvas );
        }

        /// <summary>
        /// Fills the three fixed log rows for logPage; rows past the last entry show "-" in every
        /// column, and the previous/next arrows appear only when such a page exists.
        /// </summary>
        private void UpdateLogCanvasUI()
        {
            int entryCount = Results.GetEntryCount();
            int pageCount = Utils.GetPageCount( entryCount , 3 );

            // Example: with 3 pages and logPage 2, previous is shown and next hidden; with 0
            // entries both are hidden.
            LogPrevious.Visibility = logPage > 0 ? Visibility.Visible : Visibility.Hidden;
            LogNext.Visibility = logPage < pageCount - 1 ? Visibility.Visible : Visibility.Hidden;

            // Example: 7 entries on page 2 give index 6 and count 1, so only the first row is
            // filled.
            int index = logPage * 3;
            // If logPage points past the last entry, count is zero or negative and all rows show
            // "-".
            int count = Math.Min( entryCount - index , 3 );

            string captain1 = "-" , battle1 = "-" , result1 = "-" , code1 = "-";
            string captain2 = "-" , battle2 = "-" , result2 = "-" , code2 = "-";
            string captain3 = "-" , battle3 = "-" , result3 = "-" , code3 = "-";

            if ( count > 0 )
            {
                Results.GetEntry( index , out captain1, out battle1 , out float _ , out ChallengeResult challengeResult , out code1 );

                // Anything not a success is shown as FAILED, and only successes keep their result
                // code.
                result1 = challengeResult == ChallengeResult.success ? "SUCCESS" : "FAILED";
                code1 = challengeResult == ChallengeResult.success ? code1 : "-";
            }

            if ( count > 1 )
            {
                Results.GetEntry( index + 1, out captain2, out battle2, out float _ , out ChallengeResult challengeResult , out code2 );

                result2 = challengeResult == ChallengeResult.success ? "SUCCESS" : "FAILED";
                code2 = challengeResult == ChallengeResult.success ? code2 : "-";
            }

            if ( count > 2 )
            {
                Results.GetEntry( index + 2, out captain3, out battle3, out float _ , out ChallengeResult challengeResult , out code3 );

                result3 = challengeResult == ChallengeResult.success ? "SUCCESS" : "FAILED";
                code3 = challengeResult == ChallengeResult.success ? code3 : "-";
            }

            LogEntry1LabelCaptain.Content = captain1;
            LogEntry1LabelBattle.Content = battle1;
            LogEntry1LabelResult.Content = result1;
            LogEntry1LabelResultCode.Content = code1;

            LogEntry2LabelCaptain.Content = captain2;
            LogEntry2LabelBattle.Content = battle2;
            LogEntry2LabelResult.Content = result2;
            LogEntry2LabelResultCode.Content = code2;

            LogEntry3LabelCaptain.Content = captain3;
            LogEntry3LabelBattle.Content = battle3;
            LogEntry3LabelResult.Content = result3;
            LogEntry3LabelResultCode.Content = code3;
        }

        /// <summary>
        /// Steps back at most to page 0, and refreshes the rows and arrows either way.
        /// </summary>
        private void LogPrevious_MouseDown( object sender , MouseButtonEventArgs e )
        {
            if ( logPage > 0 )
                logPage--;

            UpdateLogCanvasUI();
        }

        /// <summary>
        /// Recomputes the page count each time, since Results may have gained entries since the log
        /// was opened.
        /// </summary>
        private void LogNext_MouseDown( object sender , MouseButtonEventArgs e )
        {
            int pageCount = Utils.GetPageCount( Results.GetEntryCount() , 3 );

            if ( logPage < pageCount - 1 )
                logPage++;

            UpdateLogCanvasUI();
        }

        /// <summary>
        /// Each wheel notch changes zoom by 0.1, up to full size and down to 0.1. The bounds are
        /// checked before adding, so the zoom never leaves that range.
        /// </summary>
        private void Window_MouseWheel( object sender , MouseWheelEventArgs e )
        {
            if ( e.Delta > 0 )
            {
                if ( zoomFactor + 0.1f <= 1.0f )
                    zoomFactor += 0.1f;
            }
            else if ( e.Delta < 0 )
            {
                if ( zoomFactor - 0.1f >= 0.1f )
                    zoomFactor -= 0.1f;
            }

            UpdateZoomUI();
        }

        /// <summary>
        /// Resizes the window to the zoom factor and scales the app canvas so its 1280x720 layout
        /// fits, then moves the window so its center stays put.
        /// </summary>
        private void UpdateZoomUI()
        {
            double prevWidth = this.Width;
            double prevHeight = this.Height;

            // Example: zoom 0.5 gives 640x360; the casts truncate, so 0.9 gives 1152x648.
            this.Width = ( int ) ( 1280.0f * zoomFactor );
            this.Height = ( int ) ( 720.0f * zoomFactor );

            double currWidth = this.Width;
            double currHeight = this.Height;

            // A LayoutTransform scales the canvas before layout, so every element keeps its
            // unscaled coordinates and the scaled canvas fits the resized window.
            AppCanvas.LayoutTransform = new ScaleTransform( zoomFactor , zoomFactor );

            // Shifting by half the size change keeps the center fixed. Example: going from 1280 to
            // 1152 wide moves Left 64 to the right.
            Top -= ( currHeight - prevHeight ) / 2.0f;
            Left -= ( currWidth - prevWidth ) / 2.0f;
        }

        private void HudButtonBack_MouseDown( object sender , MouseButtonEventArgs e )
        {
            SetCurrentCanvas( WelcomeCanvas );
        }

        private void ButtonClose_MouseDown( object sender , MouseButtonEventArgs e )
        {
            Close();
        }

        /// <summary>
        /// Sets only the flag; the press takes effect when the challenge next polls it through
        /// CreateCheckButtonPressedFunc.
        /// </summary>
        private void HudButtonSend_MouseDown( object sender , MouseButtonEventArgs e )
        {
            combatSendPressed = true;
        }

        private void HudButtonReady_MouseDown( object sender , MouseButtonEventArgs e )
        {
            combatReadyPressed = true;
        }

        private void HudButtonReceive_MouseDown( object sender , MouseButtonEventArgs e )
        {
            combatReceivePressed = true;
        }
    }
}
