/*
 * Builds a challenge in which the player receives one line holding a five-word phrase and a repeat
 * count joined by a random separator. The player must reply with the phrase written that many
 * times, one per line, in the same randomly chosen encoding. Generate reserves one string slot per
 * expected repetition, so the reader loop reads exactly numReps lines into them, and the Require
 * delegate checks each one against the phrase. The separator only shapes the received line; the
 * reply has none. Completion rises by 0.5 after the file is written and again after the check.
 */
using System;

using System.Text;

namespace DataTrek.Code.Challenges.Generators
{
   public class TextFile3 : Generator
   {
      public TextFile3(string user, string challengeCode) : base (user, challengeCode)
      {
      }


      public override Challenge Generate()
      {
         // Select some races
         string race1Name = randomizer.GetRaceName(1);
         Challenge challenge = Challenge.Create();

         // Select an encoding
         int randomEncoding = randomizer.Challenge_RandomInteger(0, 3);
         Encoding encoding;
         string encodingName;

         if (randomEncoding == 0)
         {
            encoding = Encoding.ASCII;
            encodingName = "ASCII";
         }
         else if (randomEncoding == 1)
         {
            encoding = Encoding.UTF8;
            encodingName = "UTF8";
         }
         else
         {
            encoding = Encoding.UTF32;
            encodingName = "UTF32";
         }
         
         // Select a separator
         int randomSeparator = randomizer.Challenge_RandomInteger(0, 3);
         char separator;

         if (randomSeparator == 0)
         {
            separator = ',';
         }
         else if (randomSeparator == 1)
         {
            separator = ':';
         }
         else
         {
            separator = '|';
         }

         // Generate some strings for the challenges we are going to create
         int numReps = randomizer.User_RandomIntegerBig();
         string phrase = randomizer.User_RandomStringBig() + " " + randomizer.User_RandomStringSmall() + 
                         " " + randomizer.User_RandomStringMedium() + " " + randomizer.User_RandomStringSmall() + " " + randomizer.User_RandomStringBig();
         int outputLineSlot = challenge._ReserveString();
         // Example: phrase "AAA B CC D EEE" with ':' and 250 repetitions gives the line "AAA B CC
         // D EEE:250".
         challenge._SetString(outputLineSlot, phrase + separator + numReps);

         // One slot per repetition; each stays empty until the reader loop fills it in order.
         int[] inputLinesSlots = new int[numReps];

         for (int i = 0; i < numReps; i++)
         {
            inputLinesSlots[i] = challenge._ReserveString();
         }         
         int outputStreamSlot = challenge._ReserveObject();
         int inputStreamSlot = challenge._ReserveObject();
         challenge.ShowSpecialElement(1);
         challenge.Say(Character.left, "Bienvenido al puente, capitán. Los " + race1Name.ToUpper() + " están muy indignados."
                       + " Nuestro embajador escribió mal una frase en un comunicado y "
                       + " como castigo exigen que la repita MUCHAS veces. Por ello:", true);
         challenge.Clear(Character.right);
         challenge.Say(Character.left, "1) Enviarán un paquete de texto con la frase y cuántas veces exigen que la escriba.", false);
         challenge.Say(Character.left, "2) Aunque sea trampa, usaremos nuestro ordenador para escribir la frase repetidamente en un paquete de texto y lo enviaremos.", false);
         challenge.Wait(3);
         challenge.Say(Character.right, "Fui yo quien sugirió lo de hacer trampa, capitán.", false);
         challenge.WaitForButton(ChallengeButton.ready);
         challenge.Say(Character.left, "Pulse el botón [RECEIVE] para recibir el paquete", true);
         challenge.Clear(Character.right);
         challenge.WaitForButton(ChallengeButton.receive);
         // The writer opens, writes the single line above and closes, so the received file has one
         // line.
         challenge.StreamWriterOpen(outputStreamSlot, 
                                    encoding, 
                                    "Ha cancelado la recepción o no puede guardarse el paquete");
         challenge.StreamWriterWriteLine(outputStreamSlot, 
                                         outputLineSlot, 
                                         "No han podido guardarse la frase y las repeticiones en el paquete");
         
         challenge.StreamWriterClose(outputStreamSlot);
         challenge.IncreaseCompletion(0.5f);
         challenge.Say(Character.left, "El paquete ya está en nuestras bodegas. El oficial de datos lo está analizando.", true);
         challenge.Clear(Character.right);
         challenge.Wait(2);
         challenge.Say(Character.right, "El paquete contiene una línea con dos partes separadas por '" + separator + "'", true);         
         challenge.Say(Character.right, "La primera es la frase y la segunda las veces que quieren que la escribamos.", false);
         challenge.Say(Character.right, "Detectamos codificación " + encodingName + ".", false);
         challenge.Wait(2);
         challenge.Say(Character.left, "Ahora tenemos que:", true);
         challenge.Say(Character.left, "1) Recuperar del paquete de texto recibido la frase y la cantidad de veces que hay que escribirla", false);
         challenge.Say(Character.left, "2) En el paquete de texto que enviaremos, poner todas esas repeticiones, cada una en una línea diferente, " + 
                                       "usando codificación " + encodingName + ".", false);
         challenge.Wait(2);
         challenge.Say(Character.left, "Pulse [SEND] cuando lo tenga listo.", false);
         challenge.WaitForButton(ChallengeButton.send);
         challenge.StreamReaderOpen(inputStreamSlot, 
                                    encoding, 
                                    "Ha cancelado el envío o no puede abrirse el paquete.");
         // Reads exactly numReps lines, one per slot; lines past that count are never read. Each
         // step's error text counts repetitions from 1.
         for (int i = 0; i < numReps; i++)
         {
            challenge.StreamReaderReadLine(inputStreamSlot, 
                                           inputLinesSlots[i], 
                                           "No puede leerse la repetición " + (i + 1).ToString() + " de la frase");
         }         
         challenge.StreamReaderClose(inputStreamSlot);
         
         challenge.Require(delegate(Challenge c)
         {
            bool ok = true;
            int i = 0;
            
            // Each line is trimmed before the comparison, so surrounding whitespace is tolerated,
            // but the phrase must match exactly inside, including its single spaces and case. The
            // loop stops at the first line that differs.
            while (ok && i < numReps)
            {
               if (c._GetString(inputLinesSlots[i]).Trim() != phrase)
               {
                  ok = false;
               }
               else
               {
                  i++;
               }
            }
            
            return ok;
         }, "Dicen que no hemos repetido la frase como han exigido o que hemos codificado mal el texto.");
         challenge.Clear(Character.left);
         challenge.Clear(Character.right);
         challenge.Wait(2);
         challenge.Say(Character.left, "Estoy recibiendo la respuesta...", true);
         challenge.Wait(2);
         challenge.IncreaseCompletion(0.5f);
         challenge.Say(Character.left, "Dicen que todo está bien. Felicidades, capitán " + userName.ToUpper(), false);
         challenge.Wait(1);
         challenge.Say(Character.right, "Me voy a hacer cola a la cantina", false);
         challenge.Wait(1);

         // Finish the challenge
         challenge.Finish();
         
         return challenge;
      }
   }
}
