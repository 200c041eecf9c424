/*
 * Builds a scripted puzzle in which the player fills a jumps table so that four alpha and four
 * beta units, each seeded on a separate planet row, end up together on one planet. Generate first
 * recreates the planetas and saltos tables through the challenge's database steps. It then records
 * dialogue, waits for the ready button and replays the player's jumps one at a time. State is
 * shared through challenge slots reserved at the start: lambda steps write them through c, and
 * later Check, Say and Require steps read the same slots. Tag and Goto labels form the per-jump
 * loop, and the run passes only if fourteen or fewer jumps leave one planet row holding four of
 * each.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace DataTrek.Code.Challenges.Generators
{
	/// <summary>
	/// Generator for a single database challenge; all of its work happens in Generate, which
	/// assembles the step script and returns it.
	/// </summary>
	public class RelationalDatabase2 : DatabasesBase
	{
		/// <summary>
		/// Passes user and challenge code to the base type unchanged; the randomizer used in
		/// Generate is not declared here and comes from that base.
		/// </summary>
		public RelationalDatabase2(string user, string challengeCode)
			: base(user, challengeCode)
		{
		}

		/// <summary>
		/// Calls on challenge append steps in order. The lambdas passed to Action, Check and
		/// Require run when the script reaches them, with the challenge as c, so values cross
		/// between steps through slots rather than locals.
		/// </summary>
		public override Challenge Generate()
		{
			Challenge challenge = Challenge.Create();

			// Slots
			int connectionSlot						= challenge._ReserveObject();
			int resultsSlot							= challenge._ReserveObject();

			// Written by the loop action: false after a jump is applied, true once the index
			// passes the last jump, which sends the script to jumpsEnd.
			int jumpsDoneSlot						= challenge._ReserveBool();
			// The before pair keeps the load as it was when the current jump started, so the icons
			// and the dialogue can show the prior state after the action has already changed the
			// carried slots.
			int alphasCarriedBeforeSlot				= challenge._ReserveInt();
			int betasCarriedBeforeSlot				= challenge._ReserveInt();
			int alphasCarriedSlot					= challenge._ReserveInt();
			int betasCarriedSlot					= challenge._ReserveInt();
			// Planet counts after the current jump, written on each pass alongside the database
			// update.
			int alphasInPlanetSlot					= challenge._ReserveInt();
			int betasInPlanetSlot					= challenge._ReserveInt();
			int jumpIndexSlot						= challenge._ReserveInt();
			int jumpsListSlot						= challenge._ReserveObject();
			int jumpPlanetSlot						= challenge._ReserveInt();

			// These texts are composed by the loop action and read later by Say steps that take a
			// slot instead of a literal.
			int sayTextJumpSlot						= challenge._ReserveString();
			int sayTextBeforeSlot					= challenge._ReserveString();
			int sayTextActionSlot					= challenge._ReserveString();
			int sayTextAfterSlot					= challenge._ReserveString();

			// Carries a rule break from the loop action to the Require that runs after the action
			// text is spoken.
			int isErrorSlot							= challenge._ReserveBool();
			int sayTextErrorSlot					= challenge._ReserveString();

			// Set after the loop from the final planet query; the last Require reads it.
			int isDoneSlot							= challenge._ReserveBool();

			// Create database, tables and planets
			challenge._SetInt(jumpPlanetSlot, 0);
			// Carried counts start at zero, and the first jump reads them as its prior load.
			challenge._SetInt(alphasCarriedBeforeSlot, 0);
			challenge._SetInt(betasCarriedBeforeSlot, 0);
			challenge._SetInt(alphasCarriedSlot, 0);
			challenge._SetInt(betasCarriedSlot, 0);

			challenge.RelationalDatabaseConnectionOpen(connectionSlot);
			// saltos is dropped before planetas because its idPlaneta column references planetas;
			// CASCADE also removes objects that depend on the dropped tables.
			challenge.RelationalDatabaseNonQuery(connectionSlot, "DROP TABLE IF EXISTS saltos CASCADE;");
			challenge.RelationalDatabaseNonQuery(connectionSlot, "DROP TABLE IF EXISTS planetas CASCADE;");
			challenge.RelationalDatabaseNonQuery(connectionSlot, "CREATE TABLE planetas\n"
																	+ "(\n"
																	+ "    id INT PRIMARY KEY,\n"
																	+ "    nombre VARCHAR(100) NOT NULL,\n"
																	+ "    alfas INT NOT NULL,\n"
																	+ "    betas INT NOT NULL\n"
																	+ ")\n"
																	+ ""
																	);
			// Through the foreign key, every jump must name an existing planet id. The id primary
			// key sets the order the replay reads the rows in.
			challenge.RelationalDatabaseNonQuery(connectionSlot, "CREATE TABLE saltos\n"
																	+ "(\n"
																	+ "    id INT PRIMARY KEY,\n"
																	+ "    idPlaneta INT REFERENCES planetas(id) NOT NULL,\n"
																	+ "    accion INT NOT NULL\n"
																	+ ")\n"
																	+ ""
																	);

			// Seeds planets 0 to 99 with random names and no units. Single quotes in a name are
			// doubled so the SQL string literal stays intact, and a null name becomes an empty
			// string.
			for (int i = 0 ; i < 100 ; i++)
			{
				challenge.RelationalDatabaseNonQuery(connectionSlot,
													 "INSERT INTO planetas (id, nombre, alfas, betas) VALUES ("
														 + i.ToString() + ", "
														 + "'" + (randomizer.Challenge_RandomName() ?? "").Replace("'", "''") + "', "
														 + 0.ToString() + ", "
														 + 0.ToString() + ");"
					);
			}

			int[] alphaPlanets;
			int[] betaPlanets;

			alphaPlanets = new int[4];
			betaPlanets = new int[4];

			// Alpha planets are drawn from bounds starting at 0, 10, 20 and 30, and beta planets
			// from bounds starting at 50, 60, 70 and 80. No two ranges overlap, so the eight units
			// sit on eight different planets, as the dialogue states.
			alphaPlanets[0] = randomizer.Challenge_RandomInteger(0, 9);
			alphaPlanets[1] = randomizer.Challenge_RandomInteger(10, 19);
			alphaPlanets[2] = randomizer.Challenge_RandomInteger(20, 29);
			alphaPlanets[3] = randomizer.Challenge_RandomInteger(30, 39);

			betaPlanets[0] = randomizer.Challenge_RandomInteger(50, 59);
			betaPlanets[1] = randomizer.Challenge_RandomInteger(60, 69);
			betaPlanets[2] = randomizer.Challenge_RandomInteger(70, 79);
			betaPlanets[3] = randomizer.Challenge_RandomInteger(80, 89);

			// Each chosen planet gets a count of one, giving totals of four alphas and four betas,
			// which the final four-and-four query depends on.
			for (int i = 0 ; i < 4 ; i++)
			{
				challenge.RelationalDatabaseNonQuery(connectionSlot,
													 "UPDATE planetas SET alfas = 1 WHERE id = "
														+ alphaPlanets[i].ToString() + ";"
					);
			}

			for (int i = 0 ; i < 4 ; i++)
			{
				challenge.RelationalDatabaseNonQuery(connectionSlot,
													 "UPDATE planetas SET betas = 1 WHERE id = "
														+ betaPlanets[i].ToString() + ";"
					);
			}

			// Introductory text
			challenge.Say(Character.left, "Bienvenido, capitán. La federación ha confiscado KELs de contrabando en diferentes planetas y nos pide que los agrupemos.", true);
			challenge.Wait(4);
			
			challenge.Say(Character.right, "Menos mal que ya hice testamento.", true);
			challenge.Wait(2);

			challenge.Clear(Character.right);
			challenge.Say(Character.left, "Sin duda es una tarea delicada.", true);
			challenge.Wait(2);
			
			challenge.Say(Character.left, "Ya conoce el problema, algunos KELs son alfas y otros beta", true);
			challenge.Wait(3);
			
			challenge.Say(Character.left, "y cuando de los grupos está en minoría, produce una \"reacción exotérmica significativa\".", false);
			challenge.Wait(3);
			
			challenge.Say(Character.right, "En otras palabras: ¡BUM!", true);
			challenge.Wait(2);
			
			challenge.Clear(Character.right);
			challenge.Say(Character.left, "El comunicado dice que en estos momentos hay cuatro alfas y cuatro betas en este sector, cada uno en un planeta diferente.", true);
			challenge.Wait(3);
			
			challenge.Say(Character.left, "Nuestra misión es reunirlos a todos en el mismo.", false);
			challenge.Wait(2);
			
			challenge.Say(Character.right, "Y llegar de una pieza.", true);
			challenge.Wait(2);
			
			challenge.Clear(Character.right);
			challenge.Say(Character.left, "Preferiblemente.", true);
			challenge.Wait(2);
			
			challenge.Clear(Character.left);
			challenge.Wait(1);
			
			challenge.Say(Character.right, "La computadora está buscando una ruta óptima", true);
			AddSteps_ShowRoutesScanner(challenge);
			AddSteps_RunRoutesScanner(challenge, 10, 0.2f);
			AddSteps_ErrorRoutesScanner(challenge, 0.1f);
			challenge.Say(Character.right, "Vaya, la conexión entre la computadora y las tablas de navegación vuelve a fallar.", true);
			challenge.Wait(2);
			
			challenge.Say(Character.right, "Pero dice que puede realizarse en catorce saltos.", false);
			challenge.Wait(2);

			challenge.Clear(Character.right);
			challenge.Say(Character.left, "Para establecer esos catorce saltos (o menos) tenga en cuenta que:", true);
			challenge.Wait(2);
			
			challenge.Say(Character.left, "1) Al llegar al destino de cada salto puede RECOGER o DEJAR todos los KELs", false);
			challenge.Wait(1);
			
			challenge.Say(Character.left, "2) Nuestra nave puede cargar como máximo dos alfas y dos betas", false);
			challenge.Wait(1);
			
			challenge.Say(Character.left, "3) En ningún momento los alfas o los betas pueden estar en minoría.", false);
			challenge.Wait(4);
			
			challenge.Say(Character.right, "Las tablas de navegación son:", true);
			challenge.Wait(2);
			
			challenge.Say(Character.right, "planetas: id(entero), nombre(texto), alfas(entero), betas(entero)", false);
			challenge.Wait(2);
			
			challenge.Say(Character.right, "saltos: id(entero), idPlaneta(entero), accion(entero)", false);
			challenge.Wait(2);
			
			challenge.Say(Character.right, "La acción debe ser 0 para recoger y 1 para dejar. P.e. para recoger en el planeta 34 y después dejar en el 84 introduzca (1, 34, 0) y (2, 84, 1) en la tabla de saltos", false);
			challenge.Wait(2);
			
			challenge.Say(Character.left, "Pulse [READY] cuando haya introducido los saltos en la tabla correspondiente", false);
			// The script waits here for the ready button; everything after this reads the saltos
			// table the player filled.
			challenge.WaitForButton(ChallengeButton.ready);
			challenge.Clear(Character.left);
			challenge.Clear(Character.right);

			AddSteps_HideRoutesScanner(challenge);
			
			// Checks
			challenge.RelationalDatabaseQueryOpen(connectionSlot, resultsSlot,
												  "SELECT COUNT(*) FROM saltos;"
				);

			// Fails the run when saltos has more than 14 rows. An empty table passes this check
			// but later fails the final grouping query, because no planet starts with four of
			// each.
			challenge.Require((c) =>
				{
					DbDataReader reader = (DbDataReader) c._GetObject(resultsSlot);

					reader.Read();

					return reader.GetInt32(0) <= 14;
				},
				"La ruta excede la cantidad de saltos que podemos hacer con nuestras reservas de combustible actuales"
				);

			challenge.RelationalDatabaseQueryClose(resultsSlot);

			challenge.RelationalDatabaseQueryOpen(connectionSlot, resultsSlot,
												  "SELECT * FROM saltos ORDER BY id;"
				);

			// Copies the jumps into a list stored in jumpsListSlot so the loop can index them by
			// position. List position, not the id value, decides replay order, so gaps between ids
			// are allowed.
			challenge.Action((c) =>
				{
					DbDataReader reader = (DbDataReader) c._GetObject(resultsSlot);
					List<JumpData> jumpsList = new List<JumpData>();

					while (reader.Read())
					{
						// Columns are read by position: 1 is idPlaneta and 2 is accion. Rows come
						// back in jump id order.
						jumpsList.Add(new JumpData { planet = reader.GetInt32(1), action = reader.GetInt32(2) });
					}
					
					c._SetObject(jumpsListSlot, jumpsList);
				},
				null
				);

			challenge.RelationalDatabaseQueryClose(resultsSlot);

			// The index is reset before the jumpsLoop tag, so the reset runs once and each pass
			// continues from the stored index.
			challenge.SetInt(jumpIndexSlot, 0);
			challenge.Tag("jumpsLoop");
			
			// Applies one jump per pass: it reads the destination row, moves units between ship
			// and planet, checks the rules, writes the planet back and stores the texts. The row
			// is updated even when a rule is broken; only the Require placed after the action text
			// acts on the error.
			challenge.Action((c) =>
				{
					List<JumpData>	jumpsList				= (List<JumpData>) c._GetObject(jumpsListSlot);
					int				jumpIndex				= c._GetInt(jumpIndexSlot);
					bool			isError					= false;
					string			sayTextError			= "";
					string			sayTextJump				= "";
					string			sayTextBefore			= "";
					string			sayTextAction			= "";
					string			sayTextAfter			= "";

					if (jumpIndex < jumpsList.Count)
					{
						sayTextJump = "Iniciamos el salto " + (jumpIndex + 1).ToString();
						c._SetString(sayTextJumpSlot, sayTextJump);

						int alphasCarried = c._GetInt(alphasCarriedSlot);
						int betasCarried = c._GetInt(betasCarriedSlot);

						int alphasCarriedBefore = alphasCarried;
						int betasCarriedBefore = betasCarried;

						c._SetInt(alphasCarriedBeforeSlot, alphasCarriedBefore);
						c._SetInt(betasCarriedBeforeSlot, betasCarriedBefore);
						
						int jumpPlanet = jumpsList[jumpIndex].planet;
						int jumpAction = jumpsList[jumpIndex].action;

						c._SetInt(jumpPlanetSlot, jumpPlanet);

						DbCommand cmd = ((DbConnection) c._GetObject(connectionSlot)).CreateCommand();

						// Leemos los datos del planeta destino
						cmd.CommandText = "SELECT * FROM planetas WHERE id = "
											+ jumpPlanet.ToString()
											+ ";";

						DbDataReader resultsData = cmd.ExecuteReader();

						resultsData.Read();

						string planetName = resultsData.GetString(1);

						int alphasInPlanet = resultsData.GetInt32(2);
						int betasInPlanet = resultsData.GetInt32(3);

						int alphasInPlanetBefore = alphasInPlanet;
						int betasInPlanetBefore = betasInPlanet;

						resultsData.Close();

						// Action 0 picks up everything on the planet. Carrying 0 alphas and 1 beta
						// to a planet with 1 alpha gives 1 and 1, which passes. Carrying 2 alphas
						// and picking up 1 beta gives 2 against 1 and flags an error. A load of
						// only one kind is allowed.
						if (jumpAction == 0)
						{
							alphasCarried += alphasInPlanet;
							betasCarried += betasInPlanet;
							alphasInPlanet = 0;
							betasInPlanet = 0;

							if (betasCarried != 0 && alphasCarried != 0)
							{
								if (betasCarried > alphasCarried)
								{
									isError = true;
									sayTextError = "¡UN MOMENTO! ¡SI HACEMOS ESO ESTAREMOS CARGANDO MÁS BETAS QUE ALFAS!";
								}
								else if (alphasCarried > betasCarried)
								{
									isError = true;
									sayTextError = "¡UN MOMENTO! ¡SI HACEMOS ESO ESTAREMOS CARGANDO MÁS ALFAS QUE BETAS!";
								}
							}

							sayTextBefore = "Estamos en " + planetName
												+ ", el planeta " + (jumpPlanet + 1).ToString()
												+ ". Llevamos " + alphasCarriedBefore.ToString()
												+ " alphas y " + betasCarriedBefore.ToString()
												+ " betas";

							sayTextAction = "Vamos a recoger " + alphasInPlanetBefore.ToString() + " alfas y "
												+ betasInPlanetBefore.ToString() + " betas.";

							sayTextAfter = "Ahora llevamos " + alphasCarried.ToString()
													+ " alphas y " + betasCarried.ToString()
													+ " betas";
						}
						else
						{
							// Any action other than 0 drops the whole load onto the planet.
							// Dropping 0 alphas and 1 beta on a planet holding 1 alpha leaves 1
							// and 1. The same minority rule is applied to the planet's counts, and
							// a planet holding only one kind passes.
							alphasInPlanet += alphasCarried;
							betasInPlanet += betasCarried;
							alphasCarried = 0;
							betasCarried = 0;

							if (alphasInPlanet != 0 && betasInPlanet != 0)
							{
								if (betasInPlanet > alphasInPlanet)
								{
									isError = true;
									sayTextError = "¡UN MOMENTO! ¡SI HACEMOS ESO EN EL PLANETA HABRÁ MÁS BETAS QUE ALFAS!";
								}
								else if (alphasInPlanet > betasInPlanet)
								{
									isError = true;
									sayTextError = "¡UN MOMENTO! ¡SI HACEMOS ESO EN EL PLANETA HABRÁ MÁS ALFAS QUE BETAS!";
								}
							}

							sayTextBefore = "Estamos en " + planetName
												+ ", el planeta " + (jumpPlanet + 1).ToString()
												+ ". En él hay " + alphasInPlanetBefore.ToString()
												+ " alphas y " + betasInPlanetBefore.ToString()
												+ " betas";

							sayTextAction = "Vamos a dejar " + alphasCarriedBefore.ToString() + " alfas y "
												+ betasCarriedBefore.ToString() + " betas.";

							sayTextAfter = "Ahora en el planeta hay " + alphasInPlanet.ToString()
													+ " alphas y " + betasInPlanet.ToString()
													+ " betas";
						}

						// Capacity is checked after the minority rule and replaces its message, so
						// with 3 alphas and 1 beta the player sees the capacity error. After a
						// drop both carried counts are zero, so only a pickup can reach this.
						if (alphasCarried > 2)
						{
							isError = true;
							sayTextError = "No podemos cargar tantos alfas";
						}
						else if (betasCarried > 2)
						{
							isError = true;
							sayTextError = "No podemos cargar tantos betas";
						}

						c._SetInt(alphasCarriedSlot, alphasCarried);
						c._SetInt(betasCarriedSlot, betasCarried);
						c._SetInt(alphasInPlanetSlot, alphasInPlanet);
						c._SetInt(betasInPlanetSlot, betasInPlanet);
						
						// Actualizamos el planeta
						cmd.CommandText = "UPDATE planetas SET alfas=" + alphasInPlanet.ToString()
												+ ", betas=" + betasInPlanet.ToString()
												+ " WHERE id=" + jumpPlanet.ToString()
												+ ";";
						
						// Writes the new counts back so later jumps to the same planet, and the
						// final four-and-four query, see them.
						cmd.ExecuteNonQuery();
						
						c._SetBool(isErrorSlot, isError);
						c._SetString(sayTextErrorSlot, sayTextError);
						c._SetString(sayTextBeforeSlot, sayTextBefore);
						c._SetString(sayTextActionSlot, sayTextAction);
						c._SetString(sayTextAfterSlot, sayTextAfter);

						// The index advances here and is stored at the end of the action, so the
						// next pass reads the following jump.
						jumpIndex++;
						c._SetBool(jumpsDoneSlot, false);
					}
					else
					{
						// With no jumps left, the before slots are refreshed to the final load so
						// the icon checks ahead of the jumpsDone branch reflect it; then jumpsDone
						// is set.
						int alphasCarried = c._GetInt(alphasCarriedSlot);
						int betasCarried = c._GetInt(betasCarriedSlot);
						
						int alphasCarriedBefore = alphasCarried;
						int betasCarriedBefore = betasCarried;

						c._SetInt(alphasCarriedBeforeSlot, alphasCarriedBefore);
						c._SetInt(betasCarriedBeforeSlot, betasCarriedBefore);

						c._SetBool(jumpsDoneSlot, true);
					}
					
					c._SetInt(jumpIndexSlot, jumpIndex);
				},
				null
				);

			// Prepara el say
			challenge.Check((c) =>
				{
					// These four checks run on each pass before the jumpsDone branch. They show
					// element 60 for at least one alpha, 61 for two, and 62 and 63 likewise for
					// betas, and hide each element otherwise.
					return c._GetInt(alphasCarriedBeforeSlot) > 0;
				}
				);

			challenge.GotoIfFalse("alpha1BeforeHide");
			challenge.ShowSpecialElement(60);
			challenge.Goto("alpha1BeforeEnd");
			challenge.Tag("alpha1BeforeHide");
			challenge.HideSpecialElement(60);
			challenge.Tag("alpha1BeforeEnd");

			challenge.Check((c) =>
				{
					return c._GetInt(alphasCarriedBeforeSlot) > 1;
				}
				);

			challenge.GotoIfFalse("alpha2BeforeHide");
			challenge.ShowSpecialElement(61);
			challenge.Goto("alpha2BeforeEnd");
			challenge.Tag("alpha2BeforeHide");
			challenge.HideSpecialElement(61);
			challenge.Tag("alpha2BeforeEnd");

			challenge.Check((c) =>
				{
					return c._GetInt(betasCarriedBeforeSlot) > 0;
				}
				);

			challenge.GotoIfFalse("beta1BeforeHide");
			challenge.ShowSpecialElement(62);
			challenge.Goto("beta1BeforeEnd");
			challenge.Tag("beta1BeforeHide");
			challenge.HideSpecialElement(62);
			challenge.Tag("beta1BeforeEnd");

			challenge.Check((c) =>
				{
					return c._GetInt(betasCarriedBeforeSlot) > 1;
				}
				);

			challenge.GotoIfFalse("beta2BeforeHide");
			challenge.ShowSpecialElement(63);
			challenge.Goto("beta2BeforeEnd");
			challenge.Tag("beta2BeforeHide");
			challenge.HideSpecialElement(63);
			challenge.Tag("beta2BeforeEnd");

			// Introducimos y sacamos alfas y betas a nuestro planeta
			challenge.Check((c) =>
				{
					return c._GetBool(jumpsDoneSlot);
				}
				);

			challenge.GotoIfTrue("jumpsEnd");
					
			challenge.Say(Character.left, sayTextJumpSlot, true);
			
			AddSteps_ShowTravel(challenge);
			challenge.Wait(2);
			AddSteps_HideTravel(challenge);
			
			challenge.Tag("PlanetShow1");
			
			challenge.Check((c) =>
				{
					// Shows one of elements 64 to 67, chosen by planet id modulo 4; for example,
					// planet 34 gives 2 and shows element 66.
					return c._GetInt(jumpPlanetSlot) % 4 == 0;
				}
				);
			
			challenge.GotoIfFalse("PlanetShow2");
			challenge.ShowSpecialElement(64);
			challenge.Goto("PlanetsShowEnd");
			
			challenge.Tag("PlanetShow2");
			
			challenge.Check((c) =>
				{
					return c._GetInt(jumpPlanetSlot) % 4 == 1;
				}
				);
			
			challenge.GotoIfFalse("PlanetShow3");
			challenge.ShowSpecialElement(65);
			challenge.Goto("PlanetsShowEnd");
			
			challenge.Tag("PlanetShow3");
			
			challenge.Check((c) =>
				{
					return c._GetInt(jumpPlanetSlot) % 4 == 2;
				}
				);
			
			challenge.GotoIfFalse("PlanetShow4");
			challenge.ShowSpecialElement(66);
			challenge.Goto("PlanetsShowEnd");
			
			challenge.Tag("PlanetShow4");
			
			challenge.Check((c) =>
				{
					return c._GetInt(jumpPlanetSlot) % 4 == 3;
				}
				);
			
			challenge.GotoIfFalse("PlanetsShowEnd");
			challenge.ShowSpecialElement(67);
			
			challenge.Tag("PlanetsShowEnd");

			challenge.Say(Character.left, sayTextBeforeSlot, true);

			challenge.Wait(2);

			challenge.Say(Character.left, sayTextActionSlot, false);
			
			challenge.Wait(2);
			
			// Runs after the action text is spoken. When a rule was broken, the failure message is
			// the text stored in sayTextErrorSlot.
			challenge.Require((c) =>
				{
					return !c._GetBool(isErrorSlot);
				},
				sayTextErrorSlot
				);

			challenge.Check((c) =>
				{
					// Same icon pattern as the before checks, now driven by the load after the
					// jump.
					return c._GetInt(alphasCarriedSlot) > 0;
				}
				);

			challenge.GotoIfFalse("alpha1Hide");
			challenge.ShowSpecialElement(60);
			challenge.Goto("alpha1End");
			challenge.Tag("alpha1Hide");
			challenge.HideSpecialElement(60);
			challenge.Tag("alpha1End");

			challenge.Check((c) =>
				{
					return c._GetInt(alphasCarriedSlot) > 1;
				}
				);

			challenge.GotoIfFalse("alpha2Hide");
			challenge.ShowSpecialElement(61);
			challenge.Goto("alpha2End");
			challenge.Tag("alpha2Hide");
			challenge.HideSpecialElement(61);
			challenge.Tag("alpha2End");

			challenge.Check((c) =>
				{
					return c._GetInt(betasCarriedSlot) > 0;
				}
				);

			challenge.GotoIfFalse("beta1Hide");
			challenge.ShowSpecialElement(62);
			challenge.Goto("beta1End");
			challenge.Tag("beta1Hide");
			challenge.HideSpecialElement(62);
			challenge.Tag("beta1End");

			challenge.Check((c) =>
				{
					return c._GetInt(betasCarriedSlot) > 1;
				}
				);

			challenge.GotoIfFalse("beta2Hide");
			challenge.ShowSpecialElement(63);
			challenge.Goto("beta2End");
			challenge.Tag("beta2Hide");
			challenge.HideSpecialElement(63);
			challenge.Tag("beta2End");

			challenge.Say(Character.left, sayTextAfterSlot, false);

			challenge.Wait(2);

			// Returns to jumpsLoop, where the action either applies the next jump or sets
			// jumpsDone.
			challenge.Goto("jumpsLoop");

			challenge.Tag("jumpsEnd");

			// Buscamos el planeta con los cuatro alfas y los cuatro betas
			challenge.RelationalDatabaseQueryOpen(connectionSlot, resultsSlot,
												  "SELECT * FROM planetas WHERE alfas = 4 AND betas = 4;"
				);

			// Success needs one planet row with alfas = 4 and betas = 4. Since only four of each
			// exist, all eight units must sit on that planet with none carried. Any returned row
			// sets isDone.
			challenge.Action((c) =>
				{
					DbDataReader reader = (DbDataReader) c._GetObject(resultsSlot);
					bool isDone = false;

					if (reader.Read())
					{
						isDone = true;
					}

					c._SetBool(isDoneSlot, isDone);
				},
				null
				);

			challenge.RelationalDatabaseQueryClose(resultsSlot);

			challenge.Require((c) =>
				{
					return c._GetBool(isDoneSlot);
				},
				"Tras efectuar todos los saltos, no hemos conseguido agrupar a los KELs en el mismo planeta"
				);

			// Despedida
			challenge.Say(Character.left, "Con este último salto los hemos agrupado a todos. Enhorabuena, capitán.", true);
			challenge.Wait(1);
			challenge.Say(Character.right, "No repitamos esto, por favor.", true);
			challenge.Wait(1);

			challenge.RelationalDatabaseConnectionClose(connectionSlot);

			challenge.Finish();

			return challenge;
		}

		/// <summary>
		/// One replayed row of saltos: planet holds idPlaneta and action holds accion, where 0
		/// picks up and any other value drops.
		/// </summary>
		class JumpData
		{
			public int			planet;
			public int			action;
		}
	}
}
