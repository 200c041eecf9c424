/*
 * Builds a scripted text-socket challenge in which the player's program splits lines of a
 * generated manual into words. The challenge hosts two servers using a randomly chosen UTF8 or
 * UTF32 encoding. On the first server it writes each manual line and expects every word of that
 * line back, one per line, followed at the end by FIN. A wind counter starts at 10 and drops by
 * one per line. When it reaches 0 with lines still pending, the challenge writes an empty line and
 * reads ten CUERDA lines on the second server, restoring the counter before it continues. Labels
 * and Goto steps form these loops, and extra steps update progress, rotation and mid-way dialogue
 * from the counters.
 */
using System;
using System.Linq;
using System.Text;

using DataTrek.Code.Challenges;

namespace DataTrek.Code.Challenges.Generators
{
	public class TextSockets5 : Generator
	{
		public TextSockets5(string user, string challengeCode) :base(user, challengeCode) {}
		
		/// <summary>
		/// Returns the recorded script. The manual, numLines and the slot indices are captured by
		/// lambdas and read as the loops run.
		/// </summary>
		public override Challenge Generate()
		{
			string raceName = randomizer.GetRaceName(3);

			Challenge challenge = Challenge.Create();

			// The same index picks both the name shown in the dialogue and the matching Encoding
			// object, so the two parallel arrays must stay in the same order.
			int encodingIdx = randomizer.Challenge_RandomInteger(0, 2);
			// The two ports are drawn from sub-ranges that meet at 1012: the first server uses the
			// lower one and the second server the upper one.
			int socketPortSend = randomizer.Challenge_RandomInteger(1000, 1012);
			int socketPortReceive = randomizer.Challenge_RandomInteger(1012, 1024);
			string encodingName = new string[] { "UTF8", "UTF32" } [encodingIdx];
			Encoding encoding = new Encoding[] { Encoding.UTF8, Encoding.UTF32 } [encodingIdx];

			// Sets how many lines the manual has. The send loop ends when sentLineCountSlot
			// reaches this value.
			int numLines = randomizer.User_RandomIntegerSmall();
			string[][] manual = new string[numLines][];
			// Each line holds several random words. It is sent as the words joined by single
			// spaces, and the words must come back in the same order.
			for(int line=0;line<numLines;line++)
			{
				int numberWords = randomizer.Challenge_RandomInteger(6, 12);
				manual[line] = new string[numberWords];
				for(int word=0;word<numberWords;word++)
				{
					// For this challenge words are only very short and short, don't need others and simplifies counting
					string wordPhrase = randomizer.Challenge_RandomInteger(0, 2) == 0 ? randomizer.Challenge_RandomStringSmall() : randomizer.Challenge_RandomStringMedium();
					manual[line][word] = wordPhrase;
				}
			}

			int ipAddressSlot = challenge._ReserveString();
			challenge._SetString(ipAddressSlot, ipAddress);
			int socketPortSendSlot = challenge._ReserveInt();
			challenge._SetInt(socketPortSendSlot, socketPortSend);
			int socketPortReceiveSlot = challenge._ReserveInt();
			challenge._SetInt(socketPortReceiveSlot, socketPortReceive);
			// The Send group serves the first port, where lines are written and words read back.
			// The Receive group serves the second port, used only to read CUERDA lines.
			int socketSendSlot = challenge._ReserveObject();
			int serverSendSlot = challenge._ReserveObject();
			int streamSendSlot = challenge._ReserveObject();
			int readerSendSlot = challenge._ReserveObject();
			int writerSendSlot = challenge._ReserveObject();
			int socketReceiveSlot = challenge._ReserveObject();
			int serverReceiveSlot = challenge._ReserveObject();
			int streamReceiveSlot = challenge._ReserveObject();
			int readerReceiveSlot = challenge._ReserveObject();
			int writerReceiveSlot = challenge._ReserveObject();
			int lineSendSlot = challenge._ReserveString();
			int lineReceiveSlot = challenge._ReserveString();

			// Starts full at 10. Each completed line takes one unit away, and a wind pass refills
			// it back up to 10.
			int windSlot = challenge._ReserveInt();
			challenge._SetInt(windSlot, 10);
			int sentLineCountSlot = challenge._ReserveInt();
			challenge._SetInt(sentLineCountSlot, 0);
			int receivedWordsCountSlot = challenge._ReserveInt();

			// These flags keep each mid-way dialogue step to a single run. sendloop can be
			// re-entered at the same line count after a wind pass, and without them the step would
			// repeat.
			int midMessageShownSlot = challenge._ReserveBool();
			challenge._SetBool(midMessageShownSlot, false);
			int midMessageHiddenSlot = challenge._ReserveBool();
			challenge._SetBool(midMessageHiddenSlot, false);

            // Beginning of the challenge
            challenge.ShowSpecialElement((int)SpecialElement.Ship4);
            challenge.ShowSpecialElement((int)SpecialElement.ShipSmoke);
			challenge.Say(Character.left, "Bienvenido, capitán. Ésa es una nave " + raceName.ToUpper() + ".", true);
			challenge.Wait(2.0f);
			challenge.Say(Character.right, "Una raza que sólo comprende TEXTO y se comunica por datapuertos.", true);
			challenge.Wait(2.0f);
			challenge.Say(Character.right, "Y que no invierte mucho en mantener sus naves.", false);
			challenge.Wait(2.0f);
			challenge.Say(Character.left, "Claramente. Sus ingenieros...", true);
            challenge.Clear(Character.right);
			challenge.Wait(2.0f);
			challenge.Say(Character.right, "Por llamarlos de alguna manera", true);
            challenge.Clear(Character.left);
			challenge.Wait(2.0f);
			challenge.Say(Character.left, "Eh... Sí... Dicen que a uno de sus computadores se le ha fundido el SPLITTER.", true);
			challenge.Clear(Character.right);
			challenge.Wait(3.0f);
			challenge.Say(Character.left, "Hemos solicitado una vista remota del dispositivo.", false);
			challenge.Wait(2.0f);
			// Makes elements 32 and 33 visible, shows 44 to 53 and hides 34 to 43. The loop after
			// each line later shows 34 upward as lines complete.
			challenge.ShowSpecialElement(32);
			challenge.ShowSpecialElement(33);
			for(int wind=0;wind<10;wind++)
			    challenge.ShowSpecialElement(44 + wind);
			for(int wind=0;wind<10;wind++)
			    challenge.HideSpecialElement(34 + wind);
			challenge.Wait(1.0f);
			challenge.Say(Character.right, "No puedo creer lo que veo...", true);
            challenge.Clear(Character.left);
			challenge.Wait(2.0f);
			challenge.Say(Character.left, "Ya... Bueno...", true);
            challenge.Clear(Character.right);
			challenge.Wait(2.0f);
			challenge.Say(Character.right, "Luego le cuento. Prosiga.", true);
            challenge.Clear(Character.left);
			challenge.Wait(2.0f);
			challenge.Say(Character.left, "Necesitan dividir en palabras su manual de reparaciones. Para ello:", true);
            challenge.Clear(Character.right);
			challenge.Say(Character.left, "1) El computador enviará una línea del manual y entonces...", false);
			challenge.Say(Character.left, "2) Si la línea no es 'FIN', la dividimos en palabras, enviamos cada una en una línea y volvemos a 1)", false);
			challenge.Say(Character.left, "3) Si es 'FIN' terminamos.", false);
			challenge.Say(Character.left, "Nos conectaremos a SU datapuerto " + socketPortSend + " en " + ipAddress + ". Ellos están listos.", false);
			challenge.Wait(5.0f);
			challenge.Say(Character.right, "El problema es que ese modelo es tan antiguo que ... HAY QUE DARLE CUERDA", true);
			challenge.Wait(2.0f);
			challenge.Say(Character.right, "Cuando la cuerda se agote recibiremos una línea vacía en 1)", false);
			challenge.Say(Character.right, "Para que se recupere enviaremos 10 veces la línea 'CUERDA' por SU datapuerto " + socketPortReceive + " en " + ipAddress + ", al que nos conectaremos INMEDIATAMENTE DESPUÉS del otro.", false);
			challenge.Say(Character.right, "¡Ah! y todas las comunicaciones deben codificarse en " + encodingName + ".", false);
			challenge.IncreaseCompletion(0.2f);
            // The server on the send port is opened and its connection accepted before the server
            // on the second port opens. This order is why the player is told to connect to the
            // second port immediately after the first.
            challenge.SocketOpenServer(serverSendSlot, ipAddressSlot, socketPortSendSlot);
            challenge.SocketAccept(socketSendSlot, serverSendSlot);
            // The reader and writer on each connection share the selected encoding, so the player
            // must use the same one in both directions.
            challenge.SocketOpenReaderAndWriter(socketSendSlot, streamSendSlot, readerSendSlot, encoding, writerSendSlot, encoding);
            challenge.SocketOpenServer(serverReceiveSlot, ipAddressSlot, socketPortReceiveSlot);
            challenge.SocketAccept(socketReceiveSlot, serverReceiveSlot);
            challenge.SocketOpenReaderAndWriter(socketReceiveSlot, streamReceiveSlot, readerReceiveSlot, encoding, writerReceiveSlot, encoding);
            challenge.Clear(Character.left);
            challenge.Clear(Character.right);
			challenge.IncreaseCompletion(0.2f);
            challenge.Say(Character.right, "Parece que están recibiendo nuestros datos", false);
			challenge.Wait(2.0f);
            challenge.Clear(Character.right);
            challenge.Tag("sendloop");
            // Fires once, at integer half of numLines. Example: with 7 lines the message appears
            // when 3 lines have been sent, and 0.2 completion is added only then.
            challenge.Check(c => c._GetInt(sentLineCountSlot) == (int)(numLines * 0.5f) && !c._GetBool(midMessageShownSlot));
            challenge.GotoIfFalse("midmessageshowdone");
            challenge.Say(Character.left, "Ya hemos procesado la mitad del manual", true);
            challenge.SetBool(midMessageShownSlot, true);
			challenge.IncreaseCompletion(0.2f);
            challenge.Tag("midmessageshowdone");
            // Clears the message at integer 60 percent of numLines. Example: with 10 lines it is
            // shown at 5 and cleared at 6, while with 1 line both happen at count 0 in the same
            // pass.
            challenge.Check(c => c._GetInt(sentLineCountSlot) == (int)(numLines * 0.6f) && !c._GetBool(midMessageHiddenSlot));
            challenge.GotoIfFalse("midmessagehidedone");
            challenge.Clear(Character.left);
            challenge.SetBool(midMessageHiddenSlot, true);
            challenge.Tag("midmessagehidedone");
            // The end test comes before the wind test. Example: with 10 lines the counter reaches
            // 0 exactly at the end, and FIN is sent without a wind pass.
            challenge.Check(c => c._GetInt(sentLineCountSlot) == numLines);
            challenge.GotoIfTrue("senddone");
            challenge.Check(c => c._GetInt(windSlot) == 0);
            challenge.GotoIfFalse("sendline");
            // An empty line is the signal that the wind has run out. The player must answer it on
            // the second port before the pending manual line is sent.
            challenge.SetString(lineSendSlot, "");
            challenge.SocketWriterWriteLine(writerSendSlot, lineSendSlot, "Dicen que no han podido enviar la línea vacía");
            challenge.Tag("receivewindsloop");
            // Reads CUERDA lines until the counter is back to 10. Example: from 0 this takes ten
            // reads, each raising the counter by one.
            challenge.Check(c => c._GetInt(windSlot) == 10);
            challenge.GotoIfTrue("receivewindsdone");
            challenge.SocketReaderReadLine(readerReceiveSlot, lineReceiveSlot, "Dicen que no han recibido correctamente la orden para dar cuerda que necesitaba el computador");
            challenge.Require(c => c._GetString(lineReceiveSlot) == "CUERDA", "Dicen que la orden para dar cuerda que han recibido no es la que esperaban");
            challenge.Wait(0.1f);
            // Sets the rotation of element 33 before and after the increment, to 18 times the
            // counter. Both calls are skipped if no handler is attached, because of the
            // null-conditional invoke.
            challenge.Action(c => c.setSpecialElementRotation?.Invoke(33, 18 * c._GetInt(windSlot)));
            challenge.Action(c => c._SetInt(windSlot, c._GetInt(windSlot) + 1));
            challenge.Action(c => c.setSpecialElementRotation?.Invoke(33, 18 * c._GetInt(windSlot)));
            challenge.Goto("receivewindsloop");
            challenge.Tag("receivewindsdone");
            challenge.Goto("sendloop");
            challenge.Tag("sendline");
            // Builds the line from the current count's word array. The same index is used later to
            // check the returned words, so the count must not change until all of them have
            // arrived.
            challenge.Action(c => c._SetString(lineSendSlot, string.Join(" ", manual[c._GetInt(sentLineCountSlot)])));
            challenge.SocketWriterWriteLine(writerSendSlot, lineSendSlot, "Dicen que no han podido enviar una de las líneas del manual");
            // Reset before each line, because it counts words of the current line only.
            challenge.SetInt(receivedWordsCountSlot, 0);
            challenge.Tag("receivewordsloop");
            // The loop ends after as many reads as the line has words, so any extra word the
            // player sends is left unread until a later read.
            challenge.Check(c => c._GetInt(receivedWordsCountSlot) == manual[c._GetInt(sentLineCountSlot)].Length);
            challenge.GotoIfTrue("receivewordsdone");
            challenge.SocketReaderReadLine(readerSendSlot, lineReceiveSlot, "Dicen que no han podido recibir una de las palabras");
            // Logs the received word, expected word, line and word index to the console before
            // comparing. The comparison is an exact string match against the word at the current
            // position.
            challenge.Require(c => {
                Console.WriteLine("Recibida: " + c._GetString(lineReceiveSlot));
                Console.WriteLine("Esperada: " + manual[c._GetInt(sentLineCountSlot)][c._GetInt(receivedWordsCountSlot)]);
                Console.WriteLine("Line: " + c._GetInt(sentLineCountSlot));
                Console.WriteLine("Word: " + c._GetInt(receivedWordsCountSlot));
                return c._GetString(lineReceiveSlot) == manual[c._GetInt(sentLineCountSlot)][c._GetInt(receivedWordsCountSlot)];
            },
                "Una de las palabras recibidas no coincide con lo que se esperaba");
            challenge.Action(c => c._SetInt(receivedWordsCountSlot, c._GetInt(receivedWordsCountSlot) + 1));
            challenge.Goto("receivewordsloop");
            challenge.Tag("receivewordsdone");
            challenge.Wait(0.2f);
            // Runs only after every word of the line has matched. Here it spends one wind unit,
            // advances the line count and turns element 33 to match the new counter.
            challenge.Action(c => c._SetInt(windSlot, c._GetInt(windSlot) - 1));
            challenge.Action(c => c._SetInt(sentLineCountSlot, c._GetInt(sentLineCountSlot) + 1));
            challenge.Action(c => c.setSpecialElementRotation?.Invoke(33, 18 * c._GetInt(windSlot)));
            // Progress in tenths, truncated. Example: with 7 lines and 3 sent, 3/7*10 is 4.28, so
            // elements 34 to 37 are shown.
            challenge.Action(c => {
        		int numCompleted = (int)((float)c._GetInt(sentLineCountSlot) / numLines * 10);
        		for(int i=0;i<numCompleted;i++)
        			c.showSpecialElementAction?.Invoke(34 + i);
            });
            challenge.Goto("sendloop");
            challenge.Tag("senddone");
            // FIN is written only after the count reaches numLines, and no words are read back for
            // it.
            challenge.Action(c => c._SetString(lineSendSlot, "FIN"));
            challenge.SocketWriterWriteLine(writerSendSlot, lineSendSlot, "Dicen que no han podido enviar la linea FIN");
			challenge.IncreaseCompletion(0.2f);
            challenge.Clear(Character.left);
            challenge.Clear(Character.right);
			challenge.Wait(2.0f);
            challenge.Say(Character.left, "Parece que ya recibieron todos los datos.", true);
			challenge.Wait(2.0f);
			// Hides every element that was shown when the remote view opened, including the whole
			// 34 to 43 range, whatever progress had been reached.
			challenge.HideSpecialElement(32);
			challenge.HideSpecialElement(33);
			for(int wind=0;wind<10;wind++)
			    challenge.HideSpecialElement(44 + wind);
			for(int wind=0;wind<10;wind++)
			    challenge.HideSpecialElement(34 + wind);
            challenge.Clear(Character.right);
			challenge.Say(Character.left, "Eso debería solucionar su problema...", true);
			challenge.Wait(2.0f);
            challenge.Clear(Character.left);
			challenge.Wait(1.0f);
            challenge.HideSpecialElement((int)SpecialElement.ShipSmoke);
            challenge.Wait(1.0f);
            // The fifth 0.2 step. The one inside the mid-way branch runs exactly once, because the
            // count passes integer half of numLines on its way from 0 to numLines.
            challenge.IncreaseCompletion(0.2f);
            challenge.Say(Character.left, "Efectivamente. Los " + raceName + " agradecen su ayuda, capitán " + userName.ToUpper(), true);
			challenge.Wait(2.0f);
			challenge.Say(Character.right, "Luego les pasamos la factura", false);
			challenge.Wait(1.0f);
			challenge.Finish();

			return challenge;
		}
	}
}
