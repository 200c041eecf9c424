/*
 * Builds a hangman challenge over a socket. The challenge listens on a random port and sends a
 * mask of '?' as long as a secret word. It then receives one letter byte per turn and sends the
 * mask again with every matching position revealed. Generate records steps whose delegates run
 * later; the mask slot is the shared state that the completion Check reads and the Action
 * rewrites. One of two length encodings is picked per challenge, an integer length prefix or a
 * trailing '.' byte, and it changes both the instructions and the send steps. There is no limit on
 * guesses, so the loop ends only when no '?' remains.
 */
using System;
using System.Linq;

namespace DataTrek.Code.Challenges.Generators
{
    public class BinarySockets5 : Generator
    {
        public BinarySockets5(string user, string challengeCode) : base(user, challengeCode) { }

        public override Challenge Generate()
        {
            string race = randomizer.GetRaceName(2);

            Challenge c = Challenge.Create();
            int port = randomizer.Challenge_RandomInteger(1000, 1024);
            string[] wordsBase = { "ESTELAR","GALAXIAS", "PLASMA", "FOTONES", "NEBULOSA", "PROPULSOR",
                    "ESCUDO", "ENERGIA", "ASTEROIDE", "NAVEGANTE", "ORBITAL", "COMANDO",
                    "CAPSULA", "SENSOR", "IMPULSOR", "MATRIZ", "GRAVEDAD", "FUSION", "COSMICO", "ESTACION"};
            // The secret word stays in this method and the Action closure; it is never sent
            // directly, only revealed through the mask.
            string word = wordsBase[randomizer.Challenge_RandomInteger(0, wordsBase.Length)];
            // The mask is all '?' and as long as the word, so 'PLASMA' gives '??????'. Letters
            // replace characters in place, so the mask length never changes.
            string mask = "";
            for(int i = 0; i < word.Length; i++)
            {
                mask += "?";
            }
            // Stored once in sizeSlot. The prefix stays valid on every resend because the mask
            // length is fixed.
            int length = word.Length;
            // 0 selects an integer length prefix before the letters; 1 selects a '.' byte after
            // them.
            int codingForSize = randomizer.Challenge_RandomInteger(0, 2);


            int listenSocketSlot = c._ReserveObject();
            int clientSocketSlot = c._ReserveObject();
            int bindIpSlot = c._ReserveString();
            c._SetString(bindIpSlot, ipAddress);
            int portSlot = c._ReserveInt();
            c._SetInt(portSlot, port);
            int keySendSlot = c._ReserveString();
            c._SetString(keySendSlot, mask);
            int byteReceiveSlot = c._ReserveByte();
            int sizeSlot = c._ReserveInt();
            c._SetInt(sizeSlot, length);
            // End marker byte for variant 1, code 46 as named in the instructions.
            int markSlot = c._ReserveByte();
            c._SetByte(markSlot, (byte)'.');

            c.ShowSpecialElement((int)specialElements.networkScanner);

            c.Say(Character.left, "Bienvenido al puente, capitán. Frente a usted están los " + race.ToUpper() + ".", true);
            c.Wait(2);
            c.Say(Character.right, "Jugadores compulsivos que sólo entienden el lenguaje BINARIO y se comunican por datapuertos.", true);
            c.Wait(3);
            c.Say(Character.left, "Así es. No se apartarán hasta que les ganemos al ahorcado.", true);
            c.Wait(2);
            c.Say(Character.right, "No se alarme, es en cero G", true);
            c.Wait(2);
            c.Clear(Character.right);
            c.Wait(1);
            c.Say(Character.right, "Se envían letras al otro jugador hasta adivinar la palabra.", true);
            c.Say(Character.right, "Las letras se codifican con un ASCII entre 65(A) y 90(Z) usando 63(?) para las incógnitas.", false);
            if (codingForSize == 0)
            {
                c.Say(Character.right, "La palabra tiene longitud VARIABLE. Se codifica con UN ENTERO para la longitud seguido de los códigos ASCII de las letras.", false);
                c.Say(Character.right, "Por ejemplo, 'HO?A' se codifica con nueve bytes: 4|0|0|0|72|79|63|65", false);
            }
            else
            {
                c.Say(Character.right, "La palabra tiene longitud VARIABLE. Se codifica con los códigos ASCII de las letras marcando el final con el código 46(.)", false);
                c.Say(Character.right, "Por ejemplo, 'HO?A' se codifica con cinco bytes: 72|79|63|65|46", false);
            }
            c.Wait(2);
            c.Say(Character.left, "El protocolo será:", true);
            c.Say(Character.left, "1) Recibiremos una palabra como '??????' (longitud variable).", false);
            c.Say(Character.left, "2) Enviaremos una letra que pueda estar en la palabra, p.e. 65(A).", false);
            c.Say(Character.left, "3) Recibiremos de nuevo la palabra con posibles reemplazos, p.e. '???A??A', y volveremos a 2) si quedan incógnitas.", false);
            c.SocketOpenServer(listenSocketSlot, bindIpSlot, portSlot);

            c.IncreaseCompletion(0.5f);

            c.Say(Character.left, "Nos conectaremos a SU datapuerto " + port.ToString() + " en " + ipAddress + ". Nos esperan ya.", false);
            c.SocketAccept(clientSocketSlot, listenSocketSlot);



            // Each round wraps the current mask in the framing of the chosen variant.
            c.Tag("sendloop");

            if (codingForSize == 0)
            {
                c.SocketSendInt(sizeSlot, clientSocketSlot, "Dicen que no han podido enviar la longitud de la palabra");
            }
            c.SocketSendAsciiString(keySendSlot, clientSocketSlot, "Dicen que no han podido enviar el texto de la palabra");
            if (codingForSize == 1)
            {
                c.SocketSendByte(markSlot, clientSocketSlot, "Dicen que no han podido enviar la marca de final de palabra");
            }

            // The check runs after sending, so the fully revealed word is sent once more before
            // the jump to success.
            c.Check(delegate (Challenge ch) {
                return !ch._GetString(keySendSlot).Contains("?");
            });
            c.GotoIfTrue("success");
            
            // One byte per guess, read as a character code. A letter that is not in the word
            // leaves the mask unchanged, and the round repeats.
            c.SocketReceiveByte(byteReceiveSlot, clientSocketSlot, "Dicen que no han podido recibir la letra");
            // Replaces every position where the word has the received letter. For example, word
            // 'PLASMA' with mask '??????' and byte 65 ('A') gives '??A??A'. The comparison is
            // exact, so only the uppercase codes used in the word list can match.
            c.Action(delegate (Challenge ch) {
                char received = (char)ch._GetByte(byteReceiveSlot);
                string updatedMask = ch._GetString(keySendSlot);
                for(int i = 0; i < word.Length; i++)
                {
                    if (word[i] == received)
                    {
                        char[] letras = updatedMask.ToCharArray();
                        letras[i] = received;
                        updatedMask = new string(letras);
                    }
                }
                ch._SetString(keySendSlot, updatedMask);
            }, null);

            // Unconditional jump back; the only way out of the loop is the GotoIfTrue above.
            c.Goto("sendloop");

            
            // Reached only through the jump taken once the mask has no '?' left.
            c.Tag("success");
            c.SocketClose(clientSocketSlot);
            c.SocketClose(listenSocketSlot);

            c.Clear(Character.left);
            c.Clear(Character.right);

            c.Wait(1);
            c.Say(Character.left, "Veamos si se apartan...", true);
            c.Wait(2);
            c.HideSpecialElement((int)specialElements.networkScanner);
            c.Wait(1);

            c.IncreaseCompletion(0.5f);

            c.Say(Character.left, "Los " + race + " le felicitan, capitán " + userName.ToUpper(), true);
            c.Wait(1);
            c.Say(Character.right, "Fue una victoria con todas las letras", true);
            c.Wait(1);

            c.Finish();
            return c;
        }

    }
}
