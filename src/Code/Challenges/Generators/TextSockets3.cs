/*
 * Builds a scripted lock puzzle in which the Challenge acts as a text server: after the opening
 * dialogue it opens a listening socket, accepts one client and exchanges lines in a randomly
 * chosen encoding. Generate does not run the lambdas it passes to Action, Check and Require; they
 * read and write the reserved slots when their step is reached. A menu state kept in one int slot
 * drives a loop through the tag "menuloop", which redraws the four levelers and then jumps to the
 * main, help or operate section. Commands change four guess slots, PROBAR grades them against a
 * hidden key, and four exact matches lead to "solved", which closes the sockets and finishes.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace DataTrek.Code.Challenges.Generators
{
    public class TextSockets3 : Generator
    {
        public TextSockets3(string user, string challengeCode) : base(user, challengeCode)
        {
        }

        /// <summary>
        /// Stores the line in the given string slot first and then writes that slot, because the
        /// writer step takes a slot rather than a literal; every fixed outgoing line in this script
        /// goes through lineSendSlot this way.
        /// </summary>
        void SendLine(Challenge c, int writerSlot, int lineSlot, string line, string errorMessage)
        {
            c.SetString(lineSlot, line);
            c.SocketWriterWriteLine(writerSlot, lineSlot, errorMessage);
        }

        /// <summary>
        /// Sends each line in order through the same slot and, unless sendAsk is false, ends the
        /// block with "RESPONDA", which the dialogue names as the device's request for a reply.
        /// Pass false when more lines must follow before the client is asked to answer, as the
        /// operate screen does.
        /// </summary>
        void SendLines(Challenge c, int writerSlot, int lineSlot, string[] lines, string errorMessage, bool sendAsk = true)
        {
            foreach (var line in lines)
                SendLine(c, writerSlot, lineSlot, line, errorMessage);

            if (sendAsk)
                SendLine(c, writerSlot, lineSlot, "RESPONDA", errorMessage);
        }

        public override Challenge Generate()
        {
            String raceName = randomizer.GetRaceName(3);

            Challenge c = Challenge.Create();

            // RandomData Stuff

            int lineEncodingIdx = randomizer.Challenge_RandomInteger(0, 3);
            int serverPort = randomizer.Challenge_RandomInteger(1000, 1024);
            // One index picks the same position in both arrays, so the encoding name told to the
            // player always matches the Encoding given to the reader and writer; it must fall in 0
            // to 2 for these three-entry arrays.
            String lineEncodingString = new string[] { "ASCII", "UTF8", "UTF32" }[lineEncodingIdx];
            Encoding lineEncoding = new Encoding[] { Encoding.ASCII, Encoding.UTF8, Encoding.UTF32 }[lineEncodingIdx];

            // Menu state: 0 shows the main menu, 1 the help screen and 2 the operate screen. It
            // starts at 0, so the first pass through "menuloop" shows the main menu.
            int menuIndex = 0;

            // Candidate combinations: each row holds four values from 1 to 5, one per leveler,
            // compared position by position with the guess slots, and one row is drawn at random
            // as the hidden key.
            int[][] keys = new int[][]{
               new int[] { 1, 5, 2, 4},
               new int[] { 2, 1, 5, 3},
               new int[] { 4, 2, 1, 5},
               new int[] { 5, 4, 3, 2},
               new int[] { 2, 5, 4, 1},
               new int[] { 3, 1, 2, 5},
               new int[] { 1, 2, 4, 3},
               new int[] { 5, 3, 1, 4},
               new int[] { 4, 5, 2, 3},
               new int[] { 2, 4, 5, 1},
               new int[] { 1, 3, 5, 2},
               new int[] { 5, 1, 4, 2},
               new int[] { 4, 3, 2, 5},
               new int[] { 2, 5, 1, 4},
               new int[] { 3, 4, 5, 1},
               new int[] { 1, 2, 3, 5},
               new int[] { 5, 4, 1, 3},
               new int[] { 4, 1, 5, 2},
               new int[] { 2, 3, 4, 5},
               new int[] { 1, 5, 3, 2},
               new int[] { 5, 2, 4, 3},
               new int[] { 4, 3, 1, 2},
               new int[] { 3, 5, 2, 1},
               new int[] { 2, 4, 3, 5},
               new int[] { 1, 3, 4, 2},
               new int[] { 5, 2, 1, 4},
               new int[] { 4, 5, 3, 1},
               new int[] { 3, 1, 4, 5},
               new int[] { 2, 3, 5, 4},
               new int[] { 1, 4, 2, 3},
               new int[] { 5, 3, 4, 1},
               new int[] { 4, 2, 5, 3}
            };

            // The random index must fall in 0 to keys.Length - 1. The chosen key is captured by
            // the PROBAR lambda rather than stored in a slot.
            int[] key = keys[randomizer.Challenge_RandomInteger(0, keys.Length)];

            // Challenge Control slots

            int ipAddressSlot = c._ReserveString();
            c._SetString(ipAddressSlot, ipAddress);

            int serverPortSlot = c._ReserveInt();
            c._SetInt(serverPortSlot, serverPort);

            // Object slots for the accepted client, the listening server and the client's stream,
            // reader and writer; the socket steps after the dialogue fill them and the "solved"
            // section closes them.
            int serverClientSlot = c._ReserveObject();
            int serverSlot = c._ReserveObject();
            int serverStreamSlot = c._ReserveObject();
            int serverReaderSlot = c._ReserveObject();
            int serverWriterSlot = c._ReserveObject();

            // lineSendSlot carries every fixed outgoing line; lineReceiveSlot holds the last line
            // read from the client, each read overwrites it, and every command branch below parses
            // it again from scratch.
            int lineSendSlot = c._ReserveString();
            int lineReceiveSlot = c._ReserveString();

            int menuSlot = c._ReserveInt();
            c._SetInt(menuSlot, menuIndex);

            // Each leveler gets a guess slot starting at 3, the middle of 1 to 5, and a clue slot
            // starting at 0. Guesses change only through SUBIR and BAJAR, clues only when PROBAR
            // is graded.
            int[] guessesSlots = new int[4];
            int[] cluesSlots = new int[4];
            for(int i = 0; i < 4; i ++)
            {
                guessesSlots[i] = c._ReserveInt();
                cluesSlots[i] = c._ReserveInt();

                c._SetInt(guessesSlots[i], 3);
                c._SetInt(cluesSlots[i], 0);
            }

            // The clue line starts as a hint and is replaced by the grading result after each
            // PROBAR; the operate screen sends whatever this slot holds at that moment.
            int cluesTextSlot = c._ReserveString();
            c._SetString(cluesTextSlot, "   PRUEBA LA COMBINACION Y VERAS UNA PISTA AQUI");

            c.ShowSpecialElement((int)SpecialElement.Ship4);
            c.ShowSpecialElement((int)SpecialElement.ShipSmoke);

            // CHALLENGE DIALOGUE

            c.Say(Character.left, "Bienvenido, capitán. Ésa es una nave " + raceName.ToUpper() + ".", true);
            c.Wait(2.0f);
            c.Say(Character.right, "Una raza que sólo comprende TEXTO y se comunica por datapuertos.", true);
            c.Wait(2.0f);
            c.Say(Character.right, "Y SIEMPRE tienen problemas.", false);
            c.Wait(2.0f);
            c.Say(Character.left, "También hoy. Dicen que extraviaron la clave y no pueden entrar en su sala de máquinas", true);
            c.Clear(Character.right);
            c.Wait(3.0f);
            c.Say(Character.right, "Cómo se puede ser tan...", false);
            c.Clear(Character.left);
            c.Wait(2.0f);
            c.Say(Character.left, "Eh... Bueno... Tenemos imagen de la cerradura electrónica.", true);
            c.Clear(Character.right);
            c.Wait(2.0f);
            // The lock panel and its four levelers appear here; their positions come from the
            // guess slots each time "menuloop" runs its redraw action.
            c.ShowSpecialElement((int)SpecialElement.PanelLevelers);
            c.ShowSpecialElement((int)SpecialElement.PanelLeveler1);
            c.ShowSpecialElement((int)SpecialElement.PanelLeveler2);
            c.ShowSpecialElement((int)SpecialElement.PanelLeveler3);
            c.ShowSpecialElement((int)SpecialElement.PanelLeveler4);
            c.Wait(1.0f);
            c.Say(Character.right, "¡Buf! Ese aparato está tan obsoleto que...", true);
            c.Clear(Character.left);
            c.Wait(2.0f);
            c.Say(Character.right, "Déjeme ver en nuestro archivo...", false);
            c.Wait(2.0f);
            c.Say(Character.right, "¡NO TENEMOS EL MANUAL!", false);
            c.Wait(2.0f);
            c.Say(Character.left, "¿Qué hacemos entonces?", true);
            c.Clear(Character.right);
            c.Wait(2.0f);
            c.Say(Character.right, "Recuerdo que estos modelos:", true);
            c.Say(Character.right, "1) Envían líneas con texto.", false);
            c.Say(Character.right, "2) Finalizan con la línea 'RESPONDA' o 'FIN'.", false);
            c.Say(Character.right, "3) Si es 'RESPONDA' esperan a que enviemos un línea y vuelven al paso 1.", false);
            c.Say(Character.right, "4) Si es es 'FIN' cierran la conexión.", false);
            c.Say(Character.right, "Todo ello en " + lineEncodingString + ".", false);
            c.Clear(Character.left);
            c.Wait(4.0f);
            c.Say(Character.left, "Tendrá que confiar en su oficial de datos, capitán.", false);
            c.Say(Character.left, "Yo sólo puedo decirle que puede conectarse al dispositivo en SU datapuerto " + serverPort.ToString() + " en " + ipAddress + ". Los " + raceName + " dicen que ya están listos.", false);
            // Completion rises in four steps of 0.25: here, after the connection banner, on
            // reaching "solved" and just before the closing line.
            c.IncreaseCompletion(0.25f);
            // The server opens only once the dialogue is done, accepts one client into
            // serverClientSlot, and the reader and writer on that client's stream use the same
            // encoding in both directions.
            c.SocketOpenServer(serverSlot, ipAddressSlot, serverPortSlot);
            c.SocketAccept(serverClientSlot, serverSlot);
            c.SocketOpenReaderAndWriter(serverClientSlot, serverStreamSlot, serverReaderSlot, lineEncoding, serverWriterSlot, lineEncoding);
            // The banner lines carry no RESPONDA, so the client keeps reading until the main menu
            // ends with one.
            SendLine(c, serverWriterSlot, lineSendSlot, ">>>> FEDELINK DRIVER V1.032 <<<<", "Parece que el dispositivo no ha podido enviar una línea");
            c.Wait(0.5f);
            SendLine(c, serverWriterSlot, lineSendSlot, ".-----------------------------. ", "Parece que el dispositivo no ha podido enviar una línea");
            SendLine(c, serverWriterSlot, lineSendSlot, "|    ESTABLECIENDO CONEXION   | ", "Parece que el dispositivo no ha podido enviar una línea");
            SendLine(c, serverWriterSlot, lineSendSlot, "|    POR FAVOR, ESPERE...     | ", "Parece que el dispositivo no ha podido enviar una línea");
            SendLine(c, serverWriterSlot, lineSendSlot, "'-----------------------------' ", "Parece que el dispositivo no ha podido enviar una línea");
            c.Wait(2.0f);
            SendLine(c, serverWriterSlot, lineSendSlot, "**** CONEXION ESTABLECIDA ****", "Parece que el dispositivo no ha podido enviar una línea");
            c.IncreaseCompletion(0.25f);

            // Every screen returns here. The action below redraws the levelers from the guesses,
            // and the three checks then jump to the section chosen by menuSlot.
            c.Tag("menuloop");

            c.Wait(0.5f);

            c.Action(c =>
            {
                for(int i = 0; i < 4; i ++)
                {
                    int guessIndex = c._GetInt(guessesSlots[i]);
                    // Levelers sit 46 px apart horizontally. Vertically, the offset is 23 px per step
                    // from the middle value 3. For example, value 1 gives y = 330 - 46 = 284 and
                    // value 5 gives y = 376.
                    c.setSpecialElementPosition?.Invoke((int)SpecialElement.PanelLeveler1 + i, 578 + (i * 46), 330 + ((guessIndex - 3) * 23));
                }
            }, null);

            // Each Check pairs with the GotoIfTrue after it. menuSlot is only ever set to 0, 1 or
            // 2 in this script, so one jump is taken; with no match, control would still fall into
            // "mainmenu", which follows directly.
            c.Check(c => c._GetInt(menuSlot) == 0);
            c.GotoIfTrue("mainmenu");

            c.Check(c => c._GetInt(menuSlot) == 1);
            c.GotoIfTrue("helpmenu");

            c.Check(c => c._GetInt(menuSlot) == 2);
            c.GotoIfTrue("operatemenu");

            c.Tag("mainmenu");

            List<string> mainMenu = new List<string>()
            {
                "                                                       ",
                ".-----------------------------------------------------.",
                "|      CIERRE ELECTRONICO DE LA SALA DE MAQUINAS      |",
                "'-----------------------------------------------------'",
                "                                                       ",
                "   ESCRIBA 'AYUDA' PARA APRENDER A OPERAR EL SISTEMA   ",
                "   U 'OPERAR' SI YA CONOCE COMO FUNCIONA               ",
                "                                                       ",
            };

            // The main menu ends with RESPONDA and one line is read back. The reply is compared
            // exactly, with no trimming or case change, so " AYUDA" or "ayuda" is rejected by the
            // Require below.
            SendLines(c, serverWriterSlot, lineSendSlot, mainMenu.ToArray(), "Parece que el dispositivo no ha podido enviar sus líneas");

            c.SocketReaderReadLine(serverReaderSlot, lineReceiveSlot, "El dispositivo no ha recibido nuestra respuesta o no tiene el formato esperado");

            c.Require(c => c._GetString(lineReceiveSlot) == "AYUDA" || c._GetString(lineReceiveSlot) == "OPERAR", "El dispositivo ha recibido una orden que no reconoce");

            // The accepted reply becomes the next menu state, and the Goto below returns to
            // "menuloop", which dispatches on it.
            c.Action(c =>
            {
                if (c._GetString(lineReceiveSlot) == "AYUDA")
                {
                    // USER REQUESTED TO READ THE HELP
                    c._SetInt(menuSlot, 1);
                }
                else
                {
                    // USER REQUESTED TO OPERATE THE LOCK
                    c._SetInt(menuSlot, 2);
                }
            }, null);

            c.Goto("menuloop");

            c.Tag("helpmenu");

            List<string> helpMenu = new List<string>()
            {
                ".-----------------------------------------------------.",
                "|        COMO OPERAR LA CERRADURA ELECTRONICA         |",
                "'-----------------------------------------------------'",
                "                                                       ",
                "   LA CERRADURA ADMITE LOS SIGUIENTES COMANDOS         ",
                "                                                       ",
                "                 SUBIR [SLIDER]                        ",
                "                 BAJAR [SLIDER]                        ",
                "                 PROBAR                                ",
                "                                                       ",
                "   EN SUBIR/BAJAR [SLIDER] ES UN NUMERO DEL 1 AL 4     ",
                "                                                       ",
                "   EJEMPLO: SUBIR 3  => SUBIRA EL SLIDER 3             ",
                "                                                       ",
                "   PROBAR SIRVE PARA INTENTAR ABRIR LA PUERTA          ",
                "                                                       ",
                "   ESCRIBA 'VOLVER' PARA REGRESAR AL MENU PRINCIPAL    ",
                "                                                       ",
            };

            SendLines(c, serverWriterSlot, lineSendSlot, helpMenu.ToArray(), "Parece que el dispositivo no ha podido enviar una línea");

            c.SocketReaderReadLine(serverReaderSlot, lineReceiveSlot, "El dispositivo no ha recibido nuestra respuesta o no tiene el formato esperado");

            // Only an exact "VOLVER" is accepted on the help screen; menuSlot is then reset to 0
            // so the loop shows the main menu again.
            c.Require(c => c._GetString(lineReceiveSlot) == "VOLVER", "El dispositivo ha recibido una orden que no reconoce");

            c.SetInt(menuSlot, 0);

            c.Goto("menuloop");

            c.Tag("operatemenu");

            List<string> operateMenu = new List<string>()
            {
                ".-----------------------------------------------------.",
                "|        OPERACION DE LA CERRADURA ELECTRONICA        |",
                "'-----------------------------------------------------'",
                "                                                       "
            };

            // The operate screen goes out in three parts: this header without RESPONDA, the clue
            // line, then the prompt that ends with RESPONDA and starts the read.
            SendLines(c, serverWriterSlot, lineSendSlot, operateMenu.ToArray(), "Parece que el dispositivo no ha podido enviar una línea", false);

            // Written from its own slot instead of through SendLine because its text is set when
            // PROBAR is graded, not fixed while the script is built.
            c.SocketWriterWriteLine(serverWriterSlot, cluesTextSlot, "Parece que el dispositivo no ha podido enviar una línea");

            List<string> operateMenu2 = new List<string>()
            {
                "                                                       ",
                "   INTRODUCE UN COMANDO O 'VOLVER' PARA REGRESAR       ",
                "   AL MENU PRINCIPAL                                   ",
                "                                                       "
            };

            SendLines(c, serverWriterSlot, lineSendSlot, operateMenu2.ToArray(), "Parece que el dispositivo no ha podido enviar una línea");

            c.SocketReaderReadLine(serverReaderSlot, lineReceiveSlot, "El dispositivo no ha recibido nuestra respuesta o no tiene el formato esperado");

            // Validates the command before any branch parses it. The reply is trimmed and split on
            // spaces with empty parts dropped, so "  SUBIR   2 " reads as SUBIR and 2. VOLVER and
            // PROBAR pass as the first word alone; SUBIR and BAJAR need a second word that parses
            // as 1 to 4; words beyond those are ignored; an empty line or any other first word is
            // rejected.
            c.Require(c => {
                string[] args = c._GetString(lineReceiveSlot).Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                if (args.Length == 0)
                    return false;

                if (args[0] == "VOLVER" || args[0] == "PROBAR")
                    return true;

                if (args[0] == "SUBIR" || args[0] == "BAJAR")
                {
                    if (args.Length == 1)
                        return false;

                    int lockIndex = -1;
                    return int.TryParse(args[1], out lockIndex) && lockIndex >= 1 && lockIndex <= 4;
                }

                return false;

            }, "El dispositivo ha recibido una orden que no reconoce");

            // The branches below split the reply the same way and rely on the validation for a
            // first word. VOLVER resets menuSlot to 0; every other command leaves it at 2, so
            // "menuloop" shows the operate screen again.
            c.Check(c => c._GetString(lineReceiveSlot).Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[0] == "VOLVER");
            c.GotoIfFalse("probar");
            c.SetInt(menuSlot, 0);
            c.Goto("menuloop");

            c.Tag("probar");

            c.Check(c => c._GetString(lineReceiveSlot).Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[0] == "PROBAR");
            c.GotoIfFalse("subir");

            // Grades in two passes. The first marks each exact match with 2 and resets every other
            // clue to 0, so all exact matches are known before the second pass, which gives 1 to a
            // non-exact guess whose value sits in the key at a position that is not itself an
            // exact match, and builds the clue line from the final values.
            c.Action(c =>
            {
                string message = "    ";

                for (int i = 0; i < 4; i++)
                {
                    int guessIndex = c._GetInt(guessesSlots[i]);

                    if (key[i] == guessIndex)
                        c._SetInt(cluesSlots[i], 2);
                    else
                        c._SetInt(cluesSlots[i], 0);
                }

                for (int i = 0; i < 4; i ++)
                {
                    int guess = c._GetInt(guessesSlots[i]);
                    int clueType = c._GetInt(cluesSlots[i]);

                    if(clueType != 2)
                    {
                        // For example, with key {1,5,2,4} and guesses {1,2,3,3}: position 1 is
                        // exact; guess 2 at position 2 finds 2 at key index 2, whose clue is 0, so
                        // it gets 1; the 3s are not in the key and stay 0, giving "    [1]CORRECTO
                        // [2]DESCOLOCADA[3]INCORRECTO [4]INCORRECTO ".
                        int guessInKeyIndex = -1;
                        List<int> matchingIndices = new List<int>();

                        do
                        {
                            // Searching from guessInKeyIndex + 1 collects every position of the
                            // guess in the key, starting at index 0; the loop ends when FindIndex
                            // returns -1.
                            guessInKeyIndex = Array.FindIndex(key, guessInKeyIndex + 1, k => k == guess);

                            if (guessInKeyIndex >= 0)
                                matchingIndices.Add(guessInKeyIndex);

                        } while (guessInKeyIndex >= 0);

                        // Key positions already matched exactly are dropped. With key {1,5,2,4}
                        // and guesses {2,2,2,3}, position 3 is exact, so the 2s at positions 1 and
                        // 2 find only that index and stay 0. Repeats are not counted: with guesses
                        // {4,4,3,3} both 4s get 1 from the single 4 in the key.
                        matchingIndices = matchingIndices.FindAll(index => c._GetInt(cluesSlots[index]) != 2);

                        if (matchingIndices.Count > 0)
                            clueType = 1;
                    }

                    // The stored clue is what the check after this action counts; setting 1 here
                    // does not affect later filtering, which only looks for 2.
                    c._SetInt(cluesSlots[i], clueType);

                    message += "[" + (i + 1) + "]";

                    if (clueType == 2)
                        message += "CORRECTO ";
                    else if (clueType == 1)
                        message += "DESCOLOCADA";
                    else
                        message += "INCORRECTO ";
                }

                c._SetString(cluesTextSlot, message);
            }, null);

            // Only four exact matches jump to "solved"; otherwise control returns to "menuloop"
            // with menuSlot still 2, so the operate screen is sent again with the new clue line.
            c.Check(c =>
            {
                int numCorrects = 0;

                for (int i = 0; i < 4; i ++)
                {
                    if (c._GetInt(cluesSlots[i]) == 2)
                        numCorrects++;
                }

                return numCorrects == 4;
            });

            c.GotoIfTrue("solved");

            c.Goto("menuloop");

            c.Tag("subir");

            c.Check(c => c._GetString(lineReceiveSlot).Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[0] == "SUBIR");
            c.GotoIfFalse("bajar");

            c.Action(c =>
            {
                int idx = int.Parse(c._GetString(lineReceiveSlot).Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1]);

                // SUBIR lowers the stored value, which moves the leveler up, and it stops at 1.
                // BAJAR raises it, up to 5. An index from 1 to 4 is guaranteed by the validation
                // above.
                int lastValue = c._GetInt(guessesSlots[idx - 1]);

                if (lastValue > 1)
                    lastValue--;

                c._SetInt(guessesSlots[idx - 1], lastValue);
            }, null);

            // Both SUBIR and BAJAR end at "commandsend", which only loops back; the leveler moves
            // on screen when "menuloop" runs its redraw action.
            c.Goto("commandsend");

            c.Tag("bajar");
            c.Check(c => c._GetString(lineReceiveSlot).Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[0] == "BAJAR");
            // Only BAJAR can reach this check after validation, since VOLVER, PROBAR and SUBIR
            // have already branched.
            c.GotoIfFalse("commandsend");

            c.Action(c =>
            {
                int idx = int.Parse(c._GetString(lineReceiveSlot).Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1]);

                int lastValue = c._GetInt(guessesSlots[idx - 1]);

                // For example, a leveler at 3 goes to 4 and is drawn at y = 353, while one already
                // at 5 stays at 5, so BAJAR on it changes nothing.
                if (lastValue < 5)
                    lastValue++;

                c._SetInt(guessesSlots[idx - 1], lastValue);
            }, null);

            c.Tag("commandsend");

            c.Goto("menuloop");

            // The closing lines end with "FIN" instead of RESPONDA, the line the dialogue gives
            // for the device closing the connection; the reader and writer are closed before the
            // client socket, and the listening server last.
            c.Tag("solved");

            c.IncreaseCompletion(0.25f);

            SendLine(c, serverWriterSlot, lineSendSlot, ".---------------------------------. ", "Parece que el dispositivo no ha podido enviar una línea");
            SendLine(c, serverWriterSlot, lineSendSlot, "|    LA PUERTA SE ESTA ABRIENDO   | ", "Parece que el dispositivo no ha podido enviar una línea");
            SendLine(c, serverWriterSlot, lineSendSlot, "'---------------------------------' ", "Parece que el dispositivo no ha podido enviar una línea");
            c.Wait(2.0f);

            SendLine(c, serverWriterSlot, lineSendSlot, "FIN", "Parece que el dispositivo no ha podido enviar una línea");

            c.SocketCloseReaderAndWriter(serverStreamSlot, serverReaderSlot, serverWriterSlot);
            c.SocketClose(serverClientSlot);
            c.SocketClose(serverSlot);

            c.Clear(Character.left);
            c.Clear(Character.right);

            c.Say(Character.left, "Parece que acertó con la combinación.", true);

            c.Wait(2.0f);

            c.HideSpecialElement((int)SpecialElement.PanelLevelers);
            c.HideSpecialElement((int)SpecialElement.PanelLeveler1);
            c.HideSpecialElement((int)SpecialElement.PanelLeveler2);
            c.HideSpecialElement((int)SpecialElement.PanelLeveler3);
            c.HideSpecialElement((int)SpecialElement.PanelLeveler4);

            c.Clear(Character.right);

            c.Say(Character.left, "Eso debería solucionar su problema...", true);

            c.Wait(2.0f);

            c.Clear(Character.left);

            c.Wait(1.0f);

            c.HideSpecialElement((int)SpecialElement.ShipSmoke);

            c.Wait(1.0f);

            c.IncreaseCompletion(0.25f);

            c.Say(Character.left, "Efectivamente. Los " + raceName + " agradecen su ayuda, capitán " + userName.ToUpper(), true);

            c.Wait(2.0f);

            c.Say(Character.right, "No debí vender ese manual", false);

            c.Wait(1.0f);

            c.Finish();

            return c;
        }
    }
}
