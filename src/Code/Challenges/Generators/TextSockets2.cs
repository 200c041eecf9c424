/*
 * Builds a scripted challenge in which the player's program handles 90 multiplication lines over a
 * socket. Generate picks the encoding, which side listens, the port and one of two protocols:
 * either reply with the product of a line such as '4X5', or judge a line such as '4X5=12' with
 * 'BIEN' or 'MAL'. Nested loops run at build time and unroll all 90 exchanges into separate write,
 * read and Require steps, each followed by progress-bar updates. As a result, the operations and
 * any altered results are fixed when the challenge is generated. After the last exchange, the
 * reader, writer and sockets are closed and the panel elements are hidden.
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
    public class TextSockets2 : Generator
    {
        public TextSockets2(string user, string challengeCode) : base(user, challengeCode)
        {
        }

        public override Challenge Generate()
        {
            string raceName = randomizer.GetRaceName(3);

            Challenge challenge = Challenge.Create();

            // Used as an index into the two-entry name and Encoding arrays, so the announced name
            // and the Encoding object always match.
            int encoding = randomizer.Challenge_RandomInteger(0, 2);
            // When true, the challenge waits for READY and then connects to the player's listener.
            // When false, it opens its own server socket and accepts one connection.
            bool serverMode = randomizer.Challenge_RandomInteger(0, 2) == 0;
            // Variant 0 expects the product as the reply. Variant 1 sends a claimed result and
            // expects a verdict. The choice changes the dialogue, the sent lines and the check.
            int responseVariant = randomizer.Challenge_RandomInteger(0, 2);
            int port = randomizer.Challenge_RandomInteger(1000, 1024);

            string encodingName = new string[] { "UTF8", "UTF32" }[encoding];
            Encoding encodingObject = new Encoding[] { Encoding.UTF8, Encoding.UTF32 }[encoding];

            int ipAddressSlot = challenge._ReserveString();
            challenge._SetString(ipAddressSlot, ipAddress);
            int portSlot = challenge._ReserveInt();
            challenge._SetInt(portSlot, port);
            int serverSocket = challenge._ReserveObject();
            int clientSocket = challenge._ReserveObject();
            int streamSlot = challenge._ReserveObject();
            int readerSocket = challenge._ReserveObject();
            int writerSocket = challenge._ReserveObject();

            // lineSendSlot holds the line sent for the current operation, which the variant-1
            // check parses again; lineReceiveSlot holds the player's reply.
            int lineSendSlot = challenge._ReserveString();
            int lineReceiveSlot = challenge._ReserveString();
            int counterSlot = challenge._ReserveInt();
            challenge._SetInt(counterSlot, 0);

            challenge.ShowSpecialElement((int)SpecialElement.Ship4);
            challenge.ShowSpecialElement((int)SpecialElement.ShipSmoke);

            challenge.Say(Character.left, $"Bienvenido, capitán. Ésa es una nave {raceName.ToUpper()}.", skipLine: true);
            challenge.Wait(2.0f);
            challenge.Say(Character.right, $"Es una raza que sólo comprende TEXTO y se comunica por datapuertos.", skipLine: true);
            challenge.Wait(2.0f);
            challenge.Say(Character.right, $"Y SIEMPRE tienen problemas.");
            challenge.Wait(2.0f);

            if (responseVariant == 0)
            {
                challenge.Say(Character.left, "Efectivamente. Sus ingenieros comunican que su computador central ha perdido unos... datos importantes", skipLine: true);
            }
            else
            {
                challenge.Say(Character.left, "Efectivamente. Sus ingenieros comunican que a su computador se le han corrompido unos... datos importantes", skipLine: true);
            }

            challenge.Clear(Character.right);
            challenge.Wait(3.0f);
            challenge.Say(Character.right, "¿¿No habrán sido otra vez...", skipLine: true);
            challenge.Clear(Character.left);
            challenge.Wait(2.0f);
            challenge.Say(Character.right, "...las TABLAS DE MULTIPLICAR??", skipLine: true);
            challenge.Wait(2.0f);
            challenge.Clear(Character.right);
            challenge.Say(Character.left, $"Ehm... eso parece. Dicen que:", skipLine: true);
            challenge.Say(Character.left, $"1) Enviarán las operaciones una a una. Serán un total de 90.");
            if (responseVariant == 0)
            {
                challenge.Say(Character.left, $"2) Necesitan que respondamos a cada una con su resultado");
            }
            else
            {
                challenge.Say(Character.left, $"2) Necesitan que les digamos una por una si están bien o no");
            }
            challenge.Wait(3.0f);

            // Shows element 32 and elements 44 to 53. All of them, together with the bars 34 to
            // 43, are hidden again after the transmission.
            challenge.ShowSpecialElement(32);
            for (int i = 0; i < 10; i++)
            {
                challenge.ShowSpecialElement(44 + i);
            }

            challenge.Wait(2.0f);

            challenge.Say(Character.right, "¡Uf! Menuda pieza de coleccionista", skipLine: true);
            challenge.Wait(2.0f);

            if (responseVariant == 0)
            {
                challenge.Say(Character.right, "Enviará los operandos separados por 'X' en una línea, p.e: '4X5'");
                challenge.Say(Character.right, "Tendremos que responderle con el resultado también en una línea: p.e. '20'");
            }
            else
            {
                challenge.Say(Character.right, "Enviará la operación y su resultado en una línea como '4X5=12'");
                challenge.Say(Character.right, "Tendremos que responder con 'BIEN' o 'MAL' en una línea (en este caso sería 'MAL')");
            }
            challenge.Wait(3.0f);

            challenge.Say(Character.right, $"¡Ah! y todo en {encodingName}");
            challenge.Wait(2.0f);

            
            // Along the success path, completion adds up to 100%: 25 here, 20 at each of three
            // milestones and 15 at the end.
            challenge.IncreaseCompletion(25.0f/100.0f);

            if (serverMode)
            {
                challenge.Say(Character.left, $"Se conectarán a NUESTRO datapuerto {port.ToString()} en {ipAddress}.");
                challenge.Say(Character.left, "Pulse [READY] cuando esté listo.");
                challenge.WaitForButton(ChallengeButton.ready);
            }
            else
            {
                challenge.Say(Character.left, $"Nos conectaremos a SU datapuerto {port.ToString()} en {ipAddress}.");
                challenge.Say(Character.left, "Dicen que ya están listos.");
            }

            // Opens the connection chosen by serverMode. A failed outgoing connect reports the
            // given message, and in listening mode exactly one client is accepted.
            if (serverMode)
            {
                challenge.SocketConnect(clientSocket, ipAddressSlot, portSlot, "Su computador comunica que no ha podido conectarse a nuestro datapuerto");
            }
            else
            {
                challenge.SocketOpenServer(serverSocket, ipAddressSlot, portSlot);
                challenge.SocketAccept(clientSocket, serverSocket);
            }

            challenge.SocketOpenReaderAndWriter(clientSocket, streamSlot, readerSocket, encodingObject, writerSocket, encodingObject);

            // Unrolls the table at build time. a runs 0..8 and b runs 0..9, giving operands 1..9
            // by 1..10, so there are 9 × 10 = 90 exchanges in the order 1X1, 1X2, ..., 9X10.
            for (int a = 0; a < 9; a++)
            {
                for (int b= 0; b < 10; b++)
                {
                    // Per-iteration copies for the Require lambda. A for-loop variable is a single
                    // variable shared by all iterations, so capturing a or b directly would make
                    // the checks see the values left after the loops (a = 9, b = 10).
                    int aRequire = a;
                    int bRequire = b;

                    // send line
                    string lineToSend;

                    if (responseVariant == 0) 
                    {
                        lineToSend = $"{a + 1}X{b + 1}";
                    }
                    else
                    {
                        // In variant 1, the true product is replaced by a random value when the
                        // draw gives 0. The replacement can equal the product, as in 4X5=20, and
                        // the check then expects 'BIEN'.
                        int result = (a + 1) * (b + 1);
                        if (randomizer.Challenge_RandomInteger(0, 3) == 0) 
                        {
                            result = randomizer.Challenge_RandomInteger(0, 100);
                        }

                        lineToSend = $"{a + 1}X{b + 1}={result}";
                    }

                    // The sent line is stored in the slot as well as written to the socket, so the
                    // variant-1 check can parse it when it runs.
                    challenge.SetString(lineSendSlot, lineToSend);
                    challenge.SocketWriterWriteLine(writerSocket, lineSendSlot, $"Dicen que su computador no ha podido enviar correctamente la operación {lineToSend}");

                    challenge.Wait(0.2f);

                    // receive line
                    challenge.SocketReaderReadLine(readerSocket, lineReceiveSlot, $"Dicen que no han recibido correctamente el resultdo de la operación {lineToSend}");
                    // Variant 0 accepts only a reply that parses as an integer equal to the
                    // product, such as '20' for '4X5'. Variant 1 splits the sent line on 'X' and
                    // '=' to recover both operands and the claimed result. It then requires 'BIEN'
                    // when the claim is right and 'MAL' otherwise, ignoring surrounding
                    // whitespace.
                    challenge.Require(
                        (c)=> {
                            if (responseVariant == 0) 
                            {
                                // A reply that is not a number fails with the message below.
                                return int.TryParse( c._GetString(lineReceiveSlot), out int responded ) && responded == (aRequire + 1) * (bRequire + 1);
                            }
                            else
                            {
                                string responseOption = c._GetString(lineReceiveSlot);

                                string[] splitSend = c._GetString(lineSendSlot).Split('X');
                                string[] splitSolution = splitSend[1].Split('=');

                                int sendFst = int.Parse(splitSend[0]);
                                int sendSnd = int.Parse(splitSolution[0]);
                                int sendResult = int.Parse(splitSolution[1]);

                                return (sendResult == sendFst * sendSnd && responseOption.Trim() == "BIEN") || (sendResult != sendFst * sendSnd && responseOption.Trim() == "MAL");
                            }
                        },
                        $"El computador dice que el resultado de la operación {lineToSend} es incorrecto (¿cómo lo pueden saber si no tienen tablas?) o que su formato no es el esperado."
                    );

                    // Dialogue and 20% completion milestones come at the very first operation and
                    // at the starts of the rows for 5 and 8 (a = 4 and a = 7).
                    if (a == 0 && b == 0)
                    {
                        challenge.Clear(Character.left);
                        challenge.Say(Character.right, $"¡Mire! La unidad está recibiendo los datos.", skipLine: true);
                        challenge.IncreaseCompletion(20.0f/100.0f);

                    }
                    else if (a == 4 && b == 0)
                    {
                        challenge.Clear(Character.right);
                        challenge.Say(Character.left, $"Envío al 50%... más o menos.", skipLine: true);
                        challenge.IncreaseCompletion(20.0f / 100.0f);
                    }
                    else if (a == 7 && b == 0)
                    {
                        challenge.Clear(Character.left);
                        challenge.Say(Character.right, $"No debe quedar mucho....", skipLine: true);
                        challenge.IncreaseCompletion(20.0f / 100.0f);
                    }

                    // Number of bars to show out of 10: the 0-based exchange index divided by 90,
                    // scaled and truncated. For example, a = 4 and b = 0 give 40 / 90 × 10 = 4.4,
                    // so 4 bars. The final exchange only reaches 9.9, hence the forced 10.
                    int progress = (int)(( (a*10 + b) / 90.0f ) * 10.0f);

                    if (a == 8 && b == 9) 
                    {
                        progress = 10;
                    }

                    // Bars are shown cumulatively from element 34, so bars already shown are shown
                    // again on each pass.
                    for (int i = 0; i < progress; i++)
                    {
                        challenge.ShowSpecialElement(34 + i);
                    }
                }
            }



            // The reader and writer are closed before the client socket. The server socket is
            // closed only when this challenge opened it, which is when serverMode is false.
            challenge.SocketCloseReaderAndWriter(streamSlot, readerSocket, writerSocket);
            challenge.SocketClose(clientSocket);

            if (!serverMode)
            {
                challenge.SocketClose(serverSocket);
            }

            challenge.Clear(Character.left);
            challenge.Clear(Character.right);

            challenge.Say(Character.right, $"Se completó la transmisión.", skipLine: true);
            challenge.Wait(2.0f);
            challenge.Clear(Character.right);
            challenge.Say(Character.left, $"Eso debería solucionar su problema...", skipLine: true);
            challenge.Wait(2.0f);

            challenge.HideSpecialElement(32);
            for (int i = 0; i < 10; i++)
            {
                challenge.HideSpecialElement(44 + i);
            }
            for (int i = 0; i < 10; i++)
            {
                challenge.HideSpecialElement(34 + i);
            }


            challenge.Clear(Character.left);
            challenge.Wait(1.0f);
            challenge.HideSpecialElement((int)SpecialElement.ShipSmoke);
            challenge.Wait(1.0f);

            challenge.IncreaseCompletion(15.0f / 100.0f);

            challenge.Say(Character.left, $"Efectivamente. Los {raceName} agradecen su ayuda, capitán {userName.ToUpper()}", skipLine: true);
            challenge.Wait(1.0f);
            challenge.Say(Character.right, $"Me creo que en esa nave nadie supiese multiplicar", skipLine: true);
            challenge.Wait(1.0f);

            challenge.Finish();

            return challenge;
        }


    }
}
