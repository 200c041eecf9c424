/*
 * Builds a multi-candidate version of the recruitment challenge. It generates amount candidate
 * records with ids 1 to amount, filters them by one random criterion into acceptedIds, and scripts
 * a Challenge that sends every record in one packet. The player must send back only the ids of the
 * accepted candidates. Record fields live in per-field arrays of data and of slot handles that
 * share one index, so index i in each refers to the same candidate. The Require check compares the
 * returned ids position by position against acceptedIds, which keeps the records' original order.
 */
using System;
using System.IO;

namespace DataTrek.Code.Challenges.Generators
{
    public class BinaryFile5 : Generator
    {
        public BinaryFile5(string user, string challengeCode) : base(user, challengeCode)
        {

        }

        public override Challenge Generate()
        {
            string raceName = randomizer.GetRaceName(0);

            // CREATE THE CHALLENGE OBJECT
            Challenge c = Challenge.Create();

            // GENERATE THE DATA

            // Generate the data
            int criteria = randomizer.Challenge_RandomInteger(3);
            
            // amount sizes every per-candidate array below. With amount 0 the loops do nothing,
            // the received packet gets no records and acceptedAmount stays 0.
            int amount = randomizer.Challenge_RandomIntegerSmall();
            
            int[] ids = new int[amount];
            string[] names = new string[amount];
            int[] ages = new int[amount];
            float[] heights = new float[amount];

            for (int i=0; i< amount; i++)
            {
                // Ids are 1-based positions, so id 3 names the third record written to the packet.
                ids[i] = i + 1;
                names[i] = randomizer.Challenge_RandomStringMedium();
                ages[i] = randomizer.Challenge_RandomInteger(10, 100);
                heights[i] = randomizer.Challenge_RandomSingleSmall();
            }

            // CRITERIA FOR ACCEPTING CANDIDATES
            string criteriaLetter = ((char)randomizer.Challenge_RandomInteger(65, 90)).ToString();
            int criteriaAge = randomizer.Challenge_RandomInteger(10, 100);
            float criteriaHeight = randomizer.Challenge_RandomSingleSmall();

            // acceptedIds is sized for the case where every candidate passes. Only its first
            // acceptedAmount entries are meaningful, and they stay in ascending id order because
            // the loop walks the candidates in order.
            int[] acceptedIds = new int[amount];
            int acceptedAmount = 0;
            for (int i = 0; i < amount; i++)
            {
                bool accepted;
                // Same three-way rule as the single-candidate challenge, applied to each record.
                // Example: with criteria 1 and criteriaAge 50, ages {30, 70, 50} give acceptedIds
                // {2, 3} and acceptedAmount 2, since 50 >= 50 passes.
                if (criteria == 0) accepted = names[i].Contains(criteriaLetter);
                else if (criteria == 1) accepted = ages[i] >= criteriaAge;
                else accepted = heights[i] >= criteriaHeight;

                if (accepted)
                {
                    acceptedIds[acceptedAmount] = ids[i];
                    acceptedAmount++;
                }
            }

            // RESERVE SLOTS
           
            // Fill the output stream
            int[] outputIdsSlots = new int[amount];
            int[] outputNamesSlots = new int[amount];
            int[] outputAgesSlots = new int[amount];
            int[] outputHeightsSlots = new int[amount];

            for (int i = 0; i < amount; i++)
            {
                // The four slots of each record are reserved and set inside one loop. The write
                // loop later looks them up by i, so the reservation order does not change the
                // packet layout.
                outputIdsSlots[i] = c._ReserveInt();
                outputNamesSlots[i] = c._ReserveString();
                outputAgesSlots[i] = c._ReserveInt();
                outputHeightsSlots[i] = c._ReserveSingle();

                c._SetInt(outputIdsSlots[i], ids[i]);
                c._SetString(outputNamesSlots[i], names[i]);
                c._SetInt(outputAgesSlots[i], ages[i]);
                c._SetSingle(outputHeightsSlots[i], heights[i]);
            }

            // There is one input slot per expected id, so the read loop below takes exactly
            // acceptedAmount ints from the player's packet.
            int[] inputIdsSlots = new int[acceptedAmount];
            for (int i = 0; i < acceptedAmount; i++)
            {
                inputIdsSlots[i] = c._ReserveInt();
                c._SetInt(inputIdsSlots[i], acceptedIds[i]);
            }

            // Reserve slots for the paths
            int receivedSlot = c._ReserveObject();
            int sentSlot = c._ReserveObject();
     
            // create the instructions

            // Init
            c.ShowSpecialElement(0);

            // RECEIVE
            c.Say(Character.left, "Bienvenido al puente, capitán. Frente a nosotros están unos " + raceName.ToUpper() + " RECLUTADORES.", false);
            c.Say(Character.left, "1) Nos enviarán un paquete con las fichas de unos candidatos, cada una con un identificador.", false);
            c.Say(Character.left, "2) Como respuesta quieren un paquete con los IDENTIFICADORES de los candidatos que aceptemos.", false);
            c.Wait(2f);
            c.Say(Character.right, "Recuerde que esta raza sólo entiende el lenguaje BINARIO", false);
            c.WaitForButton(ChallengeButton.ready);
            c.Say(Character.left, "Pulse el botón [RECEIVE] para recibir el paquete", true);
            c.Clear(Character.right);
            c.WaitForButton(ChallengeButton.receive);

            // Each record is written as int id, ASCII name, int age and single height, with the
            // records one after another. No count is written before them, which is why the
            // dialogue tells the player to find the end of the list on their own.
            c.StreamOpenOutput(receivedSlot, "Ha cancelado la recepción o no puede guardarse el paquete");
            for(int i = 0; i < amount; i++)
            {
                c.StreamWriteInt(receivedSlot, outputIdsSlots[i], "No se ha podido guardar el identificador " + (i + 1) + " en el paquete");
                c.StreamWriteASCIIString(receivedSlot, outputNamesSlots[i], "No se ha podido guardar el nombre " + (i + 1) + " en el paquete");
                c.StreamWriteInt(receivedSlot, outputAgesSlots[i], "No se ha podido guardar la edad " + (i + 1) + " en el paquete");
                c.StreamWriteSingle(receivedSlot, outputHeightsSlots[i], "No se ha podido guardar la altura " + (i + 1) + " en el paquete");
            }
            c.StreamClose(receivedSlot);
            // Half of the completion is granted once the packet has been produced. The other half
            // comes after the check.
            c.IncreaseCompletion(0.5f);

            // ELEMENTS SAY SOMETHING
            c.Say(Character.left, "El oficial de datos le ofrecerá un análisis del paquete que acabamos de recibir.", true);
            c.Clear(Character.right);
            c.Wait(2f);

            c.Say(Character.right, "El paquete recibido contiene una lista de fichas, cada una tiene:", true);
            c.Say(Character.right, "1) Un entero que la identifica.", false);
            c.Say(Character.right, "2) Un nombre de 8 letras (en ASCII).", false);
            c.Say(Character.right, "3) Un entero para la edad.", false);
            c.Say(Character.right, "4) Un single para la altura.", false);
            c.Say(Character.right, "Tenemos que detectar el final de la lista por nuestros propios medios.", false);

            c.Say(Character.left, "Tenga en cuenta que:", true);
            if (criteria == 0) c.Say(Character.left, "1) Nuestro criterio para aceptar candidatos es que su nombre incluya la letra '" + criteriaLetter + "'.", false);
            else if (criteria == 1) c.Say(Character.left, "1) Nuestro criterio para aceptar candidatos es que su edad sea igual o superior a " + criteriaAge + ".", false);
            else c.Say(Character.left, "1) Nuestro criterio para aceptar candidatos es que su altura sea igual o superior a " + criteriaHeight.ToString("0.00") + ".", false);

            // SEND
            c.Say(Character.left, "2) Esperan que enviemos un paquete con los IDENTIFICADORES de los candidatos que aceptemos, en el mismo orden en que aparecen en el paquete recibido.", false);
            c.Say(Character.left, "Pulse [SEND] cuando lo tenga preparado.", false);
            c.WaitForButton(ChallengeButton.send);

            c.StreamOpenInput(sentSlot, "Ha cancelado el envío o no puede abrirse el paquete.");
            // Exactly acceptedAmount ints are read. When no candidate is accepted, nothing is read
            // at all.
            for (int i = 0; i < acceptedAmount; i++)
            {
                c.StreamReadInt(sentSlot, inputIdsSlots[i], "El paquete enviado no contiene todos los identificadores o no se puede leer");
            }
            c.StreamClose(sentSlot);
               
            // REQUIRE
            c.Require(delegate (Challenge challenge)
            {
                // result starts true and the loop never breaks, so a single mismatched position is
                // enough to fail. With acceptedAmount 0 the loop body never runs and the check
                // passes. Example: expected {2, 3} against returned {3, 2} fails at both
                // positions, which enforces the order the dialogue demands.
                bool result = true;
                for (int i = 0; i < acceptedAmount; i++)
                {
                    if (acceptedIds[i] != challenge._GetInt(inputIdsSlots[i]))
                        result = false;
                }
                return result;
            }, "Dicen que los identificadores enviados no coinciden con los que esperaban, según los criterios de la federación, o no están en el mismo orden que en el paquete que enviaron.");
            
            // FINISH INSTRUCTIONS
            c.Clear(Character.left);
            c.Clear(Character.right);
            c.Wait(2f);

            c.Say(Character.left, "Estoy recibiendo la respuesta...", true);
            c.Wait(2f);
            c.IncreaseCompletion(0.5f);

            c.Say(Character.left, "Dicen que todo está bien. Felicidades, capitán " + userName.ToUpper(), false);
            c.Wait(1f);
            c.Say(Character.right, "Ojalá con esto lo asciendan y pueda pedir su vacante.", true);
            c.Wait(1f);

            // END
            c.Finish();

            return c;
        }
    }
}
