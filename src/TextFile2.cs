/*
 * Builds a challenge in which the player receives one line of random words and must send it back
 * with two words swapped, in the same randomly chosen encoding. Generate draws the word count,
 * fills words and a copy in correctedWords, and swaps two entries of the copy. It joins the
 * unswapped words with single spaces into the line that the writer step saves. The reader step
 * loads the first line of the player's reply into another slot. The Require delegate splits that
 * line on spaces and compares it word by word with correctedWords. Completion rises by 0.5 after
 * the file is written and again after the check.
 */
using System;

using System.Text;

namespace DataTrek.Code.Challenges.Generators
{
   public class TextFile2 : Generator
   {
      public TextFile2(string user, string challengeCode) : base (user, challengeCode)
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
         
         // Select a swap position
         int randomSwap = randomizer.Challenge_RandomInteger(0, 2);

         // Generate some strings for the challenges we are going to create
         int numWords = randomizer.User_RandomInteger(5, 7);
         // words keeps the order that is sent; correctedWords starts as the same list and then
         // receives the swap, becoming the expected answer.
         string[] words = new string[numWords];
         string[] correctedWords = new string[numWords];

         for (int i = 0; i < numWords; i++)
         {
            words[i] = randomizer.User_RandomStringMedium();
            correctedWords[i] = words[i];
         }
         
         // Variant 0 exchanges indices 0 and numWords-1; any other value exchanges 1 and
         // numWords-2. With six words A B C D E F, variant 0 expects F B C D E A and the other
         // variant expects A E C D B F.
         if (randomSwap == 0) // Swap first and last
         {
            string temp = correctedWords[0];
            correctedWords[0] = correctedWords[numWords - 1];
            correctedWords[numWords - 1] = temp;
         }
         else               // Swap second and next-to-last
         {
            string temp = correctedWords[1];
            correctedWords[1] = correctedWords[numWords - 2];
            correctedWords[numWords - 2] = temp;
         }

         // Words are joined by one space with none leading or trailing, e.g. "A B C".
         string line = "";
         
         for (int i = 0; i < numWords; i++)
         {
            line += (i > 0 ? " " : "") + words[i];
         }

         // The line is stored before the writer step that writes it; inputLineSlot stays empty
         // until the reader step fills it.
         int outputLineSlot = challenge._ReserveString();
         challenge._SetString(outputLineSlot, line);
         int inputLineSlot = challenge._ReserveString();
         int outputStreamSlot = challenge._ReserveObject();
         int inputStreamSlot = challenge._ReserveObject();
         challenge.ShowSpecialElement(1);
         challenge.Say(Character.left, "Bienvenido al puente, capitán. Frente a nosotros están los " + race1Name.ToUpper() + ". Se quejan porque recibieron un mensaje " +
                                       "que no cumple con su sintaxis y nos exigen que lo corrijamos, así que:", true);
         challenge.Clear(Character.right);
         challenge.Say(Character.left, "1) Nos enviarán en un paquete de texto el mensaje que les ofendió.", false);
         challenge.Say(Character.left, "2) Reordenaremos las palabras para cumplir con su sintaxis.", false);
         challenge.Say(Character.left, "3) Enviaremos el nuevo mensaje en un paquete de texto.", false);
         challenge.Wait(3);
         challenge.Say(Character.right, "Nunca pierda de vista la codificación con esta gente, capitán. La cambian sin avisar.", false);
         challenge.WaitForButton(ChallengeButton.ready);
         challenge.Say(Character.left, "Pulse el botón [RECEIVE] para recibir el paquete", true);
         challenge.Clear(Character.right);
         challenge.WaitForButton(ChallengeButton.receive);
         challenge.StreamWriterOpen(outputStreamSlot, 
                                    encoding, 
                                    "Ha cancelado la recepción o no puede guardarse el paquete");
         challenge.StreamWriterWriteLine(outputStreamSlot, 
                                         outputLineSlot, 
                                         "No ha podido guardarse el mensaje en el paquete");
         challenge.StreamWriterClose(outputStreamSlot);
         challenge.IncreaseCompletion(0.5f);
         challenge.Say(Character.left, "El paquete ya está en nuestras bodegas. El oficial de datos lo está analizando.", true);
         challenge.Clear(Character.right);
         challenge.Wait(2);
         challenge.Say(Character.right, "El paquete contiene una sola línea con el mensaje, que tiene " + numWords + " palabras.", true);         
         challenge.Say(Character.right, "Detectamos codificación " + encodingName + ".", false);
         challenge.Wait(2);
         challenge.Say(Character.left, "Ahora tenemos que:", true);
         challenge.Say(Character.left, "1) Recuperar las palabras del paquete de texto recibido", false);
         
         if (randomSwap == 0)
         {
            challenge.Say(Character.left, "2) Intercambiar la primera palabra y la última", false);
         }
         else
         {
            challenge.Say(Character.left, "2) Intercambiar la segunda palabra y la penúltima", false);
         }

         challenge.Say(Character.left, "3) Enviar la respuesta en un paquete de texto USANDO LA MISMA CODIFICACIÓN en que la han enviado.", false);
         challenge.Wait(2);
         challenge.Say(Character.left, "Pulse [SEND] cuando lo tenga preparado.", false);
         challenge.WaitForButton(ChallengeButton.send);
         // Only the first line of the reply is read, so the whole answer must be on one line and
         // in the encoding used for the received file.
         challenge.StreamReaderOpen(inputStreamSlot, 
                                    encoding, 
                                    "Ha cancelado el envío o no puede abrirse el paquete.");
         challenge.StreamReaderReadLine(inputStreamSlot, 
                                        inputLineSlot, 
                                        "No puede leerse la línea del paquete");
         challenge.StreamReaderClose(inputStreamSlot);
         
         challenge.Require(delegate(Challenge c)
         {
            // Splitting on a single space keeps empty entries, so a doubled, leading or trailing
            // space adds a part and fails the length check or the word comparison.
            string[] parts = c._GetString(inputLineSlot).Split(' ');
            
            if (parts.Length != correctedWords.Length)
            {
               return false;
            }
            
            bool error  = false;
            int i = 0;
            
            // i advances only on a match, so the loop ends either at the first mismatch with error
            // set or after every part has matched. The comparison is exact and case-sensitive.
            while (!error && i < parts.Length)
            {
               if (parts[i] != correctedWords[i])
               {
                  error = true;
               }
               else
               {
                  i++;
               }
            }
            
            return !error;
         }, "Piden hablar con su superior porque el mensaje sigue siendo incorrecto o lo hemos codificado mal.");
         challenge.Clear(Character.left);
         challenge.Clear(Character.right);
         challenge.Wait(2);
         challenge.Say(Character.left, "Estoy recibiendo la respuesta...", true);
         challenge.Wait(2);
         challenge.IncreaseCompletion(0.5f);
         challenge.Say(Character.left, "Dicen que todo está bien. Felicidades, capitán " + userName.ToUpper(), false);
         challenge.Wait(1);
         challenge.Say(Character.right, "Por una vez saldremos a nuestra hora", true);
         challenge.Wait(1);

         // Finish the challenge
         challenge.Finish();
         
         return challenge;
      }
   }
}
