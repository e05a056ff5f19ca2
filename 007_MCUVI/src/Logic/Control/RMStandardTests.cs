/*
 * Builds the built-in treadmill test protocols as BasicProfile objects. Each builder fills a list
 * of RMProfileStepStandard stages and adds per-language name and description dictionaries. Except
 * for BCTT, it sets InternalID from AvailableTests before asking ProfileManagement for the
 * favourite flag. Options are read at call time: in reverse running direction, stage speeds turn
 * negative and are limited by RM_MaxSpeedReverse_140. Several protocols also cap elevation at
 * MaxElevation or end their ramps at MaxSpeed or MinSpeed. UKK, Conconi and graded profiles are
 * cached in static fields under one shared lock, while FitKids and the Get methods build a new
 * profile on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using MCU_VI.Logic.BaseUnits;
using MCU_VI.Logic.Service;
using MCU_VI.Logic.Control.Basic;


namespace MCU_VI.Logic.Control
{
    /// <summary>
    /// Holds only static members and, being abstract, cannot be instantiated directly. Callers
    /// reach each protocol through the static properties and Get methods. The numbers in
    /// AvailableTests tie a built profile back to its protocol through InternalID.
    /// </summary>
    public abstract class RMStandardTests
    {
        /// <summary>
        /// Numbers each built-in protocol, one member per protocol, running from 300 to 313. The
        /// builders cast the member to int and store it in BasicProfile.InternalID. Members are
        /// referenced below by their exact spellings (Naugthon, for example), so renaming one means
        /// updating the matching builder. BCTT has a value here, but GetBCTT does not assign it to
        /// its profile.
        /// </summary>
        public enum AvailableTests
        {
            UKK = 300,
            Conconi = 301,
            GradedTest = 302,
            Fitkids = 303,
            Gardner = 304,
            EllestadA = 305,
            Cooper = 306,
            Naugthon = 307,
            Balke = 308,
            Bruce = 309,
            ModifiedBruce = 310,
            EllestadB=311,
            ChesterTreadmillWalkTest=312,
            BCTT=313
        }

        /// <summary>
        /// Cache for the UKK profile, created on the first read of UKKProfile; no code here sets it
        /// back to null. Later reads only replace its single step. It is read and written only
        /// inside lock(LockObject).
        /// </summary>
        private static BasicProfile MyUKKProfile = null;
        /// <summary>
        /// Cache for the Conconi profile built with default parameters. Once set, it is returned
        /// unchanged, so its stage speeds keep the running direction that was active on the first
        /// read.
        /// </summary>
        private static BasicProfile MyConconiProfileDummy = null;
        /// <summary>
        /// Cache for the graded profile built with default parameters. Its steps are generated
        /// once, but its Description dictionary is emptied and refilled on every read of
        /// GradedTestProfileDummy.
        /// </summary>
        private static BasicProfile MyGradedTestProfileDummy = null;
        /// <summary>
        /// A single monitor shared by the FitKids, UKK, Conconi and graded getters. No two of these
        /// getters build or modify their cached profiles at the same time, even when they work on
        /// different profiles.
        /// </summary>
        private static object LockObject = new object();
        /// <summary>
        /// Holds the most recently built FitKids profile. FitKidsProfil overwrites it on every read
        /// instead of testing it for null first.
        /// </summary>
        private static BasicProfile MyFitKidsProfil = null;
        /// <summary>
        /// Builds a fresh FitKids profile on every read. The profile has a 90 s warm-up, eight
        /// fixed 90 s stages, extra 15 % stages in 0.5 km/h steps up to just below MaxSpeed, and a
        /// 120 s cool-down. Because it is rebuilt each time, a changed MaxSpeed or running
        /// direction is picked up without any reset. The cost is a new profile object and a new
        /// favourite lookup per read.
        /// </summary>
        public static BasicProfile FitKidsProfil
        {
            get
            {
                // The lock is taken around the whole build because the result is stored in the
                // shared static field MyFitKidsProfil.
                lock (LockObject)
                {
                    Dictionary<string, string> aShortDescriptions = new Dictionary<string, string>();
                    Dictionary<string, string> aDescriptions = new Dictionary<string, string>();
                    ObservableCollection<BasicProfileStep> aSteps = new ObservableCollection<BasicProfileStep>();
                    // Short names exist only for "de" and "en", while the long descriptions below
                    // cover thirteen language keys.
                    aShortDescriptions.Add("de", "Fitkids");
                    aShortDescriptions.Add("en", "Fitkids");
      
                    // Keys come from the Language enum member names through ToString.
                    // Dictionary.Add throws ArgumentException on a repeated key, so each language
                    // may appear only once in this block.
                    aDescriptions.Add(DisplayOptionsManagement.Language.cn.ToString(), "Fitkids 可提高速度和坡度。目标是测量受试者可以达到的持 续时间。测试仅在运行方向为前进时可用。");
                    aDescriptions.Add(DisplayOptionsManagement.Language.da.ToString(), "Fitkids øger hastighed og stigning. Målet er at måle den varighed, en forsøgsperson kan opnå. Testen er kun tilgængelig, når løberetningen er forlæns.");
                    aDescriptions.Add(DisplayOptionsManagement.Language.en.ToString(), "Fitkids increases speed and elevation. The target is to measure the duration a proband can achieve. Test is only available while running direction is forward.");
                    aDescriptions.Add(DisplayOptionsManagement.Language.fi.ToString(), "Fitkids lisää nopeutta ja nousua. Tavoitteena on mitata tutkittavan kestoa. Testi on käytettävissä vain, kun pyörimissuunta on eteenpäin.");
                    aDescriptions.Add(DisplayOptionsManagement.Language.fr.ToString(), "Fitkids augmente la vitesse et l’élévation. L’objectif est de mesurer la durée qu’un sujet peut atteindre. Le test n’est disponible que si le sens de marche est vers l’avant.");
                    aDescriptions.Add(DisplayOptionsManagement.Language.de.ToString(), "Fitkids erhöht Geschwindigkeit und Steigung. Ziel ist es, die Dauer zu messen, die ein Proband erreichen kann. Der Test ist nur verfügbar, wenn die Laufrichtung vorwärts ist.");
                    aDescriptions.Add(DisplayOptionsManagement.Language.nl.ToString(), "Fitkids verhoogt de snelheid en helling. Het doel is om de duur te meten die een gebruiker kan bereiken. De test is alleen beschikbaar als de looprichting vooruit is.");
                    aDescriptions.Add(DisplayOptionsManagement.Language.no.ToString(), "Fitkids øker hastighet og elevasjon. Målet er å måle varigheten en testperson kan oppnå. Testen er bare tilgjengelig hvis løperetningen er forover.");
                    aDescriptions.Add(DisplayOptionsManagement.Language.sk.ToString(), "Fitkids zvyšuje rýchlosť a sklon. Cieľom je zmerať trvanie, ktoré môže subjekt dosiahnuť. Test je k dispozícii len vtedy, ak je smer chodu dopredu.");
                    aDescriptions.Add(DisplayOptionsManagement.Language.sl.ToString(), "Fitkids poveča hitrost in naklon. Cilj je izmeriti trajanje, ki ga lahko preizkuševanec doseže. Preizkus je na voljo samo, če je smer teka naprej.");
                    aDescriptions.Add(DisplayOptionsManagement.Language.sv.ToString(), "Fitkids ökar hastigheten och stigningen. Målet är att mäta den varaktighet som en testperson kan uppnå. Testet är endast tillgängligt när löpriktningen är framåt.");
                    aDescriptions.Add(DisplayOptionsManagement.Language.tr.ToString(), "Fitkids hızı ve yüksekliği artırır. Hedef ölçmektir bir probandın ulaşabileceği süre. Test yalnızca çalışırken kullanılabilir yönü ileridir.");
                    aDescriptions.Add(DisplayOptionsManagement.Language.es.ToString(), "Fitkids aumenta la velocidad y la elevación. El objetivo es medir la\r\nduración que puede alcanzar el sujeto. La prueba solo está disponible\r\nen el sentido de avance.");

                    // Warm-up stage: 90 s at 3.5 km/h on a flat belt. Every FitKids stage uses a
                    // time interval and acceleration level 2.
                    aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 90), BasicProfileStep.PhaseEnum.Warmup, false, new SpeedValue(3.5, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(2)));

                    // The first main stage keeps the warm-up speed of 3.5 km/h and lifts elevation
                    // from 0 to 1 %. Each following stage adds 0.5 km/h and 2 %. Eight main stages
                    // take the belt from 3.5 km/h at 1 % to 7.0 km/h at 15 % over 8 × 90 s = 720
                    // s.
                    aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 90), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(3.5, SpeedValue.UnitType.kmh), new ElevationValue(1), new AccelerationValue(2)));
                    aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 90), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(4.0, SpeedValue.UnitType.kmh), new ElevationValue(3), new AccelerationValue(2)));
                    aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 90), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(4.5, SpeedValue.UnitType.kmh), new ElevationValue(5), new AccelerationValue(2)));
                    aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 90), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(5.0, SpeedValue.UnitType.kmh), new ElevationValue(7), new AccelerationValue(2)));
                    aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 90), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(5.5, SpeedValue.UnitType.kmh), new ElevationValue(9), new AccelerationValue(2)));
                    aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 90), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(6.0, SpeedValue.UnitType.kmh), new ElevationValue(11), new AccelerationValue(2)));
                    aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 90), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(6.5, SpeedValue.UnitType.kmh), new ElevationValue(13), new AccelerationValue(2)));
                    // Last fixed stage. From here on, elevation stays at 15 % and only speed keeps
                    // rising in the loop below.
                    aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 90), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(7.0, SpeedValue.UnitType.kmh), new ElevationValue(15), new AccelerationValue(2)));

                    //MAX_SPEED should only be achieved via increments of 0.5 
                    for (double i = 7.500000; i < OptionsManagement.GetInstance.MaxSpeed.GetValue(SpeedValue.UnitType.kmh); i = i + 0.5)
                    {
                        // The loop adds one 90 s stage at 15 % per 0.5 km/h, starting at 7.5 km/h,
                        // while the speed stays strictly below MaxSpeed read in km/h. With
                        // MaxSpeed at 10 km/h, it adds 7.5, 8.0, 8.5, 9.0 and 9.5, which is five
                        // stages; 10.0 is not added because the test is strict. Steps of 0.5 are
                        // exact in binary floating point, so the counter does not drift. A
                        // MaxSpeed at or below 7.5 km/h adds nothing.
                        aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 90), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(i, SpeedValue.UnitType.kmh), new ElevationValue(15), new AccelerationValue(2)));
                    }
                    // Cool-down stage: 120 s at 2 km/h and 0 %. It is added after the ramp so that
                    // it always ends the profile, and in reverse direction it is negated along
                    // with the other stages.
                    aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Cooldown, false, new SpeedValue(2, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(2)));

                    // In reverse running direction, every stage, warm-up and cool-down included,
                    // is flipped to a negative speed and then limited by the
                    // RM_MaxSpeedReverse_140 option.
                    if (!OptionsManagement.GetInstance.RunningDirectionIsForward)
                    {
                        // The foreach cast holds because only RMProfileStepStandard objects were
                        // added above. Adding any other BasicProfileStep type to this list would
                        // make the loop throw InvalidCastException.
                        foreach (RMProfileStepStandard step in aSteps)
                        {
                            // Negates the step's existing SpeedValue in place through SetValue.
                            // Every stage above was given its own new SpeedValue, so each negation
                            // affects only that stage.
                            step.SpeedValue.SetValue(step.SpeedValue.Value * -1);
                            // Uses SpeedValue's < operator: after negation, a speed more negative
                            // than the option value is out of range. Example: 7.0 km/h becomes
                            // −7.0; with the option at −5.0 km/h, −7.0 < −5.0, so the stage is set
                            // to −5.0.
                            if (step.SpeedValue < OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140))
                            {
                                // Assigns Copy() of the option value, not the object
                                // GetOptionSpeedValue returned. Several blocks in this class
                                // change step speeds in place with SetValue.
                                step.SpeedValue = OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140).Copy();
                            }
                        }
                    }


                    // The SpecialProfile value Fitkids marks the profile kind, separately from the
                    // numeric InternalID set next.
                    MyFitKidsProfil = new BasicProfile(aShortDescriptions, aDescriptions, aSteps, "galnera", "2017", BasicProfile.SpecialProfile.Fitkids);
                    // InternalID is set before the favourite lookup, so GetIsFavorite sees the
                    // profile with its test number 303 already in place.
                    MyFitKidsProfil.InternalID = (int)RMStandardTests.AvailableTests.Fitkids;
                    // The favourite flag is looked up again on each rebuild, so a later read
                    // carries whatever GetIsFavorite returns at that moment.
                    MyFitKidsProfil.IsFavorite = ProfileManagement.Instance.GetIsFavorite(MyFitKidsProfil);
                }

                return MyFitKidsProfil;
            }
        }

        /// <summary>
        /// Returns the cached UKK profile: a single 2000 m stage at 0.5 km/h and 0 % elevation. The
        /// profile object and its descriptions are created once. Each later read clears and re-adds
        /// the one step, so its speed sign follows the current running direction.
        /// </summary>
        public static BasicProfile UKKProfile
        {
            get
            {
                // Shared lock: a UKK read waits while any of the other cached getters is building
                // or editing its profile.
                lock (LockObject)
                {
                    // The first read builds the whole profile; later reads take the else branch.
                    if (MyUKKProfile == null)
                    {
                        Dictionary<string, string> aShortDescriptions = new Dictionary<string, string>();
                        Dictionary<string, string> aDescriptions = new Dictionary<string, string>();
                        ObservableCollection<BasicProfileStep> aSteps = new ObservableCollection<BasicProfileStep>();
                        // Short names are given for "de" and "en" only. The descriptions below add
                        // "de" and "en" as literal keys, which equal Language.de.ToString() and
                        // Language.en.ToString(). Adding either of those through the enum as well
                        // would throw on the duplicate key.
                        aShortDescriptions.Add("de", "UKK Walk Test");
                        aShortDescriptions.Add("en", "UKK walk Test");
                        aDescriptions.Add("de", "Der UKK Test ist ein reiner Fitness Test und darf nicht für medizinische Anwendungen/Erhebungen genutzt werden. Vor dem UKK-Gehtest muss sich der Proband aufwärmen und die maximale Gehgeschwindigkeit bestimmen. Während des Tests muss der Proband 2 km lang so schnell wie möglich gehen (Herzfrequenz ca. 80% des Maximums). Der Proband darf nicht laufen. Das Laufband misst die Herzfrequenz alle 500 m (via RENRIDOR Herzfrequenzmessung). Nach Abschluss des Tests, wird der UKK Fitness Index angezeigt.");
                        aDescriptions.Add("en", "The UKK test is a pure fitness test and must not be used for any kind of medical application and /or assessment.Before performing the UKK walk test, the subject must warm up and determine the max. walking speed. During the test, the subject must walk as fast as possible for 2 km (heart rate approx. 80% of max). The subject must not run. The treadmill measures the heart rate (via renridor heart rate measurement) every 500 m. Affter performing the test, the UKK Fitness Index is displayed.");
                        aDescriptions.Add(DisplayOptionsManagement.Language.cn.ToString(), "UKK 测试是纯健康测试，不得用于任何类型的医学应用和/或评估。在执行 UKK 步行测试之前，受试者必须进行热身活动并决定好最大的速度值。测试期间，受试者必须以尽可能快的速度行走 2 km（心率约为最大值的 80%）。受试者禁止跑步。 每行走 500 米时跑台对心率进行一次测量（通过 RENRIDOR 心率测量）。 测试结束后，将显示 UKK 健身指数。");
                        aDescriptions.Add(DisplayOptionsManagement.Language.da.ToString(), "UKK-testen er en fitnesstest og må ikke anvendes til nogen form for medicinsk anvendelse og/eller vurdering. Før UKK-gangtesten udføres, skal patienten varme op, og maks. ganghastighed skal fastlægges. Under testen skal patienten gå 2 km så hurtigt som muligt (puls ca. 80 % af maks.). Patienten må ikke løbe. Løbebåndet måler pulsen (via renridor-pulsmåling) for hver 500 m. Efter udførelsen af testen vises UKK-fitnessindekset.");
                        aDescriptions.Add(DisplayOptionsManagement.Language.fi.ToString(), "UKK-testi on pelkkä kuntotesti, eikä sitä saa käyttää lääkinnällisiin tarkoituksiin tai arviointiin. Tutkittavan on ennen UKK-kävelytestin suorittamista lämmiteltävä ja määriteltävä enimmäiskävelynopeus. Hänen on käveltävä testissä 2 kilometriä mahdollisimman nopeasti (syke n. 80 % maksimista). Koehenkilö ei saa juosta. Juoksumatto mittaa sykkeen (Renridor-sykemittarilla) 500 metrin välein. UKK-kuntoindeksi näytetään testin suorittamisen jälkeen.");
                        aDescriptions.Add(DisplayOptionsManagement.Language.fr.ToString(), "Le test UKK est un test d’aptitude physique pur et ne doit pas être utilisé pour une quelconque application et/ou évaluation médicale. Avant de réaliser le test de marche UKK, le sujet doit s’échauffer et déterminer la vitesse de marche maximale. Pendant le test, le sujet doit marcher aussi vite que possible pour parcourir 2 km (fréquence cardiaque à environ 80 % du maximum). Le sujet ne doit pas courir. Le tapis de course mesure la fréquence cardiaque (via le cardiofréquencemètre Renridor) tous les 500 m. À la fin du test, l’indice de forme UKK s’affiche.");
                        aDescriptions.Add(DisplayOptionsManagement.Language.nl.ToString(), "De UKK-test is puur een conditietest en mag niet worden gebruikt voor medische toepassing en/of beoordeling. Voor het uitvoeren van de UKK-looptest moet de patiënt opwarmen en de max. loopsnelheid bepalen. Tijdens de test moet de patiënt zo snel mogelijk lopen gedurende 2 km (hartslag gem. 80% van max.). De patiënt mag niet rennen. De loopband meet de hartslag (via de renridor-hartslagmeting) om de 500 m. Nadat de test is uitgevoerd wordt de UKK Fitness Index getoond.");
                        aDescriptions.Add(DisplayOptionsManagement.Language.no.ToString(), "UKK-testen er en ren formtest og må ikke brukes til noen form for medisinsk bruk og/eller vurdering. Før en person tar UKK-gåtesten, må han/hun varme opp og fastslå maks. ganghastighet. I løpet av testen må personen gå så fort som mulig i 2 km (hjerterytme ca. 80 % av maks.). Personen må ikke løpe. Tredemøllen måler hjerterytme (via renridor hjerterytmemåling) hver 500 m. Etter at testen er gjennomført, vises UKK-formindeksen.");
                        aDescriptions.Add(DisplayOptionsManagement.Language.sk.ToString(), "Test UKK je čistý test kondície a nesmie sa používať na lekárske použitie a/alebo posúdenie. Pred absolvovaním UKK walk test sa subjekt musí rozohriať a určiť max. rýchlosť chôdze. Počas testu musí subjekt prejsť čo najrýchlejšie 2 km (srdcová frekvencia max. pribl. 80 %). Subjekt nesmie bežať. Bežecký pás meria srdcovú frekvenciu (prostredníctvom merania srdcovej frekvencie renridor) každých 500 m. Po absolvovaní testu sa zobrazí UKK Fitness Index.");
                        aDescriptions.Add(DisplayOptionsManagement.Language.sl.ToString(), "Test UKK je test, namenjen izključno preverjanju telesne pripravljenosti, in se ne sme uporabljati za medicinsko uporabo in/ali ocenjevanje. Pred izvedbo testa hoje UKK mora biti oseba ogreta, določite najv. hitrost hoje. Med preskusom mora oseba hoditi kakor hitro je mogoče, 2 km (srčni utrip pribl. 80 % najv.). Oseba naj ne teče. Tekalna steza meri srčni utrip (preko merjenja srčnega utripa renridor) vsakih 500 m. Po preskusu se prikaže UKK fitnes indeks.");
                        aDescriptions.Add(DisplayOptionsManagement.Language.sv.ToString(), "UKK-testet är ett renodlat motionstest och får inte användas för medicinska ändamål och/eller bedömningar av något slag. Innan UKK-gångtestet utförs måste användaren värma upp och fastställa max. gånghastigheten. Under testet måste användaren gå så snabbt som möjligt i 2 km (puls ca 80 % av max). Användaren får inte springa. Löpbandet mäter pulsen (via renridor-pulsmätning) varje 500 m. Efter att testet har utförts visas UKK-fitnessindex.");
                        aDescriptions.Add(DisplayOptionsManagement.Language.tr.ToString(), "UKK testi saf bir kondisyon testidir ve herhangi bir tıbbi uygulama ve/veya değerlendirme için kullanılmamalıdır. UKK yürüyüş testini gerçekleştirmeden önce denek ısınmalı ve maksimum yürüme hızını belirlemelidir. Test sırasında denek 2 km boyunca mümkün olduğunca hızlı yürümelidir (kalp atış hızı maksimumun yaklaşık %80'i). Denek koşmamalıdır. Koşu bandı her 500 metrede bir kalp atış hızını ölçer (renridor kalp atış hızı ölçümü ile). Test tamamlandıktan sonra UKK Fitness Endeksi görüntülenir.");
                        aDescriptions.Add(DisplayOptionsManagement.Language.es.ToString(), "La prueba UKK es únicamente una prueba de aptitud física y no se debe usar para ningún tipo de evaluación ni aplicación médica. Antes de realizar una prueba de marcha UKK, el sujeto debe realizar un calentamiento y determinar la velocidad de marcha máxima. Durante la prueba, el sujeto debe caminar tan rápido como le resulte posible durante 2 km (frecuencia cardíaca aprox. 80 % del máx.). El sujeto no debe correr. La cinta de correr mide la frecuencia cardíaca (mediante medición de frecuencia cardíaca Renridor) cada 500 m. Después de realizar la prueba aparece el índice de aptitud física UKK.");
                        // One stage covering a 2000 m distance interval. The speed is +0.5 or −0.5
                        // km/h according to the running direction. Unlike the other protocols,
                        // this speed is not compared with the RM_MaxSpeedReverse_140 option.
                        aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 2000), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(OptionsManagement.GetInstance.RunningDirectionIsForward ? 0.5d : -0.5d, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(2)));

                        // Built with SpecialProfile.UKK, with test number 300 assigned next.
                        MyUKKProfile = new BasicProfile(aShortDescriptions, aDescriptions, aSteps, "galnera", "2017", BasicProfile.SpecialProfile.UKK);
                        MyUKKProfile.InternalID = (int)RMStandardTests.AvailableTests.UKK;
                        // The favourite state is read only when the profile is first created; the
                        // else branch below does not refresh it.
                        MyUKKProfile.IsFavorite = ProfileManagement.Instance.GetIsFavorite(MyUKKProfile);
                    }
                    else
                    {
                        // Clearing and re-adding keeps the same profile and the same
                        // ObservableCollection. Holders of an earlier UKKProfile reference
                        // therefore see the new step, and collection observers get change
                        // notifications while a changed running direction takes effect.
                        MyUKKProfile.ProfileSteps.Clear();
                        // This step must match the one built on the first read, so a change to the
                        // UKK stage has to be made in both places.
                        MyUKKProfile.ProfileSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Distance, 2000), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(OptionsManagement.GetInstance.RunningDirectionIsForward ? 0.5d : -0.5d, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(2)));
                    }
                }
                return MyUKKProfile;
            }
        }


        /// <summary>
        /// Returns the cached Conconi profile with default settings: a start of 8.0 km/h, 200 m per
        /// stage and a 0.5 km/h increment, negated for reverse running. It is built once, so later
        /// reads return the same object even if MaxSpeed or the running direction has changed
        /// since.
        /// </summary>
        internal static BasicProfile ConconiProfileDummy
        {
            get
            {
                lock (LockObject)
                {
                    // The first read builds the profile; afterwards the cached instance is
                    // returned as it is.
                    if (MyConconiProfileDummy == null)
                    {
                        Dictionary<string, string> aShortDescriptions = new Dictionary<string, string>();
                        Dictionary<string, string> aDescriptions = new Dictionary<string, string>();
                        aShortDescriptions.Add("de", "Conconi");
                        aShortDescriptions.Add("en", "Conconi");

                        // The empty dictionary created above is replaced by the one
                        // GetConconiDescritions returns, which already has the ladder-ergometer
                        // unit edits applied.
                        aDescriptions = GetConconiDescritions();
                        BasicProfile profile;
                        // Start speed and increment both carry the direction's sign.
                        // GetConconiProfile only ramps when the increment's sign agrees with the
                        // running direction, so a positive increment in reverse would leave a
                        // single stage.
                        if (OptionsManagement.GetInstance.RunningDirectionIsForward)
                        {
                            profile = GetConconiProfile(new SpeedValue(8.0, SpeedValue.UnitType.kmh), 200, new SpeedValue(0.5, SpeedValue.UnitType.kmh));
                        }
                        else
                        {
                            profile = GetConconiProfile(new SpeedValue(-8.0, SpeedValue.UnitType.kmh), 200, new SpeedValue(-0.5, SpeedValue.UnitType.kmh));
                        }

                        // Only the steps of the temporary profile are reused. Its names,
                        // descriptions and favourite flag are dropped and recreated here with
                        // SpecialProfile.Conconi and test number 301.
                        MyConconiProfileDummy = new BasicProfile(aShortDescriptions, aDescriptions, profile.ProfileSteps, "galnera", "2017", BasicProfile.SpecialProfile.Conconi);
                        MyConconiProfileDummy.InternalID = (int)RMStandardTests.AvailableTests.Conconi;
                        MyConconiProfileDummy.IsFavorite = ProfileManagement.Instance.GetIsFavorite(MyConconiProfileDummy);
                    }
                }
                return MyConconiProfileDummy;
            }
        }

        /// <summary>
        /// Returns the cached graded profile with defaults: 8.0 km/h start, 2.0 km/h increment, 0 %
        /// elevation, acceleration 4, 180 s stages and 30 s pauses. The steps are generated once.
        /// The description texts are rebuilt on every read and adjusted for a ladder ergometer or
        /// for reverse running.
        /// </summary>
        internal static BasicProfile GradedTestProfileDummy
        {
            get
            {
                lock (LockObject)
                {
                    // Steps are generated only on the first read; the description block below runs
                    // on every read.
                    if (MyGradedTestProfileDummy == null)
                    {
                        Dictionary<string, string> aShortDescriptions = new Dictionary<string, string>();
                        Dictionary<string, string> aDescriptions = new Dictionary<string, string>();
                        // The arguments follow GetGradedProfile's order: start speed, increment,
                        // start elevation, acceleration, step length, pause length. The defaults
                        // are positive; CreateSteps negates them itself when running in reverse.
                        BasicProfile profile = GetGradedProfile(new SpeedValue(8.0, SpeedValue.UnitType.kmh), new SpeedValue(2.0, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(4), 180, 30);
                        aShortDescriptions.Add("de", "Stufentest");
                        aShortDescriptions.Add("en", "Graded test");
                        // Created with an empty description dictionary, which is filled below on
                        // this and on every later read.
                        MyGradedTestProfileDummy = new BasicProfile(aShortDescriptions, aDescriptions, profile.ProfileSteps, "galnera", "2017", BasicProfile.SpecialProfile.Graded);
                        MyGradedTestProfileDummy.InternalID = (int)RMStandardTests.AvailableTests.GradedTest;
                        MyGradedTestProfileDummy.IsFavorite = ProfileManagement.Instance.GetIsFavorite(MyGradedTestProfileDummy);
                    }

                    // Clearing first is needed for two reasons. Add would throw on keys left from
                    // a previous read. Without it, the replacements below would also be applied
                    // again to already edited text, turning −8.0 into −−8.0.
                    MyGradedTestProfileDummy.Description.Clear();
                    // Thirteen language texts listing the default parameters. The numbers in them
                    // are literals and do not follow the steps actually generated.
                    MyGradedTestProfileDummy.Description.Add(DisplayOptionsManagement.Language.cn.ToString(), "（例如，基于乳酸测量的体适能诊断）\r\n参数默认值\r\n起始速度8.0 km/h\r\n增量2.0 km/h\r\n加速度级别4\r\n步骤持续时间3:00 分钟\r\n休息时间0:30 分钟\r\n每一个参数均可调节。\r\nSTOP 必须由医生手动激活。");
                    MyGradedTestProfileDummy.Description.Add(DisplayOptionsManagement.Language.da.ToString(), "(fx til ydeevnediagnostik baseret på laktatmåling)\r\nParameter Standardværdi\r\nStarthastighed 8,0 km/t\r\nForøgelsestrin 2,0 km/t\r\nAccelerationsniveau 4\r\nSkridtlængde 3.00 min\r\nPausetid 0:30 min\r\nHvert parameter kan justeres.\r\nSTOP skal aktiveres manuelt eller af lægen.");
                    MyGradedTestProfileDummy.Description.Add(DisplayOptionsManagement.Language.en.ToString(), "e.g. for performance diagnostics based on lactate measurement)\r\nParameter Default value\r\nStarting speed 8.0 km/h\r\nIncrement 2.0 km/h\r\nAcceleration level 4\r\nStep length 3:00 min\r\nBreak time 0:30 min\r\nEach parameter is adjustable.\r\nSTOP must be activated manually by the medical doctor.");
                    MyGradedTestProfileDummy.Description.Add(DisplayOptionsManagement.Language.fi.ToString(), "(esim. laktaattimittaukseen perustuva suorituskykydiagnostiikka)\r\nParametri Oletusarvo\r\nAloitusnopeus 8,0 km/h\r\nLisäys 2,0 km/h\r\nKiihtyvyystaso 4\r\nVaiheen kesto 3:00 min\r\nTauon kesto 0:30 min\r\nKutakin parametria voi säätää.\r\nLääkärin on aktivoitava STOP (pysäytä) manuaalisesti.");
                    MyGradedTestProfileDummy.Description.Add(DisplayOptionsManagement.Language.fr.ToString(), "(p. ex. pour le diagnostic de performance en fonction de la mesure des\r\nlactates)\r\nParamètre Valeur par défaut\r\nVitesse de démarrage 8,0 km/h\r\nAugmentation 2,0 km/h\r\nNiveau d’accélération 4\r\nDurée de l’étape 3:00 min\r\nTemps de pause 00:30 min\r\nChaque paramètre est réglable.\r\nSTOP doit être activé manuellement par le médecin.");
                    MyGradedTestProfileDummy.Description.Add(DisplayOptionsManagement.Language.de.ToString(), "(z. B. für Leistungsdiagnostik mittels Laktatmessung)\r\nParameter Grundeinstellung\r\nStartgeschwindigkeit 8,0 km/h\r\nInkrement 2,0 km/h\r\nBeschleunigungsstufe 4\r\nStufendauer 3:00 min\r\nPausenzeit 0:30 min\r\nAlle Parameter einstellbar\r\nSTOP muss manuell vom Arzt betätigt werden.\r\n");
                    MyGradedTestProfileDummy.Description.Add(DisplayOptionsManagement.Language.nl.ToString(), "(Bijv. voor prestatiediagnoses gebaseerd op lactaatmetingen)\r\nParameter Standaardwaarde\r\nStartsnelheid 8,0 km/u\r\nToename 2,0 km/u\r\nVersnellingsniveau 4\r\nStaplengte 03:00 min\r\nPauzetijd 00:30 min\r\nIedere parameter kan worden aangepast.\r\nSTOP moet handmatig geactiveerd worden door de arts.");
                    MyGradedTestProfileDummy.Description.Add(DisplayOptionsManagement.Language.no.ToString(), "(f.eks. for ytelsesdiagnose basert på laktatmåling)\r\nParameter Standardverdi\r\nStarthastighet 8,0 km/t\r\nInkrement 2,0 km/t\r\nAkselerasjonsnivå 4\r\nTrinnlengde 3:00 min\r\nPausetid 0:30 min\r\nHver parameter kan justeres.\r\nSTOP må aktiveres manuelt av legen.");
                    MyGradedTestProfileDummy.Description.Add(DisplayOptionsManagement.Language.sk.ToString(), "(napr. pre diagnostiku výkonu založenú na meraní laktátu)\r\nParameter Predvolená hodnota\r\nPočiatočná rýchlosť 8,0 km/h\r\nPrírastok 2,0 km/h\r\nÚroveň zrýchlenia 4\r\nDĺžka kroku 3:00 min\r\nČas prestávky 0:30 min\r\nKaždý parameter je nastaviteľný.\r\nSTOP musí aktivovať manuálne lekár.");
                    MyGradedTestProfileDummy.Description.Add(DisplayOptionsManagement.Language.sl.ToString(), "(Na primer pri merjenju zmogljivost glede na nivo laktata v krvi)\r\nParameter Privzeta vrednost\r\nZačetna hitrost 8,0 km/h\r\nPrirastek 2,0 km/h\r\nStopnja pospeševanja 4\r\nDolžina koraka 03:00 min\r\nČas za odmor 0:30 min\r\nVsak parameter je nastavljiv.\r\nSTOP mora biti aktiviran ročno s strani zdravnika.");
                    MyGradedTestProfileDummy.Description.Add(DisplayOptionsManagement.Language.sv.ToString(), "(t.ex. för prestandadiagnostik baserat på mjölksyramätning)\r\nParameter Standardvärde\r\nStarthastighet 8,0 km/h\r\nVarvtal 2,0 km/h\r\nAccelerationsnivå 4\r\nSteglängd 03:00 min\r\nPaustid 00:30 min\r\nVarje parameter är justerbar.\r\nSTOPP måste aktiveras manuellt av läkare.");
                    MyGradedTestProfileDummy.Description.Add(DisplayOptionsManagement.Language.tr.ToString(), "örneğin laktat ölçümüne dayalı performans teşhisi için)\r\nParametre Varsayılan değer\r\nBaşlangıç hızı 8.0 km/saat\r\nArtış 2,0 km/saat\r\nHızlanma seviyesi 4\r\nAdım uzunluğu 3:00 dk\r\nMola süresi 0:30 dk\r\nHer parametre ayarlanabilir.\r\nSTOP, tıp doktoru tarafından manuel olarak etkinleştirilmelidir.");
                    MyGradedTestProfileDummy.Description.Add(DisplayOptionsManagement.Language.es.ToString(), "(P. ej. para realizar diagnósticos basados en mediciones de lactato).\r\nParámetro Valor por defecto\r\nVelocidad de inicio 8,0 km/h\r\nIncremento 2,0 km/h\r\nNivel de aceleración 4\r\nLongitud de paso 3:00 min\r\nTiempo de pausa 0:30 min\r\nTodos los parámetros son ajustables.\r\nEl médico debe activar manualmente la PARADA.");
                
                    // The ladder ergometer check comes first. When it is true, the
                    // reverse-direction edits in the else-if branch are not applied.
                    if (OptionsManagement.IsLadderErgometer)
                    {
                        // Keys are copied to an array first, so the loop does not enumerate the
                        // live key collection while the values are reassigned.
                        foreach (string aKey in MyGradedTestProfileDummy.Description.Keys.ToArray())
                        {
                            // Changes the speed unit text from "km/h" to "m/min" in every
                            // language; the numbers stay as written. The second replacement
                            // targets "200 m", the lap length that appears in the Conconi texts.
                            MyGradedTestProfileDummy.Description[aKey] = MyGradedTestProfileDummy.Description[aKey].Replace("km/h", "m/min").Replace("200 m", "10 ");
                        }
                    }
                    else if (!OptionsManagement.GetInstance.RunningDirectionIsForward)
                    {
                        foreach (string aKey in MyGradedTestProfileDummy.Description.Keys.ToArray())
                        {
                            // Prefixes a minus sign to the default start speed and increment in
                            // both decimal styles, so texts written with a point and with a comma
                            // are both covered. The Turkish text, for instance, uses "8.0" and
                            // "2,0". Other numbers, such as the 3:00 step length, are left alone.
                            MyGradedTestProfileDummy.Description[aKey] = MyGradedTestProfileDummy.Description[aKey].Replace("8.0", "-8.0").Replace("8,0", "-8,0").Replace("2.0", "-2.0").Replace("2,0", "-2,0");
                        }
                    }
                }
                return MyGradedTestProfileDummy;
            }
        }


        /// <summary>
        /// Builds a graded profile from caller-supplied parameters. Steps come from CreateSteps
        /// with numberOfSteps −1, so the ramp runs until the speed reaches MaxSpeed, or MinSpeed in
        /// reverse, with a zero-speed pause after every stage. Unlike GradedTestProfileDummy,
        /// nothing is cached. The descriptions are the default texts, without ladder-ergometer or
        /// reverse edits.
        /// </summary>
        public static BasicProfile GetGradedProfile(SpeedValue startSpeed, SpeedValue speedincrement, ElevationValue startElevation, AccelerationValue acceleration, int stepLength, int pauseLength)
        {
            // The order changes here: this method takes elevation before acceleration, while
            // CreateSteps takes acceleration before elevation. The two parameter types differ, so
            // passing them in the wrong order would not compile.
            ObservableCollection<BasicProfileStep> aSteps = CreateSteps(startSpeed, speedincrement, acceleration, startElevation, -1, stepLength, pauseLength);
            Dictionary<string, string> aShortDescriptions = new Dictionary<string, string>();
            aShortDescriptions.Add("en", "Graded Test");
            aShortDescriptions.Add("de", "Stufentest");
            Dictionary<string, string> aDescriptions = new Dictionary<string, string>();
            // The description texts quote fixed defaults (8.0 km/h, 2.0 km/h, 3:00, 0:30) whatever
            // arguments were passed in.
            aDescriptions.Add(DisplayOptionsManagement.Language.cn.ToString(), "（例如，基于乳酸测量的体适能诊断）\r\n参数默认值\r\n起始速度8.0 km/h\r\n增量2.0 km/h\r\n加速度级别4\r\n步骤持续时间3:00 分钟\r\n休息时间0:30 分钟\r\n每一个参数均可调节。\r\nSTOP 必须由医生手动激活。");
            aDescriptions.Add(DisplayOptionsManagement.Language.da.ToString(), "(fx til ydeevnediagnostik baseret på laktatmåling)\r\nParameter Standardværdi\r\nStarthastighed 8,0 km/t\r\nForøgelsestrin 2,0 km/t\r\nAccelerationsniveau 4\r\nSkridtlængde 3.00 min\r\nPausetid 0:30 min\r\nHvert parameter kan justeres.\r\nSTOP skal aktiveres manuelt eller af lægen.");
            aDescriptions.Add(DisplayOptionsManagement.Language.en.ToString(), "e.g. for performance diagnostics based on lactate measurement)\r\nParameter Default value\r\nStarting speed 8.0 km/h\r\nIncrement 2.0 km/h\r\nAcceleration level 4\r\nStep length 3:00 min\r\nBreak time 0:30 min\r\nEach parameter is adjustable.\r\nSTOP must be activated manually by the medical doctor.");
            aDescriptions.Add(DisplayOptionsManagement.Language.fi.ToString(), "(esim. laktaattimittaukseen perustuva suorituskykydiagnostiikka)\r\nParametri Oletusarvo\r\nAloitusnopeus 8,0 km/h\r\nLisäys 2,0 km/h\r\nKiihtyvyystaso 4\r\nVaiheen kesto 3:00 min\r\nTauon kesto 0:30 min\r\nKutakin parametria voi säätää.\r\nLääkärin on aktivoitava STOP (pysäytä) manuaalisesti.");
            aDescriptions.Add(DisplayOptionsManagement.Language.fr.ToString(), "(p. ex. pour le diagnostic de performance en fonction de la mesure des\r\nlactates)\r\nParamètre Valeur par défaut\r\nVitesse de démarrage 8,0 km/h\r\nAugmentation 2,0 km/h\r\nNiveau d’accélération 4\r\nDurée de l’étape 3:00 min\r\nTemps de pause 00:30 min\r\nChaque paramètre est réglable.\r\nSTOP doit être activé manuellement par le médecin.");
            aDescriptions.Add(DisplayOptionsManagement.Language.de.ToString(), "(z. B. für Leistungsdiagnostik mittels Laktatmessung)\r\nParameter Grundeinstellung\r\nStartgeschwindigkeit 8,0 km/h\r\nInkrement 2,0 km/h\r\nBeschleunigungsstufe 4\r\nStufendauer 3:00 min\r\nPausenzeit 0:30 min\r\nAlle Parameter einstellbar\r\nSTOP muss manuell vom Arzt betätigt werden.\r\n");
            aDescriptions.Add(DisplayOptionsManagement.Language.nl.ToString(), "(Bijv. voor prestatiediagnoses gebaseerd op lactaatmetingen)\r\nParameter Standaardwaarde\r\nStartsnelheid 8,0 km/u\r\nToename 2,0 km/u\r\nVersnellingsniveau 4\r\nStaplengte 03:00 min\r\nPauzetijd 00:30 min\r\nIedere parameter kan worden aangepast.\r\nSTOP moet handmatig geactiveerd worden door de arts.");
            aDescriptions.Add(DisplayOptionsManagement.Language.no.ToString(), "(f.eks. for ytelsesdiagnose basert på laktatmåling)\r\nParameter Standardverdi\r\nStarthastighet 8,0 km/t\r\nInkrement 2,0 km/t\r\nAkselerasjonsnivå 4\r\nTrinnlengde 3:00 min\r\nPausetid 0:30 min\r\nHver parameter kan justeres.\r\nSTOP må aktiveres manuelt av legen.");
            aDescriptions.Add(DisplayOptionsManagement.Language.sk.ToString(), "(napr. pre diagnostiku výkonu založenú na meraní laktátu)\r\nParameter Predvolená hodnota\r\nPočiatočná rýchlosť 8,0 km/h\r\nPrírastok 2,0 km/h\r\nÚroveň zrýchlenia 4\r\nDĺžka kroku 3:00 min\r\nČas prestávky 0:30 min\r\nKaždý parameter je nastaviteľný.\r\nSTOP musí aktivovať manuálne lekár.");
            aDescriptions.Add(DisplayOptionsManagement.Language.sl.ToString(), "(Na primer pri merjenju zmogljivost glede na nivo laktata v krvi)\r\nParameter Privzeta vrednost\r\nZačetna hitrost 8,0 km/h\r\nPrirastek 2,0 km/h\r\nStopnja pospeševanja 4\r\nDolžina koraka 03:00 min\r\nČas za odmor 0:30 min\r\nVsak parameter je nastavljiv.\r\nSTOP mora biti aktiviran ročno s strani zdravnika.");
            aDescriptions.Add(DisplayOptionsManagement.Language.sv.ToString(), "(t.ex. för prestandadiagnostik baserat på mjölksyramätning)\r\nParameter Standardvärde\r\nStarthastighet 8,0 km/h\r\nVarvtal 2,0 km/h\r\nAccelerationsnivå 4\r\nSteglängd 03:00 min\r\nPaustid 00:30 min\r\nVarje parameter är justerbar.\r\nSTOPP måste aktiveras manuellt av läkare.");
            aDescriptions.Add(DisplayOptionsManagement.Language.tr.ToString(), "örneğin laktat ölçümüne dayalı performans teşhisi için)\r\nParametre Varsayılan değer\r\nBaşlangıç hızı 8.0 km/saat\r\nArtış 2,0 km/saat\r\nHızlanma seviyesi 4\r\nAdım uzunluğu 3:00 dk\r\nMola süresi 0:30 dk\r\nHer parametre ayarlanabilir.\r\nSTOP, tıp doktoru tarafından manuel olarak etkinleştirilmelidir.");
            aDescriptions.Add(DisplayOptionsManagement.Language.es.ToString(), "(P. ej. para realizar diagnósticos basados en mediciones de lactato).\r\nParámetro Valor por defecto\r\nVelocidad de inicio 8,0 km/h\r\nIncremento 2,0 km/h\r\nNivel de aceleración 4\r\nLongitud de paso 3:00 min\r\nTiempo de pausa 0:30 min\r\nTodos los parámetros son ajustables.\r\nEl médico debe activar manualmente la PARADA.");

            BasicProfile profile = new BasicProfile(aShortDescriptions, aDescriptions, aSteps, "galnera", "2017", BasicProfile.SpecialProfile.Graded);
            profile.InternalID = (int)RMStandardTests.AvailableTests.GradedTest;
            // As in the other builders, InternalID (302) is set first, and the favourite lookup
            // then runs on the newly built object for each call.
            profile.IsFavorite = ProfileManagement.Instance.GetIsFavorite(profile);

            return profile;
        }

        /// <summary>
        /// Builds the Gardner protocol: a zero-length warm-up entry at 3.2 km/h, then ten 120 s
        /// stages at a constant 3.2 km/h with elevation rising 2 % per stage from 0 to 18 %, then a
        /// final 1800 s stage holding 18 %. Elevations here are not checked against MaxElevation,
        /// unlike in the Cooper, Balke and Bruce builders.
        /// </summary>
        public static BasicProfile GetGardnerProfile()
        {
            ObservableCollection<BasicProfileStep> aSteps = new ObservableCollection<BasicProfileStep>();
            // The warm-up interval is a time of 0 s. Its speed, elevation and acceleration match
            // the first main stage, so entering the main phase changes no belt setting.
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 0), BasicProfileStep.PhaseEnum.Warmup, false, new SpeedValue(3.2, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(2)));
            // Only this first main stage passes true as the third constructor argument; every
            // other step built in this class passes false.
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, true, new SpeedValue(3.2, SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(2)));
            // From here, each stage adds 2 % (2, 4, … 18). The 18 % stage starts after nine 120 s
            // stages, at 1080 s into the main phase.
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(3.2, SpeedValue.UnitType.kmh), new ElevationValue(2), new AccelerationValue(2)));
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(3.2, SpeedValue.UnitType.kmh), new ElevationValue(4), new AccelerationValue(2)));
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(3.2, SpeedValue.UnitType.kmh), new ElevationValue(6), new AccelerationValue(2)));
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(3.2, SpeedValue.UnitType.kmh), new ElevationValue(8), new AccelerationValue(2)));
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(3.2, SpeedValue.UnitType.kmh), new ElevationValue(10), new AccelerationValue(2)));
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(3.2, SpeedValue.UnitType.kmh), new ElevationValue(12), new AccelerationValue(2)));
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(3.2, SpeedValue.UnitType.kmh), new ElevationValue(14), new AccelerationValue(2)));
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(3.2, SpeedValue.UnitType.kmh), new ElevationValue(16), new AccelerationValue(2)));
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(3.2, SpeedValue.UnitType.kmh), new ElevationValue(18), new AccelerationValue(2)));
            // The final stage holds 18 % at 3.2 km/h for 1800 s. Run to the end, the main phase
            // totals 10 × 120 s + 1800 s = 3000 s, or 50 minutes.
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 1800), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(3.2, SpeedValue.UnitType.kmh), new ElevationValue(18), new AccelerationValue(2)));

            // Reverse: 3.2 km/h becomes −3.2 km/h in every stage. Since all stages share this
            // speed, an RM_MaxSpeedReverse_140 value closer to zero than −3.2 km/h replaces the
            // speed of every stage.
            if (!OptionsManagement.GetInstance.RunningDirectionIsForward)
            {
                foreach (RMProfileStepStandard step in aSteps)
                {
                    step.SpeedValue.SetValue(step.SpeedValue.Value * -1);
                    if (step.SpeedValue < OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140))
                    {
                        step.SpeedValue = OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140).Copy();
                    }
                }
            }
            // English and German short names only; the long descriptions cover thirteen languages.
            Dictionary<string, string> aShortDescriptions = new Dictionary<string, string>();
            aShortDescriptions.Add("en", "Gardner test");
            aShortDescriptions.Add("de", "Gardner Test");
            Dictionary<string, string> aDescriptions = new Dictionary<string, string>();
            aDescriptions.Add(DisplayOptionsManagement.Language.cn.ToString(), "Gardner 测试协议用于评估伴随有间歇性跛行 的外周动脉疾病患者的最大步行距离。 测试必须在医生的持续监督下进行。 受试者首先站在跑台侧面的踏板上而非跑带上。 启动测试数据图表，皮带速度达到 3.2 km/h。 当受试者站在跑带上时，医生按下 START 键。再 次按下 START 键，显示将重置为零。");
            aDescriptions.Add(DisplayOptionsManagement.Language.da.ToString(), "Gardner-testprotokollen bruges til at evaluere den maksimale gangstrækning for personer med perifere arterielle sygdomme med intermitterende claudikation. Testen skal udføres under konstant tilsyn af en læge. Personen står først på løbebåndets sidebrædder, mens maskinen kører, og ikke på selve båndet. Start testprofil og båndhastigheder op til 3,2 km/t. Idet personen træder op på båndet, der kører, trykker lægen på START-tasten igen. Ved at trykke på STARTtasten endnu en gang, vil skærmen blive nulstillet til nul.");
            aDescriptions.Add(DisplayOptionsManagement.Language.en.ToString(), "The Gardner test protocol serves to evaluate the maximum walking distance of peripheral arterial disease subjects with intermittent claudication. The test is to be performed under constant supervision of a medical doctor. The subject first stands on the side footboards of the running machine and not on the belt. Start test profile and the belt speeds up to 3.2 km/h. As the subject steps onto the running belt, the doctor presses the START key again. By pressing the START key the second time, the displays will be reset to zero.");
            aDescriptions.Add(DisplayOptionsManagement.Language.fi.ToString(), "Gardner-testiprotokollan avulla voidaan arvioida toisinaan ontuvien, ääreisvaltimosairauksista kärsivien tutkittavien enimmäiskävelymatka. Testi on tehtävä lääkärin jatkuvan valvonnan alla. Tutkittava seisoo ensin juoksumaton reunalla olevilla jalkakiskoilla, ei hihnalla. Testiprofiili käynnistetään, ja hihna kiihtyy nopeuteen 3,2 km/h. Kun tutkittava astuu juoksuhihnalle, lääkäri painaa START-painiketta uudelleen. START-painikkeen painaminen toisen kerran nollaa näytöt.");
            aDescriptions.Add(DisplayOptionsManagement.Language.fr.ToString(), "Le protocole de test Gardner sert à évaluer la distance de marche maximale des sujets souffrant d’une maladie artérielle périphérique avec une claudication intermittente. Le test doit être réalisé sous la surveillance constante d’un médecin. Le sujet commence par se placer sur les marchepieds latéraux du tapis de course et non sur la bande de roulement. Le profil de test démarre et la bande accélère jusqu’à 3,2 km/h. Lorsque le sujet monte sur la bande de roulement, le médecin appuie de nouveau sur le bouton START. En appuyant une seconde fois sur le bouton START, les écrans se remettent à zéro.");
            aDescriptions.Add(DisplayOptionsManagement.Language.de.ToString(), "Das Gardner-Test-Protokoll dient zur Ermittlung der maximalen Gehstrecke bei Probanden mit peripherer arterieller Verschlusskrankheit. Der Test darf nur unter ununterbrochener Beobachtung durch einen Arzt durchgeführt werden. Der Proband steht zunächst auf den Seitenplattformen und nicht auf dem Laufgurt. Test starten, der Laufgurt beschleunigt auf 3,2 km/h. Sobald der Proband auf den Laufgurt steigt, erneut „Start“ drücken. Hierdurch wird die Anzeige auf „0“ zurückgesetzt.");
            aDescriptions.Add(DisplayOptionsManagement.Language.nl.ToString(), "Het Gardner-testprotocol bepaalt de maximale loopafstand van gebruikers met perifere arteriële aandoeningen met geblokkeerde slagaders. De test moet worden uitgevoerd onder constante supervisie van een arts. De gebruiker staat eerst op de voetsteunen op de zijkant van de loopband en niet op de band. Start testprofiel en de band versnelt tot 3,2 km/u. Zodra de gebruiker op de loopband stapt, drukt de arts opnieuw op de STARTtoets. Door nog een keer op de START-toets te drukken zullen de schermen op nul teruggezet worden.");
            aDescriptions.Add(DisplayOptionsManagement.Language.no.ToString(), "Gardner testprotokoll brukes til å evaluere maks. gangavstand for personer med perifer arteriesykdom og intermitterende kramper. Testen skal utføres under konstant tilsyn av en lege. Personen står først på sidebrettene og ikke på løpebeltet. Start testprofil og beltehastigheter opptil 3,2 km/t. Når personen trår inn på løpebeltet, trykker legen på START igjen. Ved å trykke på START-tasten for andre gang, nullstilles displayene.");
            aDescriptions.Add(DisplayOptionsManagement.Language.sk.ToString(), "Gardner test protocol slúži na vyhodnotenie maximálnej pešej vzdialenosti u pacientov s ochorením periférnych artérií s prerušovanou klaudikáciou. Test sa musí vykonávať pod neustálym dohľadom lekára. Subjekt najprv stojí na bočných stúpadlách bežeckého stroja, nie na páse. Spustite testovací profil a pás sa zrýchli na 3,2 km/h. Keď subjekt prekročí na bežiaci pás, lekár znovu stlačí tlačidlo START. Druhým stlačením tlačidla START sa displeje vynulujú.");
            aDescriptions.Add(DisplayOptionsManagement.Language.sl.ToString(), "Protokol testa Gardner služi za oceno maksimalne prehojene razdalje oseb s periferno arterijsko boleznijo z občasnim šepanjem. Test se mora izvajati ob stalni prisotnosti zdravnika. Oseba najprej stopi na stranski stopnici zagnane naprave in ne na trak. Začnite testni profil in trak pospeši na 3,2 km/h. Ko oseba stopi na tekalni trak, zdravnik ponovno pritisne tipko START. Z drugim pritiskom tipke START se zasloni ponastavijo na nič.");
            aDescriptions.Add(DisplayOptionsManagement.Language.sv.ToString(), "Gardner-testprotokollet är till för att utvärdera max gångsträcka för användare med arteriella sjukdomar med perifer cirkulationsinsufficiens. Testet ska utföras under konstant övervakning av läkare. Användaren står först på fotbrädorna på sidorna om löpbandet och inte på själva bandet. Starta testprofil och löpbandets hastighet går upp till 3,2 km/h. När användaren kliver på bandet trycker läkaren på START-knappen igen. Genom att trycka på START knappen en gång till återställs displayen till noll.");
            aDescriptions.Add(DisplayOptionsManagement.Language.tr.ToString(), "Gardner test protokolü, aşağıdaki hususların değerlendirilmesine hizmet etmektedir periferik arteriyel maksimum yürüme mesafesi aralıklı topallaması olan hastalıklı bireyler. Test sürekli gözetim altında yapılmalıdır bir tıp doktorunun. Özne ilk olarak koltuğun yan ayakucunda durur. çalışan makine ve bant üzerinde değil. Test profilini başlat ve kayış hızı 3,2 km/saate kadar çıkmaktadır. Konu olarak koşu bandına adım attığında, doktor BAŞLAT tuşuna tekrar basın. BAŞLAT tuşuna basıldığında ikinci kez, göstergeler sıfırlanacaktır.");
            aDescriptions.Add(DisplayOptionsManagement.Language.es.ToString(), "El protocolo del test de Gardner sirve para evaluar la distancia de marcha máxima de sujetos con enfermedad arterial periférica con claudicación intermitente. La prueba se debe realizar bajo la supervisión constante de un médico. En primer lugar, el sujeto se sitúa sobre los estribos del equipo y no sobre la cinta. Al iniciar el perfil de prueba, la cinta acelera hasta alcanzar los 3,2 km/h. Cuando el sujeto pisa la cinta de correr, el médico vuelve a pulsar la tecla de INICIO. Al pulsar la tecla de INICIO por segunda vez, las pantallas se restablecen a cero.");

            // SpecialProfile.Gardner, together with test number 304 set next, identifies the
            // protocol.
            BasicProfile profile = new BasicProfile(aShortDescriptions, aDescriptions, aSteps, "galnera", "2017", BasicProfile.SpecialProfile.Gardner);
            profile.InternalID = (int)RMStandardTests.AvailableTests.Gardner;
            profile.IsFavorite = ProfileManagement.Instance.GetIsFavorite(profile);
            return profile;
        }

        /// <summary>
        /// Generates a graded ramp of work stages, each followed by a pause at 0 speed, with the
        /// given durations in seconds. A numberOfSteps of −1 means open-ended: the count becomes
        /// 999, and the loop ends once the next speed reaches MaxSpeed forward or MinSpeed in
        /// reverse, so that speed is not added. Example going forward with an 8 km/h start, a 2
        /// km/h increment and MaxSpeed 20 km/h: work stages at 8, 10, 12, 14, 16 and 18 km/h,
        /// twelve entries in all.
        /// </summary>
        private static ObservableCollection<BasicProfileStep> CreateSteps(SpeedValue startSpeed, SpeedValue speedincrement, AccelerationValue acceleration, ElevationValue startElevation, int numberOfSteps, int stepLength, int pauseLength)
        {
            ObservableCollection<BasicProfileStep> aSteps = new ObservableCollection<BasicProfileStep>();
            // Speeds are accumulated in m/s as a plain double, and each stage gets a new
            // SpeedValue created from the running value.
            double speed = startSpeed.GetValue(SpeedValue.UnitType.ms);
            if (numberOfSteps == -1)
            {
                // The speed checks below are tied to the value 999, so passing 999 explicitly
                // behaves the same as passing −1.
                numberOfSteps = 999;
            }

            // Each pass appends two entries, a work stage and then a pause, so the list always has
            // an even length when it is returned.
            for (int i = 0; i < numberOfSteps; i++)
            {
                // Only the very first work stage carries an elevation, a copy of startElevation;
                // later stages and all pauses pass null. Each stage is given acceleration.Copy()
                // rather than the argument object itself.
                RMProfileStepStandard step = new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, stepLength), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(speed, SpeedValue.UnitType.ms), ((aSteps.Count == 0) ? startElevation.Copy() : null), acceleration.Copy());
                aSteps.Add(step);

                // Pause entry: speed 0 for pauseLength seconds in the Main phase, with no
                // elevation. A pauseLength of 0 still adds the entry.
                RMProfileStepStandard stop = new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, pauseLength), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(0, SpeedValue.UnitType.ms), null, acceleration.Copy());
                aSteps.Add(stop);

                // The increment is added after both entries are appended, so the checks below test
                // the speed of the next stage, not of the stage just added.
                speed += speedincrement.GetValue(SpeedValue.UnitType.ms);


                // The running direction is read from OptionsManagement on every pass.
                if (OptionsManagement.GetInstance.RunningDirectionIsForward)
                {
                    // Open-ended stop: both speeds are rounded to one decimal in m/s before they
                    // are compared. Example: with MaxSpeed 20.1 km/h (5.583 m/s, rounded to 5.6)
                    // and a next speed of 20 km/h (5.556 m/s, also 5.6), the method returns, and
                    // 20 km/h is not added even though it is below MaxSpeed. Returning here also
                    // skips the reverse pass, which only applies in reverse direction.
                    if ((numberOfSteps == 999) && (Math.Round(speed,1) >= Math.Round(OptionsManagement.GetInstance.MaxSpeed.GetValue(SpeedValue.UnitType.ms),1)))
                    {
                        return aSteps;
                    }
                    // Clamps to MaxSpeed. In the open-ended case, any speed above MaxSpeed has
                    // already caused a return above, so this line only changes the speed when a
                    // fixed step count is passed.
                    if (speed > OptionsManagement.GetInstance.MaxSpeed.GetValue(SpeedValue.UnitType.ms))
                    {
                        speed = OptionsManagement.GetInstance.MaxSpeed.GetValue(SpeedValue.UnitType.ms);
                    }
                }
                else
                {
                    // Same rule as the forward branch, with MinSpeed as the bound and the
                    // comparisons turned round. The speed is compared as a negative value whatever
                    // sign it was passed with, and the loop is left with break so that the reverse
                    // pass below still runs.
                    if ((numberOfSteps == 999) && (Math.Round(-Math.Abs(speed),1) <= Math.Round(OptionsManagement.GetInstance.MinSpeed.GetValue(SpeedValue.UnitType.ms),1)))
                    {
                        break;
                    }
                    // Clamp for fixed step counts: when the next speed, taken as negative, lies
                    // beyond MinSpeed, it is set to MinSpeed's magnitude with the sign it already
                    // had. A positive ramp therefore stays positive until the pass below negates
                    // it.
                    if (-Math.Abs(speed) < OptionsManagement.GetInstance.MinSpeed.GetValue(SpeedValue.UnitType.ms))
                    {
                        speed = Math.Sign(speed) * Math.Abs(OptionsManagement.GetInstance.MinSpeed.GetValue(SpeedValue.UnitType.ms));
                    }
                }
            }

            // Reverse pass: flips positive speeds to negative, then limits each stage by
            // RM_MaxSpeedReverse_140. Pauses at 0 are not positive and stay at 0. Speeds that are
            // already negative are left as they are, so callers may pass either sign.
            if (!OptionsManagement.GetInstance.RunningDirectionIsForward)
            {
                foreach (RMProfileStepStandard step in aSteps)
                {
                    // Only positive values are negated. Negating every value, as the other
                    // builders do, would turn a negative start speed positive again.
                    if (step.SpeedValue.Value > 0)
                    {
                        step.SpeedValue.SetValue(step.SpeedValue.Value * -1);
                    }
                    // The same limit as elsewhere: with a negative option value of −6 km/h, a −9
                    // km/h stage becomes −6 km/h, while a pause at 0 is not below it and is kept.
                    if (step.SpeedValue < OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140))
                    {
                        step.SpeedValue = OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140).Copy();
                    }
                }
            }
            // Reached when the loop ends by count or by break; the forward open-ended case returns
            // from inside the loop instead.
            return aSteps;
        }

        /// <summary>
        /// Builds the Cooper protocol from 60 s stages at acceleration level 4. It starts at 5.3
        /// km/h with elevation 0, then 2, then 3 to 25 % in 1 % steps capped at MaxElevation.
        /// Elevation then holds while speed rises 0.32 km/h per stage up to the speed limit, and a
        /// stage at MaxSpeed's magnitude may close the ramp. In reverse, all speeds are negated and
        /// limited by RM_MaxSpeedReverse_140.
        /// </summary>
        public static BasicProfile GetCooperProtocol()
        {
            // Despite its name, this local holds the maximum elevation in percent, read from
            // MaxElevation, and it is used only to cap elevations.
            double MaxSpeed = OptionsManagement.GetInstance.MaxElevation.GetValue(ElevationValue.ElevationUnitEnum.Percent);

            ObservableCollection<BasicProfileStep> aSteps = new ObservableCollection<BasicProfileStep>();

            // A single 60 s IntervalType instance is passed to every stage this method creates.
            IntervalType interval = new IntervalType(IntervalType.TypeEnum.Time, 60);

            // The first two stages run at 5.3 km/h with 0 % and then 2 %. These two elevations are
            // not capped, unlike the stages from 3 % on.
            BasicProfileStep aStep = new RMProfileStepStandard(interval, BasicProfileStep.PhaseEnum.Main, false, new SpeedValue((float)(5.3), SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(4));
            aSteps.Add(aStep);
            aStep = new RMProfileStepStandard(interval, BasicProfileStep.PhaseEnum.Main, false, new SpeedValue((float)(5.3), SpeedValue.UnitType.kmh), new ElevationValue(2), new AccelerationValue(4));
            aSteps.Add(aStep);
            // i runs from 3 to 25, adding 23 stages at i %, and any value above MaxElevation is
            // replaced by MaxElevation. With MaxElevation at 15 %, stages for 3 to 15 use their
            // own value and the remaining ten stay at 15 %.
            for (int i = 3; i < 26; i++)
            {
                aStep = new RMProfileStepStandard(interval, BasicProfileStep.PhaseEnum.Main, false, new SpeedValue((float)(5.3), SpeedValue.UnitType.kmh), (((double)(i) > MaxSpeed) ? new ElevationValue(MaxSpeed) : new ElevationValue((float)i)), new AccelerationValue(4));
                aSteps.Add(aStep);
            }
            // Ramp start. 0.32 km/h is converted to m/s as 0.32 / 3.6 (about 0.0889) and cast to
            // float in each use.
            SpeedValue speed = new SpeedValue((float)(5.3), SpeedValue.UnitType.kmh);
            while ((speed.GetValue(SpeedValue.UnitType.ms) + (float)(0.32 / 3.6)) <= Math.Abs(OptionsManagement.GetInstance.RunningDirectionIsForward ? OptionsManagement.GetInstance.MaxSpeed.GetValue(SpeedValue.UnitType.ms) : OptionsManagement.GetInstance.MinSpeed.GetValue(SpeedValue.UnitType.ms))) 
            {
                // The loop condition adds one increment ahead, so it stops before passing the
                // limit: MaxSpeed going forward, or the magnitude of MinSpeed in reverse. Example
                // with a 20 km/h limit: (20 − 5.3) / 0.32 ≈ 45.9, so 45 stages are added, the last
                // at 5.3 + 45 × 0.32 = 19.7 km/h.
                speed = new SpeedValue((speed.GetValue(SpeedValue.UnitType.ms) + (float)(0.32 / 3.6)), SpeedValue.UnitType.ms);
                // Each ramp stage holds the new SpeedValue created just above. Its elevation is
                // MaxElevation when that is below 25 %, and 25 % otherwise.
                aStep = new RMProfileStepStandard(interval, BasicProfileStep.PhaseEnum.Main, false, speed, (MaxSpeed < (double)(25)) ? new ElevationValue(MaxSpeed) : new ElevationValue(25), new AccelerationValue(4));
                aSteps.Add(aStep);
            }
            // When this check holds, one more stage at the magnitude of the configured MaxSpeed is
            // appended, so the ramp ends at MaxSpeed rather than at the last 0.32 km/h step. In
            // the 20 km/h example, this adds a 20 km/h stage after the 19.7 km/h one.
            if (speed.GetValue(SpeedValue.UnitType.ms) / 3.6f <= OptionsManagement.GetInstance.MaxSpeed.GetValue(SpeedValue.UnitType.ms)) //if the last addition did not pass the limit
            {
                // MaxSpeed is copied and made positive with Math.Abs, so this stage is positive
                // like the others until the reverse pass negates them all.
                speed = OptionsManagement.GetInstance.MaxSpeed.Copy();
                speed.SetValue(Math.Abs(speed.Value));
                aStep = new RMProfileStepStandard(interval, BasicProfileStep.PhaseEnum.Main, false, speed, (MaxSpeed < (double)(25)) ? new ElevationValue(MaxSpeed) : new ElevationValue(25), new AccelerationValue(4));
                aSteps.Add(aStep);
            }

            // Reverse pass: every stage, including the appended MaxSpeed stage, is negated and
            // then limited by RM_MaxSpeedReverse_140.
            if (!OptionsManagement.GetInstance.RunningDirectionIsForward)
            {
                foreach (RMProfileStepStandard step in aSteps)
                {
                    step.SpeedValue.SetValue(step.SpeedValue.Value * -1);
                    if (step.SpeedValue < OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140))
                    {
                        step.SpeedValue = OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140).Copy();
                    }
                }
            }
            Dictionary<string, string> aShortDescriptions = new Dictionary<string, string>();
            aShortDescriptions.Add("en", "Cooper");
            aShortDescriptions.Add("de", "Cooper");
            Dictionary<string, string> aDescriptions = new Dictionary<string, string>();
            // The texts describe the schedule the steps follow: 5.3 km/h at 0 %, 2 % after one
            // minute, then +1 % per minute up to 25 %, then +0.32 km/h per minute. They do not
            // mention the MaxElevation cap applied above.
            aDescriptions.Add(DisplayOptionsManagement.Language.cn.ToString(), "例如应用于 ECG 压力测试\r\n\r\n❚ 以 5.3 km/h 的速度和 0% 的坡度启动\r\n❚ 一分钟后坡度提高 2 %\r\n❚ 再过一分钟后，坡度每分钟提高 1%\r\n❚ 坡度提高 25% 后将保持不变，速度每分钟提高 0.32 km/h\r\nSTOP 必须由医生手动激活。");
            aDescriptions.Add(DisplayOptionsManagement.Language.da.ToString(), "fx til EKG-stresstest\r\n❚ Start med 5,3 km/t og 0 % stigning\r\n❚ Efter 1 minut øges stigningen til 2 %\r\n❚ Efter endnu et minut øges stigningen med 1 % hvert minut\r\n❚ Når stigningen er 25 %, forbliver stigningen konstant, og hastigheden\r\nøges med 0,32 km/t hvert minut\r\nSTOP skal aktiveres manuelt eller af lægen.");
            aDescriptions.Add(DisplayOptionsManagement.Language.en.ToString(), "e.g. for ECG stress test\r\n❚ Start at 5.3 km/h and 0% elevation\r\n❚ After 1 minute elevation increases to 2 %\r\n❚ After another minute, the elevation is increased by 1% every minute\r\n❚ When elevation is 25 % elevation stays constant and the speed is\r\nincreased by 0.32 km/h every minute\r\nSTOP must be activated manually by the medical doctor.");
            aDescriptions.Add(DisplayOptionsManagement.Language.fi.ToString(), "esim. EKG-stressitesti\r\n❚ Aloita nopeudella 5,3 km/h ja nousulla 0 %\r\n❚ Nousu kasvaa 2 %:iin 1 minuutin jälkeen\r\n❚ Toisen minuutin jälkeen nousu kasvaa 1 %-yksikön minuutin välein\r\n❚ Kun nousu on 25 %, se pysyy vakiona ja nopeus kasvaa 0,32 km/h\r\nminuutin välein\r\nLääkärin on aktivoitava STOP (pysäytä) manuaalisesti.");
            aDescriptions.Add(DisplayOptionsManagement.Language.fr.ToString(), "p. ex. pour un test d'effort ECG\r\n❚ Commencez à 5,3 km/h et avec une élévation de 0 %\r\n❚ Après 1 minute, l’élévation augmente à 2 %\r\n❚ Après une autre minute, l’élévation augmente de 1 % toutes les\r\nminutes\r\n❚ Lorsque l’élévation atteint 25 %, elle reste constante et la vitesse\r\naugmente de 0,32 km/h toutes les minutes\r\nSTOP doit être activé manuellement par le médecin.");
            aDescriptions.Add(DisplayOptionsManagement.Language.de.ToString(), "z. B. für EKG-Belastungstest\r\n❚ Startet mit 5,3 km/h und 0% Steigung\r\n❚ Nach 1 min erhöht sich die Steigung auf 2%\r\n❚ Nach einer weiteren Minute erhöht sich die Steigung um 1%/min\r\n❚ Sobald die Steigung 25% erreicht hat, erhöht sich die Geschwindigkeit\r\num 0,32 km/h/min\r\nSTOP muss manuell vom Arzt betätigt werden.");
            aDescriptions.Add(DisplayOptionsManagement.Language.nl.ToString(), "Bijv. voor ECG-inspanningstest\r\n❚ Start met een snelheid van 5,3 km/u en een helling van 0%\r\n❚ Na 1 minuut neemt de helling toe tot 2%\r\n❚ Na nog een minuut neemt de helling iedere minuut met 1% toe\r\n❚ Als de helling 25% is, blijft deze constant en neemt de snelheid elke\r\nminuut toe met 0,32 km/u.\r\nSTOP moet handmatig geactiveerd worden door de arts.");
            aDescriptions.Add(DisplayOptionsManagement.Language.no.ToString(), "f.eks. for EKG-stresstest\r\n❚ Start på 5,3 km/t og 0 % elevasjon\r\n❚ Etter 1 minutt øker elevasjonen til 2 %\r\n❚ Etter enda et minutt øker elevasjonen med 1 % hvert minutt\r\n❚ Når elevasjonen er 25 %, holdes elevasjonen konstant og hastigheten\r\nøkes med 0,32 km/t hvert minutt\r\nSTOP må aktiveres manuelt av legen.");
            aDescriptions.Add(DisplayOptionsManagement.Language.sk.ToString(), "napr. pre záťažový EKG test\r\n❚ Začnite pri 5,3 km/h a 0 % sklone\r\n❚ Po 1 minúte sa sklon zvýši na 2 %\r\n❚ Po ďalšej minúte sa sklon zvyšuje o 1 % každú minútu\r\n❚ Keď je sklon 25 %, sklon zostane konštantný a rýchlosť sa zvyšuje o 0,32\r\nkm/h každú minútu\r\nSTOP musí aktivovať manuálne lekár.");
            aDescriptions.Add(DisplayOptionsManagement.Language.sl.ToString(), "npr. za obremenitveni test EKG\r\n❚ Začnite pri 5,3 km/h in 0-% naklonom\r\n❚ Po 1 minuti povečajte naklon na 2 %\r\n❚ Po drugi minuti, naklon povečajte za 1 % vsako minuto\r\n❚ Ko naklon doseže vrednost 25 %, ta ostane enak in hitrost se zviša za\r\n0,32 km/h vsako minuto\r\nSTOP mora biti aktiviran ročno s strani zdravnika.");
            aDescriptions.Add(DisplayOptionsManagement.Language.sv.ToString(), "t.ex. för EKG-belastningstest\r\n❚ Starta på 5,3 km/h och 0 % stigning\r\n❚ Efter 1 minut ökar stigningen till 2 %\r\n❚ Efter ytterligare en minut ökar stigningen med 1 % för varje minut\r\n❚ När stigningen är 25 % förblir den konstant och hastigheten ökar med\r\n0,32 km/h varje minut\r\nSTOPP måste aktiveras manuellt av läkare.");
            aDescriptions.Add(DisplayOptionsManagement.Language.tr.ToString(), "örneğin EKG stres testi için\r\n❚ 5,3 km/sa hızla ve %0 yükseklikte başlayın\r\n❚ 1 dakika sonra yükselme %2'ye çıkar\r\nBir dakika sonra, yükseklik her dakika %1 artırılır\r\n❚ Yükseklik %25 olduğunda yükseklik sabit kalır ve hız\r\nher dakika 0,32 km/saat arttı\r\nSTOP, tıp doktoru tarafından manuel olarak etkinleştirilmelidir.");
            aDescriptions.Add(DisplayOptionsManagement.Language.es.ToString(), "P. ej., para la prueba de esfuerzo ECG\r\n❚ Inicio a 5,3 km/h y elevación del 0 %\r\n❚ Tras un minuto, la elevación aumenta al 2 %\r\n❚ Tras otro minuto, la elevación aumenta en un 1 % cada minuto\r\n❚ Cuando la elevación es del 25 %, se mantiene constante y la velocidad\r\naumenta en 0,32 km/h cada minuto.\r\nEl médico debe activar manualmente la PARADA.");

            BasicProfile profile = new BasicProfile(aShortDescriptions, aDescriptions, aSteps, "galnera", "2017", BasicProfile.SpecialProfile.Cooper);
            profile.InternalID = (int)RMStandardTests.AvailableTests.Cooper;
            // InternalID (306) is assigned before GetIsFavorite is called on the new profile.
            profile.IsFavorite = ProfileManagement.Instance.GetIsFavorite(profile);
            return profile;
        }

        /// <summary>
        /// Returns a new dictionary on each call, holding the one-line stress-test note in thirteen
        /// languages. The Naughton, Ellestad, Balke and Bruce builders use it as their full
        /// description. Because each call returns a fresh instance, profiles never share a
        /// description dictionary, and editing one profile's texts with Clear and Add cannot change
        /// another's.
        /// </summary>
        private static Dictionary<string, string> GetEKGShorts()
        {
            return new Dictionary<string, string> {
                {  DisplayOptionsManagement.Language.cn.ToString(), "例如应用于 ECG 压力测试" },
                {  DisplayOptionsManagement.Language.da.ToString(),"fx til EKG-stresstest"},
                { DisplayOptionsManagement.Language.en.ToString(), "e.g. for ECG stress test" },
                {  DisplayOptionsManagement.Language.fi.ToString(),"esim. EKG-stressitesti"},
                {  DisplayOptionsManagement.Language.fr.ToString(),"p. ex. pour un test d'effort ECG"},
                { DisplayOptionsManagement.Language.de.ToString(),"z. B. für EKG-Stresstest"},
                {  DisplayOptionsManagement.Language.nl.ToString(),"Bijv. voor ECG-inspanningstest"},
                {  DisplayOptionsManagement.Language.no.ToString(),"f.eks. for EKG-stresstest"},
                {  DisplayOptionsManagement.Language.sk.ToString(),"napr. pre záťažový EKG test"},
                {  DisplayOptionsManagement.Language.sl.ToString(),"npr. za obremenitveni test EKG"},
                {  DisplayOptionsManagement.Language.sv.ToString(), "t.ex. för EKG-belastningstest"},
                {  DisplayOptionsManagement.Language.tr.ToString(), "örneğin EKG stres testi için"},
                {  DisplayOptionsManagement.Language.es.ToString(), "P. ej., para la prueba de esfuerzo ECG"}
            };
        }

        /// <summary>
        /// Builds the Naughton protocol: six 180 s stages at a constant 3.0 km/h, with elevation
        /// rising 3.5 % per stage from 0 to 17.5 %, 18 minutes in total. No elevation is capped by
        /// MaxElevation.
        /// </summary>
        public static BasicProfile GetNaughtonProtocol()
        {
            ObservableCollection<BasicProfileStep> aSteps = new ObservableCollection<BasicProfileStep>();

            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue((float)(3.0), SpeedValue.UnitType.kmh), new ElevationValue(0), new AccelerationValue(2)));
            // The elevations are the stage index times 3.5: 0, 3.5, 7, 10.5, 14 and 17.5.
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue((float)(3.0), SpeedValue.UnitType.kmh), new ElevationValue(3.5), new AccelerationValue(2)));
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue((float)(3.0), SpeedValue.UnitType.kmh), new ElevationValue(7), new AccelerationValue(2)));
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue((float)(3.0), SpeedValue.UnitType.kmh), new ElevationValue(10.5), new AccelerationValue(2)));
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue((float)(3.0), SpeedValue.UnitType.kmh), new ElevationValue(14), new AccelerationValue(2)));
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue((float)(3.0), SpeedValue.UnitType.kmh), new ElevationValue(17.5), new AccelerationValue(2)));

            // Reverse: all six stages become −3.0 km/h, or take the RM_MaxSpeedReverse_140 value
            // when that value is closer to zero.
            if (!OptionsManagement.GetInstance.RunningDirectionIsForward)
            {
                foreach (RMProfileStepStandard step in aSteps)
                {
                    step.SpeedValue.SetValue(step.SpeedValue.Value * -1);
                    if (step.SpeedValue < OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140))
                    {
                        step.SpeedValue = OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140).Copy();
                    }
                }
            }

            Dictionary<string, string> aShortDescriptions = new Dictionary<string, string>();
            aShortDescriptions.Add("en", "Naughton protocol");
            aShortDescriptions.Add("de", "Naughton Protokoll");

            // The description dictionary is a fresh GetEKGShorts() instance for this profile. The
            // enum member for test number 307 is spelled Naugthon.
            BasicProfile profile = new BasicProfile(aShortDescriptions, GetEKGShorts(), aSteps, "galnera", "2017", BasicProfile.SpecialProfile.Naughton);
            profile.InternalID = (int)RMStandardTests.AvailableTests.Naugthon;
            profile.IsFavorite = ProfileManagement.Instance.GetIsFavorite(profile);
            return profile;
        }

        /// <summary>
        /// Builds Ellestad A: four 180 s stages at a fixed 10 % elevation, with speeds of 2.7, 4.8,
        /// 6.4 and 8 km/h, 12 minutes in all. GetEllestadBProtocol repeats these four stages and
        /// adds two more.
        /// </summary>
        public static BasicProfile GetEllestadAProtocol()
        {
            ObservableCollection<BasicProfileStep> aSteps = new ObservableCollection<BasicProfileStep>();

            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(2.7, SpeedValue.UnitType.kmh), new ElevationValue(10), new AccelerationValue(2)));
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(4.8, SpeedValue.UnitType.kmh), new ElevationValue(10), new AccelerationValue(2)));
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(6.4, SpeedValue.UnitType.kmh), new ElevationValue(10), new AccelerationValue(2)));
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue((float)(8), SpeedValue.UnitType.kmh), new ElevationValue(10), new AccelerationValue(2)));


            // Reverse: the speeds are negated, and with the option at −7 km/h only the 8 km/h
            // stage is changed, to −7 km/h.
            if (!OptionsManagement.GetInstance.RunningDirectionIsForward)
            {
                foreach (RMProfileStepStandard step in aSteps)
                {
                    step.SpeedValue.SetValue(step.SpeedValue.Value * -1);
                    if (step.SpeedValue < OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140))
                    {
                        step.SpeedValue = OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140).Copy();
                    }
                }
            }
            Dictionary<string, string> aShortDescriptions = new Dictionary<string, string>();
            aShortDescriptions.Add("en", "Ellestad A protocol");
            aShortDescriptions.Add("de", "Ellestad A Protokoll");
            // SpecialProfile.ElleStadA, with test number 305 set next.
            BasicProfile profile = new BasicProfile(aShortDescriptions,GetEKGShorts(), aSteps, "galnera", "2017", BasicProfile.SpecialProfile.ElleStadA);
            profile.InternalID = (int)RMStandardTests.AvailableTests.EllestadA;
            profile.IsFavorite = ProfileManagement.Instance.GetIsFavorite(profile);
            return profile;
        }

        /// <summary>
        /// Builds Balke: ten 120 s stages at a constant 5 km/h, with elevation rising 2.5 % per
        /// stage from 2.5 to 25 %. Only the last two stages (22.5 and 25 %) are capped by
        /// MaxElevation; stages up to 20 % are passed unchecked.
        /// </summary>
        public static BasicProfile GetBalkeProtocol()
        {
            // This local, named MaxSpeed, holds MaxElevation in percent, as in the Cooper builder.
            double MaxSpeed = OptionsManagement.GetInstance.MaxElevation.GetValue(ElevationValue.ElevationUnitEnum.Percent);
            ObservableCollection<BasicProfileStep> aSteps = new ObservableCollection<BasicProfileStep>();
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue((float)(5), SpeedValue.UnitType.kmh), new ElevationValue(2.5), new AccelerationValue(2)));
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue((float)(5), SpeedValue.UnitType.kmh), new ElevationValue(5), new AccelerationValue(2)));
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue((float)(5), SpeedValue.UnitType.kmh), new ElevationValue(7.5), new AccelerationValue(2)));
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue((float)(5), SpeedValue.UnitType.kmh), new ElevationValue(10), new AccelerationValue(2)));
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue((float)(5), SpeedValue.UnitType.kmh), new ElevationValue(12.5), new AccelerationValue(2)));
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue((float)(5), SpeedValue.UnitType.kmh), new ElevationValue(15), new AccelerationValue(2)));
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue((float)(5), SpeedValue.UnitType.kmh), new ElevationValue(17.5), new AccelerationValue(2)));
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue((float)(5), SpeedValue.UnitType.kmh), new ElevationValue(20), new AccelerationValue(2)));
            // Cap example: with MaxElevation at 20 %, this stage and the next both run at 20 %, so
            // the profile ends with three stages at 20 %.
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue((float)(5), SpeedValue.UnitType.kmh), ((MaxSpeed < 22.5) ? new ElevationValue(MaxSpeed) : new ElevationValue(22.5)), new AccelerationValue(2)));
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue((float)(5), SpeedValue.UnitType.kmh), ((MaxSpeed < (double)(25)) ? new ElevationValue(MaxSpeed) : new ElevationValue(25)), new AccelerationValue(2)));

            // Reverse: all ten stages share one speed, so either all become −5 km/h or all take
            // the RM_MaxSpeedReverse_140 value.
            if (!OptionsManagement.GetInstance.RunningDirectionIsForward)
            {
                foreach (RMProfileStepStandard step in aSteps)
                {
                    step.SpeedValue.SetValue(step.SpeedValue.Value * -1);
                    if (step.SpeedValue < OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140))
                    {
                        step.SpeedValue = OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140).Copy();
                    }
                }
            }
            // Names are passed inline for "en" and "de"; the profile uses SpecialProfile.Balke and
            // test number 308.
            BasicProfile profile = new BasicProfile(new Dictionary<string, string>() { { "en", "Balke protocol" }, { "de", "Balke Protokoll" } }, GetEKGShorts(), aSteps, "galnera", "2017", BasicProfile.SpecialProfile.Balke);
            profile.InternalID = (int)RMStandardTests.AvailableTests.Balke;
            profile.IsFavorite = ProfileManagement.Instance.GetIsFavorite(profile);
            return profile;
        }

        /// <summary>
        /// Builds Bruce: ten 180 s stages with speeds from 2.7 to 12.07 km/h and elevation from 10
        /// to 28 %, rising 2 % per stage. Each elevation is capped at MaxElevation. Run to the end,
        /// the profile lasts 30 minutes.
        /// </summary>
        public static BasicProfile GetBruceProtocol()
        {
            // MaxElevation in percent again, under the name MaxSpeed.
            double MaxSpeed = OptionsManagement.GetInstance.MaxElevation.GetValue(ElevationValue.ElevationUnitEnum.Percent);


            ObservableCollection<BasicProfileStep> aSteps = new ObservableCollection<BasicProfileStep>();
            // Each stage caps elevation the same way: it uses the target value unless MaxElevation
            // is lower, and MaxElevation otherwise. With MaxElevation at 20 %, the stages from the
            // sixth on (20, 22, … 28 %) all run at 20 %.
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(2.7, SpeedValue.UnitType.kmh),((MaxSpeed < (double)(10)) ? new ElevationValue(MaxSpeed) : new ElevationValue(10)), new AccelerationValue(2)));
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(4.02, SpeedValue.UnitType.kmh), ((MaxSpeed < (double)(12)) ? new ElevationValue(MaxSpeed) : new ElevationValue(12)), new AccelerationValue(2)));
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(5.47, SpeedValue.UnitType.kmh), ((MaxSpeed < (double)(14)) ? new ElevationValue(MaxSpeed) : new ElevationValue(14)), new AccelerationValue(2)));
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(6.76, SpeedValue.UnitType.kmh), ((MaxSpeed < (double)(16)) ? new ElevationValue(MaxSpeed) : new ElevationValue(16)), new AccelerationValue(2)));
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(8.05, SpeedValue.UnitType.kmh), ((MaxSpeed < (double)(18)) ? new ElevationValue(MaxSpeed) : new ElevationValue(18)), new AccelerationValue(2)));
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(8.85, SpeedValue.UnitType.kmh),  ((MaxSpeed < (double)(20)) ? new ElevationValue(MaxSpeed) : new ElevationValue(20)), new AccelerationValue(2)));
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(9.65, SpeedValue.UnitType.kmh),  ((MaxSpeed < (double)(22)) ? new ElevationValue(MaxSpeed) : new ElevationValue(22)), new AccelerationValue(2)));
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(10.46, SpeedValue.UnitType.kmh), ((MaxSpeed < (double)(24)) ? new ElevationValue(MaxSpeed) : new ElevationValue(24)), new AccelerationValue(2)));
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(11.26, SpeedValue.UnitType.kmh),  ((MaxSpeed < (double)(26)) ? new ElevationValue(MaxSpeed) : new ElevationValue(26)), new AccelerationValue(2)));
            // The fastest stage runs at 12.07 km/h and 28 %. Speeds in this builder are not
            // compared with MaxSpeed.
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(12.07, SpeedValue.UnitType.kmh),  ((MaxSpeed < (double)(28)) ? new ElevationValue(MaxSpeed) : new ElevationValue(28)), new AccelerationValue(2)));

            // Reverse: with the option at −8 km/h, every stage from 8.05 km/h upward becomes −8
            // km/h, since −8.05 < −8.
            if (!OptionsManagement.GetInstance.RunningDirectionIsForward)
            {
                foreach (RMProfileStepStandard step in aSteps)
                {
                    step.SpeedValue.SetValue(step.SpeedValue.Value * -1);
                    if (step.SpeedValue < OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140))
                    {
                        step.SpeedValue = OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140).Copy();
                    }
                }
            }
            // SpecialProfile.Bruce, with test number 309 set next.
            BasicProfile profile = new BasicProfile(new Dictionary<string, string>() { { "en", "Bruce protocol" }, { "de", "Bruce Protokoll" } }, GetEKGShorts(), aSteps, "galnera", "2021", BasicProfile.SpecialProfile.Bruce);
            profile.InternalID = (int)RMStandardTests.AvailableTests.Bruce;
            profile.IsFavorite = ProfileManagement.Instance.GetIsFavorite(profile);
            return profile;
        }

        /// <summary>
        /// Builds modified Bruce: two 180 s stages at 1.7 mph with 0 % and then 5 %, followed by
        /// the ten Bruce stages unchanged. That makes twelve stages, or 36 minutes in total.
        /// </summary>
        public static BasicProfile GetModifiedBruceProtocol()
        {
            double MaxSpeed = OptionsManagement.GetInstance.MaxElevation.GetValue(ElevationValue.ElevationUnitEnum.Percent);
            ObservableCollection<BasicProfileStep> aSteps = new ObservableCollection<BasicProfileStep>();
            // The first two stages are given in mph while the rest are in km/h. 1.7 mph is about
            // 2.74 km/h, close to the 2.7 km/h of the third stage.
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(1.7, SpeedValue.UnitType.mph), new ElevationValue(0), new AccelerationValue(2)));
            // This 5 % value is capped like the Bruce elevations; the opening 0 % needs no cap.
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(1.7, SpeedValue.UnitType.mph), ((MaxSpeed < (double)(5)) ? new ElevationValue(MaxSpeed) : new ElevationValue(5)), new AccelerationValue(2)));
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(2.7, SpeedValue.UnitType.kmh), ((MaxSpeed < (double)(10)) ? new ElevationValue(MaxSpeed) : new ElevationValue(10)), new AccelerationValue(2)));
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(4.02, SpeedValue.UnitType.kmh), ((MaxSpeed < (double)(12)) ? new ElevationValue(MaxSpeed) : new ElevationValue(12)), new AccelerationValue(2)));
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(5.47, SpeedValue.UnitType.kmh), ((MaxSpeed < (double)(14)) ? new ElevationValue(MaxSpeed) : new ElevationValue(14)), new AccelerationValue(2)));
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(6.76, SpeedValue.UnitType.kmh), ((MaxSpeed < (double)(16)) ? new ElevationValue(MaxSpeed) : new ElevationValue(16)), new AccelerationValue(2)));
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(8.05, SpeedValue.UnitType.kmh), ((MaxSpeed < (double)(18)) ? new ElevationValue(MaxSpeed) : new ElevationValue(18)), new AccelerationValue(2)));
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(8.85, SpeedValue.UnitType.kmh), ((MaxSpeed < (double)(20)) ? new ElevationValue(MaxSpeed) : new ElevationValue(20)), new AccelerationValue(2)));
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(9.65, SpeedValue.UnitType.kmh), ((MaxSpeed < (double)(22)) ? new ElevationValue(MaxSpeed) : new ElevationValue(22)), new AccelerationValue(2)));
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(10.46, SpeedValue.UnitType.kmh), ((MaxSpeed < (double)(24)) ? new ElevationValue(MaxSpeed) : new ElevationValue(24)), new AccelerationValue(2)));
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(11.26, SpeedValue.UnitType.kmh), ((MaxSpeed < (double)(26)) ? new ElevationValue(MaxSpeed) : new ElevationValue(26)), new AccelerationValue(2)));
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(12.07, SpeedValue.UnitType.kmh), ((MaxSpeed < (double)(28)) ? new ElevationValue(MaxSpeed) : new ElevationValue(28)), new AccelerationValue(2)));
            // Reverse handling: each of the twelve stages is negated and then limited by
            // RM_MaxSpeedReverse_140.
            if (!OptionsManagement.GetInstance.RunningDirectionIsForward)
            {
                foreach (RMProfileStepStandard step in aSteps)
                {
                    step.SpeedValue.SetValue(step.SpeedValue.Value * -1);
                    if (step.SpeedValue < OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140))
                    {
                        step.SpeedValue = OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140).Copy();
                    }
                }
            }
            // SpecialProfile.modifiedBruce, with test number 310 set next.
            BasicProfile profile = new BasicProfile(new Dictionary<string, string>() { { "en", "Modified Bruce protocol" }, { "de", "Modifiziertes Bruce Protokoll" } }, GetEKGShorts(), aSteps, "galnera", "2021", BasicProfile.SpecialProfile.modifiedBruce);
            profile.InternalID = (int)RMStandardTests.AvailableTests.ModifiedBruce;
            profile.IsFavorite = ProfileManagement.Instance.GetIsFavorite(profile);
            return profile;
        }
        /// <summary>
        /// Builds Ellestad B: the four 10 % stages of Ellestad A, then 8 km/h and 9.6 km/h at 15 %.
        /// That makes six 180 s stages, or 18 minutes.
        /// </summary>
        public static BasicProfile GetEllestadBProtocol()
        {
            ObservableCollection<BasicProfileStep> aSteps = new ObservableCollection<BasicProfileStep>();

            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(2.7, SpeedValue.UnitType.kmh), new ElevationValue(10), new AccelerationValue(2)));
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(4.8, SpeedValue.UnitType.kmh), new ElevationValue(10), new AccelerationValue(2)));
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(6.4, SpeedValue.UnitType.kmh), new ElevationValue(10), new AccelerationValue(2)));
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue((float)(8), SpeedValue.UnitType.kmh), new ElevationValue(10), new AccelerationValue(2)));
            // Speed stays at 8 km/h while elevation steps from 10 to 15 %, the only elevation
            // change in this protocol. Elevations here are not compared with MaxElevation.
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue((float)(8), SpeedValue.UnitType.kmh), new ElevationValue(15), new AccelerationValue(2)));
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 180), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(9.6, SpeedValue.UnitType.kmh), new ElevationValue(15), new AccelerationValue(2)));

            // Reverse: with the option at −9 km/h, only the 9.6 km/h stage is limited, to −9 km/h.
            if (!OptionsManagement.GetInstance.RunningDirectionIsForward)
            {
                foreach (RMProfileStepStandard step in aSteps)
                {
                    step.SpeedValue.SetValue(step.SpeedValue.Value * -1);
                    if (step.SpeedValue < OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140))
                    {
                        step.SpeedValue = OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140).Copy();
                    }
                }
            }

            
            Dictionary<string, string> aShortDescriptions = new Dictionary<string, string>();
            aShortDescriptions.Add("en", "Ellestad B protocol");
            aShortDescriptions.Add("de", "Ellestad B Protokoll");
            // SpecialProfile.ElleStadB, with test number 311 (AvailableTests.EllestadB) set next.
            BasicProfile profile = new BasicProfile(aShortDescriptions, GetEKGShorts(), aSteps, "galnera", "2017", BasicProfile.SpecialProfile.ElleStadB);
            profile.InternalID = (int)RMStandardTests.AvailableTests.EllestadB;
            profile.IsFavorite = ProfileManagement.Instance.GetIsFavorite(profile);
            return profile;
        }

        /// <summary>
        /// Builds the BCTT profile: a 120 s stage at 2.5 mph and 0 %, then fifteen 60 s stages at
        /// 3.3 mph with elevation from 0 to 14 %, 17 minutes in all. Names and descriptions come
        /// from GuiHelper per language rather than from literals. The profile uses
        /// SpecialProfile.None and, unlike the other builders, gets no InternalID and no favourite
        /// lookup.
        /// </summary>
        public static BasicProfile GetBCTT()
        {
            Dictionary<string, string> name = new Dictionary<string, string>();
            Dictionary<string, string> desc = new Dictionary<string, string>();
            ObservableCollection<BasicProfileStep> aSteps = new ObservableCollection<BasicProfileStep>();

            // Walks every member of the Language enum. A language gets a name or description entry
            // only when GuiHelper.GetString returns a non-empty string for it, so an empty lookup
            // leaves that key out instead of adding an empty text.
            foreach(DisplayOptionsManagement.Language aLanguage in Enum.GetValues(typeof(DisplayOptionsManagement.Language)))
            {
                // GetString is called twice for each key and language: once for the test and once
                // for the value that is added.
                if(GUI.Common.GuiHelper.GetString("BCTT", aLanguage) != "")
                {
                    name.Add(aLanguage.ToString(), GUI.Common.GuiHelper.GetString("BCTT", aLanguage));
                }

                if (GUI.Common.GuiHelper.GetString("BCTTInfo", aLanguage) != "")
                {
                    desc.Add(aLanguage.ToString(), GUI.Common.GuiHelper.GetString("BCTTInfo", aLanguage));
                }
            }

            // Opening stage: 120 s at 2.5 mph on the flat, with acceleration level 1, as in every
            // BCTT stage.
            aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 120), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(2.5, SpeedValue.UnitType.mph), new ElevationValue(0), new AccelerationValue(1)));

            // Fifteen 60 s stages at 3.3 mph, with elevation equal to the loop index: 0, 1, … 14
            // %. The first of them is also flat, so the belt speeds up from 2.5 to 3.3 mph before
            // any climb.
            for(int i = 0; i < 15; i++)
            {
                aSteps.Add(new RMProfileStepStandard(new IntervalType(IntervalType.TypeEnum.Time, 60), BasicProfileStep.PhaseEnum.Main, false, new SpeedValue(3.3, SpeedValue.UnitType.mph), new ElevationValue(i), new AccelerationValue(1)));
            }

            // Reverse: speeds are negated and limited before the elevation pass; the two passes
            // touch different values and do not depend on each other.
            if (!OptionsManagement.GetInstance.RunningDirectionIsForward)
            {
                foreach (RMProfileStepStandard step in aSteps)
                {
                    step.SpeedValue.SetValue(step.SpeedValue.Value * -1);
                    if (step.SpeedValue < OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140))
                    {
                        step.SpeedValue = OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140).Copy();
                    }
                }
            }

            // Elevation pass: caps each stage at MaxElevation. With MaxElevation at 10 %, the
            // stages for 11 to 14 % all become 10 %.
            foreach(RMProfileStepStandard step in aSteps)
            {
                // Null is checked before the comparison, which uses ElevationValue's > operator.
                if(step.ElevationValue != null && step.ElevationValue > OptionsManagement.GetInstance.MaxElevation)
                {
                    // Assigns Copy() of MaxElevation rather than the option's own object, matching
                    // how the speed limit is applied above.
                    step.ElevationValue = OptionsManagement.GetInstance.MaxElevation.Copy();
                }
            }

            return new BasicProfile(name, desc, aSteps, "galnera", "2024", BasicProfile.SpecialProfile.None);
        }

        /// <summary>
        /// Builds the Chester treadmill walk test: six 120 s stages at a constant 6.2 km/h, with
        /// elevation at 0, 3, 6, 9, 12 and 15 %. The total is 720 s, or 12 minutes, matching the 12
        /// minutes ending at 15 % that the descriptions state. No cool-down stage is added; the
        /// texts tell the operator to reduce gradient and speed by hand.
        /// </summary>
        public static BasicProfile GetChesterTreadmillWalkTest()
        {
            ObservableCollection<BasicProfileStep> aSteps = new ObservableCollection<BasicProfileStep>();

            // The first stage is flat and each later stage adds 3 %. Elevations are not compared
            // with MaxElevation.
            aSteps.Add(new RMProfileStepStandard(
                new IntervalType(IntervalType.TypeEnum.Time, 120),
                BasicProfileStep.PhaseEnum.Main,
                false,
                new SpeedValue(6.2, SpeedValue.UnitType.kmh),
                new ElevationValue(0),
                new AccelerationValue(2)));

            aSteps.Add(new RMProfileStepStandard(
                new IntervalType(IntervalType.TypeEnum.Time, 120),
                BasicProfileStep.PhaseEnum.Main,
                false,
                new SpeedValue(6.2, SpeedValue.UnitType.kmh),
                new ElevationValue(3),
                new AccelerationValue(2)));

            aSteps.Add(new RMProfileStepStandard(
                new IntervalType(IntervalType.TypeEnum.Time, 120),
                BasicProfileStep.PhaseEnum.Main,
                false,
                new SpeedValue(6.2, SpeedValue.UnitType.kmh),
                new ElevationValue(6),
                new AccelerationValue(2)));

            aSteps.Add(new RMProfileStepStandard(
                new IntervalType(IntervalType.TypeEnum.Time, 120),
                BasicProfileStep.PhaseEnum.Main,
                false,
                new SpeedValue(6.2, SpeedValue.UnitType.kmh),
                new ElevationValue(9),
                new AccelerationValue(2)));

            aSteps.Add(new RMProfileStepStandard(
                new IntervalType(IntervalType.TypeEnum.Time, 120),
                BasicProfileStep.PhaseEnum.Main,
                false,
                new SpeedValue(6.2, SpeedValue.UnitType.kmh),
                new ElevationValue(12),
                new AccelerationValue(2)));

            // The last stage holds 15 % from 600 s to 720 s.
            aSteps.Add(new RMProfileStepStandard(
                new IntervalType(IntervalType.TypeEnum.Time, 120),
                BasicProfileStep.PhaseEnum.Main,
                false,
                new SpeedValue(6.2, SpeedValue.UnitType.kmh),
                new ElevationValue(15),
                new AccelerationValue(2)));

            // Reverse: all six stages become −6.2 km/h, or take the RM_MaxSpeedReverse_140 value
            // if that value is closer to zero.
            if (!OptionsManagement.GetInstance.RunningDirectionIsForward)
            {
                foreach (RMProfileStepStandard step in aSteps)
                {
                    step.SpeedValue.SetValue(step.SpeedValue.Value * -1);
                    if (step.SpeedValue < OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140))
                    {
                        step.SpeedValue = OptionsManagement.GetInstance.GetOptionSpeedValue(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140).Copy();
                    }
                }
            }

            // Both short names are "Chester Treadmill Test". Descriptions are given inline for
            // thirteen languages, and the profile kind is SpecialProfile.ChesterTreadmillWalkTest.
            BasicProfile profile = new BasicProfile(new Dictionary<string, string>() { { "en", "Chester Treadmill Test" }, { "de", "Chester Treadmill Test" } },
                new Dictionary<string, string>() {
                    {
                        DisplayOptionsManagement.Language.cn.ToString(),
                        "切斯特跑步机测试是一项在跑步机上进行的 12 分钟分级步行测试，旨在评估候选人是否能达到 42 毫升氧气/千克/分钟的消防员体能标准。\r\n- 测试以 15%的坡度进行，12 分钟后完成。\r\n- 测试过程中，受试者不得奔跑或紧握设备。\r\n- 如果受试者出现明显的痛苦和疲惫迹象，则必须取消测试。\r\n- 受试者完成测试后，将坡度降至 0%，然后用 2 分钟的时间 然后用 2 分钟时间逐渐降低速度。这将使心率有足够的时间恢复正常。 不要立即停止测试。"
                    },
                    {
                        DisplayOptionsManagement.Language.da.ToString(),
                        "Chester Treadmill Test er en 12-minutters gradueret gangtest på et løbebånd, der er designet til at vurdere, om en kandidat kan opnå brandmandens fitnessstandard på 42 ml O2/kg/min.\r\n- Testen afsluttes efter 12 minutter med en hældning på 15 %.\r\n- Testpersonen må IKKE løbe eller holde fast i apparatet under testen.\r\n- Testen skal afbrydes, hvis forsøgspersonen viser tydelige tegn på stress og udmattelse.\r\n- Når forsøgspersonen har gennemført testen, reduceres hældningen til 0 %, og der bruges 2 minutter og brug 2 minutter på gradvist at reducere hastigheden. Dette vil give pulsen tilstrækkelig tid til at normalisere sig. STOP IKKE TESTEN MED DET SAMME."
                    },
                    {
                        DisplayOptionsManagement.Language.en.ToString(), "The Chester Treadmill Test is a 12 minute graded, treadmill walk test designed to assess whether or not a candidate can achieve the firefighter fitness standard of 42mls O2/kg/min.\r\n- Test is completed after 12 minutes at 15% gradient.\r\n- Subject is NOT allowed to run during the test or hold onto the machine at any time.\r\n- The test must be stopped if subject is showing overt signs of distress and exhaustion\r\n- After subject has finished the test reduce the gradient to 0 % and spend 2 minutes gradually reducing the speed so that the heart rate has sufficient time to return to normal. DO NOT STOP THE TEST IMMEDIATELY."
                    },
                    {
                        DisplayOptionsManagement.Language.fi.ToString(),
                        "Chesterin juoksumattotesti on 12-minuutin porrastettu kävelytesti juoksumatolla, jonka tarkoituksena on arvioida, pystyykö ehdokas saavuttamaan palomiehen kuntostandardin 42 ml O2 / kg / min.\r\n- Testi suoritetaan 12 minuutin kuluttua 15 prosentin kaltevuudessa.\r\n- Koehenkilö EI saa juosta tai pitää kiinni laitteesta testin aikana.\r\n- Testi on keskeytettävä, jos koehenkilö osoittaa selviä merkkejä hädästä ja uupumuksesta.\r\n- Kun koehenkilö on suorittanut testin, vähennä kaltevuus 0 %:iin ja vietä 2 minuuttia. ja vähennä nopeutta vähitellen 2 minuuttia. Tämä antaa sykkeelle riittävästi aikaa normalisoitua. ÄLÄ KESKEYTÄ TESTIÄ VÄLITTÖMÄSTI."
                    },
                    {
                        DisplayOptionsManagement.Language.fr.ToString(),
                        "Le test Chester Treadmill est un test de marche échelonné sur tapis roulant d'une durée de 12 minutes, destiné à évaluer si un candidat peut ou non atteindre la norme de condition physique des pompiers de 42 ml O2/kg/min.\r\n- Le test est terminé après 12 minutes à une pente de 15 %.\r\n- Le candidat NE doit PAS courir ou s'accrocher à l'appareil pendant le test.\r\n- Le test doit être interrompu si le sujet montre des signes évidents de détresse et d'épuisement.\r\n- Une fois que le sujet a terminé le test, réduisez la pente à 0 %. et passez deux minutes à réduire progressivement la vitesse. La fréquence cardiaque a ainsi suffisamment de temps pour revenir à la normale. N'INTERROMPEZ PAS LE TEST IMMÉDIATEMENT ."
                    },
                    {
                        DisplayOptionsManagement.Language.de.ToString(),
                        "Beim Chester Treadmill Test handelt es sich um einen 12-minütigen, abgestuften Gehtest auf dem Laufband, mit dem beurteilt werden soll, ob ein Kandidat den Feuerwehr-Fitnessstandard von 42 ml O2/kg/min erreichen kann oder nicht.\r\n- Der Test ist nach 12 Minuten bei 15 % Steigung abgeschlossen.\r\n- Der Proband darf während des Tests NICHT rennen oder sich am Gerät festhalten.\r\n- Der Test muss abgebrochen werden, wenn die Testperson offensichtliche Anzeichen von Not und Erschöpfung zeigt.\r\n- Nachdem der Proband den Test beendet hat, reduzieren Sie die Steigung auf 0 % und verbringen Sie 2 Minuten damit, die Geschwindigkeit schrittweise zu reduzieren. Die Herzfrequenz hat damit ausreichend Zeit, sich wieder zu normalisieren. BRECHEN SIE DEN TEST NICHT SOFORT AB."
                    },
                    {
                        DisplayOptionsManagement.Language.nl.ToString(),
                        "De Chester Loopbandtest is een 12 minuten durende gradiënt looptest op een loopband die ontworpen is om te beoordelen of een kandidaat al dan niet de brandweer conditienorm van 42ml O2/kg/min kan halen.\r\n- De test wordt voltooid na 12 minuten op een helling van 15%.\r\n- De testpersoon mag NIET rennen of het apparaat vasthouden tijdens de test.\r\n- De test moet worden afgebroken als de proefpersoon duidelijke tekenen van nood en uitputting vertoont.\r\n- Nadat de proefpersoon de test heeft voltooid, verlaagt u de helling naar 0% en besteedt u 2 minuten aan het geleidelijk verminderen van de snelheid. en 2 minuten geleidelijk de snelheid verlagen. Dit geeft de hartslag voldoende tijd om te normaliseren. STOP DE TEST NIET ONMIDDELLIJK."
                    },
                    {
                        DisplayOptionsManagement.Language.no.ToString(),
                        "Chester Treadmill Test er en 12-minutters gradert gangtest på tredemølle som er utformet for å vurdere om en kandidat kan oppnå brannmannskapets kondisjonsstandard på 42 ml O2/kg/min.\r\n- Testen fullføres etter 12 minutter med en stigning på 15 %.\r\n- Testpersonen må IKKE løpe eller holde seg fast i apparatet under testen.\r\n- Testen må avbrytes hvis forsøkspersonen viser tydelige tegn på stress og utmattelse.\r\n- Etter at forsøkspersonen har fullført testen, reduserer du stigningen til 0 % og bruker 2 minutter og bruk 2 minutter på å redusere hastigheten gradvis. Dette vil gi hjertefrekvensen tilstrekkelig tid til å normalisere seg. IKKE STOPP TESTEN UMIDDELBART.»"
                    },
                    {
                        DisplayOptionsManagement.Language.sk.ToString(),
                        "Chesterský test na bežiacom páse je 12-minútový odstupňovaný test chôdze na bežiacom páse, ktorého cieľom je posúdiť, či uchádzač dokáže dosiahnuť normu zdatnosti hasiča 42 ml O2/kg/min.\r\n- Test sa vykonáva po 12 minútach pri 15 % sklone.\r\n- Testovaný počas testu NESMIE bežať ani sa držať zariadenia.\r\n- Test sa musí zrušiť, ak subjekt vykazuje zjavné známky stresu a vyčerpania.\r\n- Po dokončení testu znížte sklon na 0 % a strávte 2 minúty a 2 minúty postupne znižujte rýchlosť. To poskytne srdcovej frekvencii dostatočný čas na normalizáciu. TEST OKAMŽITE NEUKONČUJTE."
                    },
                    {
                        DisplayOptionsManagement.Language.sl.ToString(),
                        "Chester Treadmill Test je 12-minutni stopenjski test hoje na tekočem traku, s katerim se oceni, ali lahko kandidat doseže standard gasilske pripravljenosti 42 ml O2/kg/min.\r\n- Test se zaključi po 12 minutah pri 15-odstotnem naklonu.\r\n- Testiranec med testom NE sme teči ali se držati naprave.\r\n- Test je treba preklicati, če udeleženec kaže očitne znake stiske in izčrpanosti.\r\n- Ko udeleženec zaključi test, zmanjšajte naklon na 0 % in 2 minuti počakajte na to, da se naprava in 2 minuti postopoma zmanjšujte hitrost. Tako bo srčni utrip imel dovolj časa, da se normalizira. TESTA NE PREKINITE TAKOJ."
                    },
                    {
                        DisplayOptionsManagement.Language.sv.ToString(),
                        "Chester Treadmill Test är ett 12-minuters graderat gångtest på ett löpband som är utformat för att bedöma om en kandidat kan uppnå brandmännens konditionsstandard på 42 ml O2/kg/min.\r\n- Testet genomförs efter 12 minuter med en lutning på 15 %.\r\n- Testpersonen får INTE springa eller hålla i enheten under testet.\r\n- Testet måste avbrytas om försökspersonen visar uppenbara tecken på stress och utmattning.\r\n- När försökspersonen har slutfört testet, sänk lutningen till 0 % och tillbringa 2 minuter och minska hastigheten gradvis under 2 minuter. Detta ger hjärtfrekvensen tillräckligt med tid för att normaliseras. AVBRYT INTE TESTET OMEDELBART."
                    },
                    {
                        DisplayOptionsManagement.Language.tr.ToString(),
                        "Chester Koşu Bandı Testi, bir adayın 42 ml O2/kg/dk'lık itfaiyeci zindeliği standardına ulaşıp ulaşamayacağını değerlendirmek için tasarlanmış bir koşu bandında 12 dakikalık kademeli bir yürüme testidir.\r\n- Test, %15 eğimde 12 dakika sonra tamamlanır.\r\n- Aday test sırasında koşmamalı veya cihaza tutunmamalıdır.\r\n- Denek belirgin sıkıntı ve yorgunluk belirtileri gösteriyorsa test iptal edilmelidir.\r\n- Denek testi tamamladıktan sonra eğimi %0'a düşürün ve 2 dakika geçirin ve hızı kademeli olarak azaltarak 2 dakika geçirin. Bu, kalp atış hızının normale dönmesi için yeterli zamanı sağlayacaktır. TESTI HEMEN DURDURMAYIN."
                    },
                    {
                        DisplayOptionsManagement.Language.es.ToString(),
                        "El Chester Treadmill Test es una prueba de caminata en cinta rodante de 12 minutos con gradiente, diseñada para evaluar si un candidato puede o no alcanzar el estándar de aptitud física de bombero de 42mls O2/kg/min.\r\n- La prueba se completa tras 12 minutos a una pendiente del 15%.\r\n- El sujeto NO puede correr durante la prueba ni agarrarse a la máquina en ningún momento.\r\n- La prueba debe detenerse si el sujeto muestra signos evidentes de angustia y agotamiento.\r\n- Una vez que el sujeto haya finalizado la prueba, reduzca la pendiente al 0 % y dedique 2 minutos a reducir gradualmente la velocidad para que la frecuencia cardiaca tenga tiempo suficiente para volver a la normalidad. NO DETENGA LA PRUEBA INMEDIATAMENTE."
                    }
                }, aSteps, "galnera", "2023", BasicProfile.SpecialProfile.ChesterTreadmillWalkTest);
            // Test number 312; the favourite lookup follows once it is set.
            profile.InternalID = (int)RMStandardTests.AvailableTests.ChesterTreadmillWalkTest;
            profile.IsFavorite = ProfileManagement.Instance.GetIsFavorite(profile);
            return profile;
        }


        /// <summary>
        /// Returns a new Conconi description dictionary with thirteen languages, used by both
        /// ConconiProfileDummy and GetConconiProfile. For a ladder ergometer, each text has "km/h"
        /// replaced by "m/min" and "200 m" by "10 " before it is returned, so neither caller has to
        /// adjust the text itself.
        /// </summary>
        private static Dictionary<string,string> GetConconiDescritions()
        {
            Dictionary<string, string> desc = new Dictionary<string, string>();
            desc.Add(DisplayOptionsManagement.Language.cn.ToString(), "（例如，基于心率测量的体适能诊断）\r\n关于安全信息和调节，参见“测试模式”。\r\n耐力测试（最大心率测试）\r\n标准负载特性：\r\n❚ 起始速度：8.0 km/h，必须根据受试者的情况更改\r\n❚ 圆圈（跑道长度）：200 m（可更改）\r\n❚ 增量：0.5 km/h（可更改）\r\nSTOP 必须由医生手动激活");

            desc.Add(DisplayOptionsManagement.Language.da.ToString(), "(fx til ydeevnediagnostik baseret på pulsmåling)\r\nUdholdenhedstest (maks. pulstest)\r\nStandard belastningsprofil:\r\n❚ Starthastighed: 8,0 km/t, skal ændres afhængigt af personens\r\nkondition\r\n❚ Bane (omgangslængde): 200 m (kan ændres)\r\n❚ Øgning: 0,5 km/t (kan ændres)\r\nSTOP skal aktiveres manuelt eller af lægen");
            desc.Add(DisplayOptionsManagement.Language.en.ToString(), "(e.g. for performance diagnostics based on heart rate measurement)\r\nEndurance test (max. heart rate test)\r\nStandard load profile:\r\n❚ Starting speed: 8.0 km/h, must be changed according to the condition\r\nof the subject\r\n❚ Circuit (lap length): 200 m (can be changed)\r\n❚ Increment: 0.5 km/h (can be changed)\r\nSTOP must be activated manually by the medical doctor");
            desc.Add(DisplayOptionsManagement.Language.fi.ToString(), "(esim. sykemittaukseen perustuva suorituskykydiagnostiikka)\r\nKestävyystesti (maksimisyketesti)\r\nVakiomuotoinen kuormitusprofiili:\r\n❚ Aloitusnopeus: 8,0 km/h; pitää muuttaa koehenkilön kunnon mukaan\r\n❚ Kierros (kierroksen pituus): 200 m (voidaan muuttaa)\r\n❚ Lisäys: 0,5 km/h (voidaan muuttaa)\r\nLääkärin on aktivoitava STOP (pysäytä) manuaalisesti");
            desc.Add(DisplayOptionsManagement.Language.fr.ToString(), "(p. ex. pour le diagnostic de performance en fonction du\r\ncardiofréquencemètre)\r\nTest d’endurance (test de la fréquence cardiaque max.)\r\nProfil de charge standard :\r\n❚ Vitesse de démarrage : 8,0 km/h, doit être modifiée selon la condition\r\ndu sujet\r\n❚ Circuit (longueur du tour) : 200 m (modifiable)\r\n❚ Augmentation : 0,5 km/h (peut être modifiée)\r\nSTOP doit être activé manuellement par le médecin");
            desc.Add(DisplayOptionsManagement.Language.de.ToString(), "(z. B. für Leistungsdiagnostik mittels Herzfrequenzmessung)\r\nAusdauertest (max. Herzfrequenz Test)\r\nStandard-Belastungsprofil:\r\n❚ Startgeschwindigkeit: 8.0 km/h, muss je nach Kondition des\r\nProbanden angepasst werden\r\n❚ Runde (Länge der Runde): 200 m (änderbar)\r\n❚ Inkrement: 0.5 km/h (kann angepasst werden)\r\nSTOP muss manuell vom Arzt betätigt werden.\r\n");
            desc.Add(DisplayOptionsManagement.Language.nl.ToString(), "(Bijv. voor prestatiediagnoses gebaseerd op hartslagmeting)\r\nStandaard belastingsprofiel:\r\n❚ Startsnelheid: 8,0 km/u, moet worden aangepast afhankelijk van de\r\nconditie van de patiënt\r\n❚ Circuit (lengte van een ronde): 200 m (kan worden gewijzigd)\r\n❚ Toename: 0,5 km/u (kan worden gewijzigd)\r\nSTOP moet handmatig geactiveerd worden door de arts");
            desc.Add(DisplayOptionsManagement.Language.no.ToString(), "(f.eks. for ytelsesdiagnose basert på måling av hjerterytme)\r\nUtholdenhetstest (maks. hjerterytmetest)\r\nStandard belastningsprofil:\r\n❚ Starthastighet: 8,0 km/t må endres iht. personens tilstand\r\n❚ Bane (rundelengde): 200 m (kan endres)\r\n❚ Inkrement: 0,5 km (kan endres)\r\nSTOP må aktiveres manuelt av legen.");
            desc.Add(DisplayOptionsManagement.Language.sk.ToString(), "(napr. pre diagnostiku výkonu založenú na meraní srdcovej frekvencie)\r\nTest vytrvalosti (test max. srdcovej frekvencie)\r\nProfil štandardného zaťaženia:\r\n❚ Počiatočná rýchlosť: 8,0 km/h, musí sa meniť podľa stavu subjektu\r\n❚ Trať (dĺžka okruhu): 200 m (možnosť zmeny)\r\n❚ Prírastok: 0,5 km/h (môže sa zmeniť)\r\nSTOP musí aktivovať manuálne lekár");
            desc.Add(DisplayOptionsManagement.Language.sl.ToString(), "(Na primer pri merjenju zmogljivost glede na meritev srčnega utripa) \r\nPreskus vzdržljivosti (preskus maks. srčnega utripa)\r\nStandardni profil obremenitve:\r\n❚ Začetna hitrost: 8,0 km/h je treba spremeniti glede na stanje uporabnika\r\n❚ Proga (dolžina kroga): 200 m (možnost spremembe)\r\n❚ Prirastek 0,5 km (izbirno)\r\nSTOP mora biti aktiviran ročno s strani zdravnika.");
            desc.Add(DisplayOptionsManagement.Language.sv.ToString(), "(t.ex. för prestandadiagnostik baserat på pulsmätning)\r\nUthållighetstest (maxpulstest)\r\nStandardbelastningsprofil:\r\n❚ Starthastighet: 8,0 km/h, måste ändras efter användarens tillstånd\r\n❚ Bana (varvlängd): 200 m (kan ändras)\r\n❚ Ökning: 0,5 km/h (kan ändras)\r\nSTOPP måste aktiveras manuellt av läkare");
            desc.Add(DisplayOptionsManagement.Language.tr.ToString(), "(örn. kalp atış hızı ölçümüne dayalı performans teşhisi için)\r\nDayanıklılık testi (maks. kalp atış hızı testi)\r\nStandart yük profili:\r\n❚ Başlangıç hızı: 8,0 km/saat, duruma göre değiştirilmelidir\r\nöznenin\r\n❚ Devre (tur uzunluğu): 200 m (değiştirilebilir)\r\n❚ Artış: 0,5 km/s (değiştirilebilir)\r\nSTOP, tıp doktoru tarafından manuel olarak etkinleştirilmelidir");
            desc.Add(DisplayOptionsManagement.Language.es.ToString(), "(P. ej. para realizar diagnósticos basados en mediciones de frecuencia\r\ncardíaca).\r\nPrueba de resistencia (prueba de frecuencia cardíaca máx.)\r\nPerfil de carga estándar:\r\n❚ Velocidad de inicio: 8,0 km/h, se debe cambiar según la condición\r\ndel sujeto\r\n❚ Circuito (longitud vuelta): 200 m (puede modificarse)\r\n❚ Incremento: 0,5 km/h (puede modificarse)\r\nEl médico debe activar manualmente la PARADA");

            // IsLadderErgometer is read through the type rather than GetInstance, unlike the
            // direction and speed options.
            if (OptionsManagement.IsLadderErgometer)
            {
                // Keys are copied to an array so values can be reassigned inside the loop without
                // enumerating the live key collection.
                foreach (string lang in desc.Keys.ToArray())
                {
                    // Only the unit text and the lap length change; numbers such as 8,0 and 0,5
                    // stay. For example, "8,0 km/h" becomes "8,0 m/min", and "200 m (kan ændres)"
                    // becomes "10  (kan ændres)".
                    desc[lang] = desc[lang].Replace("km/h", "m/min").Replace("200 m", "10 ");
                }
            }

            return desc;
        }

        /// <summary>
        /// Builds a Conconi profile: distance-based stages of stepLength metres at 0 % and
        /// acceleration 4, starting at StartSpeed and rising by increment. The ramp stops before
        /// passing MaxSpeed forward, or the RM_MaxSpeedReverse_140 option in reverse. A stage at
        /// that limit is added when the ramp stops short of it, and the last stage's distance is
        /// then recomputed from its speed. The increment's sign must agree with the running
        /// direction for any ramp to be built.
        /// </summary>
        public static BasicProfile GetConconiProfile(SpeedValue StartSpeed, int stepLength, SpeedValue increment)
        {
            ObservableCollection<BasicProfileStep> aSteps = new ObservableCollection<BasicProfileStep>();

            
            // stepLength is a distance interval in metres, 200 in the cached default profile.
            IntervalType interval= new IntervalType(IntervalType.TypeEnum.Distance, stepLength);

            // The start stage uses StartSpeed as given, with no clamping against MaxSpeed or the
            // reverse option.
            BasicProfileStep aStep = new RMProfileStepStandard(interval, BasicProfileStep.PhaseEnum.Main, false, StartSpeed, new ElevationValue(0, ElevationValue.ElevationUnitEnum.Percent), new AccelerationValue(4));
            aSteps.Add(aStep);

            // The ramp accumulates from a copy of StartSpeed; each pass replaces speed with a new
            // SpeedValue instead of changing the existing one.
            SpeedValue speed = StartSpeed.Copy();
            // Sign check: a negative increment going forward, or a positive one in reverse, leaves
            // the profile with the start stage only. The last-stage distance adjustment below is
            // then skipped, so that stage keeps stepLength.
            if (OptionsManagement.GetInstance.RunningDirectionIsForward && increment.GetValueForCurrentUnit() < 0
                || !OptionsManagement.GetInstance.RunningDirectionIsForward && increment.GetValueForCurrentUnit() > 0)
            {
                //nothing to do
            }
            else
            {
                if (OptionsManagement.GetInstance.RunningDirectionIsForward)
                {

                    // Forward ramp: adds a stage while the current speed plus the increment stays
                    // at or below MaxSpeed, all in m/s. Example: with a start of 8 km/h, an
                    // increment of 0.5 km/h and MaxSpeed 18.2 km/h, twenty stages from 8.5 to 18.0
                    // km/h are added, and the loop stops because 18.5 km/h would exceed the limit.
                    while ((speed.GetValue(SpeedValue.UnitType.ms) + increment.GetValue(SpeedValue.UnitType.ms)) <= OptionsManagement.GetInstance.MaxSpeed.GetValue(SpeedValue.UnitType.ms))
                    {
                        // Each added stage gets a new SpeedValue built in m/s from the running
                        // total.
                        speed = new SpeedValue((speed.GetValue(SpeedValue.UnitType.ms) + increment.GetValue(SpeedValue.UnitType.ms)), SpeedValue.UnitType.ms);
                        aStep = new RMProfileStepStandard(interval, BasicProfileStep.PhaseEnum.Main, false, speed, new ElevationValue(0, ElevationValue.ElevationUnitEnum.Percent), new AccelerationValue(4));
                        aSteps.Add(aStep);
                        // A new IntervalType is created after each stage is added, so the next
                        // stage is given a different instance from the one just used.
                        interval = new IntervalType(IntervalType.TypeEnum.Distance, stepLength);
                    }
                    // Top-up: if the last stage, rounded to two decimals in m/s, is still below
                    // MaxSpeed, a stage at MaxSpeed is appended. In the 18.2 km/h example, 5.00 <
                    // 5.06, so an 18.2 km/h stage follows the 18.0 one. Rounding stops a last
                    // stage that differs from MaxSpeed only by floating-point error from producing
                    // a near-duplicate stage.
                    if (Math.Round(((RMProfileStepStandard)aSteps.Last()).SpeedValue.GetValue(SpeedValue.UnitType.ms), 2) < Math.Round(OptionsManagement.GetInstance.MaxSpeed.GetValue(SpeedValue.UnitType.ms), 2))
                    {
                        // The appended stage takes Copy() of MaxSpeed and the current interval
                        // object. When the loop made no pass, that is the IntervalType passed to
                        // the start stage.
                        aStep = new RMProfileStepStandard(interval, BasicProfileStep.PhaseEnum.Main, false, OptionsManagement.GetInstance.MaxSpeed.Copy(), new ElevationValue(0, ElevationValue.ElevationUnitEnum.Percent), new AccelerationValue(4));
                        aSteps.Add(aStep);
                    }
                }
                else
                {
                    // The reverse ramp mirrors the forward one with the comparison turned round:
                    // stages are added while the next speed stays at or above the
                    // RM_MaxSpeedReverse_140 value, read through GetOption and cast to
                    // OptionSpeed. Example: a start of −8 km/h, an increment of −0.5 km/h and the
                    // option at −10 km/h give −8.5, −9 and −9.5 km/h. −10 km/h then ends the ramp,
                    // added either by the loop or by the top-up below.
                    while ((speed.GetValue(SpeedValue.UnitType.ms) + increment.GetValue(SpeedValue.UnitType.ms)) >= ((OptionSpeed)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140, typeof(OptionSpeed))).Value.GetValue(SpeedValue.UnitType.ms))
                    {
                        speed = new SpeedValue((speed.GetValue(SpeedValue.UnitType.ms) + increment.GetValue(SpeedValue.UnitType.ms)), SpeedValue.UnitType.ms);
                        aStep = new RMProfileStepStandard(interval, BasicProfileStep.PhaseEnum.Main, false, speed, new ElevationValue(0, ElevationValue.ElevationUnitEnum.Percent), new AccelerationValue(4));
                        aSteps.Add(aStep);
                        interval = new IntervalType(IntervalType.TypeEnum.Distance, stepLength);
                    }
                    // Top-up when the last stage, rounded to two decimals in m/s, is still above
                    // (closer to zero than) the reverse option. The appended stage copies the
                    // option's value.
                    if (Math.Round(((RMProfileStepStandard)aSteps.Last()).SpeedValue.GetValue(SpeedValue.UnitType.ms), 2) > Math.Round(((OptionSpeed)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140, typeof(OptionSpeed))).Value.GetValue(SpeedValue.UnitType.ms), 2))
                    {
                        aStep = new RMProfileStepStandard(interval, BasicProfileStep.PhaseEnum.Main, false, ((OptionSpeed)OptionsManagement.GetInstance.GetOption(OptionsManagement.AvailableOptions.RM_MaxSpeedReverse_140, typeof(OptionSpeed))).Value.Copy(), new ElevationValue(0, ElevationValue.ElevationUnitEnum.Percent), new AccelerationValue(4));
                        aSteps.Add(aStep);
                    }
                }

                // Last stage distance = 180 s × the magnitude of its speed in m/s, truncated to
                // int. Example: 18 km/h = 5 m/s gives 900 m.
                aSteps.Last().Interval.Value =(int)(180 * Math.Abs(((RMProfileStepStandard)aSteps.Last()).SpeedValue.GetValue(SpeedValue.UnitType.ms)));
            }

            Dictionary<string, string> aShortDescriptions = new Dictionary<string, string>();
            aShortDescriptions.Add("en", "Conconi");
            aShortDescriptions.Add("de", "Conconi");

            // Descriptions come from GetConconiDescritions, with the ladder-ergometer edits
            // included. They quote 8.0 km/h, 200 m and 0.5 km/h whatever arguments this call
            // received.
            Dictionary<string, string> aDescriptions = GetConconiDescritions();
            // Unlike the other builders, this one passes an empty string and the current time from
            // DateTime.Now, formatted with the current culture, as the two text arguments.
            BasicProfile profile = new BasicProfile(aShortDescriptions, aDescriptions, aSteps, "", DateTime.Now.ToString(), BasicProfile.SpecialProfile.Conconi);
            profile.InternalID = (int)RMStandardTests.AvailableTests.Conconi;
            // The favourite lookup runs on every call. That includes the temporary profile built
            // for ConconiProfileDummy, whose result is then dropped.
            profile.IsFavorite = ProfileManagement.Instance.GetIsFavorite(profile);
            return profile;
        }

    }
}
