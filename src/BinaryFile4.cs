/*
 * Builds a one-candidate recruitment challenge. It draws a name, an age and a height for one
 * candidate, plus one of three acceptance criteria, and works out locally whether the candidate
 * passes. It then scripts a Challenge that writes the three fields into a received packet and asks
 * the player for a packet holding one bool. A Require check compares that bool with the
 * precomputed answer. Values move only through integer slot handles returned by the _Reserve
 * calls, so each handle has to be reserved before it is set, written or read.
 */
using System;
using System.IO;

namespace DataTrek.Code.Challenges.Generators
{
    public class BinaryFile4 : Generator
    {
        public BinaryFile4(string user, string challengeCode) : base(user, challengeCode)
        {

        }

        public override Challenge Generate()
        {
            // raceName is used only inside the dialogue text.
            string raceName = randomizer.GetRaceName(0);

            // CREATE THE CHALLENGE OBJECT
            Challenge c = Challenge.Create();

            // GENERATE THE DATA

            // Generate the data
            int criteria = randomizer.Challenge_RandomInteger(3);

            string name = randomizer.User_RandomStringMedium();
            int age = randomizer.User_RandomInteger(10, 100);
            float height = randomizer.User_RandomSingleSmall();

            // The random code is cast to char and then to string, giving a one-character string,
            // so Contains below tests for that single letter. Codes 65 and 90 are 'A' and 'Z' as
            // chars. Contains is case-sensitive, so a lowercase letter in the name does not match.
            string criteriaLetter = ((char)randomizer.Challenge_RandomInteger(65, 90)).ToString();
            int criteriaAge = randomizer.Challenge_RandomInteger(10, 100);
            float criteriaHeight = randomizer.Challenge_RandomSingleSmall();

            bool accepted = false;
            // criteria picks exactly one rule: 0 tests the letter, 1 compares the age, and any
            // other value compares the height. Example: with criteria 1, age 42 against
            // criteriaAge 40 gives accepted true, and 40 against 40 is also true because the test
            // is >=.
            if (criteria == 0) accepted = name.Contains(criteriaLetter);
            else if (criteria == 1) accepted = age >= criteriaAge;
            else accepted = height >= criteriaHeight;

            // RESERVE SLOTS

            // Fill the output stream
            int outputNameSlot = c._ReserveString();
            c._SetString(outputNameSlot, name);

            int outputAgeSlot = c._ReserveInt();
            c._SetInt(outputAgeSlot, age);

            int outputHeightSlot = c._ReserveSingle();
            c._SetSingle(outputHeightSlot, height);

            // inputAcceptedSlot is reserved but not set here. Only the StreamReadBool step fills
            // it, and only the Require delegate reads it.
            int inputAcceptedSlot = c._ReserveBool();
            
            // Reserve slots for the paths
            int receivedSlot = c._ReserveObject();
            // Packet objects get their own slots: receivedSlot is the packet handed to the player
            // and sentSlot is the one the player returns.
            int sentSlot = c._ReserveObject();
     
            // create the instructions

            // Init
            c.ShowSpecialElement(0);

            // RECEIVE
            c.Say(Character.left, "Bienvenido al puente, capitán. Frente a nosotros están unos " + raceName.ToUpper() + " RECLUTADORES.", false);
            c.Say(Character.left, "1) Nos enviarán un paquete con la ficha de un candidato.", false);
            c.Say(Character.left, "2) Como respuesta enviaremos un paquete indicando si lo aceptamos o no.", false);
            c.Wait(2f);
            c.Say(Character.right, "Recuerde que esta raza sólo entiende el lenguaje BINARIO", false);
            c.WaitForButton(ChallengeButton.ready);
            c.Say(Character.left, "Pulse el botón [RECEIVE] para recibir el paquete", true);
            c.Clear(Character.right);
            c.WaitForButton(ChallengeButton.receive);

            // The three writes fix the packet layout: the ASCII name first, then the int age, then
            // the single height. Reordering them changes the bytes the player must parse. Each
            // message string is the text given if that step fails.
            c.StreamOpenOutput(receivedSlot, "Ha cancelado la recepción o no puede guardarse el paquete");
            c.StreamWriteASCIIString(receivedSlot, outputNameSlot, "No se ha podido guardar el nombre en el paquete");
            c.StreamWriteInt(receivedSlot, outputAgeSlot, "No se ha podido guardar la edad en el paquete");
            c.StreamWriteSingle(receivedSlot, outputHeightSlot, "No se ha podido guardar la altura en el paquete");
            c.StreamClose(receivedSlot);
            // Completion rises by 0.5 here and by 0.5 again after the check, adding up to 1.0 for
            // a finished run.
            c.IncreaseCompletion(0.5f);

            // ELEMENTS SAY SOMETHING
            c.Say(Character.left, "El oficial de datos le ofrecerá un análisis del paquete que acabamos de recibir.", true);
            c.Clear(Character.right);
            c.Wait(2f);

            c.Say(Character.right, "El paquete recibido contiene:", true);
            c.Say(Character.right, "1) Un nombre compuesto por 8 letras en ASCII.", false);
            c.Say(Character.right, "2) Un entero para la edad.", false);
            c.Say(Character.right, "3) Un single para la altura.", false);
            c.Say(Character.right, "Recuerde que en codificación ASCII todas las letras ocupan lo mismo.", false);

            c.Say(Character.left, "Tenga en cuenta que:", true);
            // The criterion shown to the player is selected by the same criteria value that
            // computed accepted, so the text and the answer agree. The height threshold is shown
            // with the "0.00" format, two decimals, while the comparison above used the full
            // float.
            if (criteria == 0) c.Say(Character.left, "1) Nuestro criterio para aceptar candidatos es que su nombre incluya la letra '" + criteriaLetter + "'.", false);
            else if (criteria == 1) c.Say(Character.left, "1) Nuestro criterio para aceptar candidatos es que su edad sea igual o superior a " + criteriaAge + ".", false);
            else c.Say(Character.left, "1) Nuestro criterio para aceptar candidatos es que su altura sea igual o superior a " + criteriaHeight.ToString("0.00") + ".", false);

            // SEND
            c.Say(Character.left, "2) Esperan que enviemos un paquete con un boleano que sea true si lo acpetamos o false si no", false);
            c.Say(Character.left, "Pulse [SEND] cuando lo tenga preparado.", false);
            c.WaitForButton(ChallengeButton.send);

            c.StreamOpenInput(sentSlot, "Ha cancelado el envío o no puede abrirse el paquete.");
            c.StreamReadBool(sentSlot, inputAcceptedSlot, "No puede leerse el bool del paquete"); 
            c.StreamClose(sentSlot);
               
            // REQUIRE
            c.Require(delegate (Challenge challenge) {
                // The delegate captures accepted and inputAcceptedSlot by closure. It passes only
                // when the bool held in the input slot equals the precomputed answer.
                return challenge._GetBool(inputAcceptedSlot) == accepted; 
            }, 
                "Dicen que no entienden que lo " + (accepted ? "rechacemos" : "aceptemos") + " ya que " + (accepted ? "cumple" : "no cumple") + " los criterios de la federación.");
            
            // FINISH INSTRUCTIONS
            c.Clear(Character.left);
            c.Clear(Character.right);
            c.Wait(2f);

            c.Say(Character.left, "Estoy recibiendo la respuesta...", true);
            c.Wait(2f);
            c.IncreaseCompletion(0.5f);

            c.Say(Character.left, "Dicen que todo está bien. Felicidades, capitán " + userName.ToUpper(), false);
            c.Wait(1f);
            c.Say(Character.right, "Se lo está creyendo un poco.", true);
            c.Wait(1f);

            // END
            c.Finish();

            return c;
        }
    }
}
