/*
 * Plays the socket missions as the player: each success test starts a mission, hands Play a
 * program that reads the port from the dialogue with Open, speaks the mission's protocol over a
 * NetworkStream and then calls Finish itself, while the test thread waits in AssertSuccess. When
 * the mission names its own port, Open binds and listens before setting pressButtons, so missions
 * that connect to the player start with their buttons held; when the mission listens, Connect
 * retries until the port opens. Text missions wrap the stream with Text in the encoding the
 * dialogue named. The last three tests check the messages for a draw, a port nobody listens on and
 * a reply that is not a number.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using DataTrek.Code.Challenges.Generators;
using Xunit;

namespace DataTrek.Tests
{
    /// <summary>
    /// The socket missions BS1-BS5 and TS1-TS5, each played to success from the player's own
    /// program on 127.0.0.1 (config.txt's ip), then the error paths of the socket steps. The
    /// missions choose ports in 1000-1023, so they run one after another in this one class.
    /// </summary>
    public class SocketMissionTests
    {
        const string captain = "KIRK";

        /// <summary>
        /// Each refused attempt disposes its socket and opens a new one 100 ms later; attempts 0 to
        /// 299 are caught, about 30 seconds in all, and a failure on attempt 300 escapes the filter
        /// and reaches the player's task.
        /// </summary>
        static Socket Connect(string ip, int port)
        {
            // The mission may open its port a moment after it tells it.
            for (int attempt = 0; ; attempt++)
            {
                Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                try
                {
                    socket.Connect(IPAddress.Parse(ip), port);
                    return socket;
                }
                catch (SocketException) when (attempt < 300)
                {
                    socket.Dispose();
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// "NUESTRO datapuerto": the player listens, then presses [READY]. "SU datapuerto": the
        /// player connects.
        /// </summary>
        static NetworkStream Open(Mission m)
        {
            // Group 1 is the side, group 2 the port and group 3 the IPv4 address; "SU" means the
            // mission listens, so the player connects, and the stream owns the socket so disposing
            // it closes the connection.
            Match port = m.WaitFor("(NUESTRO|SU) datapuerto (\\d+) en (\\d+\\.\\d+\\.\\d+\\.\\d+)");
            if (port.Groups[1].Value == "SU")
                return new NetworkStream(Connect(port.Groups[3].Value, int.Parse(port.Groups[2].Value)), true);
            using Socket listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // Binding and listening come before pressButtons is set, because the mission connects
            // once [READY] reads as pressed and would find nothing there otherwise.
            listener.Bind(new IPEndPoint(IPAddress.Parse(port.Groups[3].Value), int.Parse(port.Groups[2].Value)));
            listener.Listen(1);
            m.pressButtons = true;
            // Accept blocks until the mission connects; the listener is disposed on return while
            // the accepted socket lives on inside the stream.
            return new NetworkStream(listener.Accept(), true);
        }

        /// <summary>
        /// A line reader and writer in the encoding the officers named.
        /// </summary>
        static (StreamReader, StreamWriter) Text(Mission m, Stream stream)
        {
            // TextEncoding blocks until the dialogue has named an encoding; AutoFlush puts each
            // line on the socket at once, so the mission never waits on text still held in the
            // writer's buffer.
            Encoding encoding = m.TextEncoding;
            return (new StreamReader(stream, encoding), new StreamWriter(stream, encoding) { AutoFlush = true });
        }

        static string ReadLine(StreamReader reader)
        {
            // A U+FEFF left at the start of a line is dropped so comparisons against "FIN" or
            // "1X1" still hold.
            return reader.ReadLine().TrimStart('\uFEFF');
        }

        [Fact]
        public void BS1_AnswersWithTheWinningMove()
        {
            using Mission mission = new Mission(new BinarySockets1(captain, "BS1"), pressButtons: false);
            mission.Play(m =>
            {
                using NetworkStream stream = Open(m);
                // The reply is the received value plus one, modulo 3: 0 gives 1, 1 gives 2 and 2
                // gives 0; sending the value back unchanged is the draw tested below.
                new BinaryWriter(stream).Write((new BinaryReader(stream).ReadInt32() + 1) % 3);
                m.Finish();
            });
            mission.AssertSuccess();
        }

        [Fact]
        public void BS2_GuessesTheNumber()
        {
            using Mission mission = new Mission(new BinarySockets2(captain, "BS2"), pressButtons: false);
            mission.Play(m =>
            {
                // The range is taken from the dialogue before the connection opens and bounds a
                // binary search.
                Match range = m.WaitFor("entero del (\\d+) al (\\d+)");
                int low = int.Parse(range.Groups[1].Value), high = int.Parse(range.Groups[2].Value);
                using NetworkStream stream = Open(m);
                BinaryReader reader = new BinaryReader(stream);
                BinaryWriter writer = new BinaryWriter(stream);
                // The reply starts at -1 so the loop runs at least once; 0 ends it, 1 moves the
                // low bound above the guess and 2 moves the high bound below it.
                for (int reply = -1; reply != 0; )
                {
                    // With the range 1 to 100 the first guess is 50; a reply of 1 sets low to 51
                    // and the next guess is 75.
                    int guess = (low + high) / 2;
                    writer.Write(guess);
                    reply = reader.ReadInt32();
                    if (reply == 1)
                        low = guess + 1;
                    else if (reply == 2)
                        high = guess - 1;
                }
                m.Finish();
            });
            mission.AssertSuccess();
        }

        [Fact]
        public void BS3_RecognisesTheVowel()
        {
            using Mission mission = new Mission(new BinarySockets3(captain, "BS3"), pressButtons: false);
            mission.Play(m =>
            {
                using NetworkStream stream = Open(m);
                // "Nine pairs" means 18 floats; otherwise 36 floats, 18 points, are read.
                int count = m.Dialogue.Contains("nueve parejas de FLOATS") ? 18 : 36;
                BinaryReader reader = new BinaryReader(stream);
                float[] values = Enumerable.Range(0, count).Select(i => reader.ReadSingle()).ToArray();
                List<(float x, float y)> points = Enumerable.Range(0, count / 2).Select(i => (values[2 * i], values[2 * i + 1])).ToList();
                // The checks run in order, so an earlier marker wins: any x of 1.5 gives vowel 0,
                // the point (2.0, 1.5) gives 1, an x of 1.6 or 1.4 gives 2, the point (2.5, 1.0)
                // gives 3, and anything else gives 4.
                int vowel = points.Any(p => p.x == 1.5f) ? 0
                    : points.Contains((2.0f, 1.5f)) ? 1
                    : points.Any(p => p.x == 1.6f || p.x == 1.4f) ? 2
                    : points.Contains((2.5f, 1.0f)) ? 3 : 4;
                new BinaryWriter(stream).Write(vowel);
                m.Finish();
            });
            mission.AssertSuccess();
        }

        [Fact]
        public void BS4_ChangesCardsUntilFiveOfAKindAndStands()
        {
            // BS4D frames the changes with a closing -1, where standing is a lone -1 as told.
            using Mission mission = new Mission(new BinarySockets4(captain, "BS4D"));
            mission.Play(m =>
            {
                // The stand value is read from the dialogue rather than assumed, then asserted to
                // be -1 for this code.
                int stand = int.Parse(m.WaitFor("enviaremos (-?\\d+) si nos plantamos").Groups[1].Value);
                Assert.Equal(-1, stand);
                // The changes are framed either by a leading count or by a closing -1, as the
                // dialogue says.
                bool countFirst = m.Dialogue.Contains("primero se manda la cantidad");
                using NetworkStream stream = Open(m);
                BinaryReader reader = new BinaryReader(stream);
                BinaryWriter writer = new BinaryWriter(stream);
                while (true)
                {
                    // Each round reads five cards and keeps the most frequent value; for the hand
                    // 3,7,3,3,9 that is 3, the changes are positions 1 and 4, and the player sends
                    // 2,1,4 with a count first or 1,4,-1 without.
                    int[] hand = Enumerable.Range(0, 5).Select(i => reader.ReadInt32()).ToArray();
                    int common = hand.GroupBy(card => card).OrderByDescending(group => group.Count()).First().Key;
                    int[] changes = Enumerable.Range(0, 5).Where(i => hand[i] != common).ToArray();
                    // Once all five cards match, only the stand value is sent, which ends the
                    // exchange.
                    if (changes.Length == 0)
                    {
                        writer.Write(stand);
                        break;
                    }
                    if (countFirst)
                        writer.Write(changes.Length);
                    Array.ForEach(changes, writer.Write);
                    if (!countFirst)
                        writer.Write(-1);
                }
                m.Finish();
            });
            mission.AssertSuccess();
        }

        [Fact]
        public void BS5_GuessesTheWordLetterByLetter()
        {
            using Mission mission = new Mission(new BinarySockets5(captain, "BS5"));
            mission.Play(m =>
            {
                using NetworkStream stream = Open(m);
                // The word arrives either as a length followed by that many ASCII bytes or as
                // bytes ended by '.'.
                bool lengthFirst = m.Dialogue.Contains("UN ENTERO para la longitud");
                BinaryReader reader = new BinaryReader(stream);
                for (char letter = 'A'; ; letter++)
                {
                    string word = "";
                    if (lengthFirst)
                        word = Encoding.ASCII.GetString(reader.ReadBytes(reader.ReadInt32()));
                    else
                        for (byte b = reader.ReadByte(); b != '.'; b = reader.ReadByte())
                            word += (char)b;
                    // Letters are guessed in order from 'A', one byte each, until no '?' is left
                    // in the word.
                    if (!word.Contains('?'))
                        break;
                    stream.WriteByte((byte)letter);
                }
                m.Finish();
            });
            mission.AssertSuccess();
        }

        [Fact]
        public void TS1_TurnsTheStabiliserRight()
        {
            using Mission mission = new Mission(new TextSockets1(captain, "TS1"), pressButtons: false);
            mission.Play(m =>
            {
                using NetworkStream stream = Open(m);
                (StreamReader reader, StreamWriter writer) = Text(m, stream);
                // Ten turns to the right are sent without reading any reply.
                for (int i = 0; i < 10; i++)
                    writer.WriteLine("GIRAR DERECHA");
                m.Finish();
            });
            mission.AssertSuccess();
        }

        [Fact]
        public void TS2_AnswersTheMultiplicationTables()
        {
            // TS2B sends "aXb=r" and wants BIEN or MAL.
            using Mission mission = new Mission(new TextSockets2(captain, "TS2B"), pressButtons: false);
            mission.Play(m =>
            {
                using NetworkStream stream = Open(m);
                (StreamReader reader, StreamWriter writer) = Text(m, stream);
                // The mission asks 90 questions, one per line.
                for (int i = 0; i < 90; i++)
                {
                    // "4X5" splits into two numbers and wants the product, 20; "4X5=12" splits
                    // into three, and since 20 is not 12 the answer is MAL.
                    int[] numbers = ReadLine(reader).Split('X', '=').Select(int.Parse).ToArray();
                    int product = numbers[0] * numbers[1];
                    writer.WriteLine(numbers.Length == 2 ? product.ToString() : numbers[2] == product ? "BIEN" : "MAL");
                }
                m.Finish();
            });
            mission.AssertSuccess();
            // The dialogue must quote the wrong line the mission sent, as in the example above.
            Assert.Contains("'4X5=12'", mission.Dialogue);
        }

        [Fact]
        public void TS3_OpensTheLock()
        {
            using Mission mission = new Mission(new TextSockets3(captain, "TS3"));
            mission.Play(m =>
            {
                using NetworkStream stream = Open(m);
                (StreamReader reader, StreamWriter writer) = Text(m, stream);
                // Every slider to 1, then PROBAR, then BAJAR each slider that is not CORRECTO.
                Queue<string> commands = new Queue<string>(new[] { "OPERAR" }
                    .Concat(Enumerable.Range(1, 4).SelectMany(k => Enumerable.Repeat("SUBIR " + k, 4))).Append("PROBAR"));
                // The clue is the last line with a verdict for each slider, recognised by its [1]
                // entry.
                string clue = "";
                // Lines are read until FIN, and only RESPONDA asks for a command; the queue starts
                // with OPERAR, SUBIR 1 to 4 four times each and PROBAR, 18 commands in all.
                for (string line = ReadLine(reader); line != "FIN"; line = ReadLine(reader))
                {
                    if (Regex.IsMatch(line, "\\[1\\](CORRECTO|DESCOLOCADA|INCORRECTO)"))
                        clue = line;
                    if (line != "RESPONDA")
                        continue;
                    if (commands.Count == 0)
                    {
                        // When the queue runs out, each slider the last clue marks DESCOLOCADA or
                        // INCORRECTO is lowered one step, and PROBAR tries the new setting.
                        foreach (Match slider in Regex.Matches(clue, "\\[(\\d)\\](DESCOLOCADA|INCORRECTO)"))
                            commands.Enqueue("BAJAR " + slider.Groups[1].Value);
                        commands.Enqueue("PROBAR");
                    }
                    writer.WriteLine(commands.Dequeue());
                }
                m.Finish();
            });
            mission.AssertSuccess();
        }

        [Fact]
        public void TS4_MovesTheDialToTheNearestAnomaly()
        {
            // With this code the last anomalies all lie under the dial: that empty batch is not sent.
            using Mission mission = new Mission(new TextSockets4(captain, "TS4157"), pressButtons: false);
            mission.Play(m =>
            {
                using NetworkStream stream = Open(m);
                (StreamReader reader, StreamWriter writer) = Text(m, stream);
                // An empty line must never arrive, since with this code the batch that would be
                // empty is not sent.
                for (string line = ReadLine(reader); line != "ESTABLE"; line = ReadLine(reader))
                {
                    Assert.NotEqual("", line);
                    // Each entry gives a character and, from its third character on, a distance;
                    // the nearest entry's character is repeated that many times, so an entry "X:4"
                    // would be answered with "XXXX".
                    string nearest = line.Split('|').OrderBy(entry => int.Parse(entry.Substring(2))).First();
                    writer.WriteLine(new string(nearest[0], int.Parse(nearest.Substring(2))));
                }
                m.Finish();
            });
            mission.AssertSuccess();
        }

        [Fact]
        public void TS5_SpellsTheManualAndWindsTheComputer()
        {
            using Mission mission = new Mission(new TextSockets5(captain, "TS5"));
            mission.Play(m =>
            {
                // Group 1 is the port for the manual's words and group 4 the port for CUERDA;
                // group 3 is only the (.|\n) filler between them.
                Match ports = m.WaitFor("SU datapuerto (\\d+) en (\\d+\\.\\d+\\.\\d+\\.\\d+)(.|\\n)*'CUERDA' por SU datapuerto (\\d+)");
                string ip = ports.Groups[2].Value;
                using NetworkStream send = new NetworkStream(Connect(ip, int.Parse(ports.Groups[1].Value)), true);
                using NetworkStream receive = new NetworkStream(Connect(ip, int.Parse(ports.Groups[4].Value)), true);
                (StreamReader reader, StreamWriter writer) = Text(m, send);
                StreamWriter winder = Text(m, receive).Item2;
                // An empty line asks for ten CUERDA on the second connection; any other line is
                // sent one word per line on the first.
                for (string line = ReadLine(reader); line != "FIN"; line = ReadLine(reader))
                {
                    if (line == "")
                        for (int i = 0; i < 10; i++)
                            winder.WriteLine("CUERDA");
                    else
                        foreach (string word in line.Split(' '))
                            writer.WriteLine(word);
                }
                m.Finish();
            });
            mission.AssertSuccess();
        }

        [Fact]
        public void ADrawLosesWithTheMissionsMessage()
        {
            using Mission mission = new Mission(new BinarySockets1(captain, "BS1B"));
            mission.Play(m =>
            {
                using NetworkStream stream = Open(m);
                // Echoing the received value is a draw, which loses.
                new BinaryWriter(stream).Write(new BinaryReader(stream).ReadInt32());
                m.Finish();
            });
            mission.AssertFailed("Dicen que el número les ha llegado pero hemos perdido.");
        }

        [Fact]
        public void ConnectingToAPortNobodyListensOnFailsWithItsMessage()
        {
            // BS1 connects to the player's port after [READY]; nothing listens there.
            using Mission mission = new Mission(new BinarySockets1(captain, "BS1"));
            // Nothing is handed to Play, so no player listens; the mission fails with this
            // message, and the dialogue must show it had named the player's port.
            mission.AssertFailed("Dicen que no han podido establecer una conexión con el datapuerto o se ha producido un error");
            Assert.Contains("NUESTRO datapuerto", mission.Dialogue);
        }

        [Fact]
        public void TS2_AReplyThatIsNotANumberFailsWithItsMessage()
        {
            // TS2 sends "aXb" and wants the product.
            using Mission mission = new Mission(new TextSockets2(captain, "TS2"), pressButtons: false);
            mission.Play(m =>
            {
                using NetworkStream stream = Open(m);
                (StreamReader reader, StreamWriter writer) = Text(m, stream);
                // The first question is 1X1, and a word instead of a number fails with a message
                // naming it.
                Assert.Equal("1X1", ReadLine(reader));
                writer.WriteLine("veinte");
                m.Finish();
            });
            mission.AssertFailed("El computador dice que el resultado de la operación 1X1 es incorrecto (¿cómo lo pueden saber si no tienen tablas?) o que su formato no es el esperado.");
        }
    }
}
