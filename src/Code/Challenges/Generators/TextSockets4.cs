/*
 * Builds a scripted stabilizer challenge in which the Challenge connects as a client to a port the
 * player must be listening on, once READY is pressed, and then runs a line protocol in UTF-8 or
 * UTF-32. A queue of random dial angles is fed in batches: each round sends a line giving, for
 * every batched angle, the shorter turn direction and count from the current dial angle, then
 * reads back a string of 'I' and 'D' moves and applies them one at a time. The reply must land the
 * dial on a batched angle using exactly the smallest count. When queue and batch are both empty,
 * "ESTABLE" is sent and the script finishes.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;

namespace DataTrek.Code.Challenges.Generators
{
    public class TextSockets4 : Generator
    {
        public TextSockets4(String user, string challengeCode) : base(user, challengeCode) { }

        public override Challenge Generate()
        {
            String raceName = randomizer.GetRaceName(3);

            Challenge c = Challenge.Create();

            // RandomData Stuff

            int lineEncodingIdx = randomizer.Challenge_RandomInteger(0, 2);
            int serverPort = randomizer.Challenge_RandomInteger(1000, 1012);
            // One index picks both the encoding name told in the dialogue and the Encoding used in
            // both directions; it must fall in 0 to 1 for these two-entry arrays.
            String lineEncodingString = new string[] { "UTF8", "UTF32" }[lineEncodingIdx];
            Encoding lineEncoding = new Encoding[] { Encoding.UTF8, Encoding.UTF32 }[lineEncodingIdx];

            // numAnomalies keeps the starting queue length and is the base for the two progress
            // thresholds further down.
            int numAnomalies = randomizer.User_RandomIntegerSmall();

            List<int> anomalies = new List<int>();

            // Angles may repeat in the queue; a repeat of an angle already batched adds nothing
            // because batch is a set, yet it is still taken off the queue.
            for(int i = 0; i < numAnomalies; i ++)
            {
                anomalies.Add(randomizer.Challenge_RandomInteger(0, 8));
            }

            // The queue and this set are plain collections captured by the lambdas, so they change
            // while the script runs. The set holds the angles currently lit and announced, and
            // survives across rounds, so angles not yet reached are sent again in the next line.
            HashSet<int> batch = new HashSet<int>();

            // Challenge Control slots

            int ipAddressSlot = c._ReserveString();
            c._SetString(ipAddressSlot, ipAddress);

            int serverPortSlot = c._ReserveInt();
            c._SetInt(serverPortSlot, serverPort);

            int serverClientSlot = c._ReserveObject();
            int serverStreamSlot = c._ReserveObject();
            int serverReaderSlot = c._ReserveObject();
            int serverWriterSlot = c._ReserveObject();

            int lineSendSlot = c._ReserveString();
            int lineReceiveSlot = c._ReserveString();

            // The dial angle starts at 0 and stays within 0 to 7. The two int slots after it hold
            // the expected and the received turn counts for the current round, and the two bools
            // let the mid-game message appear and clear only once each.
            int currentAngleSlot = c._ReserveInt();
            c._SetInt(currentAngleSlot, 0);

            int minimumRotationSlot = c._ReserveInt();
            int rotationsCountSlot = c._ReserveInt();
            int midMessageShownSlot = c._ReserveBool();
            c._SetBool(midMessageShownSlot, false);
            int midMessageHiddenSlot = c._ReserveBool();
            c._SetBool(midMessageHiddenSlot, false);

            c.ShowSpecialElement((int)SpecialElement.Ship4);
            c.ShowSpecialElement((int)SpecialElement.ShipSmoke);

            // CHALLENGE DIALOGUE

            c.Say(Character.left, "Bienvenido, capitán. Ésa es una nave " + raceName.ToUpper() + ".", true);
            c.Wait(2.0f);
            c.Say(Character.right, "Probablemente estropeada.", true);
            c.Clear(Character.left);
            c.Wait(2.0f);
            c.Say(Character.left, "Sobrecargada, en realidad. Sus ingenieros dicen que su estabilizador de microcampos necesita un sistema de control automático de algún tipo, ya que preveen DECENAS de inestabilidades.", true);
            c.Clear(Character.right);
            c.Wait(4.0f);
            c.Say(Character.left, "He solicitado una vista remota del dispositivo.", false);

            c.Wait(2.0f);
            c.ShowSpecialElement((int)SpecialElement.Panel);
            c.ShowSpecialElement((int)SpecialElement.PanelDial);
            c.Wait(1.0f);

            c.Say(Character.right, "¡Vaya! Es relativamente nuevo.", true);
            c.Wait(2.0f);
            c.Say(Character.right, "Tratándose de los " + raceName.ToUpper() + ", tendremos que manejarlo con TEXTO y datapuertos.", false);
            c.Wait(3.0f);
            c.Say(Character.left, "Usted es el especialista", true);
            c.Wait(2.0f);
            c.Say(Character.left, "¿Es muy difícil hacer lo que piden?", false);
            c.Wait(2.0f);
            c.Say(Character.right, "Pues... Este modelo envía algo de información...", false);
            c.Wait(3.0f);
            c.Say(Character.right, "Por ejemplo, si envía la línea 'D:3|I:2|D:4' quiere decir que hay tres inestabilidades y que tendríamos que girar 3 veces a la derecha(D) para resolver la primera, 2 a la izquierda(I) para la segunda y 4 a la derecha para la tercera.", true);
            c.Say(Character.right, "En este caso tendríamos que responder con la línea 'II' (dos giros a izquierda) porque es la más cercana.", false);
            c.Say(Character.right, "Todo en " + lineEncodingString + ", por cierto", false);
            c.Wait(5.0f);
            c.Say(Character.left, "Entendido. Acordé un protocolo:", true);
            c.Say(Character.left, "1) Recibiremos la línea de información", false);
            c.Say(Character.left, "2) Responderemos con la de movimientos", false);
            c.Say(Character.left, "3) Repetiremos hasta recibir la línea 'ESTABLE'.", false);
            c.Say(Character.left, "Conectarán el dispositivo a NUESTRO datapuerto " + serverPort.ToString() + " en " + ipAddress + ".", false);
            c.Say(Character.left, "Pulse [READY] cuando esté listo.", false);
            // Completion rises by 0.2 at five points: here, after connecting, at the mid-game
            // message, after "ESTABLE" and just before the final line.
            c.IncreaseCompletion(0.2f);
            // Nothing connects until READY is pressed, so the player's listener has to be running
            // first; the reader and writer then share the chosen encoding.
            c.WaitForButton(ChallengeButton.ready);
            c.SocketConnect(serverClientSlot, ipAddressSlot, serverPortSlot, "Dicen que no han podido conectar su dispositivo a nuestro puerto");
            c.SocketOpenReaderAndWriter(serverClientSlot, serverStreamSlot, serverReaderSlot, lineEncoding, serverWriterSlot, lineEncoding);
            c.IncreaseCompletion(0.2f);
            c.Clear(Character.left);
            c.Say(Character.right, "Llegan inestabilidades en...", true);
            c.Wait(1.0f);
            c.Say(Character.right, "3", false);
            c.Wait(1.0f);
            c.Say(Character.right, "2", false);
            c.Wait(1.0f);
            c.Say(Character.right, "1", false);
            c.Wait(1.0f);

            c.Clear(Character.right);

            // Each round starts here, and the script leaves only through "sendanomaliesdone", once
            // the queue and the batch are both empty.
            c.Tag("sendanomaliesloop");

            c.Check(c => anomalies.Count == 0 && batch.Count == 0);

            c.GotoIfTrue("sendanomaliesdone");

            // Refills the batch from the front of the queue up to a random target size and builds
            // the line to send. An angle equal to the current dial angle is taken off the queue
            // without being batched, since the dial already sits there. Leftover angles count
            // toward the size, so a batch already at its target takes nothing new.
            c.Action(c => {
                int currentAngle = c._GetInt(currentAngleSlot);

                int batchSize = randomizer.Challenge_RandomInteger(1, 4);

                while (batch.Count < batchSize && anomalies.Count > 0)
                {
                    int anomaly = anomalies[0];

                    if(currentAngle != anomaly)
                        batch.Add(anomaly);

                    anomalies.RemoveAt(0);
                }

                string batchMessage = "";
                int batchIdx = 0;
                int minimumRotation = int.MaxValue;

                foreach (int anomaly in batch)
                {
                    int leftRotations;
                    int rightRotations;

                    // 'I' moves raise the angle and 'D' moves lower it on eight wrapping
                    // positions. From 2 to 5 the left count is 3 and the right count is 2 + 8 - 5
                    // = 5; from 6 to 1 the right count is 5 and the left count is 8 - 6 + 1 = 3.
                    if (currentAngle < anomaly)
                    {
                        leftRotations = anomaly - currentAngle;
                        rightRotations = (currentAngle + (8 - anomaly));
                    }
                    else
                    {
                        rightRotations = (currentAngle - anomaly);
                        leftRotations = (8 - currentAngle + anomaly);
                    }

                    // Entries are joined with '|' in the set's enumeration order, for example
                    // "D:3|I:2|D:4".
                    batchMessage += batchIdx > 0 ? "|" : "";
                    // Ties go to I: from 0 to 4 both counts are 4, so the entry is "I:4".
                    // minimumRotation ends as the smallest count sent, which the reply's length
                    // must later equal.
                    if (rightRotations < leftRotations)
                    {
                        batchMessage += "D:" + rightRotations;

                        if(rightRotations < minimumRotation)
                            minimumRotation = rightRotations;
                    }
                    else
                    {
                        batchMessage += "I:" + leftRotations;

                        if(leftRotations < minimumRotation)
                            minimumRotation = leftRotations;
                    }

                    batchIdx++;
                }

                c._SetInt(minimumRotationSlot, minimumRotation);
                Console.WriteLine("Minimum " + minimumRotation);

                c._SetString(lineSendSlot, batchMessage);
            }, null);

            // Lights one panel element per batched angle, counting from PanelLight0, and hides the
            // rest, so the panel shows exactly the set just announced.
            c.Action(c =>
            {
                for(int i = 0; i < 8; i ++)
                {
                    int lightElementIndex = ((int)SpecialElement.PanelLight0) + i;

                    if (batch.Contains(i))
                        c.showSpecialElementAction?.Invoke(lightElementIndex);
                    else
                        c.hideSpecialElementAction?.Invoke(lightElementIndex);
                }
            }, null);

            // If every queued anomaly was dropped, there is nothing to send and nothing to wait
            // for, so control goes back to refill the batch without sending or reading.
            c.Check(c => batch.Count == 0);

            c.GotoIfTrue("sendanomaliesloop");

            // One line is sent and one reply read per round; the reply stays in lineReceiveSlot
            // and the move loop consumes it one character at a time.
            c.SocketWriterWriteLine(serverWriterSlot, lineSendSlot, "Dicen que no han podido enviar la información sobre las inestabilidades.");

            c.SocketReaderReadLine(serverReaderSlot, lineReceiveSlot, "Dicen que no han podido recibir nuestros movimientos para el estabilizador");

            // The received count is the trimmed reply's length, so "II" gives 2, compared later
            // with minimumRotation.
            c.Action(c => {
                string movimientosRecibidos = c._GetString(lineReceiveSlot);

                c._SetInt(rotationsCountSlot, movimientosRecibidos.Trim().Length);
                Console.WriteLine("Rotations " + movimientosRecibidos.Trim().Length);
            }, null);

            // Each pass applies one move after a short wait so the dial turns visibly. A reply
            // that is empty on arrival goes straight to "movedone" and the next round, without the
            // checks below.
            c.Tag("moveloop");

            c.Check(c => c._GetString(lineReceiveSlot) == "");

            c.GotoIfTrue("movedone");

            c.Wait(0.1f);

            // Applies the first character: 'I' adds one and wraps 8 to 0, 'D' subtracts one and
            // wraps -1 to 7, then that character is removed. Any other character throws, and the
            // error text passed to this Action describes that case. The dial is drawn at -45
            // degrees per step, so angle 3 shows at -135.
            c.Action(c => {
                string movimientosRecibidos = c._GetString(lineReceiveSlot);

                int currentAngle = c._GetInt(currentAngleSlot);

                if(movimientosRecibidos[0] == 'I')
                {
                    currentAngle += 1;

                    if (currentAngle >= 8)
                        currentAngle = 0;
                }
                else if (movimientosRecibidos[0] == 'D')
                {
                    currentAngle -= 1;

                    if (currentAngle < 0)
                        currentAngle = 7;
                }
                else
                    throw new Exception();

                movimientosRecibidos = movimientosRecibidos.Remove(0, 1);

                c._SetString(lineReceiveSlot, movimientosRecibidos);
                c._SetInt(currentAngleSlot, currentAngle);

                c.setSpecialElementRotation?.Invoke((int)SpecialElement.PanelDial, -currentAngle * 45);
            }, "Dicen que el dispositivo no reconoce alguno de los movimientos enviados");

            // A non-empty remainder loops back first, so the checks below run only after the last
            // character is applied.
            c.Check(c => c._GetString(lineReceiveSlot) == "");

            c.GotoIfFalse("moveloop");

            // The final angle must be a batched one and the move count must equal the smallest
            // distance, so for "D:3|I:2|D:4" from the dialogue only "II" passes.
            c.Require(c => batch.Contains(c._GetInt(currentAngleSlot)), "Dicen que el movimiento que han recibido no ha posicionado el dial en una inestabilidad");
            c.Require(c => c._GetInt(minimumRotationSlot) == c._GetInt(rotationsCountSlot), "Dicen que el movimiento que han recibido no posiciona el dial en la anomalía más cercana");

            c.Action(c =>
            {
                string message = "";
                foreach(int batchedAngle in batch)
                {
                    message += " " + batchedAngle;
                }

                Console.WriteLine(c._GetInt(currentAngleSlot) + " in [" + message + "] ?");
            }, null);

            // With 10 anomalies, the message shows once the queue holds 4 or fewer and is cleared
            // once it holds 2 or fewer. The queue only shrinks when a batch is refilled, so both
            // can trigger on the same pass.
            c.Check(c => anomalies.Count < numAnomalies * 0.5f && !c._GetBool(midMessageShownSlot));

            c.GotoIfFalse("midmessageshowndone");

            c.Say(Character.right, "Tres a uno a que terminan volcando", true);
            c.IncreaseCompletion(0.2f);
            c.SetBool(midMessageShownSlot, true);

            c.Tag("midmessageshowndone");

            c.Check(c => anomalies.Count < numAnomalies * 0.3f && !c._GetBool(midMessageHiddenSlot));

            c.GotoIfFalse("midmessagehiddendone");

            c.Clear(Character.right);
            c.SetBool(midMessageHiddenSlot, true);

            c.Tag("midmessagehiddendone");

            c.Wait(0.3f);

            // The reached angle leaves the batch only after the checks pass, and the lights are
            // redrawn; "moveloop" then finds the reply consumed and moves on to the next round.
            c.Action(c => {
                batch.Remove(c._GetInt(currentAngleSlot));
            }, null);

            c.Action(c =>
            {
                for (int i = 0; i < 8; i++)
                {
                    int lightElementIndex = ((int)SpecialElement.PanelLight0) + i;

                    if (batch.Contains(i))
                        c.showSpecialElementAction?.Invoke(lightElementIndex);
                    else
                        c.hideSpecialElementAction?.Invoke(lightElementIndex);
                }
            }, null);

            c.Goto("moveloop");

            c.Tag("movedone");

            c.Goto("sendanomaliesloop");

            // "ESTABLE" is written with no reply read afterwards; it is sent only once the queue
            // and batch are empty.
            c.Tag("sendanomaliesdone");

            c.SetString(lineSendSlot, "ESTABLE");
            c.SocketWriterWriteLine(serverWriterSlot, lineSendSlot, "Dicen que no han podido enviar correctamente la línea que marca el final");

            c.IncreaseCompletion(0.2f);

            c.Clear(Character.left);
            c.Clear(Character.right);
            c.Clear(Character.left);
            c.Clear(Character.right);

            c.Wait(2.0f);

            c.Say(Character.left, "Parece que el sistema funcionó.", true);

            c.Wait(2.0f);

            c.HideSpecialElement((int)SpecialElement.Panel);
            c.HideSpecialElement((int)SpecialElement.PanelDial);

            c.Clear(Character.right);

            c.Say(Character.left, "Eso debería solucionar su problema...", true);

            c.Wait(2.0f);

            c.Clear(Character.left);

            c.Wait(1.0f);

            c.HideSpecialElement((int)SpecialElement.ShipSmoke);

            c.Wait(1.0f);

            c.IncreaseCompletion(0.2f);

            c.Say(Character.left, "Efectivamente. Los " + raceName + " agradecen su ayuda, capitán " + userName.ToUpper(), true);

            c.Wait(2.0f);

            c.Say(Character.right, "Ojalá algún día también nos paguen", false);

            c.Wait(1.0f);

            c.Finish();

            return c;
        }
    }
}
