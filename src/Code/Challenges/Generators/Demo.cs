/*
 * Builds the tutorial mission by calling the Challenge's script methods in order on a fresh
 * instance from Challenge.Create, then returns it. The two officers speak in turn, and the script
 * waits for READY, then RECEIVE, then SEND. Completion is raised after each button and once more
 * at the end. Finish is the last call before the return.
 */
using System;

namespace DataTrek.Code.Challenges.Generators
{
	/// <summary>
	/// The DEMO mission: shows how a mission is played, with no files, datapuertos or databases.
	/// The player only presses the buttons that the officers ask for.
	/// </summary>
	public class Demo : Generator
	{
		public Demo(string user, string challengeCode) :base(user, challengeCode) {}

		public override Challenge Generate()
		{
			Challenge challenge = Challenge.Create();

            // Beginning of the challenge
			challenge.Say(Character.left, "Bienvenido al puente, capitán " + userName.ToUpper() + ". Soy su segundo al mando y le explicaré cada misión.", true);
			challenge.Wait(2.0f);
			challenge.Say(Character.right, "Y yo soy el oficial de datos. Le diré cómo vienen codificados los datos que recibamos.", true);
			challenge.Wait(2.0f);
			// Special element 0 stays shown from the introduction until HideSpecialElement(0) near
			// the end.
			challenge.ShowSpecialElement(0);
			challenge.Say(Character.left, "Frente a nosotros aparecerán otras naves. Cada raza se comunica a su manera: paquetes, datapuertos o bases de datos.", true);
			challenge.Say(Character.left, "Pulse [READY] cuando esté listo.", false);
			challenge.WaitForButton(ChallengeButton.ready);
			// Four increments of 0.25, one after each of the three buttons and one at the end, add
			// up to 1.0.
			challenge.IncreaseCompletion(0.25f);

			challenge.Say(Character.left, "Con [RECEIVE] recibiremos sus paquetes. Púlselo.", true);
			challenge.Clear(Character.right);
			challenge.WaitForButton(ChallengeButton.receive);
			challenge.IncreaseCompletion(0.25f);

			challenge.Say(Character.left, "Con [SEND] les enviaremos nuestra respuesta. Púlselo.", true);
			challenge.WaitForButton(ChallengeButton.send);
			challenge.IncreaseCompletion(0.25f);

            // End of the challenge
			challenge.Clear(Character.left);
			challenge.Wait(1.0f);
			challenge.Say(Character.left, "Al terminar cada misión la computadora le dará un código de resultado. Guárdelo bien.", true);
			challenge.HideSpecialElement(0);
			challenge.IncreaseCompletion(0.25f);
			challenge.Wait(1.0f);
			challenge.Say(Character.right, "Ya está listo para su primera misión, capitán.", true);
			challenge.Wait(1.0f);
			challenge.Finish();

			return challenge;
		}
	}
}
