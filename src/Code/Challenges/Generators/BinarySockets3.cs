/*
 * Builds a scripted challenge in which the player receives a drawing of a vowel as binary floats
 * and must send back the vowel's index. One of five fixed outlines of nine points is chosen by
 * vocal. That same index is both the expected answer (A=0 to U=4) and the letter quoted at the
 * end. The points are copied into eighteen float slots, interleaving x and y. The challenge
 * connects to the player's server and sends the drawing either as nine points or as nine lines of
 * four floats, with the lines in one of two scrambled orders. Finally it requires the integer
 * reply to equal vocal.
 */
using System;

using DataTrek.Code.Challenges;

namespace DataTrek.Code.Challenges.Generators
{
	public class BinarySockets3 : Generator
	{
		public BinarySockets3(string user, string challengeCode) :base(user, challengeCode) {}
		
		/// <summary>
		/// Returns the recorded script. The drawing data is copied into slots before any step is
		/// recorded, so the send steps only refer to slot indices.
		/// </summary>
		public override Challenge Generate()
		{
			string raceName = randomizer.GetRaceName(2);

			Challenge challenge = Challenge.Create();

			// Selects between sending the drawing as nine points and sending it as nine lines.
			// Only 0 selects points, and the dialogue branches use the same test.
			int drawReceiveMethod = randomizer.Challenge_RandomInteger(0, 2);
			// Only matters in the line mode, where it picks which of the two fixed permutations
			// orders the nine lines.
			int drawDrawMethod = randomizer.Challenge_RandomInteger(0, 2);
			int socketPort = randomizer.Challenge_RandomInteger(1000, 1024);
			// Holds five outlines of nine (x, y) points each, indexed in the order A, E, I, O, U
			// used by the answer codes. In every outline the last point repeats the first, so the
			// nine points close the shape.
			Tuple<float, float>[][] drawings =
			{
				new Tuple<float, float>[]
				{
					new Tuple<float, float>(1.5f, 0.5f),
					new Tuple<float, float>(2.5f, 2.5f),
					new Tuple<float, float>(2.0f, 2.5f),
					new Tuple<float, float>(2.0f, 2.0f),
					new Tuple<float, float>(1.5f, 2.0f),
					new Tuple<float, float>(1.0f, 2.0f),
					new Tuple<float, float>(1.0f, 2.5f),
					new Tuple<float, float>(0.5f, 2.5f),
					new Tuple<float, float>(1.5f, 0.5f),
				},
				new Tuple<float, float>[]
				{
					new Tuple<float, float>(0.5f, 0.5f),
					new Tuple<float, float>(2.5f, 0.5f),
					new Tuple<float, float>(1.0f, 1.0f),
					new Tuple<float, float>(2.0f, 1.5f),
					new Tuple<float, float>(1.0f, 2.0f),
					new Tuple<float, float>(2.5f, 2.5f),
					new Tuple<float, float>(0.5f, 2.5f),
					new Tuple<float, float>(0.5f, 1.5f),
					new Tuple<float, float>(0.5f, 0.5f),
				},
				new Tuple<float, float>[]
				{
					new Tuple<float, float>(1.0f, 0.5f),
					new Tuple<float, float>(2.0f, 0.5f),
					new Tuple<float, float>(1.6f, 1.0f),
					new Tuple<float, float>(1.6f, 2.0f),
					new Tuple<float, float>(2.0f, 2.5f),
					new Tuple<float, float>(1.0f, 2.5f),
					new Tuple<float, float>(1.4f, 2.0f),
					new Tuple<float, float>(1.4f, 1.0f),
					new Tuple<float, float>(1.0f, 0.5f),
				},
				new Tuple<float, float>[]
				{
					new Tuple<float, float>(1.0f, 0.5f),
					new Tuple<float, float>(2.0f, 0.5f),
					new Tuple<float, float>(2.5f, 1.0f),
					new Tuple<float, float>(2.5f, 2.0f),
					new Tuple<float, float>(2.0f, 2.5f),
					new Tuple<float, float>(1.0f, 2.5f),
					new Tuple<float, float>(0.5f, 2.0f),
					new Tuple<float, float>(0.5f, 1.0f),
					new Tuple<float, float>(1.0f, 0.5f),
				},
				new Tuple<float, float>[]
				{
					new Tuple<float, float>(0.5f, 0.5f),
					new Tuple<float, float>(1.0f, 1.0f),
					new Tuple<float, float>(1.0f, 2.0f),
					new Tuple<float, float>(2.0f, 2.0f),
					new Tuple<float, float>(2.0f, 1.0f),
					new Tuple<float, float>(2.5f, 0.5f),
					new Tuple<float, float>(2.5f, 2.5f),
					new Tuple<float, float>(0.5f, 2.5f),
					new Tuple<float, float>(0.5f, 0.5f),
				},
			};
			// Serves three purposes: it picks the outline, it is the integer the player must send
			// back, and it indexes vocals for the closing line.
			int vocal = randomizer.Challenge_RandomInteger(0, 5);
			char[] vocals = { 'A', 'E', 'I', 'O', 'U' };

			int socketSlot = challenge._ReserveObject();
			int ipAddressSlot = challenge._ReserveString();
			challenge._SetString(ipAddressSlot, ipAddress);
			int socketPortSlot = challenge._ReserveInt();
			challenge._SetInt(socketPortSlot, socketPort);

			// Holds two slots per point: x at index 2i and y at 2i+1. Nine points therefore fill
			// all eighteen entries.
			int[] drawingPointSlots = new int[18];

			for (int i=0;i<9;i++)
			{
				// Reserving and setting in the same loop keeps each pair of slots next to its
				// point's coordinates. Example: point 3 of the chosen outline is stored in
				// drawingPointSlots[6] and [7].
				drawingPointSlots[i * 2] = challenge._ReserveSingle();
				drawingPointSlots[i * 2 + 1] = challenge._ReserveSingle();
				challenge._SetSingle(drawingPointSlots[i * 2], drawings[vocal][i].Item1);
				challenge._SetSingle(drawingPointSlots[i * 2 + 1], drawings[vocal][i].Item2);
			}

			// Written by the final receive step with the player's vowel index.
			int numberReceiveSlot = challenge._ReserveInt();

            // Beginning of the challenge
            challenge.ShowSpecialElement((int)specialElements.networkScanner);
			challenge.Say(Character.left, "Bienvenido al puente, capitán. Frente a nosotros están los " + raceName.ToUpper() + ".", true);
			challenge.Wait(2.0f);
			challenge.Say(Character.right, "Jugadores compulsivos que sólo entienden el lenguaje BINARIO y se comunican por datapuertos.", true);
			challenge.Wait(3.0f);
			challenge.Say(Character.left, "Así es. Se apartarán si les ganamos a las holovocales.", true);
			challenge.Wait(2.0f);
			challenge.Say(Character.right, "Ya conoce las reglas: enviarán un dibujo de una vocal y tendremos que adivinar qué vocal es.", true);
			if(drawReceiveMethod == 0)
                challenge.Say(Character.right, "Codificarán el dibujo con nueve parejas de FLOATS, que representan las coordenadas x e y de nueve puntos, que deberá unir con una línea.", false);
            else
                challenge.Say(Character.right, "Codificarán el dibujo en nueve líneas, cada una formada por cuatro FLOATS, que serán las coordenadas x e y del primer punto de la línea seguidas de las coordenadas x e y del segundo.", false);
			challenge.Say(Character.right, "Todo en binario, recuerde.", false);
			challenge.Wait(2.0f);
			challenge.Say(Character.left, "El protocolo será:", true);
			if(drawReceiveMethod == 0)
                challenge.Say(Character.left, "1) Recuperar los puntos del dibujo (recomendamos que los dibuje)", false);
            else
                challenge.Say(Character.left, "1) Recuperar las líneas del dibujo (recomendamos que las dibuje)", false);
			challenge.Say(Character.left, "2) Responder con un entero según la letra representada: A(0), E(1), I(2), O(3), U(4)", false);
			challenge.Say(Character.left, "Enviarán el dibujo a NUESTRO datapuerto " + socketPort + " en " + ipAddress + ".", false);
			challenge.Say(Character.left, "Pulse [READY] cuando esté listo.", false);
			// Completion comes in three parts: 0.25 before connecting, 0.25 once the drawing is
			// sent and 0.5 at the end, totalling 1.0.
			challenge.IncreaseCompletion(0.25f);
			challenge.WaitForButton(ChallengeButton.ready);
            // The challenge is always the client here, so unlike the other generators there is no
            // server slot to close afterwards.
            challenge.SocketConnect(socketSlot, ipAddressSlot, socketPortSlot, "Dicen que no pueden conectarse a nuestro datapuerto");
            if(drawReceiveMethod == 0)
            {
                // Point mode sends eighteen floats: x then y for points 1 to 9, in their stored
                // order.
                for (int i=0;i<9;i++)
                {
                    challenge.SocketSendSingle(drawingPointSlots[i * 2], socketSlot, "Dicen que no han podido enviar el punto " + (i + 1) + " del dibujo.");
                    challenge.SocketSendSingle(drawingPointSlots[i * 2 + 1], socketSlot, "Dicen que no han podido enviar el punto " + (i + 1) + " del dibujo.");
                }
            }
            else
            {
                // Both arrays are permutations of 0 to 8. Each entry names the starting point of
                // one line, so every line is sent exactly once but in a shuffled order.
                int[] orders1 = drawDrawMethod == 0 ? new int[] { 3, 2, 1, 6, 7, 5, 4, 8, 0 } : new int[] { 7, 0, 2, 3, 1, 4, 8, 5, 6 };
                for (int i = 0; i < 9; i++)
                {
                    // Each line is made of the start point orders1[i] followed by the next point
                    // orders1[i]+1. Worked example: orders1[0]=3 sends slots 6 and 7, then slots 8
                    // and 9, which is the line from point 3 to point 4.
                    challenge.SocketSendSingle(drawingPointSlots[orders1[i] * 2], socketSlot, "Dicen que no han podido enviar la línea " + (i + 1) + " del dibujo.");
                    challenge.SocketSendSingle(drawingPointSlots[orders1[i] * 2 + 1], socketSlot, "Dicen que no han podido enviar la línea " + (i + 1) + " del dibujo.");
                    // The modulo by 18 wraps a start point of 8 to point 0. Because each outline
                    // repeats its first point as its last, that line's two endpoints have the same
                    // coordinates.
                    challenge.SocketSendSingle(drawingPointSlots[(orders1[i] + 1) * 2 % drawingPointSlots.Length], socketSlot, "Dicen que no han podido enviar la línea " + (i + 1) + " del dibujo.");
                    challenge.SocketSendSingle(drawingPointSlots[((orders1[i] + 1) * 2 + 1) % drawingPointSlots.Length], socketSlot, "Dicen que no han podido enviar la línea " + (i + 1) + " del dibujo.");
                }
            }
            // Sent after all the floats have been queued, so the prompt appears only once the
            // drawing steps have run.
            challenge.Say(Character.left, "Ya hemos recibido el dibujo. Están esperando que enviemos el entero correspondiente a la vocal que representa.", true);
            challenge.Say(Character.left, "Recuerde la codificación: A(0), E(1), I(2), O(3), U(4)", false);
            challenge.Say(Character.right, "Existe una tecnología avanzada llamada PAPEL y LÁPIZ que puede serle útil para este paso, capitán.", true);
            challenge.IncreaseCompletion(0.25f);
            challenge.SocketReceiveInt(numberReceiveSlot, socketSlot, "Dicen que no han recibido el número correspondiente a la vocal.");
            // The answer is correct only if it equals vocal. Example: with outline index 3, the
            // player must send 3, which is O.
            challenge.Require(c => c._GetInt(numberReceiveSlot) == vocal, "Dicen que el número que han recibido no se corresponde al dibujo de la vocal que han enviado");
			challenge.SocketClose(socketSlot);
            // End of the challenge
            // Finish
            challenge.Clear(Character.left);
            challenge.Clear(Character.right);
            challenge.Wait(2.0f);
			challenge.Say(Character.left, "Veamos si se apartan...", true);
            challenge.Wait(2.0f);
            challenge.HideSpecialElement((int)specialElements.networkScanner);
            challenge.Wait(1.0f);
            challenge.IncreaseCompletion(0.5f);
            challenge.Say(Character.left, "Los " + raceName + " le felicitan por su victoria, capitán " + userName.ToUpper(), true);
            challenge.Wait(1.0f);
            // Quotes the correct letter, taken from vocals by the same index that chose the
            // drawing.
            challenge.Say(Character.right, "A mí no me parecía una " + vocals[vocal], true);
			challenge.Wait(1.0f);
			challenge.Finish();

			return challenge;
		}
	}
}
