/*
 * Runs a looping quiz inside a WPF user control: a timer alternately shows a question and, after a
 * delay, its answer, for one of seven games (capitals, scrambled words, three levels of
 * arithmetic, number sequences with a gap, and flags). InitGameList fills AvailableGames with
 * localized titles and GameList with GameLine items built from resource strings, fixed lists and
 * embedded flag images; the arithmetic games keep empty lists and generate a problem on each tick.
 * SetGame picks the active game and restarts the timer. Each Elapsed tick is queued onto the UI
 * thread, where IsQuestionState flips to decide whether to pick and show a new item or reveal the
 * answer of the current one. The tick also sets the timer interval for the phase it shows, so
 * questions stay up longer than answers.
 */
using MCU_VI.GUI.Common;
using MCU_VI.Logic.Control;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MCU_VI.Logic.Service;
using System.Windows.Media.Effects;
using System.Xml;
using System.Resources;
using MCU_VI.Properties;
using System.Windows.Media.Imaging;

namespace MCU_VI.GUI.Controls
{
    /// <summary>
    /// Interaction logic for QandA_Game.xaml
    /// </summary>
    public partial class QandA_Game : UserControl, IGuiDialog, ICognitive
    {
        /// <summary>
        /// Holds one quiz item: localized question text, localized answer text and an optional
        /// picture. InitGameList, LoadCapitals and LoadFlags create these; the arithmetic games
        /// never do.
        /// </summary>
        public struct GameLine
        {
            /// <summary>
            /// Per-language question text; null for flag items, which show ImageToShow instead.
            /// </summary>
            public Dictionary<DisplayOptionsManagement.Language, string> Question;
            public Dictionary<DisplayOptionsManagement.Language, string> Answer;
            /// <summary>
            /// Only flag items set this; it is null for every other game and for a flag whose image
            /// failed to load.
            /// </summary>
            public BitmapImage ImageToShow;

            public GameLine(Dictionary<DisplayOptionsManagement.Language, string> question, Dictionary<DisplayOptionsManagement.Language, string> answer, BitmapImage image)
            {
                Question = question;
                Answer = answer;
                ImageToShow = image;
            }
        }

        /// <summary>
        /// How long, in milliseconds, a question stays on screen for the non-arithmetic games
        /// before its answer is revealed; SetInterval changes it.
        /// </summary>
        private int CurrentInterval = 5000;
        /// <summary>
        /// How long an answer stays visible before the next question appears, for every game.
        /// </summary>
        private int CurrentIntervalShort = 3000;
        /// <summary>
        /// Question display time for the easy and medium arithmetic games.
        /// </summary>
        private int CurrentIntervalMath = 6000;
        /// <summary>
        /// Question display time for the hard arithmetic game.
        /// </summary>
        private int CurrentIntervalMathLong = 10000;

        /// <summary>
        /// Internal game keys that index AvailableGames and GameList and are switched on in
        /// MyTimer_Elapsed; several also serve as resource keys for the game titles.
        /// </summary>
        private const string game1 = "Capitals";
        private const string game2 = "WordsSalad";
        private const string game5 = "MathEasy";
        private const string game6 = "MathMedium";
        private const string game7 = "MathHard";
        private const string game3 = "Figures";
        private const string game4 = "Flags";

        /// <summary>
        /// The available games and a tupl with the language symbol and the game name in the language
        /// </summary>
        public Dictionary<string, Dictionary<DisplayOptionsManagement.Language, string>> AvailableGames = new Dictionary<string, Dictionary<DisplayOptionsManagement.Language, string>>();

        /// <summary>
        /// Quiz items per game key. The three arithmetic keys map to empty lists because their
        /// problems are generated on each tick.
        /// </summary>
        public Dictionary<string, List<GameLine>> GameList = new Dictionary<string, List<GameLine>>();

        public string CurrentGame = game1;
        /// <summary>
        /// Game order by index as used by SetGame; it matches the order in which InitGameList
        /// registers them, so index 2 selects the easy arithmetic game and index 6 the flags.
        /// </summary>
        private readonly string[] games = new string[] { game1, game2, game5, game6, game7, game3, game4 };

        /// <summary>
        /// Index of the shown item in the active game's list. It is shared across games but only
        /// read after a new value has been picked for the active game, because SetGame clears
        /// IsQuestionState and the next tick then chooses a fresh index.
        /// </summary>
        private int CurrentIndex = 0;
        Random rnd = new Random();

        /// <summary>
        /// True while a question is on screen and its answer not yet revealed; each tick flips it,
        /// so ticks alternate between a new question and the answer.
        /// </summary>
        private bool IsQuestionState = false;
        /// <summary>
        /// Set by Start and Stop; the tick handler does not read it.
        /// </summary>
        public bool IsRunning = false;

        /// <summary>
        /// Term hidden in the current sequence question, saved when the question is built so the
        /// following tick can reveal it.
        /// </summary>
        private string CurrentGame3Answer = "";

        /// <summary>
        /// Result of the current arithmetic problem, shared by all three arithmetic games. It
        /// starts at -1 so the first problem, whose result is never negative, is never rejected as
        /// a repeat.
        /// </summary>
        private int CurrentMathAnswer = -1;

        /// <summary>
        /// Returns the text for the current display language, else the English text, else an empty
        /// string when neither key is present.
        /// </summary>
        string GetLanguageString(Dictionary<DisplayOptionsManagement.Language, string> dic)
        {
            if (dic.ContainsKey(DisplayOptionsManagement.GetInstance.CurrentLanguage))
            {
                return dic[DisplayOptionsManagement.GetInstance.CurrentLanguage];
            }
            if (dic.ContainsKey(DisplayOptionsManagement.Language.en))
            {
                return dic[DisplayOptionsManagement.Language.en];
            }
            return "";
        }

        /// <summary>
        /// Switches the active game by index into games and shows its first question without
        /// waiting a full tick; an index outside 0 to 6 throws. Clearing IsQuestionState first
        /// makes the direct MyTimer_Elapsed call pick a new item from the new game's list.
        /// </summary>
        public void SetGame(int idx)
        {
            MyTimer.Stop();
            IsQuestionState = false;
            CurrentGame = games[idx];
            Dispatcher.InvokeAsync(() =>
            {
                // Flag answers are placed under the image, so the answer box is pinned to the top;
                // sequence answers sit at the bottom and all others are centered.
                Answer.VerticalAlignment = (CurrentGame == game4 ? VerticalAlignment.Top : (CurrentGame == game3 ? VerticalAlignment.Bottom : VerticalAlignment.Center));
            });

            // Called directly with null event arguments; the handler only queues work on the
            // dispatcher, so the display changes after this method returns.
            MyTimer_Elapsed(this, null);
            MyTimer.Interval = CurrentIntervalShort;
            MyTimer.Start();
        }

        private System.Timers.Timer MyTimer = new System.Timers.Timer();

        /// <summary>
        /// Counts registered titles, which is seven once InitGameList has run to its end.
        /// </summary>
        public int NoOfGames { get => AvailableGames.Count; }
        /// <summary>
        /// Registers each game's localized title in AvailableGames and its item list in GameList,
        /// in the same order as the games array. Capitals and flags are loaded by helper methods,
        /// word salad and number sequences are built inline, and the arithmetic games get empty
        /// lists.
        /// </summary>
        public void InitGameList()
        {
            AvailableGames.Add(game1, new Dictionary<DisplayOptionsManagement.Language, string>());
            AvailableGames[game1].Add(DisplayOptionsManagement.Language.de, GuiHelper.GetString(game1, DisplayOptionsManagement.Language.de));
            AvailableGames[game1].Add(DisplayOptionsManagement.Language.en, GuiHelper.GetString(game1, DisplayOptionsManagement.Language.en));
            AvailableGames[game1].Add(DisplayOptionsManagement.Language.cn, GuiHelper.GetString(game1, DisplayOptionsManagement.Language.cn));
            // LoadCapitals appends to this list, so it has to exist before that call.
            GameList.Add(game1, new List<GameLine>());
            LoadCapitals();

            AvailableGames.Add(game2, new Dictionary<DisplayOptionsManagement.Language, string>());
            AvailableGames[game2].Add(DisplayOptionsManagement.Language.de, GuiHelper.GetString("WordSalad", DisplayOptionsManagement.Language.de));
            AvailableGames[game2].Add(DisplayOptionsManagement.Language.en, GuiHelper.GetString("WordSalad", DisplayOptionsManagement.Language.en));
            AvailableGames[game2].Add(DisplayOptionsManagement.Language.cn, GuiHelper.GetString("WordSalad", DisplayOptionsManagement.Language.cn));

            GameList.Add(game2, new List<GameLine>());
            // The three word lists are space-separated and paired by position, so the nth word of
            // each list is the same word in another language.
            string[] wordsEnglish = GuiHelper.GetString("WordSaladWords", DisplayOptionsManagement.Language.en).Split(new string[] { " " }, StringSplitOptions.None);
            string[] wordsGerman = GuiHelper.GetString("WordSaladWords", DisplayOptionsManagement.Language.de).Split(new string[] { " " }, StringSplitOptions.None);
            string[] wordsChinese = GuiHelper.GetString("WordSaladWords", DisplayOptionsManagement.Language.cn).Split(new string[] { " " }, StringSplitOptions.None);
            // If the lists differ in length the method returns here, leaving word salad without
            // items and registering none of the games after it, so NoOfGames then reports two.
            if (wordsEnglish.Length != wordsGerman.Length || wordsGerman.Length != wordsChinese.Length)
                return;
            for (int i = 0; i < wordsGerman.Length; i++)
            {
                // Both dictionaries hold the same word in all three languages; the tick handler
                // scrambles the Question text and reveals the Answer text as it is.
                Dictionary<DisplayOptionsManagement.Language, string> german = new Dictionary<DisplayOptionsManagement.Language, string>();
                Dictionary<DisplayOptionsManagement.Language, string> english = new Dictionary<DisplayOptionsManagement.Language, string>();
                german.Add(DisplayOptionsManagement.Language.en, wordsEnglish[i]);
                german.Add(DisplayOptionsManagement.Language.cn, wordsChinese[i]);
                german.Add(DisplayOptionsManagement.Language.de, wordsGerman[i]);
                english.Add(DisplayOptionsManagement.Language.de, wordsGerman[i]);
                english.Add(DisplayOptionsManagement.Language.en, wordsEnglish[i]);
                english.Add(DisplayOptionsManagement.Language.cn, wordsChinese[i]);

                GameList[game2].Add(new GameLine(german, english, null));
            }

            AvailableGames.Add(game5, new Dictionary<DisplayOptionsManagement.Language, string>());
            AvailableGames[game5].Add(DisplayOptionsManagement.Language.de, GuiHelper.GetString(game5, DisplayOptionsManagement.Language.de));
            AvailableGames[game5].Add(DisplayOptionsManagement.Language.en, GuiHelper.GetString(game5, DisplayOptionsManagement.Language.en));
            AvailableGames[game5].Add(DisplayOptionsManagement.Language.cn, GuiHelper.GetString(game5, DisplayOptionsManagement.Language.cn));
            GameList.Add(game5, new List<GameLine>());

            AvailableGames.Add(game6, new Dictionary<DisplayOptionsManagement.Language, string>());
            AvailableGames[game6].Add(DisplayOptionsManagement.Language.de, GuiHelper.GetString(game6, DisplayOptionsManagement.Language.de));
            AvailableGames[game6].Add(DisplayOptionsManagement.Language.en, GuiHelper.GetString(game6, DisplayOptionsManagement.Language.en));
            AvailableGames[game6].Add(DisplayOptionsManagement.Language.cn, GuiHelper.GetString(game6, DisplayOptionsManagement.Language.cn));
            GameList.Add(game6, new List<GameLine>());

            AvailableGames.Add(game7, new Dictionary<DisplayOptionsManagement.Language, string>());
            AvailableGames[game7].Add(DisplayOptionsManagement.Language.de, GuiHelper.GetString(game7, DisplayOptionsManagement.Language.de));
            AvailableGames[game7].Add(DisplayOptionsManagement.Language.en, GuiHelper.GetString(game7, DisplayOptionsManagement.Language.en));
            AvailableGames[game7].Add(DisplayOptionsManagement.Language.cn, GuiHelper.GetString(game7, DisplayOptionsManagement.Language.cn));
            GameList.Add(game7, new List<GameLine>());



            AvailableGames.Add(game3, new Dictionary<DisplayOptionsManagement.Language, string>());
            AvailableGames[game3].Add(DisplayOptionsManagement.Language.de, GuiHelper.GetString("NumberSequences", DisplayOptionsManagement.Language.de));
            AvailableGames[game3].Add(DisplayOptionsManagement.Language.en, GuiHelper.GetString("NumberSequences", DisplayOptionsManagement.Language.en));
            AvailableGames[game3].Add(DisplayOptionsManagement.Language.cn, GuiHelper.GetString("NumberSequences", DisplayOptionsManagement.Language.cn));
            GameList.Add(game3, new List<GameLine>());

            // Each sequence is stored whole as both question and answer; the tick handler hides
            // one term at random when it shows the question.
            string[] sols = new string[] { "2 4 6 8 10 12", "1 3 7 15 31 63", "1 4 13 31 67 139", "16 32 64 128 256 512", "2 5 11 23 47 95", "97 94 91 88 85 82", "54 50 46 42 38 34", "32 28 24 20 16 12", "3 6 12 24 48 96", "5 10 15 20 25 30", "70 63 56 49 42 35", "44 48 52 56 60 64", "99 88 77 66 55 44", "24 30 36 42 48 54", "160 80 40 20 10 5", "4 6 10 18 34 66" };
            for (int i = 0; i < sols.Length; i++)
            {
                Dictionary<DisplayOptionsManagement.Language, string> question = new Dictionary<DisplayOptionsManagement.Language, string>();
                Dictionary<DisplayOptionsManagement.Language, string> answer = new Dictionary<DisplayOptionsManagement.Language, string>();
                question.Add(DisplayOptionsManagement.Language.en, sols[i]);
                question.Add(DisplayOptionsManagement.Language.de, sols[i]);
                question.Add(DisplayOptionsManagement.Language.cn, sols[i]);
                answer.Add(DisplayOptionsManagement.Language.de, sols[i]);
                answer.Add(DisplayOptionsManagement.Language.en, sols[i]);
                answer.Add(DisplayOptionsManagement.Language.cn, sols[i]);
                
                GameList[game3].Add(new GameLine(question, answer, null));
            }


            AvailableGames.Add(game4, new Dictionary<DisplayOptionsManagement.Language, string>());
            AvailableGames[game4].Add(DisplayOptionsManagement.Language.de, GuiHelper.GetString(game4, DisplayOptionsManagement.Language.de));
            AvailableGames[game4].Add(DisplayOptionsManagement.Language.en, GuiHelper.GetString(game4, DisplayOptionsManagement.Language.en));
            AvailableGames[game4].Add(DisplayOptionsManagement.Language.cn, GuiHelper.GetString(game4, DisplayOptionsManagement.Language.cn));
            GameList.Add(game4, new List<GameLine>());
            LoadFlags();
        }

        /// <summary>
        /// Builds capital items from two parallel lists of resource keys, pairing the nth country
        /// key with the nth capital key and looking each up in all three languages. The answer list
        /// needs at least as many entries as the question list, or indexing by pos throws.
        /// </summary>
        private void LoadCapitals()
        {
            XmlDocument doc = new XmlDocument();
            XmlReaderSettings settings = new XmlReaderSettings();

            settings.XmlResolver = null;
            settings.DtdProcessing = DtdProcessing.Prohibit;
            string LanguageStringQuestions = "countryArgentina countryAustria countryBrazil countryCanada countryChile countryCyprus countryCzech_Republic countryDenmark countryEngland countryFinland countryFrance countryGermany countryHungary countryIceland countryIsrael countryItaly countryJamaica countryKazakhstan countryKosovo countryKyrgyzstan countryLiechtenstein countryLithuania countryMacedonia countryMadagascar countryMexico countryNetherlands countryPeru countryPhilippines countryPoland countryPortugal countryQatar countryRomania countryRussia countrySaudi_Arabia countrySerbia countrySlovakia countrySlovenia countrySouth_Korea countrySpain countrySri_Lanka countrySweden countrySwitzerland countryThailand countryTunisia countryTurkey countryUnited_Arab_Emirates countryUnited_States countryUzbekistan countryVietnam countryYemen";
            string LanguageStringAnswers = "capBuenos_Aires capVienna capBrasilia capOttawa capSantiago capNicosia capPrague capCopenhagen capLondon capHelsinki capParis capBerlin capBudapest capReykjavik capJerusalem capRome capKingston capAstana capPristina capBishkek capVaduz capVilnius capSkopje capAntananarivo capMexico_City capAmsterdam capLima capManila capWarsaw capLisbon capDoha capBucharest capMoscow capRiyadh capBelgrade capBratislava capLjubljana capSeoul capMadrid capColombo capStockholm capBern capBangkok capTunis capAnkara capAbu_Dhabi capWashington_D.C. capTashkent capHanoi capSana_a";
            int pos = 0;
            string[] answersSplitted = LanguageStringAnswers.Split(new string[] { " " }, StringSplitOptions.None);
            foreach (string s in LanguageStringQuestions.Split(new string[] { " " }, StringSplitOptions.None))
            {
                Dictionary<DisplayOptionsManagement.Language, string> question = new Dictionary<DisplayOptionsManagement.Language, string>();
                Dictionary<DisplayOptionsManagement.Language, string> answer = new Dictionary<DisplayOptionsManagement.Language, string>();
                question.Add(DisplayOptionsManagement.Language.en, GuiHelper.GetString(s, DisplayOptionsManagement.Language.en));
                question.Add(DisplayOptionsManagement.Language.de, GuiHelper.GetString(s, DisplayOptionsManagement.Language.de));
                question.Add(DisplayOptionsManagement.Language.cn, GuiHelper.GetString(s, DisplayOptionsManagement.Language.cn));
                answer.Add(DisplayOptionsManagement.Language.en, GuiHelper.GetString(answersSplitted[pos], DisplayOptionsManagement.Language.en));
                answer.Add(DisplayOptionsManagement.Language.de, GuiHelper.GetString(answersSplitted[pos], DisplayOptionsManagement.Language.de));
                answer.Add(DisplayOptionsManagement.Language.cn, GuiHelper.GetString(answersSplitted[pos], DisplayOptionsManagement.Language.cn));
                pos++;
                GameList[game1].Add(new GameLine(question, answer, null));
            }
        }

        /// <summary>
        /// Builds one flag item per space-separated code: the code prefixed with "c" is the
        /// resource key for the name in every value of the Language enum, and the code itself names
        /// a PNG under Files/Flags in the application's resources.
        /// </summary>
        private void LoadFlags()
        {
            XmlDocument doc = new XmlDocument();
            XmlReaderSettings settings = new XmlReaderSettings();

            settings.XmlResolver = null;
            settings.DtdProcessing = DtdProcessing.Prohibit;
            string pictures = "AD AE AF AG AI AL AM AO AQ AR AS AT AU AW AX AZ BA BB BD BE BF BG BH BI BJ BL BM BN BO BQ BR BS BT BV BW BY BZ CA CC CD CF CG CH CI CK CL CM CN CO CR CU CV CW CX CY CZ DE DJ DK DM DO DZ EC EE EG EH ER ES ET EU FI FJ FK FM FO FR GA GB GD GE GF GG GH GI GL GM GN GP GQ GR GS GT GU GW GY HK HM HN HR HT HU ID IE IL IM IN IO IQ IR IS IT JE JM JO JP KE KG KH KI KM KN KP KR KW KY KZ LA LB LC LI LK LR LS LT LU LV LY MA MC MD ME MF MG MH MK ML MM MN MO MP MQ MR MS MT MU MV MW MX MY MZ NA NC NE NF NG NI NL NO NP NR NU NZ OM PA PE PF PG PH PK PL PM PN PR PS PT PW PY QA RE RO RS RU RW SA SB SC SD SE SG SH SI SJ SK SL SM SN SO SR SS ST SV SX SY SZ TC TD TF TG TH TJ TK TL TM TN TO TR TT TV TW TZ UA UG UM US UY UZ VA VC VE VG VI VN VU WF WS XK YE YT ZA ZM ZW";
            foreach (string s in pictures.Split(new string[] { " " }, StringSplitOptions.None))
            {
                Dictionary<DisplayOptionsManagement.Language, string> question = new Dictionary<DisplayOptionsManagement.Language, string>();
                foreach (var lang in (DisplayOptionsManagement.Language[])Enum.GetValues(typeof(DisplayOptionsManagement.Language)))
                {
                    question.Add(lang, GuiHelper.GetString("c" + s, lang));
                }

                string str = s;
                BitmapImage img = null;
                // If creating the image throws, the exception is swallowed and the item keeps a
                // null image, so its question shows nothing while its name is still revealed.
                try
                {
                    img = new BitmapImage(new Uri("pack://application:,,,/Files/Flags/" + str + ".png"));
                }
                catch (Exception)
                {
                }
                // The localized name goes into Answer and Question stays null, since only the
                // image is shown as the question.
                GameList[game4].Add(new GameLine(null, question, img));
            }
        }

        /// <summary>
        /// Returns the active game's title in the current language or, when that language has no
        /// entry, in English.
        /// </summary>
        public string GetHeader()
        {
            if (!AvailableGames[CurrentGame].ContainsKey(DisplayOptionsManagement.GetInstance.CurrentLanguage))
            {
                return AvailableGames[CurrentGame][DisplayOptionsManagement.Language.en];
            }
            return AvailableGames[CurrentGame][DisplayOptionsManagement.GetInstance.CurrentLanguage];
        }

        /// <summary>
        /// Changes how long non-arithmetic questions stay up. The value is also put on the timer at
        /// once, so it governs the phase in progress, whichever that is; later ticks keep using
        /// CurrentInterval for those games only.
        /// </summary>
        public void SetInterval(int interval)
        {
            CurrentInterval = interval;
            MyTimer.Interval = interval;
        }


        /// <summary>
        /// Loads the game data before SetGame(0) needs it and subscribes the tick handler before
        /// SetGame starts the timer, so the control cycles the capitals game as soon as it is
        /// built, without a call to Start.
        /// </summary>
        public QandA_Game()
        {
            InitializeComponent();
            InitGameList();


            // Stops and disposes the timer when the application exits, so no further tick is
            // raised.
            Application.Current.Exit += Current_Exit;
            MyTimer.Elapsed += MyTimer_Elapsed;
            SetGame(0);
        }

        /// <summary>
        /// Advances the display by one phase. Elapsed is raised on a worker thread, so the work is
        /// queued onto the UI thread, where the controls and game state are changed. It first sets
        /// the interval for the phase it is about to show, then, for the active game, either picks
        /// a new item and shows its question or reveals the answer of the current one.
        /// </summary>
        private void MyTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Dispatcher.InvokeAsync(async () =>
            {
                // Flags keep their image visible during the answer and position the answer
                // themselves; every other game resets the answer margin and clears any image left
                // from the flag game.
                if(CurrentGame != game4)
                {
                    Answer.Margin = new Thickness(0, 180, 0, 20);
                    ImageQuestion.Source = null;
                }
                // With no question on screen this tick shows a new one, so the timer gets that
                // question's display time; otherwise it reveals the answer, which stays for the
                // short interval. In capitals, for example, a question stays 5000 ms and its
                // answer 3000 ms.
                if (!IsQuestionState)
                {
                    switch (CurrentGame)
                    {
                        case game1:
                        case game2:
                        case game3:
                        case game4:
                            MyTimer.Interval = CurrentInterval;
                            break;
                        case game5:
                        case game6:
                            MyTimer.Interval = CurrentIntervalMath;
                            break;
                        case game7:
                            MyTimer.Interval = CurrentIntervalMathLong;
                            break;
                    }
                }
                else
                    MyTimer.Interval = CurrentIntervalShort;

                int newPos;
                switch (CurrentGame)
                {
                    case game4:
                        // A new item is drawn only when a question is due; the answer tick reuses
                        // CurrentIndex.
                        if (!IsQuestionState)
                        {
                            newPos = CurrentIndex;
                            // Draws again until the index differs from the last one, so no item
                            // appears twice in a row; the list must hold at least two items or
                            // this loop does not end.
                            while (newPos == CurrentIndex)
                                newPos = rnd.Next(0, GameList[game4].Count);
                            CurrentIndex = newPos;
                        }
                        
                        // Flipped after any new pick, so true here means this tick shows the
                        // question.
                        IsQuestionState = !IsQuestionState;
                        if (IsQuestionState)
                        {
                            Question.Text = "";
                            ImageQuestion.Source = GameList[game4][CurrentIndex].ImageToShow;
                            Answer.Text = "";
                        }
                        else
                        {
                            // Places the answer 15 units below the bottom edge of the flag image,
                            // using its rendered height.
                            Answer.Margin = new Thickness(0, ImageQuestion.Margin.Top + ImageQuestion.ActualHeight + 15, 0, 0);
                            Answer.Text = GetLanguageString(GameList[game4][CurrentIndex].Answer);
                        }
                        break;
                    case game3:
                        if (!IsQuestionState)
                        {
                            newPos = CurrentIndex;
                            while (newPos == CurrentIndex)
                                newPos = rnd.Next(0, GameList[game3].Count);
                            CurrentIndex = newPos;
                        }
                        IsQuestionState = !IsQuestionState;

                        if (IsQuestionState)
                        {
                            Question.Text = "";
                            // Splits the sequence into its terms, e.g. "2 4 6 8 10 12" into six.
                            var routine = GetLanguageString(GameList[game3][CurrentIndex].Question).Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);

                            int ende = routine.Length;
                            // Next receives the term count before the decrement, so fill is a
                            // position from 0 to count minus 1, and ende becomes the last index
                            // for the inclusive loop below.
                            int fill = rnd.Next(ende--);

                            // Rebuilds the sequence with the chosen term replaced by a question
                            // mark and remembers that term. With fill 3, "2 4 6 8 10 12" becomes "
                            // 2  4  6  ?  10  12 " and the stored answer is "8".
                            for (int i = 0; i <= ende; i++)
                            {
                                if(i == fill)
                                {
                                    Question.Text += " ? ";
                                    CurrentGame3Answer = routine[i];
                                }
                                else
                                    Question.Text += " " + routine[i] + " ";
                            }
                            Answer.Text = "";
                        }
                        else
                        {
                            Answer.Text = CurrentGame3Answer;
                        }
                        break;
                    case game2:
                        if (!IsQuestionState)
                        {
                            newPos = CurrentIndex;
                            while (newPos == CurrentIndex)
                                newPos = rnd.Next(0, GameList[game2].Count);
                            CurrentIndex = newPos;
                        }
                        IsQuestionState = !IsQuestionState;

                        if (IsQuestionState)
                        {
                            // Scrambles the word's letters with a Fisher-Yates shuffle, repeating
                            // up to ten times while the result still equals the original; a word
                            // that cannot be rearranged into anything different, such as a single
                            // letter, is shown unchanged after the tenth try.
                            string mixedUp = "";
                            var array = GetLanguageString(GameList[game2][CurrentIndex].Question).ToArray();
                            int counter = 0;
                            do
                            {
                                int n = array.Length;
                                counter++;
                                while (n > 1)
                                {
                                    int k = rnd.Next(n--);
                                    var temp = array[n];
                                    array[n] = array[k];
                                    array[k] = temp;
                                }
                                mixedUp = new string(array);
                            } while (counter < 10 && mixedUp.Equals(GetLanguageString(GameList[game2][CurrentIndex].Question)));

                            Question.Text = mixedUp;
                            Answer.Text = "?";
                        }
                        else
                        {
                            // Shows the word in its original order from the Answer dictionary.
                            Answer.Text = GetLanguageString(GameList[game2][CurrentIndex].Answer);
                        }
                        break;
                    case game1:
                        if (!IsQuestionState)
                        {
                            newPos = CurrentIndex;
                            while (newPos == CurrentIndex)
                                newPos = rnd.Next(0, GameList[game1].Count);
                            CurrentIndex = newPos;
                        }
                        IsQuestionState = !IsQuestionState;
                        if (IsQuestionState)
                        {
                            Question.Text = GetLanguageString(GameList[game1][CurrentIndex].Question);
                            Answer.Text = "?";
                        }
                        else
                        {
                            Answer.Text = GetLanguageString(GameList[game1][CurrentIndex].Answer);
                        }
                        break;
                    case game5:
                        // The problem is generated only when a new question is due; its text then
                        // stays on screen while the next tick reveals the result.
                        if (!IsQuestionState)
                        {
                            int nr1 = 0;
                            int nr2 = 0;
                            
                            do
                            {
                                // The upper bound of Next is exclusive, so both terms lie in 1 to
                                // 20 and the sum in 2 to 40; the loop repeats while the sum equals
                                // the previous result.
                                nr1 = rnd.Next(1, 21);
                                nr2 = rnd.Next(1, 21);
                            } while (CurrentMathAnswer == nr1 + nr2);

                            Question.Text = nr1.ToString() + " + " + nr2.ToString();
                            CurrentMathAnswer = nr1 + nr2;
                        }
                        IsQuestionState = !IsQuestionState;
                        if (IsQuestionState)
                        {
                            Answer.Text = "?";
                        }
                        else
                        {
                            Answer.Text = CurrentMathAnswer.ToString();
                        }
                        break;
                    case game6:
                        if (!IsQuestionState)
                        {
                            int nr1 = 0;
                            int nr2 = 0;

                            int newMathAnswer;
                            // Chooses addition or subtraction with equal odds, since Next(1, 3)
                            // returns 1 or 2; the choice holds for every retry below.
                            bool add = rnd.Next(1, 3) == 1;
                            do
                            {
                                nr1 = rnd.Next(1, 100);
                                nr2 = rnd.Next(1, 100);
                                // Subtraction is written as nr2 minus nr1 and negative results are
                                // drawn again, so differences lie in 0 to 98 and sums in 2 to 198.
                                // For example, nr1 40 and nr2 25 give -15 and are redrawn.
                                newMathAnswer = (add ? nr1 + nr2 : nr2 - nr1);
                            } while (newMathAnswer < 0 || CurrentMathAnswer == newMathAnswer);

                            Question.Text = add ? nr1.ToString() + " + " + nr2.ToString() : nr2.ToString() + " - " + nr1.ToString();
                            CurrentMathAnswer = newMathAnswer;
                        }
                        IsQuestionState = !IsQuestionState;
                        if (IsQuestionState)
                        {
                            Answer.Text = "?";
                        }
                        else
                        {
                            Answer.Text = CurrentMathAnswer.ToString();
                        }
                        break;
                    case game7:
                        if (!IsQuestionState)
                        {
                            int nr1 = 0;
                            int nr2 = 0;
                            int newMathAnswer = 0;
                            string newQuestion = "";
                            // Picks one of four operations: 1 adds and 2 subtracts terms from 1 to
                            // 999, 3 multiplies terms from 1 to 20, and 4 divides. The operation
                            // is fixed before the retry loop, so only the operands change on
                            // retries.
                            int addmuldiv = rnd.Next(1, 5);
                            do
                            {

                                if (addmuldiv == 1 || addmuldiv == 2) // add
                                {
                                    nr1 = rnd.Next(1, 1000);
                                    nr2 = rnd.Next(1, 1000);
                                    newMathAnswer = (addmuldiv == 1 ? nr1 + nr2 : nr2 - nr1);
                                    newQuestion = addmuldiv == 1 ? nr1.ToString() + " + " + nr2.ToString() : nr2.ToString() + " - " + nr1.ToString();
                                }
                                else if (addmuldiv == 3) // multiply
                                {
                                    nr1 = rnd.Next(1, 21);
                                    nr2 = rnd.Next(1, 21);

                                    newMathAnswer = nr1 * nr2;
                                    newQuestion = nr1.ToString() + " * " + nr2.ToString();
                                }
                                else if (addmuldiv == 4) // divide
                                {
                                    // Draws dividend and divisor from 2 to 256 until the divisor
                                    // is smaller and divides the dividend exactly, so every
                                    // quotient is a whole number of at least 2, e.g. 96 / 12 = 8.
                                    do
                                    {
                                        nr1 = rnd.Next(2, 257);
                                        nr2 = rnd.Next(2, 257);
                                    } while (nr2 >= nr1 || (((float)nr1 / (float)nr2) % 1) != 0);

                                    newMathAnswer = nr1 / nr2;
                                    newQuestion = nr1.ToString() + " / " + nr2.ToString();
                                }
                            } while (newMathAnswer < 0 || CurrentMathAnswer == newMathAnswer);

                            // Shown at once and kept on screen during the answer tick.
                            Question.Text = newQuestion;
                            CurrentMathAnswer = newMathAnswer;
                        }
                        IsQuestionState = !IsQuestionState;
                        if (IsQuestionState)
                        {
                            Answer.Text = "?";
                        }
                        else
                        {
                            Answer.Text = CurrentMathAnswer.ToString();
                        }
                        break;
                }
            });
        }

        private void Current_Exit(object sender, ExitEventArgs e)
        {
            MyTimer.Stop();
            MyTimer.Dispose();
        }

        /// <summary>
        /// Marks the control as running and restarts the timer with the non-arithmetic question
        /// interval; the next tick then sets the interval for whichever phase and game it shows.
        /// </summary>
        public void Start()
        {
            IsRunning = true;
            MyTimer.AutoReset = true;
            MyTimer.Interval = CurrentInterval;
            MyTimer.Start();

        }

        /// <summary>
        /// Halts the cycle and leaves the current question or answer on screen; IsQuestionState is
        /// kept, so a later Start resumes with the pending phase.
        /// </summary>
        public void Stop()
        {
            IsRunning = false;
            MyTimer.Stop();
        }

        /// <summary>
        /// Maximized, the background is opaque white, the answer box may grow to 220 and both texts
        /// use size 80; otherwise the background is white with alpha 136 of 255, the box is capped
        /// at 120 and the text is 38.
        /// </summary>
        public void SetSize(bool maximize)
        {
            BackGroundGrid.Background = maximize ? brushLarge : brushSmall;
            Answer.MaxHeight = maximize ? 220 : 120;
            Question.FontSize = Answer.FontSize = maximize ? 80 : 38;
        }

        SolidColorBrush brushSmall = new SolidColorBrush(Color.FromArgb(136, 255, 255, 255));
        SolidColorBrush brushLarge = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
        public event EventHandler ChangeSize;

        /// <summary>
        /// Pointer presses and releases have no effect; the quiz advances only on timer ticks.
        /// </summary>
        public void Release(Point p)
        {

        }

        public void Press(Point p)
        {
        }

        public void Reset()
        {

        }

        public bool DoGUIBack()
        {
            return false;
        }

        /// <summary>
        /// Keyboard input, from this method or ExternalKeysChanged, does not affect the quiz.
        /// </summary>
        public void KeyboardInput(Key key, bool isDown = true)
        {
        }

        public void ExternalKeysChanged(KeyboardKeyChangedEventArgs er)
        {
        }

        #region region LanguageHandling

        /// <summary>
        /// Nothing happens on a language change itself; GetLanguageString and GetHeader read the
        /// current language each time they run, so text already on screen stays in the old language
        /// until a tick replaces it.
        /// </summary>
        public void HandleLanguageChanged(object sender, EventArgs e)
        {

        }
        #endregion
    }

}
