/*
 * Builds a list-reduction challenge. A random count of numbers is drawn, their sum and truncated
 * average are computed up front, and each number is stored in its own reserved int slot. At
 * RECEIVE the package is written in one of three layouts chosen by alternativeCounter; they differ
 * only in whether a leading count or a trailing -1 surrounds the numbers. At SEND a single int is
 * read from the player's package and compared with the sum or the average, as isAverage decides.
 * The expected values are plain locals fixed before any slot is used, so only the player's reply
 * is read back through the challenge.
 */
using System;

namespace DataTrek.Code.Challenges.Generators {
    public class BinaryFile3:Generator {
        public BinaryFile3(string user, string challengeCode) : base(user, challengeCode) { }
        public override Challenge Generate() {
            string race = randomizer.GetRaceName(0);
            Challenge c = Challenge.Create();
            // The same flag picks the wording of the task, the extra hint about an integer
            // average, the expected value and the failure message, so these stay consistent.
            bool isAverage = randomizer.Challenge_RandomInteger(2) == 0;
            int numNumbers = randomizer.Challenge_RandomIntegerSmall();
            int alternativeCounter = randomizer.Challenge_RandomInteger(3);  // con contador|sin contador ni fin|con marca de fin
            int[] numbers= new int[numNumbers];
            int resultSum = 0,resultAverage=0;
            // The sum is built in the same pass that fills numbers; the average below divides by
            // numNumbers and so relies on the list holding at least one number.
            for (int i = 0; i < numNumbers; i++) {
                numbers[i] = randomizer.Challenge_RandomIntegerMedium();
                resultSum += numbers[i];
            }
            // Integer division truncates, so the expected average is whole. For example, 5, 6, 6
            // and 0 sum to 17, and 17 / 4 gives 4. The player must match that value, which is why
            // the dialogue stresses an integer average.
            resultAverage = resultSum / numNumbers;

            // Reservamos slots en el challenge para guardar los números en el paquete
            int numNumbersInPackageSlot = c._ReserveInt();
            c._SetInt(numNumbersInPackageSlot, numNumbers);
            int endCountInPackageSlot = c._ReserveInt();
            // This slot holds the -1 end marker; it is only written to the package in layout 2.
            c._SetInt(endCountInPackageSlot, -1);
            // numbersInPackageSlot[i] is the slot holding numbers[i], so the write loop sends the
            // list in its drawn order.
            int[] numbersInPackageSlot = new int[numNumbers];
            for (int i = 0; i < numNumbers; i++) {
                numbersInPackageSlot[i] = c._ReserveInt();
                c._SetInt(numbersInPackageSlot[i], numbers[i]);
            }

            // Reservamos slot para guardar la respuesta
            int packageOutputResultSlot = c._ReserveInt();

            int outputPackage = c._ReserveObject();
            int inputPackage = c._ReserveObject();

            // Aquí empieza el trabajo
            c.ShowSpecialElement(0);
            c.Say(Character.left, "Bienvenido al puente, capitán. Hoy vamos a necesitar espacio en la bodega. Frente a nosotros están unos " + race.ToUpper() + " TRAFICANTES.", false);
            c.Say(Character.left, "1) Nos enviarán un paquete de datos que contiene una lista de números enteros. No quieren decir cuántos.", false);
            c.Say(Character.left, "2) Quieren que les mandemos un paquete de vuelta con un entero que sea " + (isAverage?"la media":"la suma") + " de todos ellos", false);
            c.Wait(2);
            c.Say(Character.right, "Recuerde que esta raza sólo entiende el lenguaje BINARIO", false);
            c.WaitForButton(ChallengeButton.ready);

            c.Say(Character.left, "Pulse el botón [RECEIVE] para recibir el paquete", true);
            c.Clear(Character.right);
            c.WaitForButton(ChallengeButton.receive);

            c.StreamOpenOutput(outputPackage, "Ha cancelado la recepción o no puede guardarse el paquete");
            // Worked layouts for the list 5, 6, 6, 0: layout 0 sends 4, 5, 6, 6, 0; layout 1 sends
            // 5, 6, 6, 0 with no length information; layout 2 sends 5, 6, 6, 0, -1.
            if (alternativeCounter==0) c.StreamWriteInt(outputPackage, numNumbersInPackageSlot, "No ha podido guardarse la cantidad de elementos en el paquete");
            // The error text numbers elements from 1, so a failure on numbers[0] names element 1.
            for (int i = 0; i < numNumbers; i++) c.StreamWriteInt(outputPackage, numbersInPackageSlot[i], "No ha podido guardarse el número "+(i+1).ToString()+" en el paquete");
            if (alternativeCounter==2) c.StreamWriteInt(outputPackage, endCountInPackageSlot, "No ha podido guardarse la marca de fin en el paquete");
            c.StreamClose(outputPackage);
            c.IncreaseCompletion(0.5f);
        
            c.Say(Character.left, "El paquete ya está en nuestras bodegas. Nos informan que:",true);
            c.Say(Character.right,"Recuerde que hay muchas formas de guardar listas de datos binarios, capitán.",true);
            if (isAverage) c.Say(Character.right, "Fíjese que le están pidiendo la media ENTERA, capitán.", true);
            if (alternativeCounter==0) {
                c.Say(Character.left, "1) El paquete empieza con un entero que dice cuántos números contiene la lista. Tras él vienen los enteros que forman la lista.",false);
            } else if (alternativeCounter == 1) {
                c.Say(Character.left, "1) En el paquete han puesto los enteros que forman la lista uno detrás del otro. Tendremos que detectar el final por nuestros propios medios.",false);
            } else {
                c.Say(Character.left, "1) En el paquete han puesto los enteros que forman la lista y un entero extra que vale -1 y marca el final.",false);
            }
            c.Say(Character.left, "2) Esperan que enviemos un paquete con un entero que sea " +(isAverage?"la MEDIA":"la SUMA")+" de todos los números de la lista.",false);

            c.Say(Character.left, "Pulse [SEND] cuando lo tenga preparado.", false);
            c.WaitForButton(ChallengeButton.send);

            c.StreamOpenInput(inputPackage, "Ha cancelado el envío o no puede abrirse el paquete.");
            c.StreamReadInt(inputPackage, packageOutputResultSlot, "No puede leerse el número del paquete");
            c.StreamClose(inputPackage);
            // The lambda reads only the reply slot through ch; resultSum, resultAverage and
            // isAverage are captured locals.
            c.Require(ch =>{ 
                int answer = ch._GetInt(packageOutputResultSlot);
                return answer==(isAverage?resultAverage:resultSum);
            }, "El número recibido no corresponde con "+(isAverage?"la MEDIA":"la SUMA")+" de los números de la lista.");

            c.Clear(Character.left);
            c.Clear(Character.right);
            c.Wait(2);
            c.Say(Character.left, "Estoy recibiendo la respuesta...", true);
            c.Wait(2);
            c.IncreaseCompletion(0.5f);
            c.Say(Character.left, "Dicen que todo está bien. Felicidades, capitán " + userName.ToUpper(), false);
            c.Wait(1);
            c.Say(Character.right, "Invito yo en la cantina.", true);
            c.Wait(1);
            c.Finish();
            return c;
        }
    }
}
