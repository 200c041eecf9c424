/*
 * Builds a challenge in which the player receives a census file of name, age and height lines and
 * must return it with names changed by two rules, in the same randomly chosen encoding. Minors'
 * names are replaced by a censor string, and tall adults' names get a random word and a space in
 * front. Generate creates the entries, saves each as a line, and reserves one reply slot per entry
 * so the reader loop reads exactly numEntries lines. The Require delegate walks the reply line by
 * line, stops at the first line that fails, and writes a message naming that line into a slot.
 * Require receives that slot instead of a fixed text. Completion rises by 0.5 after the file is
 * written and again after the check.
 */
using System;

using System.Text;
using System.Globalization;

namespace DataTrek.Code.Challenges.Generators
{
   public class TextFile5 : Generator
   {
      public TextFile5(string user, string challengeCode) : base (user, challengeCode)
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

         // The censor string follows the encoding: ASCII gets '#' characters, which ASCII can
         // represent, while UTF8 and UTF32 get 'Ñ' or 'Ç', which lie outside ASCII. A reply
         // carrying them in a different encoding reads back as different text.
         string censorString;

         if (randomEncoding == 0)
         {
            censorString = "####";
         }
         else if (randomEncoding == 1)
         {
            censorString = "ÑÑÑÑ";
         }
         else
         {
            censorString = "ÇÇÇÇ";
         }

         // Generate some strings for the challenges we are going to create
         // To make the list, we need names, ages, and heights
         string distinction = randomizer.User_RandomStringSmall();
         // ageLimit and heightLimit are the thresholds of the two rules; distinction is the word
         // placed before a tall adult's name.
         int ageLimit = randomizer.Challenge_RandomInteger(350, 380);
         int heightLimit = randomizer.Challenge_RandomInteger(6, 8);
         int numEntries = randomizer.Challenge_RandomIntegerMedium();
         string[] names = new string[numEntries];
         int[] ages = new int[numEntries];
         float[] heights = new float[numEntries];
         
         for (int i = 0; i < numEntries; i++)
         {
            names[i] = randomizer.User_RandomStringMedium();
            ages[i] = randomizer.User_RandomIntegerMedium();
            heights[i] = randomizer.User_RandomSingleSmall();
         }

         // One output slot per census line, each stored before the writer loop saves it.
         int[] outputLinesSlots = new int[numEntries];

         for (int i = 0; i < numEntries; i++)
         {
            outputLinesSlots[i] = challenge._ReserveString();
            // Heights are written with the invariant culture, so the decimal mark is '.' on any
            // machine and never clashes with ',' when that is the separator.
            challenge._SetString(outputLinesSlots[i], names[i] + separator + ages[i] + separator + heights[i].ToString(System.Globalization.CultureInfo.InvariantCulture));
         }

         // One reply slot per census line, filled in order by the reader loop.
         int[] inputLinesSlots = new int[numEntries];

         for (int i = 0; i < numEntries; i++)
         {
            inputLinesSlots[i] = challenge._ReserveString();
         }         
         int outputStreamSlot = challenge._ReserveObject();
         int inputStreamSlot = challenge._ReserveObject();
         challenge.ShowSpecialElement(1);
         challenge.Say(Character.left, "Bienvenido al puente, capitán. El cuerpo de CORRECTORES de los " + race1Name.ToUpper() + ", temido en toda la Federación ", true);
         challenge.Clear(Character.right);
         challenge.Wait(4);
         challenge.Say(Character.right, "Y con razón.", true);
         challenge.Wait(2);
         challenge.Clear(Character.right);
         challenge.Say(Character.left, "Eh... Sí. Eh... ha encontrado una gran cantidad de errores en el censo biométrico de su mundo. " +
                       "Para corregirlo:", true);
         challenge.Say(Character.left, "1) La Federación nos enviará un paquete de texto con todas las líneas que componen el censo.", false);
         challenge.Say(Character.left, "2) Los " + race1Name.ToUpper() + " nos dirán las correcciones que tenemos que hacer.", false);
         challenge.Say(Character.left, "3) Enviaremos en un paquete de texto las líneas del censo corregidas.", false);
         challenge.Wait(3);
         challenge.Say(Character.right, "Recuerde que cada CULTURA escribe de forma diferente algunas cosas, capitán.", false);
         challenge.WaitForButton(ChallengeButton.ready);
         challenge.Say(Character.left, "Pulse el botón [RECEIVE] para recibir el paquete", true);
         challenge.Clear(Character.right);
         challenge.WaitForButton(ChallengeButton.receive);
         challenge.StreamWriterOpen(outputStreamSlot, 
                                    encoding, 
                                    "Ha cancelado la recepción o no puede guardarse el paquete");
         for (int i = 0; i < numEntries; i++)
         {
            challenge.StreamWriterWriteLine(outputStreamSlot, 
                                            outputLinesSlots[i], 
                                            "No han podido guardarse la línea de censo " + (i + 1).ToString() + " en el paquete");
         }
         
         challenge.StreamWriterClose(outputStreamSlot);
         challenge.IncreaseCompletion(0.5f);
         challenge.Say(Character.left, "El paquete de la Federación ya está en nuestras bodegas. El oficial de datos lo está analizando.", true);
         challenge.Clear(Character.right);
         challenge.Wait(2);
         challenge.Say(Character.right, "El paquete contiene exactamente " + numEntries.ToString() + " líneas.", true);         
         challenge.Say(Character.right, "Cada línea tiene el nombre, la edad y la altura de un " + race1Name + ", separadas por '" + separator + "' Por ejemplo", false);
         challenge.Say(Character.right, "RELEDANK" + separator + "892" + separator + "6.45", false);
         challenge.Say(Character.right, "Detectamos codificación " + encodingName + ".", false);
         challenge.Wait(2);
         challenge.Say(Character.left, "Ya nos comunicaron los criterios:", true);
         // Age strictly below ageLimit means a minor; among the others, only height strictly above
         // heightLimit earns the prefix, so an adult exactly at heightLimit keeps the name.
         challenge.Say(Character.left, "1) Si tienen edad<" + ageLimit + ", cambiar su nombre por '" + censorString + "', ya que son menores.", false);
         challenge.Say(Character.left, "2) En los mayores de edad con altura>" + heightLimit + ", poner '" + distinction + " ' (fíjese en que hay un espacio) " +
                                       "antes del nombre, como forma de distinción.", false);
         challenge.Say(Character.left, "Enviaremos el nuevo listado en un paquete de texto codificado en " + encodingName, false);
         challenge.Wait(2);
         challenge.Say(Character.left, "Pulse [SEND] cuando lo tenga listo.", false);
         challenge.WaitForButton(ChallengeButton.send);
         challenge.StreamReaderOpen(inputStreamSlot, 
                                    encoding, 
                                    "Ha cancelado el envío o no puede abrirse el paquete.");
         // Reads exactly numEntries lines, pairing reply line j with census entry j; the error
         // text counts lines from 1.
         for (int i = 0; i < numEntries; i++)
         {
            challenge.StreamReaderReadLine(inputStreamSlot, 
                                           inputLinesSlots[i], 
                                           "No puede leerse la línea " + (i + 1).ToString() + "del paquete");
         }         
         challenge.StreamReaderClose(inputStreamSlot);
         // errorLine and errorMessageSlot are captured by the delegate, which sets errorLine to
         // the zero-based index of the failing line.
         int errorLine = 0;
         int errorMessageSlot = challenge._ReserveString();
         
         challenge.Require(delegate(Challenge c)
         {
            int j = 0;
            bool ok = true;
            
            // Example with ageLimit 360 and heightLimit 7: an entry aged 200 must read
            // censorString whatever its height; one aged 400 and 7.5 tall must read distinction, a
            // space and the original name; one aged 400 and 7.0 tall must keep its name. The
            // checks run in that order, and j advances only when a line passes all of them.
            while (j < numEntries && ok)
            {
               // Each reply line must split into exactly three parts, so it must use the same
               // separator, and a name that contains the separator breaks the line.
               string[] parts = c._GetString(inputLinesSlots[j]).Split(separator);
               
               if (parts.Length != 3)
               {
                  ok = false;
                  errorLine = j;
               }
               else
               {
                  // The name is trimmed, so spaces around it are ignored, but the space inside the
                  // prefixed form, between distinction and the name, must be present.
                  string name = parts[0].Trim();
                  int age;
                  
                  // int.TryParse with default settings accepts surrounding whitespace but not a
                  // decimal part, so the age must stay a whole number.
                  if (!int.TryParse(parts[1], out age))
                  {
                     ok = false;
                     errorLine = j;
                  }
                  else
                  {
                     float height;
                     // The height must parse with the invariant culture, so "6,45" fails even when
                     // the separator is not ','. The rules below follow the census as it was
                     // sent, not the age and height in the answer.
                     if (!float.TryParse(parts[2], System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out height))
                     {
                        ok = false;
                        errorLine = j;
                     }
                     else if (ages[j] < ageLimit && name != censorString)
                     {
                        ok = false;
                        errorLine = j;
                     }
                     else if (ages[j] >= ageLimit && heights[j] > heightLimit && name != distinction + " " + names[j])
                     {
                        ok = false;
                        errorLine = j;
                     }
                     else if (ages[j] >= ageLimit && heights[j] <= heightLimit && name != names[j])
                     {
                        ok = false;
                        errorLine = j;
                     }
                     else
                     {
                        j++;
                     }
                  }
               }
            }         
            // The message is built here, once errorLine holds the line that broke the rules.
            c._SetString(errorMessageSlot, "Dicen que en la línea " + (errorLine + 1) + " no hemos aplicado correctamente las reglas que nos han dado o hemos codificado mal el texto.");
            // ok is true only if every line passed; otherwise the loop stopped at the failing line
            // with j unchanged.
            return ok;
         }, errorMessageSlot);
         challenge.Clear(Character.left);
         challenge.Clear(Character.right);
         challenge.Wait(2);
         challenge.Say(Character.left, "Estoy recibiendo la respuesta...", true);
         challenge.Wait(2);
         challenge.IncreaseCompletion(0.5f);
         challenge.Say(Character.left, "Dicen que todo está bien. Felicidades, capitán " + userName.ToUpper(), false);
         challenge.Wait(1);
         // The closing joke reuses the censor string chosen for this encoding.
         challenge.Say(Character.right, "Ya no podemos decir que tenemos al capitán más " + censorString + " de toda la Federación", true);
         challenge.Wait(1);

         // Finish the challenge
         challenge.Finish();
         
         return challenge;
      }
   }
}
