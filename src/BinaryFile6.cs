/*
 * Builds a merge challenge. It generates amountFirst + amountSecond candidate records with
 * consecutive ids and writes the first amountFirst to one received packet and the rest to a
 * second. The player must return one packet holding every record in that order. Output slots hold
 * the generated records and are written out in two index ranges; a matching set of input slots,
 * one per record, receives what the player sends. The Require check walks both slot sets together
 * and passes only if every field of every record matches at the same position, enforcing both
 * content and first-then-second order.
 */
using System;
using System.IO;

namespace DataTrek.Code.Challenges.Generators
{
    public class BinaryFile6 : Generator
    {
        public BinaryFile6(string user, string challengeCode) : base(user, challengeCode)
        {

        }

        public override Challenge Generate()
        {
            string raceName = randomizer.GetRaceName(0);

            // CREATE THE CHALLENGE OBJECT
            Challenge c = Challenge.Create();

            // GENERATE THE DATA

            // Generate the data
            int amountFirst = randomizer.Challenge_RandomIntegerMedium();
            int amountSecond = randomizer.Challenge_RandomIntegerMedium();

            // amountTotal sizes every per-record array, and record i of the second packet sits at
            // index amountFirst + i. Example: amountFirst 3 and amountSecond 2 give ids 1 to 5,
            // with ids 1 to 3 in the first packet and 4 to 5 in the second.
            int amountTotal = amountFirst + amountSecond;

            // Fill internal data: ids, names, ages, heights
            int[] ids = new int[amountTotal];
            string[] names = new string[amountTotal];
            int[] ages = new int[amountTotal];
            float[] heights = new float[amountTotal];

            for (int i = 0; i < amountTotal; i++)
            {
                ids[i] = i + 1;
                names[i] = randomizer.Challenge_RandomStringMedium();
                ages[i] = randomizer.Challenge_RandomInteger(10, 100);
                heights[i] = randomizer.Challenge_RandomSingleSmall();
            }

            // RESERVE SLOTS

            // Numeric constant for lenght in ASCII string
            int strLenSlot = c._ReserveInt();
            c._SetInt(strLenSlot, 8);

            // Fill in the stream the sizes and data
            int[] outputIdsSlots = new int[amountTotal];
            int[] outputNamesSlots = new int[amountTotal];
            int[] outputAgesSlots = new int[amountTotal];
            int[] outputHeightsSlots = new int[amountTotal];

            for (int i = 0; i < amountTotal; i++)
            {
                outputIdsSlots[i] = c._ReserveInt();
                outputNamesSlots[i] = c._ReserveString();
                outputAgesSlots[i] = c._ReserveInt();
                outputHeightsSlots[i] = c._ReserveSingle();

                c._SetInt(outputIdsSlots[i], ids[i]);
                c._SetString(outputNamesSlots[i], names[i]);
                c._SetInt(outputAgesSlots[i], ages[i]);
                c._SetSingle(outputHeightsSlots[i], heights[i]);
            }

            // The input slots mirror the output slots one-to-one but start unset. They get values
            // only from the read loop, and the Require delegate compares index i of both sets.
            int[] inputIdsSlots = new int[amountTotal];
            int[] inputNamesSlots = new int[amountTotal];
            int[] inputAgesSlots = new int[amountTotal];
            int[] inputHeightsSlots = new int[amountTotal];

            for (int i = 0; i < amountTotal; i++)
            {
                inputIdsSlots[i] = c._ReserveInt();
                inputNamesSlots[i] = c._ReserveString();
                inputAgesSlots[i] = c._ReserveInt();
                inputHeightsSlots[i] = c._ReserveSingle();
            }

            // Reserve slots for the paths
            int firstReceivedSlot = c._ReserveObject();
            int secondReceivedSlot = c._ReserveObject();
            int sentSlot = c._ReserveObject();

            // create the instructions

            // Init
            c.ShowSpecialElement(0);

            // RECEIVE
            c.Say(Character.left, "Bienvenido al puente, capitán. Tenemos una emergencia. Los " + raceName.ToUpper() + " RECLUTADORES dicen que su computador central ha partido en dos su listado de candidatos. Para arreglarlo:", false);
            c.Say(Character.left, "1) Nos enviarán un paquete con la primera mitad del listado y otro con la segunda mitad.", false);
            c.Say(Character.left, "2) Como respuesta quieren un paquete con el listado completo.", false);
            c.Wait(2f);
            c.Say(Character.right, "Recuerde que esta raza sólo entiende el lenguaje BINARIO", false);
            c.WaitForButton(ChallengeButton.ready);
            c.Say(Character.left, "Pulse el botón [RECEIVE] para recibir el PRIMER paquete", true);
            c.Clear(Character.right);
            c.WaitForButton(ChallengeButton.receive);

            c.StreamOpenOutput(firstReceivedSlot, "Ha cancelado la recepción o no puede guardarse el primer paquete");
            // The first packet takes indices 0 to amountFirst - 1, each record as int id, ASCII
            // name, int age and single height.
            for (int i = 0; i < amountFirst; i++)
            {
                c.StreamWriteInt(firstReceivedSlot, outputIdsSlots[i], "No se ha podido guardar el identificador " + (i + 1) + " en el primer paquete");
                c.StreamWriteASCIIString(firstReceivedSlot, outputNamesSlots[i], "No se ha podido guardar el nombre " + (i + 1) + " en el primer paquete");
                c.StreamWriteInt(firstReceivedSlot, outputAgesSlots[i], "No se ha podido guardar la edad " + (i + 1) + " en el primer paquete");
                c.StreamWriteSingle(firstReceivedSlot, outputHeightsSlots[i], "No se ha podido guardar la altura " + (i + 1) + " en el primer paquete");
            }
            c.StreamClose(firstReceivedSlot);

            c.Say(Character.left, "Pulse el botón [RECEIVE] para recibir el SEGUNDO paquete", true);
            c.Clear(Character.right);
            c.WaitForButton(ChallengeButton.receive);

            c.StreamOpenOutput(secondReceivedSlot, "Ha cancelado la recepción o no puede guardarse el segundo paquete");
            // The second packet reuses the output slots offset by amountFirst. Its error messages
            // number records by global position, amountFirst + i + 1, so with amountFirst 3 the
            // first record here is reported as 4.
            for (int i = 0; i < amountSecond; i++)
            {
                c.StreamWriteInt(secondReceivedSlot, outputIdsSlots[amountFirst + i], "No se ha podido guardar el identificador " + (amountFirst + i + 1) + " en el segundo paquete");
                c.StreamWriteASCIIString(secondReceivedSlot, outputNamesSlots[amountFirst + i], "No se ha podido guardar el nombre " + (amountFirst + i + 1) + " en el segundo paquete");
                c.StreamWriteInt(secondReceivedSlot, outputAgesSlots[amountFirst + i], "No se ha podido guardar la edad " + (amountFirst + i + 1) + " en el segundo paquete");
                c.StreamWriteSingle(secondReceivedSlot, outputHeightsSlots[amountFirst + i], "No se ha podido guardar la altura " + (amountFirst + i + 1) + " en el segundo paquete");
            }
            c.StreamClose(secondReceivedSlot);
            // Completion is raised only after both packets are written: 0.5 here, and 0.5 more
            // after the check.
            c.IncreaseCompletion(0.5f);

            // ELEMENTS SAY SOMETHING
            c.Say(Character.left, "El oficial de datos le ofrecerá un análisis de los paquetes que acabamos de recibir.", true);
            c.Clear(Character.right);
            c.Wait(2f);

            c.Say(Character.right, "Ambos paquetes contienen una lista de fichas, cada ficha tiene:", true);
            c.Say(Character.right, "1) Un entero que la identifica.", false);
            c.Say(Character.right, "2) Un nombre de 8 letras (en ASCII).", false);
            c.Say(Character.right, "3) Un entero para la edad.", false);
            c.Say(Character.right, "4) Un single para la altura.", false);
            c.Say(Character.right, "Tenemos que detectar el final de las listas por nuestros propios medios.", false);

            // SEND
            c.Say(Character.left, "Recuerde que:", true);
            c.Say(Character.left, "1) Nos han enviado dos paquetes con fichas", false);
            c.Say(Character.left, "2) Esperan que enviemos un paquete con todas las fichas del primer paquete seguidas de las fichas del segundo.", false);
            c.Say(Character.left, "Pulse [SEND] cuando lo tenga preparado.", false);
            c.WaitForButton(ChallengeButton.send);

            c.StreamOpenInput(sentSlot, "Ha cancelado el envío o no puede abrirse el paquete.");
            // Reads amountTotal records in the same field order they were written in. Each name
            // read takes its length from strLenSlot.
            for (int i = 0; i < amountTotal; i++)
            {
                c.StreamReadInt(sentSlot, inputIdsSlots[i], "No se ha podido leer el identificador " + (i + 1) + " en el paquete");
                c.StreamReadASCIIString(sentSlot, inputNamesSlots[i], strLenSlot, "No se ha podido leer el nombre " + (i + 1) + " en el paquete");
                c.StreamReadInt(sentSlot, inputAgesSlots[i], "No se ha podido leer la edad " + (i + 1) + " en el paquete");
                c.StreamReadSingle(sentSlot, inputHeightsSlots[i], "No se ha podido leer la altura " + (i + 1) + " en el paquete");
            }
            c.StreamClose(sentSlot);
           
            // REQUIRE
            c.Require(delegate (Challenge challenge)
            {
                // The else-if chain stops at the first differing field of a record. Because result
                // only ever turns false and the loop never breaks, a mismatch anywhere fails the
                // whole check. Heights are compared as floats with !=, so the returned single has
                // to match the sent value exactly, not approximately.
                bool result = true;
                for (int i = 0; i < amountTotal; i++)
                {
                    if (challenge._GetInt(outputIdsSlots[i]) != challenge._GetInt(inputIdsSlots[i]))
                        result = false;
                    else if (challenge._GetString(outputNamesSlots[i]) != challenge._GetString(inputNamesSlots[i]))
                        result = false;
                    else if (challenge._GetInt(outputAgesSlots[i]) != challenge._GetInt(inputAgesSlots[i]))
                        result = false;
                    else if (challenge._GetSingle(outputHeightsSlots[i]) != challenge._GetSingle(inputHeightsSlots[i]))
                        result = false;
                }
                return result;
            }, "Dicen que el paquete que han recibido no contiene las fichas de los dos paquetes que han enviado en el orden requerido.");

            // FINISH INSTRUCTIONS
            c.Clear(Character.left);
            c.Clear(Character.right);
            c.Wait(2f);

            c.Say(Character.left, "Estoy recibiendo la respuesta...", true);
            c.Wait(2f);
            c.IncreaseCompletion(0.5f);

            c.Say(Character.left, "Dicen que todo está bien. Felicidades, capitán " + userName.ToUpper(), false);
            c.Wait(1f);
            c.Say(Character.right, "Si lo ascienden pediré su vacante.", true);
            c.Wait(1f);

            // END
            c.Finish();

            return c;
        }
    }
}
