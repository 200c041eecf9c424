/*
 * Builds a challenge in which the player receives a file of student name and grade lines and must
 * reply with one line giving how many passed and how many failed. The two counts are joined by the
 * same separator and written in the same randomly chosen encoding. Generate creates the names and
 * grades, counts passes and fails up front, and stores each entry in its own slot, which the
 * writer loop saves as its own line. The reader step loads only the first line of the reply. The
 * Require delegate parses that line as two integers and compares them with the precomputed counts.
 * Completion rises by 0.5 after the file is written and again after the check.
 */
using System;

using System.Text;

namespace DataTrek.Code.Challenges.Generators
{
   public class TextFile4 : Generator
   {
      public TextFile4(string user, string challengeCode) : base (user, challengeCode)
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
         int numEntries = randomizer.Challenge_RandomInteger(100, 200);
         string[] names = new string[numEntries];
         int[] grades = new int[numEntries];

         for (int i = 0; i < numEntries; i++)
         {
            names[i] = randomizer.User_RandomStringBig();
            grades[i] = randomizer.User_RandomInteger(1, 10);
         }

         // The counts come from the generated grades, not from the file, so they are the reference
         // the reply is checked against; passed + failed equals numEntries.
         int passed = 0;
         int failed = 0;

         for (int i = 0; i < numEntries; i++)
         {
            // A grade of 5 counts as passed and 4 as failed, matching the rule told to the player
            // (nota>=5).
            if (grades[i] >= 5)
            {
               passed++;
            }
            else
            {
               failed++;
            }
         }

         // One slot per entry, holding name, separator and grade, e.g. "NAME:7" when ':' is the
         // separator.
         int[] outputLinesSlots = new int[numEntries];

         for (int i = 0; i < numEntries; i++)
         {
            outputLinesSlots[i] = challenge._ReserveString();
            challenge._SetString(outputLinesSlots[i], names[i] + separator + grades[i]);
         }

         int inputLineSlot = challenge._ReserveString();         
         int outputStreamSlot = challenge._ReserveObject();
         int inputStreamSlot = challenge._ReserveObject();
         challenge.ShowSpecialElement(1);
         challenge.Say(Character.left, "Bienvenido al puente, capitán. Esta nave " + race1Name.ToUpper() + " exige saber cómo ha ido el último examen de nivel B1 de su idioma." +
                       " Para poder responderles: ", true);
         challenge.Clear(Character.right);
         challenge.Say(Character.left, "1) La Federación nos enviará un paquete de texto con las notas de todos los alumnos.", false);
         challenge.Say(Character.left, "2) Contaremos cuántos han aprobado y cuantos han suspendido.", false);
         challenge.Say(Character.left, "3) Enviaremos en un paquete de texto esas dos cifras", false);
         challenge.Wait(3);
         challenge.Say(Character.right, "Recuerde que no es lo mismo el VALOR 23 que el TEXTO \"23\", capitán.", false);
         challenge.WaitForButton(ChallengeButton.ready);
         challenge.Say(Character.left, "Pulse el botón [RECEIVE] para recibir el paquete", true);
         challenge.Clear(Character.right);
         challenge.WaitForButton(ChallengeButton.receive);
         challenge.StreamWriterOpen(outputStreamSlot, 
                                    encoding, 
                                    "Ha cancelado la recepción o no puede guardarse el paquete");
         // Entries are written in slot order, so line k of the file is names[k] with grades[k].
         for (int i = 0; i < numEntries; i++)
         {
            challenge.StreamWriterWriteLine(outputStreamSlot, 
                                            outputLinesSlots[i], 
                                            "No han podido guardarse la nota " + i.ToString() + " en el paquete");
         }
         
         challenge.StreamWriterClose(outputStreamSlot);
         challenge.IncreaseCompletion(0.5f);
         challenge.Say(Character.left, "El paquete de la Federación ya está en nuestras bodegas. El oficial de datos lo está analizando.", true);
         challenge.Clear(Character.right);
         challenge.Wait(2);
         challenge.Say(Character.right, "El paquete contiene exactamente " + numEntries.ToString() + " líneas.", true);         
         string data = "En cada línea hay dos partes separadas por '" + separator + "'" +
                       " la primera es el nombre del alumno y la segunda su nota, que es un entero. Por ejemplo";
         challenge.Say(Character.right, data, false);
         // The example line uses the live separator, so it has the same shape as the lines in the
         // file.
         challenge.Say(Character.right, "MAKEL MILO NOGAK" + separator + "8", false);
         challenge.Say(Character.right, "Detectamos codificación " + encodingName + ".", false);
         challenge.Wait(2);
         challenge.Say(Character.left, "Ahora tenemos que:", true);
         challenge.Say(Character.left, "1) Recuperar las notas del paquete de texto recibido", false);
         challenge.Say(Character.left, "2) Contar aprobados (nota>=5) y suspendidos (nota<5)", false);
         challenge.Say(Character.left, "3) En el paquete de texto que enviaremos, poner el total de aprobados y suspendidos " + 
                                       "separados por '" + separator + "' usando codificación " + encodingName + ".", false);
         challenge.Wait(2);
         challenge.Say(Character.left, "Pulse [SEND] cuando lo tenga listo.", false);
         challenge.WaitForButton(ChallengeButton.send);
         // Only one line of the reply is read, so both counts must be on the first line, in the
         // same encoding as the received file.
         challenge.StreamReaderOpen(inputStreamSlot, 
                                    encoding, 
                                    "Ha cancelado el envío o no puede abrirse el paquete.");
         challenge.StreamReaderReadLine(inputStreamSlot, 
                                        inputLineSlot, 
                                        "No puede leerse la línea del paquete");
         challenge.StreamReaderClose(inputStreamSlot);
         
         challenge.Require(delegate(Challenge c)
         {
            // The split must give exactly two parts; an extra or trailing separator gives three
            // and fails. For 150 entries with 110 passes and '|' as the separator, the expected
            // reply is "110|40".
            string[] parts = c._GetString(inputLineSlot).Split(separator);
            
            if (parts.Length != 2)
            {
               return false;
            }
            
            int passedRemote;
            int failedRemote;
            
            // int.TryParse with default settings accepts surrounding whitespace and a sign, so "
            // 110" parses, but a decimal or an empty part fails. The counts must come in
            // passed-then-failed order.
            if (!int.TryParse(parts[0], out passedRemote) || !int.TryParse(parts[1], out failedRemote))
            {
               return false;
            }
            
            if (passedRemote != passed || failedRemote != failed)
            {
               return false;
            }
            
            return true;
         }, "Dicen que las cifras recibidas no parecen correctas o hemos codificado mal el texto.");
         challenge.Clear(Character.left);
         challenge.Clear(Character.right);
         challenge.Wait(2);
         challenge.Say(Character.left, "Estoy recibiendo la respuesta...", true);
         challenge.Wait(2);
         challenge.IncreaseCompletion(0.5f);
         challenge.Say(Character.left, "Dicen que todo está bien. Felicidades, capitán " + userName.ToUpper(), false);
         challenge.Wait(1);
         challenge.Say(Character.right, "En realidad faltó un aprobado por contabilizar porque acabo de modificar mi nota en el listado", true);
         challenge.Wait(1);

         // Finish the challenge
         challenge.Finish();
         
         return challenge;
      }
   }
}
