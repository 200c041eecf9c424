/*
 * Builds a one-number arithmetic challenge for a player who reads and writes binary. It draws a
 * number, an operation and an operand, and stores the number in a reserved int slot. When the
 * player presses RECEIVE, that slot is written into a package. After SEND, one int is read from
 * the player's package into a second slot and checked against the expected result. Slots and
 * package handles are indices returned by the Challenge reserve calls, and the stream calls name
 * those indices, not values. The calls on c form one ordered script that ends with Finish before
 * the object is returned.
 */
using System;

namespace DataTrek.Code.Challenges.Generators {
    public class BinaryFile1:Generator {
        public BinaryFile1(string user, string challengeCode) : base(user, challengeCode) { }
        public override Challenge Generate() {
            string race = randomizer.GetRaceName(0);
            Challenge c = Challenge.Create();
            int inNumber = randomizer.User_RandomIntegerSmall();
            // operation picks the task in every later branch: 0 means add, 1 means subtract, and
            // any other value means multiply, both in the dialogue and in the check.
            int operation = randomizer.Challenge_RandomInteger(3);
            int opNumber = randomizer.User_RandomIntegerSmall(); // Generamos otro número para que el número 2 sea más fácil de memorizar
            // Reservamos slots en el challenge para guardar cositas 
            int outputNumberSlot = c._ReserveInt();
            // Only this slot gets a value up front; inputNumberSlot stays unset until
            // StreamReadInt fills it with the player's reply.
            c.SetInt(outputNumberSlot, inNumber);
            int inputNumberSlot = c._ReserveInt();
            int outputPackage = c._ReserveObject();
            int inputPackage = c._ReserveObject();
            // Aquí empieza el trabajo
            c.ShowSpecialElement(0);
            c.Say(Character.left, "Bienvenido al puente, capitán. Esta parece una misión sencilla. Frente a nosotros están los " + race.ToUpper(), false);
            c.Say(Character.left, "1) Nos enviarán un paquete de datos con un número entero.", false);
            c.Say(Character.left, "2) Nos pedirán que hagamos una operación con el número.", false);
            c.Say(Character.left, "3) Nos pedirán que enviemos un paquete de datos con el resultado, que también será un número entero.", false);
            c.Wait(2);
            c.Say(Character.right, "Recuerde que esta raza sólo entiende el lenguaje BINARIO", false);
            c.WaitForButton(ChallengeButton.ready);

            c.Say(Character.left, "Pulse el botón [RECEIVE] para recibir el paquete", true);
            c.Clear(Character.right);
            c.WaitForButton(ChallengeButton.receive);

            c.StreamOpenOutput(outputPackage, "Ha cancelado la recepción o no puede guardarse el paquete");
            c.StreamWriteInt(outputPackage, outputNumberSlot, "No ha podido guardarse el número en el paquete");
            c.StreamClose(outputPackage);

            // With the later IncreaseCompletion(0.5f), this puts half the progress on delivering
            // the package and half on passing the check.
            c.IncreaseCompletion(0.5f);
        
            c.Say(Character.left, "El paquete ya está en nuestras bodegas. Solicitan que:",true);
            c.Say(Character.right,"BINARIO, recuerde.",true);
            if (operation==0) {
                c.Say(Character.left, "1) Sumemos " +opNumber.ToString()+" al número que contiene.",false);
            } else if (operation == 1) {
                c.Say(Character.left, "1) Restemos " +opNumber.ToString()+" al número que contiene.",false);
            } else {
                c.Say(Character.left, "1) Multipliquemos por " +opNumber.ToString()+" el número que contiene.",false);
            }
            c.Say(Character.left, "2) Enviemos el resultado como entero en un paquete.",false);

            c.Say(Character.left, "Pulse [SEND] cuando lo tenga preparado.", false);
            c.WaitForButton(ChallengeButton.send);

            c.StreamOpenInput(inputPackage, "Ha cancelado el envío o no puede abrirse el paquete.");
            c.StreamReadInt(inputPackage, inputNumberSlot, "No puede leerse el número del paquete");
            c.StreamClose(inputPackage);
            // Esto funciona si sabes que el número que te han enviado es un entero con signo, claro está
            if (operation==0) {
                // The check reads both numbers through ch by slot, while opNumber is captured from
                // this method. For example, with inNumber 7, opNumber 3 and operation 1, the
                // player's package must hold 4.
                c.Require(ch => { return ch._GetInt(outputNumberSlot)+opNumber==ch._GetInt(inputNumberSlot); },"El número no coincide con el resultado esperado.");
            } else if (operation == 1) {
                c.Require(ch => { return ch._GetInt(outputNumberSlot) - opNumber==ch._GetInt(inputNumberSlot); },"El número no coincide con el resultado esperado.");
            } else {
                c.Require(ch => { return ch._GetInt(outputNumberSlot)*opNumber==ch._GetInt(inputNumberSlot); },"El número no coincide con el resultado esperado.");
            }
            c.Clear(Character.left);
            c.Clear(Character.right);
            c.Wait(2);
            c.Say(Character.left, "Estoy recibiendo la respuesta...", true);
            c.Wait(2);
            c.IncreaseCompletion(0.5f);
            c.Say(Character.left, "Dicen que todo está bien. Felicidades, capitán " + userName.ToUpper(), false);
            c.Wait(1);
            c.Say(Character.right, "Ha sido suerte.", true);
            c.Wait(1);
            c.Finish();
            return c;
        }
    }
}
