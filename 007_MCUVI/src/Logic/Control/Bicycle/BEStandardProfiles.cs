using System;
using MCU_VI.Logic.BaseUnits;

namespace MCU_VI.Logic.Control.Bicycle
{
   /// <summary>
   /// Klasse fuer das standardisierte Eingaengeprofil im BE (Singelton/ Aktuell nur einmal vorhanden)
   /// </summary>
   class BEStandardProfiles
   {

      /// <summary>
      /// Created on first access to Instance and shared from then on.
      /// </summary>
      private static BEStandardProfiles MyInstance = null;
      private PWC CurrentPWC;

      /// <summary>
      /// An den Konstruktor komme ich gar nicht ran!
      /// </summary>
      private BEStandardProfiles()
      {
         CurrentPWC = new PWC();
         // Default test: 25 W start, 120 s steps, 25 W increments, abort at heart rate 170.
         CurrentPWC.CreateNewPWCTest(25, 120, 25, 170);
      }

      private static Object LockMe = new Object();

      public static BEStandardProfiles Instance
      {
         get
         {
            // The lock ensures parallel first accesses create only one instance.
            lock (LockMe)
            {
               if (MyInstance == null)
               {
                  MyInstance = new BEStandardProfiles();
               }
            }
            return MyInstance;
         }
      }

      /// <summary>
      /// Kapselung der PWC-Instanz
      /// </summary>
      public PWC PWCTest
      {
         // Every caller gets the same PWC, so a reset or a new profile affects all of them.
         get
         {
            return CurrentPWC;
         }
      }
   }
}
