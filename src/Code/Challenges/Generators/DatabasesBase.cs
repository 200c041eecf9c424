/*
 * Provides shared visual step helpers for database challenges. Each method appends show, hide and
 * wait steps for the scanner, route, planet or travel special elements to the given Challenge, and
 * returns that same challenge. Show helpers pair the database scanner with a table element, and
 * Run helpers alternate that table with its scanner image. Hide helpers hide all three related
 * elements, so whatever state a Run or error animation left behind doesn't matter. Derived
 * generators call these between their own dialogue steps.
 */
namespace DataTrek.Code.Challenges.Generators
{
    public abstract class DatabasesBase : Generator
    {
        public DatabasesBase(string user, string challengeCode) : base(user, challengeCode)
        {
        }
        protected Challenge AddSteps_ShowRoutesScanner(Challenge challenge)
        {
            // Shows the general database scanner together with the routes table; the Run helper
            // then alternates routesDB with routesScanner.
            challenge.ShowSpecialElement((int)specialElements.databaseScanner);
            challenge.ShowSpecialElement((int)specialElements.routesDB);
            return challenge;
        }

        /// <summary>
        /// Alternates the scanner image and the routes table once per step, with a wait after each.
        /// Even steps show the scanner and odd steps show the table, so 31 steps end at i = 30 with
        /// routesDB hidden, while 6 steps end at i = 5 with routesDB shown. The defaults give 10
        /// waits of 0.2, 2 in total.
        /// </summary>
        protected Challenge AddSteps_RunRoutesScanner(Challenge challenge, int steps = 10, float interval = 0.2f)
        {
            for (int i = 0; i < steps; i++)
            {
                if (i % 2 == 0)
                {
                    challenge.HideSpecialElement((int)specialElements.routesDB);
                    challenge.ShowSpecialElement((int)specialElements.routesScanner);
                }
                else
                {
                    challenge.HideSpecialElement((int)specialElements.routesScanner);
                    challenge.ShowSpecialElement((int)specialElements.routesDB);
                }
                challenge.Wait(interval);
            }

            return challenge;
        }
        /// <summary>
        /// Blinks routesScanner five times, each blink a hide and a show separated by the interval.
        /// It always ends shown, after ten waits (1 in total at the default 0.1).
        /// </summary>
        protected Challenge AddSteps_ErrorRoutesScanner(Challenge challenge, float interval = 0.1f)
        {
            for (int i = 0; i < 5; i++)
            {
                challenge.HideSpecialElement((int)specialElements.routesScanner);
                challenge.Wait(interval);
                challenge.ShowSpecialElement((int)specialElements.routesScanner);
                challenge.Wait(interval);
            }

            return challenge;
        }
        /// <summary>
        /// Hides the database scanner, the routes scanner and the routes table together, clearing
        /// whichever of them the Run and error animations left visible.
        /// </summary>
        protected Challenge AddSteps_HideRoutesScanner(Challenge challenge)
        {
            challenge.HideSpecialElement((int)specialElements.databaseScanner);
            challenge.HideSpecialElement((int)specialElements.routesScanner);
            challenge.HideSpecialElement((int)specialElements.routesDB);
            return challenge;
        }

        protected Challenge AddSteps_ShowPlanetsScanner(Challenge challenge)
        {
            challenge.ShowSpecialElement((int)specialElements.databaseScanner);
            challenge.ShowSpecialElement((int)specialElements.planetsDB);
            return challenge;
        }

        /// <summary>
        /// Same alternation as AddSteps_RunRoutesScanner, but for planetsDB and planetsScanner:
        /// even steps show the scanner and odd steps show the table.
        /// </summary>
        protected Challenge AddSteps_RunPlanetsScanner(Challenge challenge, int steps = 10, float interval = 0.2f)
        {
            for (int i = 0; i < steps; i++)
            {
                if (i % 2 == 0)
                {
                    challenge.HideSpecialElement((int)specialElements.planetsDB);
                    challenge.ShowSpecialElement((int)specialElements.planetsScanner);
                }
                else
                {
                    challenge.HideSpecialElement((int)specialElements.planetsScanner);
                    challenge.ShowSpecialElement((int)specialElements.planetsDB);
                }
                challenge.Wait(interval);
            }

            return challenge;
        }
        /// <summary>
        /// Hides all three planet-related elements, whichever one the last Run step left visible.
        /// </summary>
        protected Challenge AddSteps_HidePlanetsScanner(Challenge challenge)
        {
            challenge.HideSpecialElement((int)specialElements.databaseScanner);
            challenge.HideSpecialElement((int)specialElements.planetsDB);
            challenge.HideSpecialElement((int)specialElements.planetsScanner);
            return challenge;
        }

        protected Challenge AddSteps_ShowTravel(Challenge challenge)
        {
            challenge.ShowSpecialElement((int)specialElements.shipTravel);
            return challenge;
        }

        protected Challenge AddSteps_HideTravel(Challenge challenge)
        {
            challenge.HideSpecialElement((int)specialElements.shipTravel);
            return challenge;
        }
    }
}
