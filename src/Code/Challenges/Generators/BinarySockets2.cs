/*
 * Builds a scripted guessing game played over a socket, in which the player's program must find a
 * hidden integer. Generate announces a range built from multiples of 100 and draws the secret
 * number. It then records a loop that reads one integer guess and answers 1 for higher, 2 for
 * lower or 0 for correct. As in the other socket generators, a random role picks which side hosts
 * the server, and the sockets are closed once the 0 reply has been sent.
 */
using System;

using DataTrek.Code.Challenges;

namespace DataTrek.Code.Challenges.Generators
{
	public class BinarySockets2 : Generator
	{
		public BinarySockets2(string user, string challengeCode) :base(user, challengeCode) {}
		
		/// <summary>
		/// Returns the recorded script. The secret number is captured by the Action lambda and only
		/// compared when that step runs, once for each guess.
		/// </summary>
		public override Challenge Generate()
		{
			string raceName = randomizer.GetRaceName(2);

			Challenge challenge = Challenge.Create();

			int serverClient = randomizer.Challenge_RandomInteger(0, 2);
			int socketPort = randomizer.Challenge_RandomInteger(1000, 1024);
			// The range bounds come from User_RandomInteger, while the secret itself comes from
			// Challenge_RandomInteger. Worked example: draws of 2 and 8 announce the range 200 to
			// 800.
			int numberRangeMin = randomizer.User_RandomInteger(1, 5) * 100;
			int numberRangeMax = randomizer.User_RandomInteger(5, 11) * 100;
			// The upper argument is numberRangeMax + 1. This is one past the largest value
			// announced, in the same way the other calls pass one past the largest value their
			// branches use.
			int number = randomizer.Challenge_RandomInteger(numberRangeMin, numberRangeMax + 1);

			int serverSlot = challenge._ReserveObject();
			int socketSlot = challenge._ReserveObject();
			int ipAddressSlot = challenge._ReserveString();
			challenge._SetString(ipAddressSlot, ipAddress);
			int socketPortSlot = challenge._ReserveInt();
			challenge._SetInt(socketPortSlot, socketPort);

			// Left unset here, because the Action step writes the answer code into it before each
			// send.
			int numberSendSlot = challenge._ReserveInt();
			int numberReceiveSlot = challenge._ReserveInt();

            // Beginning of the challenge
            challenge.ShowSpecialElement((int)specialElements.networkScanner);
			challenge.Say(Character.left, "Bienvenido al puente, capitán. Frente a nosotros están los " + raceName.ToUpper() + ".", true);
			challenge.Wait(2.0f);
			challenge.Say(Character.right, "Jugadores compulsivos que sólo entienden el lenguaje BINARIO y se comunican por datapuertos.", true);
			challenge.Wait(3.0f);
			challenge.Say(Character.left, "Así es. Quieren jugar al ascensor espacial.", true);
			challenge.Wait(2.0f);
			challenge.Say(Character.right, "Ya conoce las reglas: tenemos que adivinar un número mientras que ellos sólo nos dicen si tenemos que subir o bajar", true);
			challenge.Wait(2.0f);
			challenge.Say(Character.right, "Siempre en BINARIO, recuerde.", false);
			challenge.Say(Character.left, "Eso mismo. El protocolo será:", true);
			challenge.Say(Character.left, "1) Enviaremos un entero del " + numberRangeMin + " al " + numberRangeMax, false);
			challenge.Say(Character.left, "2) Responderán con otro: subir(1), bajar(2) o (0) si hemos ganado.", false);
			challenge.Say(Character.left, "3) Si no hemos ganado, volveremos al primer paso.", false);
			challenge.IncreaseCompletion(0.5f);
            // A value of 0 makes the challenge connect to the player's server after READY.
            // Otherwise the challenge opens a server and waits for the player to connect.
            if(serverClient == 0)
            {
                challenge.Say(Character.left, "Se conectarán a NUESTRO datapuerto " + socketPort + " en " + ipAddress + ".", false);
                challenge.Say(Character.left, "Pulse [READY] cuando esté listo.", false);
                challenge.WaitForButton(ChallengeButton.ready);
                challenge.SocketConnect(socketSlot, ipAddressSlot, socketPortSlot, "Dicen que no han podido establecer conexión con nuestro datapuerto");
            }
            else
            {
			    challenge.Say(Character.left, "Nos conectaremos a SU datapuerto " + socketPort + " en " + ipAddress + ".", false);
                challenge.SocketOpenServer(serverSlot, ipAddressSlot, socketPortSlot);
                challenge.SocketAccept(socketSlot, serverSlot);
            }
            // Label target for the guess loop. GotoIfFalse jumps back here until the answer sent
            // is 0.
            challenge.Tag("receiveloop");
            challenge.SocketReceiveInt(numberReceiveSlot, socketSlot, "Dicen que no pueden decodificar nuestro número");
            // Compares the guess with the secret. Example with secret 457: a guess of 500 stores 2
            // (go down), 450 stores 1 (go up), and 457 stores 0.
            challenge.Action(c => {
                if(c._GetInt(numberReceiveSlot) < number)
                    c._SetInt(numberSendSlot, 1);
                else if (c._GetInt(numberReceiveSlot) > number)
                    c._SetInt(numberSendSlot, 2);
                else
                    c._SetInt(numberSendSlot, 0);
            });
			// The answer is sent before the check, so the player also receives the final 0 that
			// tells them they have won.
			challenge.SocketSendInt(numberSendSlot, socketSlot, "Dicen que no han podido enviar su respuesta");
            // The result of this Check is what the following GotoIfFalse acts on. Any nonzero
            // answer sends control back to receiveloop, and the number of rounds has no limit.
            challenge.Check(c => c._GetInt(numberSendSlot) == 0);
            challenge.GotoIfFalse("receiveloop");
			challenge.SocketClose(socketSlot);
            // serverSlot holds a server only in the branch where the challenge hosted it.
            if(serverClient == 1)
    			challenge.SocketClose(serverSlot);
            // End of the challenge
            // Finish
            challenge.Clear(Character.left);
            challenge.Clear(Character.right);
            challenge.Wait(1.0f);
			challenge.Say(Character.left, "Veamos si se apartan...", true);
            challenge.Wait(2.0f);
            challenge.HideSpecialElement((int)specialElements.networkScanner);
            challenge.Wait(1.0f);
            // Together with the 0.5 granted before connecting, this brings completion to 1.0.
            challenge.IncreaseCompletion(0.5f);
            challenge.Say(Character.left, "Los " + raceName + " reconocen su victoria, capitán " + userName.ToUpper(), true);
            challenge.Wait(1.0f);
            challenge.Say(Character.right, "Hemos estado a la altura", true);
			challenge.Wait(1.0f);
			challenge.Finish();

			return challenge;
		}
	}
}
