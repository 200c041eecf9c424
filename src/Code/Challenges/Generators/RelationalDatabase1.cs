/*
 * Builds a relational database challenge. It recreates the planetas and saltos tables and fills
 * planetas with 100 random rows in which only chosen rows exceed the gas limits. The player is
 * then asked to insert three jumps into saltos. After READY, a join ordered by saltos.id is read
 * once, and the first three planets' gases and arrival texts are copied into slots. A loop then
 * plays the three jumps, each checked by a Require that tests that planet's slots against one of
 * three conditionType variants. The connection in dbSlot serves every database step and is closed
 * at the end.
 */
namespace DataTrek.Code.Challenges.Generators
{
    public class RelationalDatabase1 : DatabasesBase
    {
        public RelationalDatabase1(string user, string challengeCode) : base(user, challengeCode)
        {
        }

        public override Challenge Generate()
        {
            Challenge c = Challenge.Create();

            // Chooses one of three sets of gas conditions. The same value drives the generated
            // data, the instructions shown and the Require checks, so all three must agree.
            int conditionType = randomizer.Challenge_RandomInteger(0, 3);
            // Every limit is at least 21, while the background gas values drawn below are at most
            // 20, so an ordinary row never exceeds any limit.
            int limit1 = randomizer.Challenge_RandomInteger(21, 30);
            int limit2 = randomizer.Challenge_RandomInteger(21, 30);
            int limit3 = randomizer.Challenge_RandomInteger(21, 30);

            // dbSlot holds the connection used by every database step; resultsSlot holds the
            // reader returned by the query after READY.
            int dbSlot = c._ReserveObject();
            int resultsSlot = c._ReserveObject();

            string race = randomizer.GetRaceName(2);

            // Gas values of the three planets jumped to, filled from the query results and checked
            // one jump at a time; Gas1, Gas2 and Gas3 hold argon, xenon and radon.
            int planet1Gas1Slot = c._ReserveInt();
            int planet1Gas2Slot = c._ReserveInt();
            int planet1Gas3Slot = c._ReserveInt();
            int planet2Gas1Slot = c._ReserveInt();
            int planet2Gas2Slot = c._ReserveInt();
            int planet2Gas3Slot = c._ReserveInt();
            int planet3Gas1Slot = c._ReserveInt();
            int planet3Gas2Slot = c._ReserveInt();
            int planet3Gas3Slot = c._ReserveInt();

            // Arrival lines are built when the query runs, because the planet names and ids depend
            // on what the player inserted.
            int sayDestination1Text = c._ReserveString();
            int sayDestination2Text = c._ReserveString();
            int sayDestination3Text = c._ReserveString();

            c.RelationalDatabaseConnectionOpen(dbSlot);
            // saltos references planetas, so it is dropped first; CASCADE also removes objects
            // that depend on either table, letting both be rebuilt on every run.
            c.RelationalDatabaseNonQuery(dbSlot, "DROP TABLE IF EXISTS saltos CASCADE;");
            c.RelationalDatabaseNonQuery(dbSlot, "DROP TABLE IF EXISTS planetas CASCADE;");
            c.RelationalDatabaseNonQuery(dbSlot, "CREATE TABLE planetas\n" +
                "(\n" +
                "    id INT PRIMARY KEY,\n" +
                "    nombre VARCHAR(100) NOT NULL,\n" +
                "    argon INT NOT NULL,\n" +
                "    xenon INT NOT NULL,\n" +
                "    radon INT NOT NULL\n" +
                ")\n");
            // The foreign key means each jump must name an existing planet id.
            c.RelationalDatabaseNonQuery(dbSlot, "CREATE TABLE saltos\n" +
                "(\n" +
                "    id INT PRIMARY KEY,\n" +
                "    idPlaneta INT REFERENCES planetas(id) NOT NULL\n" +
                ")\n");


            // Target rows for the three conditions, drawn from the lower, middle and upper parts
            // of ids 0 to 99.
            int p1 = randomizer.Challenge_RandomInteger(0, 33);
            int p2 = randomizer.Challenge_RandomInteger(34, 66);
            int p3 = randomizer.Challenge_RandomInteger(66, 99);
            // Each of the 100 rows gets base gases of at most 20. Only the target rows below get
            // values from limit+1 to limit+10, which exceed the limit they are tested against.
            for (int i = 0; i < 100; i++)
            {
                int arg = randomizer.Challenge_RandomInteger(1, 20);
                int xen = randomizer.Challenge_RandomInteger(1, 20);
                int rad = randomizer.Challenge_RandomInteger(1, 20);
                // Variant 0: the p1 row gets argon above limit1, the p2 row xenon above limit2 and
                // the p3 row radon above limit3. Every other row stays below all limits.
                if (conditionType == 0)
                {
                    if (i == p1)
                        arg = randomizer.Challenge_RandomInteger(limit1 + 1, limit1 + 10 + 1);
                    else if (i == p2)
                        xen = randomizer.Challenge_RandomInteger(limit2 + 1, limit2 + 10 + 1);
                    else if (i == p3)
                        rad = randomizer.Challenge_RandomInteger(limit3 + 1, limit3 + 10 + 1);
                }
                else if (conditionType == 1)
                {
                    // Variant 1: each target row gets the two gases named in the instructions
                    // above their limits. p1 suits TRISKIE (argon and xenon), p2 suits MISKIE
                    // (xenon and radon) and p3 suits FRISKIE (argon and radon).
                    if (i == p1)
                    {
                        arg = randomizer.Challenge_RandomInteger(limit1 + 1, limit1 + 10 + 1);
                        xen = randomizer.Challenge_RandomInteger(limit2 + 1, limit2 + 10 + 1);
                    }
                    else if (i == p2)
                    {
                        xen = randomizer.Challenge_RandomInteger(limit2 + 1, limit2 + 10 + 1);
                        rad = randomizer.Challenge_RandomInteger(limit3 + 1, limit3 + 10 + 1);
                    }
                    else if (i == p3)
                    {
                        arg = randomizer.Challenge_RandomInteger(limit1 + 1, limit1 + 10 + 1);
                        rad = randomizer.Challenge_RandomInteger(limit3 + 1, limit3 + 10 + 1);
                    }
                }
                else
                {
                    // Variant 2: every row except p3 gets argon and xenon above their limits, so
                    // TRISKIE and MISKIE fit almost anywhere. p3 is the only row where they can't
                    // both live, which is the FRISKIE condition.
                    if (i != p3)
                    {
                        arg = randomizer.Challenge_RandomInteger(limit1 + 1, limit1 + 10 + 1);
                        xen = randomizer.Challenge_RandomInteger(limit2 + 1, limit2 + 10 + 1);
                    }
                }
                // The name and gas values are fixed into the SQL text at generation time; the
                // insert itself runs later as a challenge step.
                c.RelationalDatabaseNonQuery(dbSlot, "INSERT INTO planetas (id, nombre, argon, xenon, radon) VALUES (" + i.ToString() + ", '" + randomizer.User_RandomName() + "', " + arg + "," + xen + "," + rad + ")");
            }

            c.ShowSpecialElement((int)specialElements.kel1);
            c.ShowSpecialElement((int)specialElements.kel2);
            c.ShowSpecialElement((int)specialElements.kel3);

            c.Wait(1);
            c.Say(Character.left, "Bienvenido, capitán. Es urgente que atendamos la cuestión de los KELs.", true);
            c.Wait(4);
            c.Say(Character.right, "Por favor.", true);
            c.Wait(2);
            c.Clear(Character.right);
            c.Say(Character.left, "Como sabe, se llaman TRISKIE, MISKIE y FRISKIE. Los confiscamos a una nave " + race + " hace unas semanas y debemos liberarlos en mundos compatibles con sus metabolismos.", true);
            c.Wait(5);
            c.Say(Character.right, "A ser posible antes de que se coman todos los circuitos de la nave.", true);
            c.Wait(3);
            c.Clear(Character.right);
            c.Say(Character.left, "Coincido.", true);
            c.Wait(2);
            c.Clear(Character.left);
            c.Wait(1);
            // Completion is split into 0.25 here, 0.25 after the instructions, 0.15 per checked
            // jump and 0.05 at the end, 1.0 in total.
            c.IncreaseCompletion(0.25f);

            AddSteps_ShowRoutesScanner(c);

            c.Wait(1);
            c.Say(Character.right, "La computadora está buscando en las tablas de navegación planetas con atmósferas compatibles para programar los saltos.", true);
            // 31 steps leave the scanner image shown; the next 6 steps end with the table shown,
            // just before the error blink.
            AddSteps_RunRoutesScanner(c, 31, 0.2f);

            c.Clear(Character.right);
            AddSteps_RunRoutesScanner(c, 6, 0.2f);
            AddSteps_ErrorRoutesScanner(c, 0.1f);

            c.Wait(1);
            c.Say(Character.right, "¡Vaya! Está fallando la conexión entre la computadora y el banco de datos.", true);
            c.Wait(3);
            c.Say(Character.right, "Probablemente el cable que los unía esté en el estómago de alguno de estos.", false);
            c.Wait(3);
            c.Clear(Character.right);
            c.Say(Character.left, "Tendrá que introducir los saltos usted mismo en este orden, capitán, teniendo en cuenta la proporción de gases que necesita cada KEL:", true);
            c.Wait(2);
            if (conditionType == 0)
            {
                c.Say(Character.left, "1) TRISKIE: argon > " + limit1 + ".\n2) MISKIE: xenon > " + limit2 + ".\n3) FRISKIE: radon > " + limit3 + ".", false);
            }
            else if (conditionType == 1)
            {
                c.Say(Character.left, "1) TRISKIE: argon > " + limit1 + " y xenon > " + limit2 + ".\n2) MISKIE: xenon > " + limit2 + " y radon > " + limit3 + ".\n3) FRISKIE: argon > " + limit1 + " y radon > " + limit3 + ".", false);
            }
            else if (conditionType == 2)
            {
                c.Say(Character.left, "1) TRISKIE: argon > " + limit1 + ".\n2) MISKIE: xenon > " + limit2 + ".\n3) FRISKIE: donde no puedan vivir juntos TRISKIE y MISKIE.", false);
            }

            c.Wait(4);
            c.Say(Character.right, "Las tablas de navegación son:", true);
            c.Wait(2);
            c.Say(Character.right, "planetas: id(entero), nombre(texto), argon(entero), xenon(entero) y radon(entero)", false);
            c.Wait(2);
            c.Say(Character.right, "saltos: id(entero), idPlaneta(entero)", false);
            c.Wait(2);
            c.Say(Character.right, "P.e para saltar al planeta con id 34 y después al planeta con id 84 introduzca (1, 34) y (2, 84) en la tabla de saltos", false);
            c.Wait(2);

            c.IncreaseCompletion(0.25f);
            c.Say(Character.left, "Pulse [READY] cuando haya introducido los saltos en la tabla correspondiente", false);
            // The script pauses here until the player has filled saltos and pressed READY.
            c.WaitForButton(ChallengeButton.ready);
            
            // Inner join on idPlaneta, so only jumps to existing planets appear, sorted by
            // saltos.id. That id order, not insertion order, decides which planet is the first,
            // second and third jump.
            c.RelationalDatabaseQueryOpen(dbSlot, resultsSlot, "SELECT * FROM saltos, planetas WHERE saltos.idPlaneta = planetas.id ORDER BY saltos.id;");
            // Copies the gases and arrival text of the first three rows into the per-jump slots;
            // further rows are counted but ignored. Fewer than three rows fails with the message.
            // The planet number shown is id + 1, so idPlaneta 34 is announced as planet 35.
            c.Require(delegate (Challenge ch)
            {
                int cont = 0;
                var myReader = ((System.Data.Common.DbDataReader)ch._GetObject(resultsSlot));
                while ((myReader).Read())
                {
                    int idplaneta = ((int)myReader["idPlaneta"]);
                    if (cont == 0)
                    {
                        ch._SetInt(planet1Gas1Slot, ((int)myReader["argon"]));
                        ch._SetInt(planet1Gas2Slot, ((int)myReader["xenon"]));
                        ch._SetInt(planet1Gas3Slot, ((int)myReader["radon"]));
                        ch._SetString(sayDestination1Text, "Hemos llegado a " + ((string)myReader["nombre"]) + ", el planeta " + (idplaneta + 1).ToString());
                    }
                    else if (cont == 1)
                    {
                        ch._SetInt(planet2Gas1Slot, ((int)myReader["argon"]));
                        ch._SetInt(planet2Gas2Slot, ((int)myReader["xenon"]));
                        ch._SetInt(planet2Gas3Slot, ((int)myReader["radon"]));
                        ch._SetString(sayDestination2Text, "Hemos llegado a " + ((string)myReader["nombre"]) + ", el planeta " + (idplaneta+1).ToString());
                    }
                    else if (cont == 2)
                    {
                        ch._SetInt(planet3Gas1Slot, ((int)myReader["argon"]));
                        ch._SetInt(planet3Gas2Slot, ((int)myReader["xenon"]));
                        ch._SetInt(planet3Gas3Slot, ((int)myReader["radon"]));
                        ch._SetString(sayDestination3Text, "Hemos llegado a " + ((string)myReader["nombre"]) + ", el planeta " + (idplaneta+1).ToString());
                    }
                    cont++;
                }
                return cont >= 3;
                }, "No se han programado todos los saltos.");
            // Closes the reader once its rows have been copied into slots.
            c.RelationalDatabaseQueryClose(resultsSlot);

            c.Clear(Character.left);
            c.Clear(Character.right);

            AddSteps_HideRoutesScanner(c);
            AddSteps_HidePlanetsScanner(c);

            // Plays the three jumps in order. m selects the arrival text slot, the planet element
            // (planet1 offset by m), the condition to require and the KEL to hide.
            for (int m = 0; m < 3; m++)
            {
                AddSteps_ShowTravel(c);

                if (m == 0)
                {
                    c.Say(Character.left, "Realizando primer salto", true);
                }
                else if (m == 1)
                {
                    c.Say(Character.left, "Realizando segundo salto", true);
                }
                else
                {
                    c.Say(Character.left, "Realizando tercer salto", true);
                }

                c.Wait(1);
                c.Clear(Character.left);
                c.Wait(2);

                AddSteps_HideTravel(c);
                c.ShowSpecialElement((int)specialElements.planet1 + m);

                if (m == 0)
                {
                    // This Say overload takes the string slot, so the text filled in by the query
                    // step is read when the step runs.
                    c.Say(Character.left, sayDestination1Text, true);
                }
                else if (m == 1)
                {
                    c.Say(Character.left, sayDestination2Text, true);
                }
                else
                {
                    c.Say(Character.left, sayDestination3Text, true);
                }
                c.Wait(3);
                c.Clear(Character.left);
                c.Say(Character.right, "El computador está analizando la atmósfera...", true);
                AddSteps_ShowPlanetsScanner(c);
                c.Wait(1);
                AddSteps_RunPlanetsScanner(c, 10, 0.2f);

                if (conditionType == 0)
                {
                    if (m == 0)
                    {
                        c.Require(delegate (Challenge ch)
                        {
                            // Variant 0 checks a single gas per jump, the one its instruction line
                            // names.
                            return ch._GetInt(planet1Gas1Slot) > limit1;
                        }, "La cantidad de argon no es suficiente.");
                        c.IncreaseCompletion(0.15f);
                    }
                    else if (m == 1)
                    {
                        c.Require(delegate (Challenge ch)
                        {
                            return ch._GetInt(planet2Gas2Slot) > limit2;
                        }, "La cantidad de xenon no es suficiente.");
                        c.IncreaseCompletion(0.15f);
                    }
                    else if (m == 2)
                    {
                        c.Require(delegate (Challenge ch)
                        {
                            return ch._GetInt(planet3Gas3Slot) > limit3;
                        }, "La cantidad de radon no es suficiente.");
                        c.IncreaseCompletion(0.15f);
                    }
                }
                else if (conditionType == 1)
                {
                    if (m == 0)
                    {
                        c.Require(delegate (Challenge ch)
                        {
                            // Variant 1 requires both gases of the pair named for that KEL;
                            // failing either one gives the combined message.
                            return ch._GetInt(planet1Gas1Slot) > limit1 && ch._GetInt(planet1Gas2Slot) > limit2;
                        }, "La cantidad de argon o de xenon no es suficiente.");
                        c.IncreaseCompletion(0.15f);
                    }
                    else if (m == 1)
                    {
                        c.Require(delegate (Challenge ch)
                        {
                            return ch._GetInt(planet2Gas2Slot) > limit2 && ch._GetInt(planet2Gas3Slot) > limit3;
                        }, "La cantidad de xenon o de radon no es suficiente.");
                        c.IncreaseCompletion(0.15f);
                    }
                    else if (m == 2)
                    {
                        c.Require(delegate (Challenge ch)
                        {
                            return ch._GetInt(planet3Gas1Slot) > limit1 && ch._GetInt(planet3Gas3Slot) > limit3;
                        }, "La cantidad de argon o de radon no es suficiente.");
                        c.IncreaseCompletion(0.15f);
                    }
                }
                else
                {
                    if (m == 0)
                    {
                        // Variant 2 checks the first two jumps like variant 0, and any row except
                        // p3 passes both.
                        c.Require(delegate (Challenge ch)
                        {
                            return ch._GetInt(planet1Gas1Slot) > limit1;
                        }, "La cantidad de argon no es suficiente.");
                        c.IncreaseCompletion(0.15f);
                    }
                    else if (m == 1)
                    {
                        c.Require(delegate (Challenge ch)
                        {
                            return ch._GetInt(planet2Gas2Slot) > limit2;
                        }, "La cantidad de xenon no es suficiente.");
                        c.IncreaseCompletion(0.15f);
                    }
                    else if (m == 2)
                    {
                        c.Require(delegate (Challenge ch)
                        {
                            // FRISKIE passes where argon or xenon is at or below its limit, which
                            // is the negation of both TRISKIE and MISKIE fitting. With the
                            // generated data, only row p3 meets this.
                            return ch._GetInt(planet3Gas1Slot) <= limit1 || ch._GetInt(planet3Gas2Slot) <= limit2;
                        }, "TRISKIE y MISKIE podrían vivir aquí juntos.");
                        c.IncreaseCompletion(0.15f);
                    }
                }
                // Hides the planet scanner elements before the farewell lines, whatever state the
                // Run left them in.
                AddSteps_HidePlanetsScanner(c);

                if (m == 0)
                {
                    c.Say(Character.right, "Las condiciones son adecuadas. Adiós, TRISKIE.", true);
                    c.Wait(2);
                    c.Clear(Character.right);
                    c.Wait(1);
                    c.HideSpecialElement((int)specialElements.kel1);
                    c.Wait(1);
                }
                else if (m == 1)
                {
                    c.Say(Character.right, "Las condiciones son adecuadas. Adiós, MISKIE.", true);
                    c.Wait(2);
                    c.Clear(Character.right);
                    c.Wait(1);
                    c.HideSpecialElement((int)specialElements.kel2);
                    c.Wait(1);
                }
                else
                {
                    c.Say(Character.right, "Las condiciones son adecuadas. Adiós, FRISKIE.", true);
                    c.Wait(2);
                    c.Clear(Character.right);
                    c.Wait(1);
                    c.HideSpecialElement((int)specialElements.kel3);
                    c.Wait(1);
                }

                // Hides this jump's planet before the next jump shows its own element.
                c.HideSpecialElement((int)specialElements.planet1 + m);
            }

            // Shows the travel image once more after the last farewell; the 0.05 brings the
            // completion total to 1.0.
            c.ShowSpecialElement((int)specialElements.shipTravel);
            c.IncreaseCompletion(0.05f);
            c.Say(Character.left, "Ése fue nuestro último salto. Enhorabuena, capitán.", true);
            c.Wait(1);
            c.Say(Character.right, "Echaré de menos a esos babosos.", true);
            c.Wait(1);

            // Closes the connection opened at the start, after all database steps have run.
            c.RelationalDatabaseConnectionClose(dbSlot);
            c.Finish();

            return c;
        }
    }
}
