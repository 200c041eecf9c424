/*
 * Plays the text file missions through Mission's answer delegate: the mission hands over a file at
 * RECEIVE, then at SEND calls the delegate, which reads the received lines and the dialogue and
 * returns the path of an answer file. Reply and ReceivedLines both use the encoding the dialogue
 * named, so only a deliberate WriteLines call writes in another one. The helpers pull each rule's
 * parameters out of the dialogue with WaitFor, blocking until the mission has said them. The
 * failure tests start from a right answer, break it on purpose, and record in a captured local
 * which line or repetition the mission's message must name.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using DataTrek.Code.Challenges.Generators;
using Xunit;

namespace DataTrek.Tests
{
    /// <summary>
    /// The text file missions TF1-TF5, each played to success as ../shared/players.md tells, then
    /// the error paths of the text file steps.
    /// </summary>
    public class TextFileMissionTests
    {
        const string captain = "KIRK";

        static string Reply(Mission m, params string[] lines)
        {
            return m.WriteLines(m.TextEncoding, lines);
        }

        static char Separator(Mission m)
        {
            // The separator is the single character quoted after "separadas por".
            return m.WaitFor("separadas por '(.)'").Groups[1].Value[0];
        }

        /// <summary>
        /// TF1's word with the letters added where asked.
        /// </summary>
        static string WordWithAddition(Mission m)
        {
            // The word is the first received line; for "ABC" and "Añadir XY al final" the answer
            // is "ABCXY", and "al principio" gives "XYABC".
            string word = m.ReceivedLines()[0];
            Match add = m.WaitFor("Añadir (\\w+) al (principio|final)");
            return add.Groups[2].Value == "principio" ? add.Groups[1].Value + word : word + add.Groups[1].Value;
        }

        /// <summary>
        /// TF5's census with the rules applied, line by line.
        /// </summary>
        static string[] CorrectCensus(Mission m)
        {
            char separator = Separator(m);
            // Lines are name, age and height; an age under the limit replaces the name, and only
            // otherwise does a height over the limit put the word and a space before the name.
            Match age = m.WaitFor("edad<(\\d+), cambiar su nombre por '(.+?)'");
            Match height = m.WaitFor("altura>(\\d+), poner '(\\w+) '");
            return m.ReceivedLines().Select(line =>
            {
                string[] parts = line.Split(separator);
                if (int.Parse(parts[1]) < int.Parse(age.Groups[1].Value))
                    parts[0] = age.Groups[2].Value;
                else if (float.Parse(parts[2], CultureInfo.InvariantCulture) > int.Parse(height.Groups[1].Value))
                    parts[0] = height.Groups[2].Value + " " + parts[0];
                // The parts are joined with the same separator they were split on, so untouched
                // lines come back identical.
                return string.Join(separator, parts);
            }).ToArray();
        }

        [Fact]
        public void TF1_AddsTheWordWhereAsked()
        {
            using Mission mission = new Mission(new TextFile1(captain, "TF1"), m => Reply(m, WordWithAddition(m)));
            mission.AssertSuccess();
        }

        [Fact]
        public void TF2_SwapsTheWordsAsked()
        {
            using Mission mission = new Mission(new TextFile2(captain, "TF2"), m =>
            {
                string[] words = m.ReceivedLines()[0].Split(' ');
                // Either the first and last words or the second and second-to-last are swapped.
                int first = m.Dialogue.Contains("la primera palabra y la última") ? 0 : 1;
                (words[first], words[words.Length - 1 - first]) = (words[words.Length - 1 - first], words[first]);
                return Reply(m, string.Join(" ", words));
            });
            mission.AssertSuccess();
        }

        [Fact]
        public void TF3_RepeatsThePhrase()
        {
            using Mission mission = new Mission(new TextFile3(captain, "TF3"), m =>
            {
                string[] parts = m.ReceivedLines()[0].Split(Separator(m));
                // The received line holds the phrase and then a count; the phrase is written once
                // per line, that many times.
                return Reply(m, Enumerable.Repeat(parts[0], int.Parse(parts[1])).ToArray());
            });
            mission.AssertSuccess();
        }

        [Fact]
        public void TF4_CountsPassedAndFailed()
        {
            using Mission mission = new Mission(new TextFile4(captain, "TF4"), m =>
            {
                char separator = Separator(m);
                int[] grades = m.ReceivedLines().Select(line => int.Parse(line.Split(separator)[1])).ToArray();
                // Grades of 5 or more pass; grades 7, 4 and 5 with ';' give "2;1".
                return Reply(m, grades.Count(grade => grade >= 5) + separator.ToString() + grades.Count(grade => grade < 5));
            });
            mission.AssertSuccess();
        }

        [Fact]
        public void TF5_CorrectsTheCensus()
        {
            using Mission mission = new Mission(new TextFile5(captain, "TF5"), m => Reply(m, CorrectCensus(m)));
            mission.AssertSuccess();
        }

        [Fact]
        public void TF3_AShorterFileFailsAtTheMissingRepetition()
        {
            // The count is captured from the delegate so the expected message can name it: with 4
            // repetitions only 3 lines are sent, and the failure names repetition 4.
            int count = 0;
            using Mission mission = new Mission(new TextFile3(captain, "TF3"), m =>
            {
                string[] parts = m.ReceivedLines()[0].Split(Separator(m));
                count = int.Parse(parts[1]);
                return Reply(m, Enumerable.Repeat(parts[0], count - 1).ToArray());
            });
            mission.Finish();
            mission.AssertFailed("No puede leerse la repetición " + count + " de la frase");
        }

        /// <summary>
        /// Each case breaks lines of a right answer; the failure names the first. The rules follow
        /// the census as it was sent, whatever ages the answer gives.
        /// </summary>
        [Theory]
        [InlineData("a line that had to change, sent unchanged")]
        [InlineData("every line claimed as a minor")]
        [InlineData("an adult whom no rule changes, renamed")]
        public void TF5_TheFailureNamesTheLineThatBrokeTheRules(string fault)
        {
            int brokenLine = 0;
            using Mission mission = new Mission(new TextFile5(captain, "TF5"), m =>
            {
                string[] received = m.ReceivedLines();
                string[] answer = CorrectCensus(m);
                if (fault == "a line that had to change, sent unchanged")
                {
                    // The search starts at the second line, and the first line the rules change
                    // there is sent as it came.
                    brokenLine = Enumerable.Range(1, answer.Length - 1).First(i => answer[i] != received[i]);
                    answer[brokenLine] = received[brokenLine];
                }
                else if (fault == "every line claimed as a minor")
                {
                    char separator = Separator(m);
                    string censor = m.WaitFor("cambiar su nombre por '(.+?)'").Groups[1].Value;
                    // Age 0 and the censored name on every line: the first adult breaks the rules.
                    brokenLine = Enumerable.Range(0, answer.Length).First(i => answer[i].Split(separator)[0] != censor);
                    // The answer becomes the censored name and age 0 on each line with the height
                    // kept; brokenLine was taken before this from the right answer, as its first
                    // line without the censored name, which is the first adult in the census as
                    // sent.
                    answer = received.Select(line => censor + separator + "0" + separator + line.Split(separator)[2]).ToArray();
                }
                else
                {
                    // The first line no rule changes is renamed with a leading "X".
                    brokenLine = Enumerable.Range(0, answer.Length).First(i => answer[i] == received[i]);
                    answer[brokenLine] = "X" + answer[brokenLine];
                }
                return Reply(m, answer);
            });
            mission.Finish();
            // brokenLine counts from 0, while the message counts lines from 1.
            mission.AssertFailed("Dicen que en la línea " + (brokenLine + 1) + " no hemos aplicado correctamente las reglas que nos han dado o hemos codificado mal el texto.");
        }

        [Fact]
        public void AnAnswerInAnotherEncodingFails()
        {
            using Mission mission = new Mission(new TextFile1(captain, "TF1A"), m =>
            {
                // TF1A names UTF32, and the answer is then written in ASCII.
                Assert.Equal(Encoding.UTF32, m.TextEncoding);
                return m.WriteLines(Encoding.ASCII, new[] { WordWithAddition(m) });
            });
            mission.AssertFailed("Se han ofendido mucho porque nuestra respuesta es incorrecta o la hemos codificado mal.");
        }
    }
}
