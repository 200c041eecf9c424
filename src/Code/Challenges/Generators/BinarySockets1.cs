/*
 * Builds a scripted socket challenge in which the player plays a three-move game of meteoro, disco
 * and blaster against an alien race. Generate draws random values and reserves typed storage slots
 * in the Challenge. It then records dialogue, waits and socket steps, which read and write those
 * slots when they run. A random role decides whether the challenge connects to the player's server
 * or opens its own server for the player to join. In both cases it sends one integer move, reads
 * one integer reply, and requires that reply to be the move that beats the one it sent.
 */
using System;

using DataTrek.Code.Challenges;

namespace DataTrek.Code.Challenges.Generators
{
	public class BinarySockets1 : Generator
	{
		public BinarySockets1(string user, string challengeCode) :base(user, challengeCode) {}
		
		/// <summary>
		/// Returns the recorded script. Locals such as numberExpected are captured by the Require
		/// lambda and compared only when that step runs, against whatever the receive step stored.
		/// </summary>
		public override Challenge Generate()
		{
            // Holds the move that beats numberSend, following the rules given in the dialogue:
            // disco beats meteoro, blaster beats disco and meteoro beats blaster.
            int numberExpected;
			string raceName = randomizer.GetRaceName(2);

			Challenge challenge = Challenge.Create();

			// A value of 0 makes the player host the server. Any other value makes the challenge
			// host it, and this also decides whether serverSlot has to be closed at the end.
			int serverClient = randomizer.Challenge_RandomInteger(0, 2);
			int socketPort = randomizer.Challenge_RandomInteger(1000, 1024);
			// Worked example: numberSend 1 (disco) goes out as 1, and the player must answer 2
			// (blaster). If numberSend is 2, the expected answer is 0.
			int numberSend = randomizer.Challenge_RandomInteger(0, 3);
            if(numberSend == 0) // Meteoro
                numberExpected = 1;
            else if(numberSend == 1) // Disco
                numberExpected = 2;
            else // Blaster
                numberExpected = 0;

			// Slots are indices into the challenge's storage. Steps refer to slots instead of
			// values so that a later step can read what an earlier step wrote.
			int socketSlot = challenge._ReserveObject();
			int serverSlot = challenge._ReserveObject();
			int ipAddressSlot = challenge._ReserveString();
			challenge._SetString(ipAddressSlot, ipAddress);
			int socketPortSlot = challenge._ReserveInt();
			challenge._SetInt(socketPortSlot, socketPort);
			int numberSendSlot = challenge._ReserveInt();
			challenge._SetInt(numberSendSlot, numberSend);
			// Stays empty until SocketReceiveInt writes the player's reply into it. Require then
			// reads it from there.
			int numberReceiveSlot = challenge._ReserveInt();

            // Beginning of the challenge
            challenge.ShowSpecialElement((int)specialElements.networkScanner);
			challenge.Say(Character.left, "Bienvenido, capitán. Ésa es una nave " + raceName.ToUpper() + ".", true);
			challenge.Wait(2.0f);
			challenge.Say(Character.right, "Jugadores compulsivos online que sólo entienden el lenguaje BINARIO y se comunican por datapuertos.", false);
			challenge.Wait(3.0f);
			challenge.Say(Character.left, "Ciertamente. Sólo se apartarán si les vencemos a meteoro disco blaster.", true);
			challenge.Wait(2.0f);
			challenge.Say(Character.right, "Ya conoce las reglas: meteoro gana a blaster, disco gana a meteoro y blaster gana a disco", false);
			challenge.Wait(2.0f);
			challenge.Say(Character.left, "Eso mismo. El protocolo será:", true);
			challenge.Say(Character.left, "1) Enviarán un número ENTERO que será meteoro(0), disco(1) o blaster(2)", false);
			challenge.Say(Character.left, "2) Responderemos con otro entero que gane al suyo.", false);
			// Half of the completion is granted here, and the other 0.5 is granted at the end, so
			// a finished run totals 1.0.
			challenge.IncreaseCompletion(0.5f);
            if(serverClient == 0)
            {
                challenge.Say(Character.left, "Se conectarán a NUESTRO datapuerto " + socketPort + " en " + ipAddress + ".", false);
                challenge.Say(Character.left, "Pulse [READY] cuando esté listo.", false);
                challenge.WaitForButton(ChallengeButton.ready);
                // Here the challenge acts as the client, so the player's server must already be
                // listening when READY is pressed. WaitForButton holds the script until that
                // press.
                challenge.SocketConnect(socketSlot, ipAddressSlot, socketPortSlot, "Dicen que no han podido establecer una conexión con el datapuerto o se ha producido un error");
            }
            else
            {
			    challenge.Say(Character.left, "Nos conectaremos a SU datapuerto " + socketPort + " en " + ipAddress + ". Ya están a la espera.", false);
                // serverSlot keeps the listening server and socketSlot keeps the accepted
                // connection, so the two can be closed separately.
                challenge.SocketOpenServer(serverSlot, ipAddressSlot, socketPortSlot);
                challenge.SocketAccept(socketSlot, serverSlot);
            }
			// Send comes before receive because in this protocol the aliens move first and the
			// player answers.
			challenge.SocketSendInt(numberSendSlot, socketSlot, "Dicen que no han podido enviar su número por el datapuerto");
			challenge.SocketReceiveInt(numberReceiveSlot, socketSlot, "Dicen que no han podido recibir nuestra respuesta");
			challenge.SocketClose(socketSlot);
            // serverSlot only holds a server in the branch where serverClient is 1, so that is the
            // only case that closes it.
            if(serverClient == 1)
    			challenge.SocketClose(serverSlot);
            // Compares the stored reply with numberExpected when this step runs. The message
            // covers a reply that arrived but is not the winning move.
            challenge.Require(c => numberExpected == c._GetInt(numberReceiveSlot), "Dicen que el número les ha llegado pero hemos perdido.");
            // End of the challenge
            // Finish
            challenge.Clear(Character.left);
            challenge.Clear(Character.right);
            challenge.Wait(1.0f);
			challenge.Say(Character.left, "Veamos si se apartan...", true);
            challenge.Wait(2.0f);
            challenge.HideSpecialElement((int)specialElements.networkScanner);
            challenge.Wait(1.0f);
            challenge.IncreaseCompletion(0.5f);
            challenge.Say(Character.left, "Los " + raceName + " reconocen su victoria, capitán " + userName.ToUpper(), true);
            challenge.Wait(1.0f);
            challenge.Say(Character.right, "¡Bah! Sin dinero no tiene gracia.", true);
			challenge.Wait(1.0f);
			challenge.Finish();

			return challenge;
		}
	}
}
