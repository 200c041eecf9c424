/*
 * Builds a selection challenge. It sends total candidate records with ids 1 to total in one
 * packet, and the player must return exactly three chosen records in a given order, each with all
 * four fields. The three chosen ids are drawn from three consecutive ranges of the id space.
 * Output slots hold every generated record and three input record sets receive the returned ones.
 * The Require check maps each chosen id back to its output index and compares all fields.
 */
using System;
using System.IO;

namespace DataTrek.Code.Challenges.Generators
{
    public class BinaryFile7 : Generator
    {
        public BinaryFile7(string user, string challengeCode) : base(user, challengeCode)
        {

        }

        public override Challenge Generate()
        {
            string raceName = randomizer.GetRaceName(0);

            // CREATE THE CHALLENGE OBJECT
            Challenge c = Challenge.Create();

            // GENERATE THE DATA

            // Generate the data
            int total = randomizer.Challenge_RandomIntegerMedium();
            // This is integer division. Example: total 10 gives third 3, so the bounds passed
            // below are 1 to 3, 4 to 6 and 7 to 9. The remainder of total divided by 3 lies above
            // the last bound.
            int third = (total / 3);

            // The whatIWant values are ids, which are 1-based. The check below subtracts 1 from
            // each to turn it into an array index.
            int whatIWant1 = randomizer.User_RandomInteger(1, third);
            int whatIWant2 = randomizer.User_RandomInteger(third + 1, (third + third));
            int whatIWant3 = randomizer.User_RandomInteger(third + third + 1, third + third + third);

            // Fill internal data: ids, names, ages, heights
            int[] ids = new int[total];
            string[] names = new string[total];
            int[] ages = new int[total];
            float[] heights = new float[total];

            for (int i = 0; i < total; i++)
            {
                // Each id equals its index + 1, which lets the check find a chosen record at id -
                // 1 without searching.
                ids[i] = i + 1;
                names[i] = randomizer.Challenge_RandomStringMedium();
                ages[i] = randomizer.Challenge_RandomInteger(10, 100);
                heights[i] = randomizer.Challenge_RandomSingleSmall();
            }

            // RESERVE SLOTS

            // Numeric constant for lenght in ASCII string
            int strLenSlot = c._ReserveInt();
            // Name reads take their length from this slot, set to 8 to match the 8-letter ASCII
            // names described in the dialogue. It must be set before the read steps that use it.
            c._SetInt(strLenSlot, 8);

            // Fill in the stream the sizes and data
            int[] outputIdsSlots = new int[total];
            int[] outputNamesSlots = new int[total];
            int[] outputAgesSlots = new int[total];
            int[] outputHeightsSlots = new int[total];

            for (int i = 0; i < total; i++)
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

            // Exactly three input records are reserved, one for each chosen candidate, in the
            // order the player must send them.
            int[] inputIdsSlots = new int[3];
            int[] inputNamesSlots = new int[3];
            int[] inputAgesSlots = new int[3];
            int[] inputHeightsSlots = new int[3];

            for (int i = 0; i < 3; i++)
            {
                inputIdsSlots[i] = c._ReserveInt();
                inputNamesSlots[i] = c._ReserveString();
                inputAgesSlots[i] = c._ReserveInt();
                inputHeightsSlots[i] = c._ReserveSingle();
            }

            // Reserve slots for the paths
            int receivedSlot = c._ReserveObject();
            int sentSlot = c._ReserveObject();

            // create the instructions

            // Init
            c.ShowSpecialElement(0);

            // RECEIVE
            c.Say(Character.left, "Bienvenido al puente, capitán. Los " + raceName.ToUpper() + " RECLUTADORES quieren que la Federación seleccione a los TRES mejores candidatos de su listado. Para ello:", false);
            c.Say(Character.left, "1) Nos enviarán un paquete con las fichas de todos los candidatos.", false);
            c.Say(Character.left, "2) El consejo seleccionará a los tres mejores y enviaremos un paquete con sus fichas.", false);
            c.Wait(2f);
            c.Say(Character.right, "Recuerde que esta raza sólo entiende el lenguaje BINARIO", false);
            c.WaitForButton(ChallengeButton.ready);
            c.Say(Character.left, "Pulse el botón [RECEIVE] para recibir el paquete", true);
            c.Clear(Character.right);
            c.WaitForButton(ChallengeButton.receive);

            c.StreamOpenOutput(receivedSlot, "Ha cancelado la recepción o no puede guardarse el paquete");
            // Every record is written in ascending id order, as int id, ASCII name, int age and
            // single height. This is the list the dialogue calls ordered by identifier.
            for (int i = 0; i < total; i++)
            {
                c.StreamWriteInt(receivedSlot, outputIdsSlots[i], "No se ha podido guardar el identificador " + (i + 1) + " en el primer paquete");
                c.StreamWriteASCIIString(receivedSlot, outputNamesSlots[i], "No se ha podido guardar el nombre " + (i + 1) + " en el primer paquete");
                c.StreamWriteInt(receivedSlot, outputAgesSlots[i], "No se ha podido guardar la edad " + (i + 1) + " en el primer paquete");
                c.StreamWriteSingle(receivedSlot, outputHeightsSlots[i], "No se ha podido guardar la altura " + (i + 1) + " en el primer paquete");
            }
            c.StreamClose(receivedSlot);
            c.IncreaseCompletion(0.5f);

            // ELEMENTS SAY SOMETHING
            c.Say(Character.left, "El oficial de datos le ofrecerá un análisis del paquete que acabamos de recibir.", true);
            c.Clear(Character.right);
            c.Wait(2f);

            c.Say(Character.right, "El paquete contiene una lista de fichas ORDENADA por identificador, cada ficha tiene:", true);
            c.Say(Character.right, "1) Un entero que la identifica.", false);
            c.Say(Character.right, "2) Un nombre de 8 letras (en ASCII).", false);
            c.Say(Character.right, "3) Un entero para la edad.", false);
            c.Say(Character.right, "4) Un single para la altura.", false);
            c.Say(Character.right, "Tenemos que detectar el final de la lista por nuestros propios medios.", false);

            // SEND
            c.Say(Character.left, "El consejo se ha pronunciado. Ahora:", true);
            // The ids are announced in whatIWant1, whatIWant2, whatIWant3 order, which is the same
            // order the check expects at input positions 0, 1 and 2.
            c.Say(Character.left, "1) Localizaremos en el listado recibido las fichas con identificador " + whatIWant1 + ", " + whatIWant2 + " y " + whatIWant3, false);
            c.Say(Character.left, "2) Enviaremos las tres, en ese orden, en un paquete.", false);
            c.Say(Character.left, "Pulse [SEND] cuando lo tenga preparado.", false);
            c.WaitForButton(ChallengeButton.send);

            c.StreamOpenInput(sentSlot, "Ha cancelado el envío o no puede abrirse el paquete.");
            // Three full records are read, each as int, ASCII string with its length taken from
            // strLenSlot, int and single, mirroring the write layout.
            for (int i = 0; i < 3; i++)
            {
                c.StreamReadInt(sentSlot, inputIdsSlots[i], "No se ha podido leer el identificador del candidato " + (i + 1) + " en el paquete");
                c.StreamReadASCIIString(sentSlot, inputNamesSlots[i], strLenSlot, "No se ha podido leer el nombre del candidato " + (i + 1) + " en el paquete");
                c.StreamReadInt(sentSlot, inputAgesSlots[i], "No se ha podido leer la edad del candidato " + (i + 1) + " en el paquete");
                c.StreamReadSingle(sentSlot, inputHeightsSlots[i], "No se ha podido leer la altura del candidato " + (i + 1) + " en el paquete");
            }
            c.StreamClose(sentSlot);

            // REQUIRE
            c.Require(delegate (Challenge challenge)
            {
                bool result = true;
                for (int i = 0; i < 3; i++)
                {
                    // The switch maps loop position i to the i-th chosen id minus 1. Example:
                    // chosen ids 2, 5 and 9 give indices 1, 4 and 8, so input record 0 must equal
                    // output record 1, input 1 must equal output 4, and input 2 must equal output
                    // 8.
                    int whatIWant = 0;
                    switch (i)
                    {
                        case 0:
                            whatIWant = whatIWant1 - 1;
                            break;
                        case 1:
                            whatIWant = whatIWant2 - 1;
                            break;
                        case 2:
                            whatIWant = whatIWant3 - 1;
                            break;
                    }
                    // Fields are compared in id, name, age, height order, stopping at the first
                    // mismatch in each record. Any mismatch fails the check, since result is never
                    // set back to true. Heights must match exactly under float !=.
                    if (challenge._GetInt(outputIdsSlots[whatIWant]) != challenge._GetInt(inputIdsSlots[i]))
                        result = false;
                    else if (challenge._GetString(outputNamesSlots[whatIWant]) != challenge._GetString(inputNamesSlots[i]))
                        result = false;
                    else if (challenge._GetInt(outputAgesSlots[whatIWant]) != challenge._GetInt(inputAgesSlots[i]))
                        result = false;
                    else if (challenge._GetSingle(outputHeightsSlots[whatIWant]) != challenge._GetSingle(inputHeightsSlots[i]))
                        result = false;
                }
                return result;
            }, "Dicen que el paquete que han recibido no contiene las fichas de los candidatos elegidos o están en un orden distinto al esperado.");      
            
            // FINISH INSTRUCTIONS
            c.Clear(Character.left);
            c.Clear(Character.right);
            c.Wait(2f);

            c.Say(Character.left, "Estoy recibiendo la respuesta...", true);
            c.Wait(2f);
            // Completion reaches 1.0 here, adding this 0.5 to the one given after the packet was
            // sent.
            c.IncreaseCompletion(0.5f);

            c.Say(Character.left, "Dicen que todo está bien. Felicidades, capitán " + userName.ToUpper(), false);
            c.Wait(1f);
            c.Say(Character.right, "Menuda racha lleva.", true);
            c.Wait(1f);

            // END
            c.Finish();

            return c;
        }
    }
}
