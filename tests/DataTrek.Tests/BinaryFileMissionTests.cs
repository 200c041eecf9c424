/*
 * Plays each binary file mission BF1 to BF7 to success, then two failure paths of BF1. Each test
 * hands a Mission a callback that reads the packet files in m.received and pulls what it needs
 * from the dialogue, either through WaitFor matches or m.Dialogue. The callback then answers with
 * whatever m.Write returns. The last two tests return null and then the received file itself
 * instead of a written answer, which leads to the mission's failure messages.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using DataTrek.Code.Challenges.Generators;
using Xunit;

namespace DataTrek.Tests
{
    /// <summary>
    /// The binary file missions BF1-BF7, each played to success as ../shared/players.md tells,
    /// then the error paths of the file steps.
    /// </summary>
    public class BinaryFileMissionTests
    {
        const string captain = "KIRK";

        /// <summary>
        /// The records of BF5-BF7: int id, 8 ASCII letters, int age, float height.
        /// </summary>
        record Record(int id, string name, int age, float height, byte[] bytes);

        static List<Record> ReadRecords(string path)
        {
            byte[] bytes = File.ReadAllBytes(path);
            List<Record> records = new List<Record>();
            // Each record takes exactly 20 bytes: id at 0, the 8-letter name at 4 to 11, age at 12
            // and height at 16. The third record therefore starts at offset 40. A file whose
            // length is not a multiple of 20 makes the last iteration read past the end and throw.
            for (int offset = 0; offset < bytes.Length; offset += 20)
            {
                // BitConverter reads in the machine's byte order, and Encoding.ASCII keeps the
                // name's padding, so names stay 8 characters long.
                records.Add(new Record(BitConverter.ToInt32(bytes, offset), Encoding.ASCII.GetString(bytes, offset + 4, 8),
                    BitConverter.ToInt32(bytes, offset + 12), BitConverter.ToSingle(bytes, offset + 16), bytes[offset..(offset + 20)]));
            }
            return records;
        }

        /// <summary>
        /// The acceptance rule of BF4 and BF5, read from the dialogue.
        /// </summary>
        static Func<string, int, float, bool> Criterion(Mission mission)
        {
            // The three alternatives each capture one group, and which of them succeeded picks the
            // rule. For example, "altura sea igual o superior a 1,75." fills only group 3, which
            // gives a height rule with a limit of 1.75.
            Match match = mission.WaitFor("incluya la letra '(.)'|edad sea igual o superior a (\\d+)\\.|altura sea igual o superior a (\\d+[.,]\\d+)");
            if (match.Groups[1].Success)
                return (name, age, height) => name.Contains(match.Groups[1].Value);
            if (match.Groups[2].Success)
                return (name, age, height) => age >= int.Parse(match.Groups[2].Value);
            // The comma is swapped for a dot and the invariant culture is used, so "1,75" and
            // "1.75" both parse to 1.75 whatever the machine's culture is.
            float limit = float.Parse(match.Groups[3].Value.Replace(',', '.'), CultureInfo.InvariantCulture);
            return (name, age, height) => height >= limit;
        }

        [Fact]
        public void BF1_SendsTheResultOfTheOperation()
        {
            using Mission mission = new Mission(new BinaryFile1(captain, "BF1"), m =>
            {
                // The packet holds a single int, and the verb picks the operation. For example, 10
                // with "Restemos 7" gives 3, and 10 with "Multipliquemos por 3" gives 30.
                int number = BitConverter.ToInt32(File.ReadAllBytes(m.received[0]));
                Match match = m.WaitFor("(Sumemos|Restemos|Multipliquemos por) (\\d+)");
                int operand = int.Parse(match.Groups[2].Value);
                int result = match.Groups[1].Value == "Sumemos" ? number + operand : match.Groups[1].Value == "Restemos" ? number - operand : number * operand;
                return m.Write(writer => writer.Write(result));
            });
            mission.AssertSuccess();
        }

        [Fact]
        public void BF2_SendsTheThreeNumbersInTheOrderAsked()
        {
            using Mission mission = new Mission(new BinaryFile2(captain, "BF2"), m =>
            {
                byte[] bytes = File.ReadAllBytes(m.received[0]);
                Match order = m.WaitFor("orden a \\[(.)\\]\\[(.)\\]\\[(.)\\]");
                return m.Write(writer =>
                {
                    for (int i = 1; i <= 3; i++)
                        writer.Write(BitConverter.ToInt32(bytes, (order.Groups[i].Value[0] - 'A') * 4));
                });
            });
            mission.AssertSuccess();
        }

        [Fact]
        public void BF3_SendsTheSumOrAverageOfTheList()
        {
            using Mission mission = new Mission(new BinaryFile3(captain, "BF3"), m =>
            {
                byte[] bytes = File.ReadAllBytes(m.received[0]);
                List<int> numbers = Enumerable.Range(0, bytes.Length / 4).Select(i => BitConverter.ToInt32(bytes, i * 4)).ToList();
                // The dialogue names the list layout. With a count prefix, the bytes 3,5,6,7,9
                // give 5,6,7. With a -1 terminator, 5,6,-1,4 gives 5,6. Otherwise every int
                // counts.
                if (m.Dialogue.Contains("empieza con un entero que dice cuántos"))
                    numbers = numbers.Skip(1).Take(numbers[0]).ToList();
                else if (m.Dialogue.Contains("un entero extra que vale -1"))
                    numbers = numbers.TakeWhile(number => number != -1).ToList();
                else
                    Assert.Contains("uno detrás del otro", m.Dialogue);
                int sum = numbers.Sum();
                // The mean uses integer division, so a sum of 18 over 4 numbers is sent as 4.
                return m.Write(writer => writer.Write(m.Dialogue.Contains("la MEDIA") ? sum / numbers.Count : sum));
            });
            mission.AssertSuccess();
        }

        [Fact]
        public void BF4_AcceptsOrRejectsTheCandidate()
        {
            using Mission mission = new Mission(new BinaryFile4(captain, "BF4"), m =>
            {
                byte[] bytes = File.ReadAllBytes(m.received[0]);
                // A BF4 candidate is 16 bytes with no id: the name at 0, age at 8 and height at
                // 12.
                bool accepted = Criterion(m)(Encoding.ASCII.GetString(bytes, 0, 8), BitConverter.ToInt32(bytes, 8), BitConverter.ToSingle(bytes, 12));
                return m.Write(writer => writer.Write(accepted));
            });
            mission.AssertSuccess();
        }

        [Fact]
        public void BF5_SendsTheIdsOfTheAcceptedRecords()
        {
            using Mission mission = new Mission(new BinaryFile5(captain, "BF5"), m =>
            {
                Func<string, int, float, bool> accepts = Criterion(m);
                List<Record> accepted = ReadRecords(m.received[0]).Where(r => accepts(r.name, r.age, r.height)).ToList();
                return m.Write(writer => accepted.ForEach(record => writer.Write(record.id)));
            });
            mission.AssertSuccess();
        }

        [Fact]
        public void BF6_JoinsTheTwoPackets()
        {
            using Mission mission = new Mission(new BinaryFile6(captain, "BF6"), m =>
                m.Write(writer => m.received.ForEach(path => writer.Write(File.ReadAllBytes(path)))));
            mission.AssertSuccess();
            Assert.Equal(2, mission.received.Count);
        }

        [Fact]
        public void BF7_SendsTheThreeChosenRecords()
        {
            using Mission mission = new Mission(new BinaryFile7(captain, "BF7"), m =>
            {
                List<Record> records = ReadRecords(m.received[0]);
                Match ids = m.WaitFor("identificador (\\d+), (\\d+) y (\\d+)");
                return m.Write(writer =>
                {
                    for (int i = 1; i <= 3; i++)
                        writer.Write(records.Single(r => r.id == int.Parse(ids.Groups[i].Value)).bytes);
                });
            });
            mission.AssertSuccess();
        }

        [Fact]
        public void CancellingTheFileChoiceFailsWithTheMissionsMessage()
        {
            using Mission mission = new Mission(new BinaryFile1(captain, "BF1"), m => null);
            mission.AssertFailed("Ha cancelado el envío o no puede abrirse el paquete.");
        }

        [Fact]
        public void AWrongAnswerFailsWithTheMissionsMessage()
        {
            using Mission mission = new Mission(new BinaryFile1(captain, "BF1"), m => m.received[0]);
            mission.AssertFailed("El número no coincide con el resultado esperado.");
            Assert.Equal(0.5f, mission.challenge.completion);
        }
    }
}
