/*
 * Builds a poker challenge in which the challenge listens on a random port and sends the player's
 * client a five-card hand as integers. It then takes change requests, redraws the named cards and
 * sends the hand again until the player stands. Generate records steps on a Challenge. Tag labels
 * and Goto jumps form the protocol loop, and the delegates given to Check, Action and Require run
 * later against slots reserved up front. One of two change encodings is picked for each challenge,
 * and it shapes both the instructions shown and the steps emitted. The player wins only if all
 * five cards are equal on standing.
 */
using System;

namespace DataTrek.Code.Challenges.Generators
{
    public class BinarySockets4 : Generator
    {
        public BinarySockets4(string user, string challengeCode) : base(user, challengeCode) { }

        public override Challenge Generate()
        {
            string race = randomizer.GetRaceName(2);

            Challenge c = Challenge.Create();
            // Picks the change protocol. 0 means a count followed by that many positions; 1 means
            // positions ended by -1. Each later branch on changesCoding emits only the steps of
            // the chosen variant.
            int changesCoding = randomizer.Challenge_RandomInteger(0, 2);
            int port = randomizer.Challenge_RandomInteger(1000, 1024);
            // Ten possible starting hands of five cards with values 1 to 4. None is already five
            // of a kind, so standing at once always fails the final Require.
            int[][] hands = new int[][] { new int[] { 3, 2, 4, 1, 3 },
                                          new int[] { 1, 4, 2, 3, 4 },
                                          new int[] { 4, 1, 3, 2, 1 },
                                          new int[] { 2, 3, 1, 4, 2 },
                                          new int[] { 1, 4, 4, 2, 3 },
                                          new int[] { 3, 3, 2, 1, 4 },
                                          new int[] { 4, 2, 1, 3, 2 },
                                          new int[] { 2, 1, 3, 4, 3 },
                                          new int[] { 3, 4, 1, 2, 4 },
                                          new int[] { 1, 3, 2, 4, 1 }};
            // The chosen hand is copied into int slots below. Later Action steps change those slot
            // values, not this array.
            int[] myhand = hands[randomizer.Challenge_RandomInteger(0, hands.Length)];
            // Object slots for the listening socket and the accepted client socket; both are
            // closed at the end.
            int listenSocketSlot = c._ReserveObject();
            int clientSocketSlot = c._ReserveObject();
            int bindIpSlot = c._ReserveString();
            c._SetString(bindIpSlot, ipAddress);
            int portSlot = c._ReserveInt();
            c._SetInt(portSlot, port);
            // One slot per card. handSlots maps a hand position (0 to 4) to its slot, which is how
            // a received position is turned into the card to redraw.
            int[] handSlots = new int[myhand.Length];
            for (int i = 0; i < myhand.Length; i++)
            {
                handSlots[i] = c._ReserveInt();
                c._SetInt(handSlots[i], myhand[i]);
            }
            // In variant 0, changesCountSlot counts down the changes still to receive; in variant
            // 1 it counts up the changes received this round. changeSlot holds the last received
            // position, and changesFinalMarkSlot holds the -1 end marker it is compared with.
            int changesCountSlot = c._ReserveInt();
            int changeSlot = c._ReserveInt();
            int changesFinalMarkSlot = c._ReserveInt();
            c._SetInt(changesFinalMarkSlot, -1);


            c.ShowSpecialElement((int)specialElements.networkScanner);

            c.Say(Character.left, "Bienvenido al puente, capitán. Los " + race.ToUpper() + " bloquean el paso de nuevo.", true);
            c.Wait(2);
            c.Say(Character.right, "Ya sabe, son jugadores compulsivos que sólo entienden el lenguaje BINARIO y se comunican por datapuertos.", true);
            c.Wait(3);
            c.Say(Character.left, "Así es. No se apartarán hasta que los ganemos al PÓKER.", true);
            c.Wait(3);
            c.Say(Character.right, "¡Por fin un juego de verdad!", true);
            c.Wait(2);
            c.Say(Character.right, "Nuestra mano consiste en cinco cartas, que son ENTEROS del 1 al 4", false);
            if (changesCoding == 0)
            {
                c.Say(Character.right, "Para pedir cambios primero se manda la cantidad y luego las posiciones a cambiar. Todos son ENTEROS", false);
                c.Say(Character.right, "Por ejemplo 3|0|2|1 significa que pedimos 3 cambios en la mano: en la primera posición(0), en la tercera(2) y en la segunda(1).", false);
            }
            else
            {
                c.Say(Character.right, "Para pedir cambios se mandan las posiciones a cambiar y -1 para marcar el final. Todos son ENTEROS", false);
                c.Say(Character.right, "Por ejemplo 0|2|1|-1 significa que pedimos 3 cambios en la mano: en la primera posición(0), en la tercera(2) y en la segunda(1).", false);
            }
            c.Wait(2);
            c.Say(Character.left, "Sabemos que tienen un póker, así que necesitaremos un repóker (5 cartas iguales) para ganar. El protocolo será:", true);
            c.Say(Character.left, "1) Recibiremos nuestra mano.", false);
            c.Say(Character.left, "2) Pediremos cambios y volveremos al paso 1) o enviaremos " + (changesCoding == 0 ? "0" : "-1") + " si nos plantamos.", false);
            c.SocketOpenServer(listenSocketSlot, bindIpSlot, portSlot);

            // Half the completion is granted once the server socket is open; the other 0.5 comes
            // only after a winning hand.
            c.IncreaseCompletion(0.5f);

            c.Say(Character.left, "Nos conectaremos a SU datapuerto " + port.ToString() + " en " + ipAddress + ". Ellos están listos.", false);
            // The script waits here for the player's client to connect, and every later socket
            // step uses the accepted client socket.
            c.SocketAccept(clientSocketSlot, listenSocketSlot);

            

            // Start of each round: the current hand is sent again after every batch of changes.
            c.Tag("sendloop");

            for (int i = 0; i < 5; i++)
            {
                // Sends the five cards in position order, reading each slot's current value so
                // redrawn cards are included.
                c.SocketSendInt(handSlots[i], clientSocketSlot, "Dicen que no han podido enviar la carta " + i + " de la mano");
            }

            

            if (changesCoding == 0)
            {
                // Variant 0: a count of 0 means the player stands, so control goes straight to the
                // hand check.
                c.SocketReceiveInt(changesCountSlot, clientSocketSlot, "Dicen que no han recibido bien la cantidad de cambios que pedimos");
                c.Check(delegate (Challenge ch)
                {
                    return ch._GetInt(changesCountSlot) == 0;
                });
                c.GotoIfTrue("checkhand");
            }
            else
            {
                // Variant 1: this step sits after the sendloop label, so the counter is reset to 0
                // at the start of every round.
                c.SetInt(changesCountSlot, 0);
            }

            c.Tag("changesloop");
            // Each position arrives as one integer. In variant 0 this repeats count times; in
            // variant 1 it repeats until -1 arrives.
            c.SocketReceiveInt(changeSlot, clientSocketSlot, "Dicen que no pueden recibir alguno de los cambios");
            if (changesCoding == 1)
            {
                // Variant 1: -1 with no changes this round means stand, so jump to the check; -1
                // after at least one change ends the batch and sends the hand again. The first
                // Check has to come first, because the second alone would treat a stand as an
                // empty batch.
                c.Check(delegate (Challenge ch)
                {
                    return ch._GetInt(changeSlot) == ch._GetInt(changesFinalMarkSlot) && ch._GetInt(changesCountSlot) == 0;
                });
                c.GotoIfTrue("checkhand");
                c.Check(delegate (Challenge ch)
                {
                    return ch._GetInt(changeSlot) == ch._GetInt(changesFinalMarkSlot);
                });
                c.GotoIfTrue("sendloop");
            }
            // Redraws the card at the received position with RandomInteger(1, 5), matching the 1
            // to 4 card range, then updates the counter for the active variant. For example, in
            // variant 0 after receiving 3 and then 0, this replaces card 0 and leaves the count at
            // 2, so the check below loops back for another position.
            c.Action(delegate (Challenge ch)
            {
                int cambio = ch._GetInt(changeSlot);
                ch._SetInt(handSlots[cambio], randomizer.Challenge_RandomInteger(1, 5));
                if (changesCoding == 0)
                {
                    int left = ch._GetInt(changesCountSlot) - 1;
                    ch._SetInt(changesCountSlot, left);
                }
                else
                {
                    int counter = ch._GetInt(changesCountSlot) + 1;
                    ch._SetInt(changesCountSlot, counter);
                }
            }, null);
            if (changesCoding == 0)
            {
                // Variant 0: keep receiving positions until the count reaches 0, then send the
                // hand for the next round.
                c.Check(delegate (Challenge ch) { return ch._GetInt(changesCountSlot) == 0; });
                c.GotoIfFalse("changesloop");
                c.Goto("sendloop");
            }
            else
            {
                // Variant 1: keep receiving; the two -1 checks above are the only ways out of this
                // loop.
                c.Goto("changesloop");
            }

            c.Tag("checkhand");
            // Winning requires every slot to equal the first card. The loop stops at the first
            // mismatch: for 3,3,2,1,4 it matches index 0 and 1, then finds 2 at index 2 and fails
            // with the message.
            c.Require(delegate (Challenge ch) {
                int a = ch._GetInt(handSlots[0]);
                bool lose = false;
                int index = 0;
                while(index < 5 && !lose)
                {
                    if(ch._GetInt(handSlots[index]) != a)
                    {
                        lose = true;
                    }
                    else
                    {
                        index++;
                    }
                }
                return !lose;
            }, "Dicen que no tenemos un repóker, así que perdemos");

            // Reached by falling through once the Require passes; both sockets are closed before
            // the closing dialogue.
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

            c.Say(Character.left, "Los " + race + " reconocen su victoria, capitán " + userName.ToUpper(), true);
            c.Wait(1);
            c.Say(Character.right, "Tuvo usted buena mano", true);
            c.Wait(1);

            c.Finish();
            return c;
        }
    }
}
