/*
 * Builds a reordering challenge around three numbers A, B and C. They are stored in three int
 * slots and written in that order into one package. The player must send back a package with the
 * same three ints in a permutation chosen by operation, and the replies land in three more slots
 * for comparison. Slot indices are fixed at reservation, so the write order at RECEIVE and the
 * read order at SEND give [A][B][C] and the reply positions their meaning. Completion rises by
 * half after the package is delivered and by the other half after the check.
 */
using System;

namespace DataTrek.Code.Challenges.Generators {
    public class BinaryFile2:Generator {
        public BinaryFile2(string user, string challengeCode) : base(user, challengeCode) { }
        public override Challenge Generate() {
            string race = randomizer.GetRaceName(0);
            Challenge c = Challenge.Create();
            int inNumber1 = randomizer.Challenge_RandomIntegerSmall();
            int inNumber2 = randomizer.Challenge_RandomIntegerSmall();
            int inNumber3 = randomizer.Challenge_RandomIntegerSmall();
            // 0 asks for [C][B][A], 1 for [B][C][A], and any other value for [A][C][B]; the
            // dialogue branch and the Require branch test operation the same way, so they must be
            // changed together.
            int operation = randomizer.Challenge_RandomInteger(3);
            int outputNumber1Slot = c._ReserveInt();
            int outputNumber2Slot = c._ReserveInt();
            int outputNumber3Slot = c._ReserveInt();
            c.SetInt(outputNumber1Slot, inNumber1);
            c.SetInt(outputNumber2Slot, inNumber2);
            c.SetInt(outputNumber3Slot, inNumber3);
            int inputNumber1Slot = c._ReserveInt();
            int inputNumber2Slot = c._ReserveInt();
            int inputNumber3Slot = c._ReserveInt();
            int outputPackage = c._ReserveObject();
            int inputPackage = c._ReserveObject();
            // Aquí empieza el trabajo
            c.ShowSpecialElement(0);
            c.Say(Character.left, "Bienvenido al puente, capitán. Esta parece una misión de dificultad media. Frente a nosotros están los " + race.ToUpper() + " TRILEROS", false);
            c.Say(Character.left, "1) Nos enviarán un paquete de datos con TRES números enteros [A][B][C].", false);
            c.Say(Character.left, "2) Luego pedirán un paquete con los números en un orden distinto.", false);
            c.Wait(2);
            c.Say(Character.right, "Recuerde que esta raza sólo entiende el lenguaje BINARIO", false);
            c.WaitForButton(ChallengeButton.ready);

            c.Say(Character.left, "Pulse el botón [RECEIVE] para recibir el paquete", true);
            c.Clear(Character.right);
            c.WaitForButton(ChallengeButton.receive);

            c.StreamOpenOutput(outputPackage, "Ha cancelado la recepción o no puede guardarse el paquete");
            // Writing slots 1, 2 and 3 in this order makes A, B and C the first, second and third
            // int of the package.
            c.StreamWriteInt(outputPackage, outputNumber1Slot, "No ha podido guardarse el número en el paquete");
            c.StreamWriteInt(outputPackage, outputNumber2Slot, "No ha podido guardarse el número en el paquete");
            c.StreamWriteInt(outputPackage, outputNumber3Slot, "No ha podido guardarse el número en el paquete");
            c.StreamClose(outputPackage);

            c.IncreaseCompletion(0.5f);
        
            c.Say(Character.left, "El paquete ya está en nuestras bodegas y contiene tres números enteros [A][B][C]. Solicitan que:",true);
            c.Say(Character.right,"BINARIO, recuerde.",true);
            if (operation==0) {
                c.Say(Character.left, "1) Cambiemos su orden a [C][B][A].",false);
            } else if (operation == 1) {
                c.Say(Character.left, "1) Cambiemos su orden a [B][C][A].",false);
            } else {
                c.Say(Character.left, "1) Cambiemos su orden a [A][C][B].",false);
            }
            c.Say(Character.left, "2) Enviemos un paquete los números enteros en el orden solicitado.",false);

            c.Say(Character.left, "Pulse [SEND] cuando lo tenga preparado.", false);
            c.WaitForButton(ChallengeButton.send);

            c.StreamOpenInput(inputPackage, "Ha cancelado el envío o no puede abrirse el paquete.");
            // Each read has its own message, so a short package reports which position could not
            // be read.
            c.StreamReadInt(inputPackage, inputNumber1Slot, "No puede leerse el primer número del paquete");
            c.StreamReadInt(inputPackage, inputNumber2Slot, "No puede leerse el segundo número del paquete");
            c.StreamReadInt(inputPackage, inputNumber3Slot, "No puede leerse el tercer número del paquete");
            c.StreamClose(inputPackage);
            // Esto funciona si sabes que el primero es A, el segundo B y el tercero C, claro está
            if (operation==0) {
                // Reply position 1 must equal C, position 2 must equal B and position 3 must equal
                // A. For example, with A=4, B=9 and C=1 the player sends 1, 9, 4.
                c.Require(ch => {
                    return ch._GetInt(inputNumber1Slot)==ch._GetInt(outputNumber3Slot) && ch._GetInt(inputNumber2Slot)==ch._GetInt(outputNumber2Slot) && ch._GetInt(inputNumber3Slot)==ch._GetInt(outputNumber1Slot);
                }, "El orden de los números no es el esperado.");
            } else if (operation == 1) {
                // For [B][C][A], with A=4, B=9 and C=1 the expected reply is 9, 1, 4.
                c.Require(ch => {
                    return ch._GetInt(inputNumber1Slot)==ch._GetInt(outputNumber2Slot) && ch._GetInt(inputNumber2Slot)==ch._GetInt(outputNumber3Slot) && ch._GetInt(inputNumber3Slot)==ch._GetInt(outputNumber1Slot);
                }, "El orden de los números no es el esperado.");
            } else {
                    // The checks compare values, not positions, so when two drawn numbers are
                    // equal, any order that only swaps those two also passes. For example, with
                    // A=B=5 and C=2, both orders that differ only in where A and B go are
                    // accepted.
                    c.Require(ch => {
                    return ch._GetInt(inputNumber1Slot)==ch._GetInt(outputNumber1Slot) && ch._GetInt(inputNumber2Slot)==ch._GetInt(outputNumber3Slot) && ch._GetInt(inputNumber3Slot)==ch._GetInt(outputNumber2Slot);
                }, "El orden de los números no es el esperado.");
            }
            c.Clear(Character.left);
            c.Clear(Character.right);
            c.Wait(2);
            c.Say(Character.left, "Estoy recibiendo la respuesta...", true);
            c.Wait(2);
            c.IncreaseCompletion(0.5f);
            c.Say(Character.left, "Dicen que todo está bien. Felicidades, capitán " + userName.ToUpper(), false);
            c.Wait(1);
            c.Say(Character.right, "Alguien se lo habrá chivado.", true);
            c.Wait(1);
            c.Finish();
            return c;
        }
    }
}
