/*
 * Builds a scripted challenge in which a program written by the player turns an on-screen dial by
 * sending 'GIRAR IZQUIERDA' or 'GIRAR DERECHA' lines over a socket. Generate draws the encoding,
 * which side listens, the port and three target positions. It keeps runtime state in reserved
 * challenge slots and queues dialogue, socket and check steps; the lambdas read and write those
 * slots when their steps run. A tagged loop reads one command per pass, rotates the dial and
 * repeats until the dial matches the current target. After three matches it jumps to the closing
 * steps, which close the reader, writer and sockets before the ending dialogue.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Windows;
using DataTrek.Code.Challenges;
using DataTrek.Code.Challenges.Generators;
using Microsoft.Win32;
using MongoDB.Bson;
using Npgsql;
using static System.Collections.Specialized.BitVector32;

namespace DataTrek.Code.Challenges.Generators
{
    public class TextSockets1 : Generator
    {
        public TextSockets1(string user, string challengeCode) : base(user, challengeCode)
        {
        }

        /// <summary>
        /// Returns the finished challenge. Along the success path the completion increments add up
        /// to 100%: 25 + 25 + 15 + 15 + 20.
        /// </summary>
        public override Challenge Generate()
        {
            string raceName = randomizer.GetRaceName(3);

            Challenge challenge = Challenge.Create();

            // Used as an index into the two-entry name and Encoding arrays below, so the announced
            // name and the Encoding object always match. The same Encoding is later given to both
            // the reader and the writer.
            int encoding = randomizer.Challenge_RandomInteger(0, 2);
            // When true, the challenge opens a server socket and accepts the player's connection.
            // When false, it waits for READY and then connects out to the player's listener.
            bool serverMode = randomizer.Challenge_RandomInteger(0, 2) == 0;
            int port = randomizer.Challenge_RandomInteger(1000, 1024);
            // angleStart, angle2 and angle3 are the three dial positions the player must reach, in
            // that order. Positions count 45-degree steps and wrap within 0..7.
            int angleStart = randomizer.Challenge_RandomInteger(1, 3);
            int angle2 = randomizer.Challenge_RandomInteger(4, 8);
            int angle3 = randomizer.Challenge_RandomInteger(1, 3);
            // Build-time starting values only. The live dial position and the match count are kept
            // in slots, because the lambdas read state when their steps run.
            int angleNameIndex = 0;
            int anglesFound = 0;

            string encodingName = new string[] { "UTF8", "UTF32" }[encoding];
            Encoding encodingObject = new Encoding[] { Encoding.UTF8, Encoding.UTF32 }[encoding];

            // Each _Reserve call returns an index into the challenge's storage. The socket,
            // stream, reader and writer slots are filled by the socket steps, and the int slots
            // are seeded here with their starting values.
            int ipAddressSlot = challenge._ReserveString();
            challenge._SetString(ipAddressSlot, ipAddress);
            int portSlot = challenge._ReserveInt();
            challenge._SetInt(portSlot, port);
            int serverSocket = challenge._ReserveObject();
            int clientSocket = challenge._ReserveObject();
            int streamSlot = challenge._ReserveObject();
            int readerSocket = challenge._ReserveObject();
            int writerSocket = challenge._ReserveObject();
            int lineReceiveSlot = challenge._ReserveString();
            int currentAngleSlot = challenge._ReserveInt();
            challenge._SetInt(currentAngleSlot, angleNameIndex);
            int angleStartSlot = challenge._ReserveInt();
            challenge._SetInt(angleStartSlot, angleStart);
            int angle2Slot = challenge._ReserveInt();
            challenge._SetInt(angle2Slot, angle2);
            int angle3Slot = challenge._ReserveInt();
            challenge._SetInt(angle3Slot, angle3);
            // Starts equal to angleStart. It is moved to angle2 and then to angle3 as matches are
            // counted.
            int targetAngleSlot = challenge._ReserveInt();
            challenge._SetInt(targetAngleSlot, angleStart);
            int anglesFoundSlot = challenge._ReserveInt();
            challenge._SetInt(anglesFoundSlot, anglesFound);

            challenge.ShowSpecialElement((int)SpecialElement.Ship4);
            challenge.ShowSpecialElement((int)SpecialElement.ShipSmoke);

            challenge.Say(Character.left, $"Bienvenido, capitán. Ésa es una nave {raceName.ToUpper()}.", skipLine: true);
            challenge.Wait(2.0f);
            challenge.Say(Character.right, $"A saber lo que se les habrá roto ahora.", skipLine: false);
            challenge.Wait(3.0f);
            challenge.Say(Character.right, $"Los seres de esta raza sólo comprenden TEXTO y se comunican por datapuertos.", skipLine: false);
            challenge.Wait(2.0f);
            challenge.Say(Character.right, $"Y SIEMPRE tienen algún problema.", skipLine: false);
            challenge.Wait(2.0f);
            challenge.Say(Character.left, $"Ésta no va a ser una excepción. Sus ingenieros comunican que sufren un desajuste en su estabilizador de microcampos", skipLine: true);
            challenge.Clear(Character.right);
            challenge.Wait(3.0f);
            challenge.Say(Character.right, $"Es una unidad muy sencilla. Sólo responde a los comandos 'GIRAR IZQUIERDA' y 'GIRAR DERECHA'", skipLine: true);
            challenge.Wait(2.0f);
            challenge.Say(Character.right, $"Todos codificados en {encodingName} y cada uno en su línea", skipLine: false);
            challenge.Clear(Character.left);
            challenge.Wait(2.0f);
            challenge.Say(Character.left, $"Hemos solicitado una señal de vídeo.", skipLine: true);
            challenge.Wait(2.0f);

            challenge.ShowSpecialElement((int)SpecialElement.Panel);
            challenge.ShowSpecialElement((int)SpecialElement.PanelDial);
            // Marker for the first target. Marker elements are indexed as 15 minus the angle, so a
            // target of 2 shows element 13; the same formula hides the marker when the target
            // changes.
            challenge.ShowSpecialElement(14 - angleStart + 1);

            challenge.Wait(1.0f);

            challenge.Say(Character.left, $"Ahí lo tiene.", skipLine: false);
            challenge.Wait(2.0f);

            challenge.IncreaseCompletion(25.0f / 100.0f);

            if (serverMode)
            {
                challenge.Say(Character.left, $"Puede operar la unidad remotamente conectándose a SU datapuerto {port.ToString()} en {ipAddress}. Ya están a la espera.", skipLine: true);
            }
            else
            {
                challenge.Say(Character.left, $"Conectarán la unidad a NUESTRO datapuerto {port.ToString()} en {ipAddress}. Pulse [READY] cuando esté listo.", skipLine: true);
                challenge.WaitForButton(ChallengeButton.ready);
            }

            // Opens the connection chosen by serverMode. In server mode exactly one client is
            // accepted; otherwise a failed outgoing connect reports the given message.
            if (serverMode)
            {
                challenge.SocketOpenServer(serverSocket, ipAddressSlot, portSlot);
                challenge.SocketAccept(clientSocket, serverSocket);
            }
            else
            {
                challenge.SocketConnect(clientSocket, ipAddressSlot, portSlot, "Dicen que no han podido conectar su unidad a nuestro datapuerto");
            }

            // Reader and writer share one stream slot and the announced encoding, so the player
            // must send lines in that same encoding.
            challenge.SocketOpenReaderAndWriter(clientSocket, streamSlot, readerSocket, encodingObject, writerSocket, encodingObject);

            challenge.Clear(Character.left);
            challenge.Say(Character.right, $"La unidad está en línea y esperando órdenes", skipLine: true);
            challenge.IncreaseCompletion(25.0f / 100.0f);
            // Loop head. Each pass reads exactly one line from the player, so every command, right
            // or wrong, consumes one line before the next read.
            challenge.Tag("anglesloop");
            challenge.SocketReaderReadLine(readerSocket, lineReceiveSlot, "La unidad no reconoce el comando enviado o se ha producido un error en el envío");
            challenge.Clear(Character.left);
            challenge.Clear(Character.right);
            
            // Splits the received line on spaces, dropping empty entries so repeated spaces are
            // ignored, and applies a single 45-degree step. For example, at position 0 'GIRAR
            // IZQUIERDA' wraps to 7 and the dial is drawn at 315 degrees; at 7 'GIRAR DERECHA'
            // wraps to 0.
            challenge.Action((c)=>
            {
                int angle = c._GetInt(currentAngleSlot);
                string[] split = c._GetString(lineReceiveSlot).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                bool changedAngle = false;

                if (split[0] == "GIRAR") 
                {
                    if (split[1] == "IZQUIERDA") 
                    {
                        angle--;
                        if (angle < 0) 
                        {
                            angle = 7;
                        }
                        changedAngle = true;
                    }
                    else if (split[1] == "DERECHA")
                    {
                        angle++;
                        if (angle > 7)
                        {
                            angle = 0;
                        }
                        changedAngle = true;
                    }
                }

                

                // Only a recognised command updates the stored position and rotates the dial
                // graphic. The rotation callback is invoked only when it is set.
                if (changedAngle) 
                {
                    c._SetInt(currentAngleSlot, angle);
                    c.setSpecialElementRotation?.Invoke((int)SpecialElement.PanelDial, angle * 45);
                }

                // Any other line throws, so this step fails with the format message passed to
                // Action.
                if (!changedAngle) 
                {
                    throw new Exception();
                }
            }, "El comando se ha recibido correctamente, pero la unidad no reconoce su formato");


            // If the dial is not yet on the current target, go back and read another command.
            challenge.Check((c)=>{ return c._GetInt(currentAngleSlot) == c._GetInt(targetAngleSlot); });
            challenge.GotoIfFalse("anglesloop");

            // Counts a reached target. On the third match the flow skips the target-change steps
            // and goes straight to the closing sequence.
            challenge.Action((c) =>
            {
                c._SetInt(anglesFoundSlot, c._GetInt(anglesFoundSlot) + 1);
            });

            challenge.Check((c)=>
            {
                return c._GetInt(anglesFoundSlot) == 3;
            });

            challenge.GotoIfTrue("anglesfound");


            challenge.Wait(1.0f);

            // Swaps the on-screen marker. After the first match the target becomes angle2, and
            // after the second it becomes angle3. The old marker is hidden with the same
            // 15-minus-angle index that was used to show it.
            challenge.Action((c) => 
            {
                int prevAngle = c._GetInt(targetAngleSlot);
                c.hideSpecialElementAction?.Invoke(14 - prevAngle + 1);

                if (c._GetInt(anglesFoundSlot) == 1)
                {
                    c._SetInt(targetAngleSlot, angle2);
                }
                else 
                {
                    c._SetInt(targetAngleSlot, angle3);
                }

                int angle = c._GetInt(targetAngleSlot);
                c.showSpecialElementAction?.Invoke(14 - angle + 1);
            });


            // Chooses the dialogue for the next target: one message after the first match and
            // another after the second. Each adds 15% before returning to the loop.
            challenge.Check((c)=> { return c._GetInt(anglesFoundSlot) == 1; });
            challenge.GotoIfFalse("message2");
            challenge.Say(Character.left, $"Vaya, se ha vuelto a desestabilizar", skipLine: true);
            challenge.Clear(Character.right);
            challenge.IncreaseCompletion(15.0f / 100.0f);
            challenge.Goto("anglesloop");

            challenge.Tag("message2");
            challenge.Say(Character.right, $"Ya casi lo tiene", skipLine: false);
            challenge.Clear(Character.left);
            challenge.IncreaseCompletion(15.0f / 100.0f);
            challenge.Goto("anglesloop");



            // Reached only after three matches. The reader and writer are closed before the client
            // socket, and the listening socket exists only in server mode.
            challenge.Tag("anglesfound");
            challenge.SocketCloseReaderAndWriter(streamSlot, readerSocket, writerSocket);
            challenge.SocketClose(clientSocket);
            if (serverMode) 
            {
                challenge.SocketClose(serverSocket);
            }


            challenge.Clear(Character.left);
            challenge.Clear(Character.right);
            challenge.Wait(1.0f);
            challenge.Say(Character.left, $"Parece que ese último paso solucionó el problema...", skipLine: true);
            challenge.Wait(2.0f);
            challenge.HideSpecialElement((int)SpecialElement.Panel);
            challenge.HideSpecialElement((int)SpecialElement.PanelDial);
            // At this point the last target is always angle3, so its marker index is computed
            // directly from the build-time value.
            challenge.HideSpecialElement(14 - angle3 + 1);

            challenge.Clear(Character.left);
            challenge.Wait(1.0f);
            challenge.HideSpecialElement((int)SpecialElement.ShipSmoke);
            challenge.Wait(1.0f);

            challenge.IncreaseCompletion(20.0f / 100.0f);

            challenge.Say(Character.left, $"Efectivamente. Los {raceName} agradecen su ayuda, capitán {userName.ToUpper()}", skipLine: true);
            challenge.Wait(1.0f);
            challenge.Say(Character.right, $"Como si nosotros no hiciésemos nada", skipLine: true);
            challenge.Wait(1.0f);

            challenge.Finish();

            return challenge;
        }


    }
}
