/*
 * Builds a scripted challenge in which the player receives a one-line text file holding a random
 * word, and must reply with that word joined to a second random word, written in the same randomly
 * chosen encoding. Generate picks the encoding and whether the second word goes before or after,
 * then stores the first word in a reserved string slot. It appends dialogue, button waits, a
 * writer step that saves the word and a reader step that loads the player's reply into another
 * slot. The Require delegate compares the two slots against the expected joined word, and
 * completion rises by 0.5 after the file is written and again after the check.
 */
using System;

using System.Text;

namespace DataTrek.Code.Challenges.Generators
{
   /// <summary>
   /// All the data this generator picks lives in locals of Generate, some of them captured by the
   /// Require delegate, rather than in fields.
   /// </summary>
   public class TextFile1 : Generator
   {
      public TextFile1(string user, string challengeCode) : base (user, challengeCode)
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
         
         // Select where the text is added
         int positionVariant = randomizer.Challenge_RandomInteger(0, 2);

         // Generate some strings for the challenges we are going to create
         string word1 = randomizer.User_RandomStringMedium();
         // word2 is never put in a slot: the player learns it only from the dialogue, and the
         // Require delegate captures it directly.
         string word2 = randomizer.User_RandomStringSmall();

         // Only word1 is stored up front; the input slot stays empty until the reader step fills
         // it. The two object slots hold the writer and reader streams between their open and
         // close steps.
         int outputWordSlot = challenge._ReserveString();
         challenge.SetString(outputWordSlot, word1);
         int inputWordSlot = challenge._ReserveString();
         int outputStreamSlot = challenge._ReserveObject();
         int inputStreamSlot = challenge._ReserveObject();
         challenge.ShowSpecialElement(1);
         challenge.Say(Character.left, "Bienvenido al puente, capitán. Esta parece una misión sencilla. Frente a nosotros están los " + race1Name.ToUpper(), false);
         challenge.Wait(3);
         challenge.Say(Character.right, "Los pesados del lenguaje.", false);
         challenge.Wait(2);
         challenge.Say(Character.left, "Ehm... Continuo:", true);
         challenge.Clear(Character.right);
         challenge.Say(Character.left, "1) Nos saludarán con un paquete de texto que contiene una palabra.", false);
         challenge.Say(Character.left, "2) Modificaremos en algo la palabra para responder correctamente a su saludo.", false);
         challenge.Say(Character.left, "3) Y la enviaremos como respuesta en un paquete de texto.", false);
         challenge.Wait(3);
         challenge.Say(Character.right, "No olvide que sólo entienden TEXTO.", true);
         challenge.Say(Character.right, "Y además NO perdonan una letra fuera de sitio (o mal codificada).", false);
         challenge.WaitForButton(ChallengeButton.ready);
         challenge.Say(Character.left, "Pulse el botón [RECEIVE] para recibir el paquete", true);
         challenge.Clear(Character.right);
         challenge.WaitForButton(ChallengeButton.receive);
         // Open, write and close run in this order on the same slot, so the file the player
         // receives holds exactly one line, the word.
         challenge.StreamWriterOpen(outputStreamSlot, 
                                    encoding, 
                                    "Ha cancelado la recepción o no puede guardarse el paquete");
         challenge.StreamWriterWriteLine(outputStreamSlot, 
                                         outputWordSlot, 
                                         "No ha podido guardarse la palabra en el paquete");
         challenge.StreamWriterClose(outputStreamSlot);
         challenge.IncreaseCompletion(0.5f);
         challenge.Say(Character.left, "El paquete ya está en nuestras bodegas. El oficial de datos lo está analizando.", true);
         challenge.Clear(Character.right);
         challenge.Wait(2);
         challenge.Say(Character.right, "El paquete contiene una sola línea formada por la palabra.", true);         
         challenge.Say(Character.right, "Detectamos codificación " + encodingName + ".", false);
         challenge.Wait(2);
         challenge.Say(Character.left, "Ahora tenemos que:", true);
         challenge.Say(Character.left, "1) Recuperar la palabra del paquete de texto recibido", false);
         
         // Variant 0 asks for word2 before the word and any other value asks for it after; the
         // delegate tests the same value, so the instruction and the check agree.
         if (positionVariant == 0)
         {
            challenge.Say(Character.left, "2) Añadir " + word2 + " al principio de la palabra", false);
         }
         else
         {
            challenge.Say(Character.left, "2) Añadir " + word2 + " al final de la palabra", false);
         }

         challenge.Say(Character.left, "3) Enviar la respuesta en un paquete de texto USANDO LA MISMA CODIFICACIÓN en que la han enviado.", false);
         challenge.Wait(2);
         challenge.Say(Character.left, "Pulse [SEND] cuando lo tenga preparado.", false);
         challenge.WaitForButton(ChallengeButton.send);
         // Only the first line of the reply is read. A reply saved in another encoding decodes to
         // different text here and fails the comparison.
         challenge.StreamReaderOpen(inputStreamSlot, 
                                    encoding, 
                                    "Ha cancelado el envío o no puede abrirse el paquete.");
         challenge.StreamReaderReadLine(inputStreamSlot, 
                                        inputWordSlot, 
                                        "No puede leerse la línea del paquete");
         challenge.StreamReaderClose(inputStreamSlot);
         
         challenge.Require(delegate(Challenge c)
         {
            bool res;
            
            // Example: word1 "KORAN" and word2 "ZU" expect "ZUKORAN" for variant 0 and "KORANZU"
            // otherwise; the comparison is exact and case-sensitive, so any extra space fails.
            if (positionVariant == 0)
            {
               res = ((word2 + c._GetString(outputWordSlot)) == c._GetString(inputWordSlot));
            }
            else
            {
               res = ((c._GetString(outputWordSlot) + word2) == c._GetString(inputWordSlot));
            }
            
            return res;
         }, "Se han ofendido mucho porque nuestra respuesta es incorrecta o la hemos codificado mal.");
         challenge.Clear(Character.left);
         challenge.Clear(Character.right);
         challenge.Wait(2);
         challenge.Say(Character.left, "Estoy recibiendo la respuesta...", true);
         challenge.Wait(2);
         challenge.IncreaseCompletion(0.5f);
         challenge.Say(Character.left, "Dicen que todo está bien. Felicidades, capitán " + userName.ToUpper(), false);
         challenge.Wait(1);
         // The closing line splices word2 into the greeting at the start or the end, matching the
         // variant.
         challenge.Say(Character.right, (positionVariant == 0) ? word2 + "licidades" : "Felici" + word2, true);
         challenge.Wait(1);

         // Finish the challenge
         challenge.Finish();
         
         return challenge;
      }
   }
}
