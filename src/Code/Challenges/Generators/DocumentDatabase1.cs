/*
 * Generates a randomized tax-evasion challenge. It fills two MongoDB collections with per-citizen
 * income and expense entries and with summary declarations, narrates the task, waits for the
 * player, then checks which declaration the player marked. Generate only records steps on a
 * Challenge, and the seeding action, dialogue and checks run in the order they are added. Random
 * values drawn here, such as the fraud variant, the guilty citizen and the tolerance, are captured
 * by the lambdas, so seeding and checking agree on them. Two reserved object slots carry the open
 * connection and the query results between steps.
 */
using System;
using System.Collections.Generic;
using MongoDB.Bson;
using MongoDB.Driver;

namespace DataTrek.Code.Challenges.Generators
{
	/// <summary>
	/// Desafío consistente en encontrar cuál de los ciudadanos es un evasor
	/// Ej declaración de renta:
	///	{
	///		"idCiudadano": "000013",
	///		"ingresos": 513,
	///		"gastos": 858,
	///		"esEvasor": false
	///	}
	///	Ej de apunte (de tipo gasto):
	/// {
	///		"idCiudadano": "000125",
	///		"esIngreso": false,
	///		"importe": 292
	///	}
	/// </summary>
	public class DocumentDatabase1 : DatabasesBase
	{
		// -------------------------------------------------------------------------------------------------------------
		// CONSTRUCTOR
		// -------------------------------------------------------------------------------------------------------------

		public DocumentDatabase1(string user, string challengeCode) : base(user, challengeCode)
		{
		}

		// -------------------------------------------------------------------------------------------------------------
		// IMPLEMENTACION
		// -------------------------------------------------------------------------------------------------------------

		/// <summary>
		/// Invocada cuando se solicita este desafío
		/// </summary>
		public override Challenge Generate()
		{
			// These draws happen once, when the challenge is built, while the per-bill draws
			// happen inside the seeding action.
			Challenge challenge = Challenge.Create();

			// tipo de fraude (0:en ingresos,1:en ingresos y en gastos,2:o ingresos o gastos)
			int fraudVariant = randomizer.Challenge_RandomInteger(0, 3);
			// Only read when fraudVariant is 2, where it picks gastos (0) or ingresos (1) as the
			// single falsified total.
			int fraudVariantOrOption = randomizer.Challenge_RandomInteger(0, 2);

			// El nombre del planeta natal del malhechor
			string planetName = randomizer.Challenge_RandomName();

			// Resto datos relacionados con el desafío
			int numCitizens = randomizer.Challenge_RandomIntegerMedium();
			int billsPerCitizenMin = randomizer.Challenge_RandomIntegerSmall();
			// Bill counts span a minimum to twice that minimum, so a minimum of 5 gives 5 to 10
			// bills per citizen. Bill amounts use the same doubling.
			int billsPerCitizenMax = 2 * billsPerCitizenMin;
			int billAmountMin = randomizer.Challenge_RandomIntegerSmall();
			int billAmountMax = 2 * billAmountMin;
			// Index of the evader. The checker compares the marked document's parsed ID against
			// this number.
			int fraudCitizen = randomizer.Challenge_RandomInteger(numCitizens);

			// Honest totals are skewed by at most tolerableFraud percent, and the evader's
			// falsified totals by exactly inTolerableFraud percent. The 10–21 and 60–91 draw
			// bounds cannot overlap, so the evader always stands out.
			int tolerableFraud = randomizer.Challenge_RandomInteger(10, 21);
			int inTolerableFraud = randomizer.Challenge_RandomInteger(60, 91);

			// ### SCENE 1

			// Slots
			int connectionSlot = challenge._ReserveObject();
			// Holds the document list returned by the final find. The connection slot holds the
			// MongoClient that the seeding action casts back.
			int resultsSlot = challenge._ReserveObject();

			// Borrar y crear documentos y collections
			challenge.DocumentDatabaseConnectionOpen(connectionSlot);
			// Dropping and recreating both collections clears data from an earlier attempt, so
			// each run sees only fresh documents with every esEvasor false.
			challenge.DocumentDatabaseDeleteCollection(connectionSlot, "declaraciones");
			challenge.DocumentDatabaseDeleteCollection(connectionSlot, "anotaciones");
			challenge.DocumentDatabaseCreateCollection(connectionSlot, "declaraciones");
			challenge.DocumentDatabaseCreateCollection(connectionSlot, "anotaciones");

			// Crear documentos aleatorios
			challenge.Action(
				(Challenge c) => {
					// Obtener la base de datos y las colecciones
					MongoClient mongoClient = (MongoClient)c._GetObject(connectionSlot);
					// The database name comes from configuration. Collection names here must match
					// those created above and the one queried at the end.
					string databaseName = Config.Get("mongoDatabase", "");
					IMongoDatabase database = mongoClient.GetDatabase(databaseName);
					IMongoCollection<BsonDocument> declaracionesCollection = database.GetCollection<BsonDocument>("declaraciones");
					IMongoCollection<BsonDocument> anotacionesCollection = database.GetCollection<BsonDocument>("anotaciones");

					// Inicializar la collection
					List<BsonDocument> declaracionesList = new List<BsonDocument>();
					List<BsonDocument> anotacionesList = new List<BsonDocument>();
					for (int citizenIndex = 0; citizenIndex < numCitizens; citizenIndex++)
					{
						// Generar ID de ciudadano y datos de declaración y de notas correspondientes
						string citizenID = string.Format("{0:000000}", citizenIndex);
						// For each citizen, bill entries are generated and summed first, then the
						// sums are distorted to form the declaration.
						int billCount = randomizer.Challenge_RandomInteger(billsPerCitizenMin, billsPerCitizenMax + 1);
						BsonDocument declaracion = new BsonDocument();

						int totalIngresos = 0;
						int totalGastos = 0;
						for (int billIndex = 0; billIndex < billCount; billIndex++)
						{
							BsonDocument nota = new BsonDocument();
							int importe = randomizer.Challenge_RandomInteger(billAmountMin, billAmountMax + 1);
							// Coin flip: an even draw makes the entry income, otherwise it is an
							// expense.
							bool esIngreso = randomizer.Challenge_RandomInteger(0, 2) % 2 == 0 ? true : false;
							nota.Add("idCiudadano", new BsonString(citizenID));
							nota.Add("esIngreso", new BsonBoolean(esIngreso));
							nota.Add("importe", new BsonInt32(importe));
							// Real totals accumulate here, before any distortion is applied.
							totalIngresos += esIngreso ? importe : 0;
							totalGastos += !esIngreso ? importe : 0;
							anotacionesList.Add(nota);
						}

						// These defaults let every citizen, the evader included, misstate each
						// total by a random amount up to tolerableFraud percent.
						int gastosFraudMin = 0;
						int gastosFraudMax = tolerableFraud;
						int ingresosFraudMin = 0;
						int ingresosFraudMax = tolerableFraud;
						// For the evader, the totals chosen by the variant get a range pinned to
						// inTolerableFraud. A total that is not chosen keeps the tolerable
						// default.
						if (citizenIndex == fraudCitizen)
						{
							// en ingresos
							if (fraudVariant == 0)
							{
								ingresosFraudMin = inTolerableFraud;
								ingresosFraudMax = inTolerableFraud;
							}
							// en ingresos y en gastos
							else if (fraudVariant == 1)
							{
								gastosFraudMin = inTolerableFraud;
								gastosFraudMax = inTolerableFraud;
								ingresosFraudMin = inTolerableFraud;
								ingresosFraudMax = inTolerableFraud;
							}
							// en ingresos o gastos
							else if (fraudVariant == 2)
							{
								// Variant 2 falsifies exactly one total, chosen by
								// fraudVariantOrOption.
								if (fraudVariantOrOption == 0)
								{
									gastosFraudMin = inTolerableFraud;
									gastosFraudMax = inTolerableFraud;
								}
								else
								{
									ingresosFraudMin = inTolerableFraud;
									ingresosFraudMax = inTolerableFraud;
								}
							}
						}

						// The +1 follows the same upper-bound pattern as the other draws, so the
						// max itself is reachable and a pinned range yields its single value.
						int gastosFraud = randomizer.Challenge_RandomInteger(gastosFraudMin, gastosFraudMax + 1);
						int ingresosFraud = randomizer.Challenge_RandomInteger(ingresosFraudMin, ingresosFraudMax + 1);
						// Expenses are inflated and income is reduced, with the product truncated
						// toward zero. For example, real gastos of 500 at 15% becomes 500 + 75 =
						// 575, and real ingresos of 400 at 70% becomes 400 - 280 = 120.
						totalGastos = totalGastos + (int)(totalGastos * (gastosFraud / 100f));
						totalIngresos = totalIngresos - (int)(totalIngresos * (ingresosFraud / 100f));

						// The six-digit zero-padded ID, such as "000013" for index 13, is what the
						// checker parses back to compare with fraudCitizen.
						declaracion.Add("idCiudadano", new BsonString(citizenID));
						declaracion.Add("ingresos", new BsonInt32(totalIngresos));
						declaracion.Add("gastos", new BsonInt32(totalGastos));
						declaracion.Add("esEvasor", new BsonBoolean(false));
						declaracionesList.Add(declaracion);
					}
					// Declarations are inserted in citizen order, then all bill entries are
					// inserted in one batch.
					declaracionesCollection.InsertMany(declaracionesList);
					anotacionesCollection.InsertMany(anotacionesList);
				},
				null
			);

			// Show the planets scan
			challenge.ShowSpecialElement(65);

			// Intro
			challenge.Say(Character.left, "Bienvenido, capitán. Estamos orbitando el planeta " + planetName, true);
			challenge.Wait(3);
			challenge.Say(Character.left, "La población local solicita nuestra ayuda para identificar a su criminal más buscado.", false);
			challenge.Wait(4);
			challenge.Clear(Character.left);
			challenge.Say(Character.right, "¿Un sanginario asesino cibernético?", true);
			challenge.Wait(2);
			challenge.Clear(Character.right);
			challenge.Wait(1);
			challenge.Say(Character.right, "¿Un científico loco que amenaza con destruir la galaxia?", true);
			challenge.Wait(3);
			challenge.Clear(Character.right);
			challenge.Say(Character.left, "No, algo muchísimo peor.", true);
			challenge.Wait(3);
			challenge.Clear(Character.left);
			challenge.Wait(1);
			challenge.Say(Character.left, "Un EVASOR DE IMPUESTOS.", true);
			challenge.Wait(2);
			challenge.Clear(Character.left);
			challenge.Say(Character.right, "¡Oh!", true);
			challenge.Wait(2);
			challenge.Clear(Character.right);
			challenge.Say(Character.left, "Su sistema es parecido al de otros pueblos:", true);
			challenge.Wait(2);
			challenge.Say(Character.left, "Durante el año los ciudadanos anotan sus ingresos y sus gastos.", false);
			challenge.Wait(3);
			challenge.Say(Character.left, "Al final de éste presentan una declaración de los totales.", false);
			challenge.Wait(3);
			challenge.Say(Character.right, "¿Disponen de computadores para detectar los fraudes?", true);
			challenge.Wait(3);
			challenge.Say(Character.left, "Sólo de un banco de datos con los documentos.", true);
			challenge.Wait(2);
			challenge.Clear(Character.right);
			// The player is told tolerableFraud + 5 percent, which leaves a five-point margin
			// above the largest honest skew. For example, a tolerableFraud of 15 is shown as 20%.
			challenge.Say(Character.left, "De hecho, su tecnología es tan primitiva que toleran diferencias de hasta el " + (tolerableFraud + 5).ToString() + "% en lo declarado respecto a lo real", false);
			challenge.Wait(5);
			challenge.Say(Character.left, "Sin embargo dicen que quien buscamos ha hecho un fraude MUCHO mayor", false);
			challenge.Wait(3);
			challenge.Clear(Character.left);
			challenge.Say(Character.right, "¡A por él/ella/ello!", true);
			challenge.Wait(2);
			challenge.Clear(Character.right);
			challenge.Wait(1);

			// The completion steps of 0.25, 0.5 and 0.25 sum to one over the whole challenge.
			challenge.IncreaseCompletion(0.25f);

			// El científico nos analiza remotamente
			AddSteps_ShowPlanetsScanner(challenge);
			challenge.Say(Character.right, "Nuestra computadora está analizando remotamente sus documentos fiscales", true);
			AddSteps_RunPlanetsScanner(challenge, 30, 0.2f);
			AddSteps_HidePlanetsScanner(challenge);


			challenge.Wait(1);
			challenge.Say(Character.right, "Se han detectado dos colecciones de documentos:", true);
			challenge.Wait(2);
			challenge.Say(Character.right, "declaraciones: idCiudadano(string), ingresos(int), gastos(int), esEvasor(boolean)", false);
			challenge.Wait(2);
			challenge.Say(Character.right, "anotaciones: idCiudadano(string), esIngreso(boolean), importe(int)", false);
			challenge.Wait(2);
			challenge.Say(Character.right, "Toda anotación que no sea un ingreso es gasto, y en todas las declaraciones esEvasor es falso (por ahora)", false);
			challenge.Wait(2);
			challenge.Say(Character.left, "Tendrá que marcar la declaración fraudulenta poniendo a cierto esEvasor. Tenga en cuenta que que:", true);
			challenge.Wait(1);
			// This text mirrors the three fraudVariant cases used during seeding. Any value other
			// than 0 or 1 is described as the either-or case.
			string variantString;
			if (fraudVariant == 0) variantString = "en los INGRESOS.";
			else if (fraudVariant == 1) variantString = "en los INGRESOS y en los GASTOS.";
			else variantString = "en los INGRESOS o en los GASTOS.";
			// With a tolerableFraud of 15, the example reads 20% and a range of 80 to 120.
			challenge.Say(Character.left, "- Se tolera una diferencia máxima del " + (tolerableFraud + 5).ToString() + "% en la cifra declarada respecto a la real. P.e si la real es 100, se tolera de " + (100 - (tolerableFraud + 5)).ToString() + " a " + (100 + (tolerableFraud + 5)).ToString(), false);
			challenge.Wait(1);
			challenge.Say(Character.left, "- El fraude debe estar " + variantString, false);
			challenge.Wait(1);
			challenge.Say(Character.left, "Pulse [READY] cuando lo haya hecho", false);

			// Wait 
			challenge.IncreaseCompletion(0.5f);
			// The checks below come after the READY press, so they see the player's edits to the
			// declarations.
			challenge.WaitForButton(ChallengeButton.ready);
			challenge.Clear(Character.left);
			challenge.Clear(Character.right);

			// Check the results
			challenge.DocumentDatabaseFind(
				connectionSlot,
				resultsSlot,
				"declaraciones",
				"{ \"esEvasor\":true }"
			);
			// The find step stores the documents with esEvasor true in resultsSlot as a
			// List<BsonDocument>. Exactly one marked declaration is required.
			challenge.Require(
				// y el número de resultados es uno
				(Challenge c) => { return ((List<BsonDocument>)c._GetObject(resultsSlot)).Count == 1; },

				// Error message
				"Tenemos que marcar una declaración y sólo una, capitán"
			);
			challenge.Require(
				// El ciudadano marcado debe ser el evasor
				(Challenge c) => {
					// documents[0] exists only when the count check above held. The ID is compared
					// as a number, so "000013" matches a fraudCitizen of 13.
					List<BsonDocument> documents = (List<BsonDocument>)c._GetObject(resultsSlot);
					string citizenID = documents[0]["idCiudadano"].AsString;
					int citizenNumber = System.Int32.Parse(citizenID);
					return citizenNumber == fraudCitizen;
				},

				// Error message
				"Nuestra computadora ha revisado el cálculo y dice que el evasor no puede ser ése, capitán"
			);

			// Confirm the result
			challenge.IncreaseCompletion(0.25f);
			// This confirmation follows both checks, and the connection is closed after this
			// closing dialogue.
			challenge.Say(Character.left, "Sus autoridades confirman que el ciudadano que hemos señalado es el criminal que buscaban. Enhorabuena, capitán.", true);
			challenge.Wait(3);
			challenge.Say(Character.right, "¿Hacia dónde irá esa nave que acaba de salir disparada del planeta?", true);
			challenge.Wait(2);

			// Close connection
			challenge.DocumentDatabaseConnectionClose(connectionSlot);

			// Finish
			challenge.Finish();

			// OK
			return challenge;
		}
	}
}
